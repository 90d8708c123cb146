/*
 * Sets up a separate shadow object and a child dust effect for the ball, then reports its tagged
 * trigger contacts to GameController. Entering an "Obstacle" trigger ends the game and calls Die,
 * which clears alive; near misses and scores on trigger exit are reported only while alive is
 * true, and Revive sets it back. A star is counted on enter or on exit, depending on
 * ABTestManager.TestingStarLane. LateUpdate keeps the shadow under the ball.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class Ball : MonoBehaviour
{
	public GameObject shadowPrefab;

	private GameObject shadow;
	private Rigidbody rb;
	public GameObject dustPrefab;

	private bool alive = true;

	void Start ()
	{
		rb = GetComponent<Rigidbody> ();

		// The shadow has no parent, so it does not follow the ball on its own; LateUpdate moves it
		// each frame.
		shadow = Instantiate (shadowPrefab);
		
		var dustParticle = Instantiate (dustPrefab, transform.position, Quaternion.identity);
		dustParticle.transform.SetParent (transform);
		dustParticle.transform.localScale = Vector3.one;
		// Scale and position are set after parenting, so the dust sits at this offset in the
		// ball's local space.
		dustParticle.transform.localPosition = new Vector3 (0, 0.12f, -0.25f); 
	}
	
	void OnCollisionEnter (Collision collision)
	{
		if (collision.transform.tag == "Obstacle")
		{
		
		}
	}

	void OnTriggerEnter (Collider other)
	{
		if (other.tag == "Obstacle")
		{
			GameController.instance.MakeGameOver ();
			Die ();
		}
		
		// Only one of the enter and exit paths counts a given star, chosen by this flag.
		if (other.tag == "Star" && !ABTestManager.TestingStarLane) 
		{
			GameController.instance.AddStars(1);
			other.transform.DOKill ();
			other.transform.DOPunchScale (Vector3.one*15, 0.124f, 2, 0.5f);
		}
	}

	public void Revive()
	{
		alive = true;
	}

	void OnTriggerExit (Collider other)
	{
		if (other.tag == "ObstacleNearMiss")
		{
			if (alive)
			{
				GameController.instance.NearMiss ();
				print ("near miss!");
			}
		}
		else if (other.tag == "Scorer")
		{
			if (alive)
			{
				GameController.instance.ReportScore ();
			}
		}
		else if (other.tag == "Star" && ABTestManager.TestingStarLane)
		{
			GameController.instance.AddStars(1);
			StarController.ShiftStars ();
		}
	}
    private void Die()
	{
		// Repeated obstacle contacts still call MakeGameOver each time, but only the first
		// triggers the Hit animation.
		if (!alive)
		return;

		alive = false;

		transform.DOKill();
		GetComponent<Animator>().SetTrigger("Hit");
	}
	
	void Update ()
	{
	}

	void LateUpdate()
	{
		// Height is fixed at 0.02, so the shadow keeps the ball's x and z whatever the ball's
		// height.
		shadow.transform.position = new Vector3(transform.position.x, 0.02f, transform.position.z);
	}
}

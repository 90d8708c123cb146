using UnityEngine;
using DG.Tweening;


public class Obstacle : MonoBehaviour {
	float speed;
	// Use this for initialization
	void Start () {
	}

	void OnCollisionEnter(Collision collision)
	{

		if (collision.transform.tag == "Player")
		{
			// Stops every DOTween tween on this transform, halting the obstacle's movement.
			transform.DOKill();
		}

	}

	void OnTriggerEnter (Collider other){

		// Tags are compared exactly, so only objects tagged "Player" or "Obstacle" stop the tween.
		if (other.tag == "Player" || other.tag == "Obstacle")
		{
			transform.DOKill();
		}			

	}

	// Update is called once per frame
	void Update () {
	}
}

using UnityEngine;

public class NearMiss : MonoBehaviour {
	public GameObject nearMissPrefab;
	GameObject nearMiss;
	// Use this for initialization
	void Start () {
		// The effect is a separate object rather than a child, so it is followed by position only
		// and not by rotation.
		nearMiss = Instantiate(nearMissPrefab, transform.position, Quaternion.identity);
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnDestroy()
	{
		// Destroying the owner also removes the effect object.
		Destroy(nearMiss);
	}

	void LateUpdate()
	{
		// LateUpdate follows position after this frame's movement.
		nearMiss.transform.position = transform.position;
	}
}

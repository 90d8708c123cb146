/*
 * A component whose Start and Update methods do nothing.
 */
using UnityEngine;

public class DustParticles : MonoBehaviour
{
	void Start ()
	{
	}
	
	void Update ()
	{
		
	}
}

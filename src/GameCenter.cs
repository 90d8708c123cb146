using UnityEngine;

#if UNITY_IOS
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.SocialPlatforms;
#endif

public class GameCenter : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
	
	}

#if UNITY_IOS
    private void ProcessAuthentication(bool success)
    {
		if (success)
		{
			Debug.Log("Game Center Authenticated");
		}
		else
		{
		    Debug.Log("Game Center Failed to authenticate");
		}
    }
    #endif
}

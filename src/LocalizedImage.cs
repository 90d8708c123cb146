/*
 * On Start, replaces the Image sprite with the current language's sprite for key, if one exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedImage : MonoBehaviour 
{
	public string key;
	
	void Start ()
	{
		Sprite newSprite = LocalizationManager.instance.GetLocalizedSprite(key);
		if(newSprite)
			this.GetComponent<Image>().sprite = newSprite;
	}
	
	void Update ()
	{

	}
}

/*
 * On Start, gives the attached Text the current language's font and, for a non-empty key, its
 * localized string.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour 
{
	public string key;
	
	void Start ()
	{
		Text txt = GetComponent<Text>();
		
		txt.font = LocalizationManager.instance.GetCurrentFont();
		
		if(key != string.Empty && txt != null)
			txt.text = LocalizationManager.instance.GetLocalizedValue(key);
	}
}

/*
 * Same as the Text version, but for the first TextMesh on this object or its children.
 */
using UnityEngine;

public class LocalizedTextMesh : MonoBehaviour 
{
	public string key;
	
	void Start ()
	{
		TextMesh text = GetComponentInChildren<TextMesh>();

		text.font = LocalizationManager.instance.GetCurrentFont();
		
		if(key != string.Empty && text != null)
			text.text = LocalizationManager.instance.GetLocalizedValue(key);
	}
}

/*
 * On Start, sets the first TextMeshPro on this object or its children to the current TMP font and
 * key's localized string.
 */
using UnityEngine;

using TMPro;

public class LocalizedTextMeshPro : MonoBehaviour {
	public string key;
	
	void Start ()
	{
		TextMeshPro text = GetComponentInChildren<TextMeshPro>();

		text.font = LocalizationManager.instance.GetCurrentFontTMP();
		
		if(key != string.Empty && text != null)
			text.text = LocalizationManager.instance.GetLocalizedValue(key);
	}
	
	
}

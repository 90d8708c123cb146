/*
 * Keeps one persistent manager that picks a language code from the device's system language and
 * loads that language's key/value strings from a JSON text resource into a dictionary. It also
 * loads fonts to match. Localized components read strings, fonts and sprites through the static
 * instance in their Start, so the manager's Awake must run first. Every load saves the code under
 * the "lang" player preference and marks the manager ready.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using TMPro;

[System.Serializable]
public class LocalizationData
{
	/// <summary>
	/// Filled by JsonUtility from JSON shaped like {"items":[{"key":"...","value":"..."}]}, so the
	/// field names must match.
	/// </summary>
	public LocalizationItem[] items;
}	
	[System.Serializable]
	public class LocalizationItem
	{
		public string key;
		public string value;
	}

public class LocalizationManager : MonoBehaviour
{
	public static LocalizationManager instance;
	private bool isReady = false;
	private Dictionary <string, string> localizedText = new Dictionary<string, string>();
	private string missingTextString = "Localized text not found";
	/// <summary>
	/// Stays "NA" until a load runs; it is also part of sprite resource paths and of the
	/// missing-text message.
	/// </summary>
	private string currentLanguage = "NA";
	private Font currentFont;
	private TMP_FontAsset tmpFont; 
	
	public string GetCurrentLanguage()
	{
		return currentLanguage;
	}
	
	void Awake()
	{		
		// The first manager becomes the instance and loads its language; any later copy destroys
		// its own object.
		if (instance == null)
		{
			instance = this;
			Setup();
		}
			
		else if(instance != this)
		{
			Destroy(gameObject);
		}
		
		DontDestroyOnLoad(gameObject);
	}
	
	void Setup()
	{
		
		
		// System languages not listed here fall back to English.
		if (Application.systemLanguage == SystemLanguage.English)
		{
			instance.LoadLocalizedText("en");
		}
		else if (Application.systemLanguage == SystemLanguage.French)
		{
			instance.LoadLocalizedText("fr");
		}
		else if (Application.systemLanguage == SystemLanguage.Italian)
		{
			instance.LoadLocalizedText("it");
		}
		else if (Application.systemLanguage == SystemLanguage.Portuguese)
		{
			instance.LoadLocalizedText("por");
		}
		else if (Application.systemLanguage == SystemLanguage.Spanish)
		{
			instance.LoadLocalizedText("es");
		}
		else if (Application.systemLanguage == SystemLanguage.Russian)
		{
			instance.LoadLocalizedText("ru");
		}
		else if (Application.systemLanguage == SystemLanguage.ChineseSimplified)
		{
			instance.LoadLocalizedText("ch-s");
		}
		else if (Application.systemLanguage == SystemLanguage.ChineseTraditional)
		{
			instance.LoadLocalizedText("ch-t");
		}
		else if (Application.systemLanguage == SystemLanguage.German)
		{
			instance.LoadLocalizedText("de");
		}
		else if (Application.systemLanguage == SystemLanguage.Japanese)
		{
			instance.LoadLocalizedText("jap");
		}
		else
		{
			instance.LoadLocalizedText("en");
		}
		
	}
	
	public string GetSavedLang()
	{
		// Returns "NA" when no language has been saved yet, matching the initial currentLanguage.
		return PlayerPrefs.GetString("lang", "NA");
	} 
	
	/// <summary>
	/// Maps a language code to a resource name under Translations, e.g. "ch-s" gives
	/// "localizedText_chs"; unknown codes give the English file.
	/// </summary>
	private string GetFilePath(string langCode)
	{
		if (langCode == "en")
			return "localizedText_en";
		if (langCode == "de")
			return "localizedText_de";
		if (langCode == "fr")
			return "localizedText_fr";
		if (langCode == "it")
			return "localizedText_it";
		if (langCode == "es")
			return "localizedText_es";
		if (langCode == "ru")
			return "localizedText_ru";
		if (langCode == "por")
			return "localizedText_por";
		if (langCode == "ch-s")
			return "localizedText_chs";
		if (langCode == "ch-t")
			return "localizedText_cht";
		if (langCode == "jap")
			return "localizedText_jap";
		else 
			return "localizedText_en";		
	}
	
	public void LoadLocalizedText (string langCode)
	{
		LoadLocalizedText(langCode, "Translations/"+ GetFilePath(langCode));
	}
	
	/// <summary>
	/// Reads currentLanguage, so it must run after that field is set; e.g. "ch-t" gives
	/// "NotoSansCJKtc-Regular", and any unlisted code gives "NotoSans-Medium".
	/// </summary>
	public string GetFontName()
	{
		if (currentLanguage == "en")
			return "FredokaOne-Regular";
		if (currentLanguage == "de")
			return "NotoSans-Medium";
		if (currentLanguage == "fr")
			return "NotoSans-Medium";
		if (currentLanguage == "it")
			return "NotoSans-Medium";
		if (currentLanguage == "es")
			return "NotoSans-Medium";
		if (currentLanguage == "ru")
			return "NotoSans-Medium";
		if (currentLanguage == "por")
			return "NotoSans-Medium";
		if (currentLanguage == "ch-t")
			return "NotoSansCJKtc-Regular";
		if (currentLanguage == "ch-s")
			return "NotoSansCJKsc-Regular";
		if (currentLanguage == "jap")
			return "NotoSansCJKjp-Regular";
		
		else return "NotoSans-Medium";
	}

	public Font GetCurrentFont()
	{
		return this.currentFont;
	}
	
	public TMP_FontAsset GetCurrentFontTMP()
	{
		return this.tmpFont;
	}

	public void LoadLocalizedText (string langCode, string fileName)
	{
		// A fresh dictionary drops the previous language's keys. The language is recorded before
		// loading, so the fonts, saved preference and ready flag below are set even when the file
		// is missing. Add throws on a repeated key.
		localizedText = new Dictionary<string, string>();
		this.currentLanguage = langCode;	
		
		TextAsset file = Resources.Load(fileName) as TextAsset;
		
		if (file != null)
		{
			LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(file.text);

			for (int i = 0; i < loadedData.items.Length; i++)
			{
				localizedText.Add(loadedData.items[i].key, loadedData.items[i].value);
			}
			
			Debug.Log("Data loaded, dictionary contains: " + localizedText.Count + " entries");
		}
		else
		{
			Debug.LogError("Cannot find file!");
		}	
		
		this.currentFont = Resources.Load<Font>("Fonts/" + this.GetFontName());
		// The TextMeshPro asset is looked up as the font name plus " SDF", e.g.
		// "Fonts/NotoSans-Medium SDF"; either load yields null if absent.
		this.tmpFont = Resources.Load<TMP_FontAsset>("Fonts/" + this.GetFontName() + " SDF");
		
		PlayerPrefs.SetString("lang", langCode);
		PlayerPrefs.Save();
		
		isReady = true;
	}
	
	public bool HasLocalizedValue (string key)
	{
		return localizedText.ContainsKey(key);
	}
	
	public string GetLocalizedValue(string key)
	{
		// A missing key returns the placeholder with the language, e.g. "Localized text not found
		// - fr".
		string result = missingTextString + " - " + this.currentLanguage;
		if (localizedText.ContainsKey(key)) {
			result = localizedText[key];
		}
		
		return result;
	}
	
	public Sprite GetLocalizedSprite(string key)
	{
		// Loads from a folder named after the language code, e.g. "fr/" + key; null when none
		// exists.
		return Resources.Load<Sprite>(this.currentLanguage+"/"+key);
	}
	
	public string GetLocalizedValueReplace(string key, string replaceKey, string replaceValue)
	{
		string result = GetLocalizedValue(key);
		// Replaces every occurrence of replaceKey, including inside the placeholder for a missing
		// key.
		return result.Replace(replaceKey, replaceValue);
	}
	
	public bool GetIsReady()
	{
		return isReady;
	}
}

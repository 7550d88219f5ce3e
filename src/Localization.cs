/*
 * A single instance kept across scenes loads one language's label XML on Awake and answers label
 * lookups. The language comes from PlayerPrefs, and "french" is stored there when no key exists
 * yet. The labels are held in a static field.
 */
using System.Collections.Generic;
using UnityEngine;

public class Localization : MonoBehaviour
{
	public static Localization			Instance
	{
		get
		{
			return instance;
		}
	}

	public bool		IsReady
	{
		get
		{
			return isReady;
		}
	}

	private bool						isReady;
	private static Localization			instance;
	private static XMLStructure.Labels	currentLanguage;

	public	XMLStructure.Labels	GetLabels()
	{
		return currentLanguage;
	}

	/// <summary>
	/// Gives the label text, the name itself when no label matches, or an empty string when no
	/// language is loaded.
	/// </summary>
	public string	GetLabel(string name)
	{
		if (currentLanguage == null) {
			return string.Empty;
		}
		string temp = string.Empty;
		var label = currentLanguage.listOfLabel.Find(x => x.name == name);
		if (label != null)
		{
			temp = label.text;
		}
		else
		{
			temp = name;
		}
		return temp;
	}

	/// <summary>
	/// Gives null when no language is loaded and an empty list when no label matches, with texts in
	/// XML list order.
	/// </summary>
	public	List<string>	GetAllLabelsWithPrefix(string labelPrefix)
	{
		if (currentLanguage == null){
			return null;
		}
		
		List<string> temp	= new List<string>();

		var labels = currentLanguage.listOfLabel.FindAll(x => x.name.StartsWith(labelPrefix));
		
		if (labels.Count != 0)
		{
			foreach (var item in labels)
			{
				temp.Add(item.text);
			}
		}

		return temp;
	}

	void Awake ()
	{
	    // Later copies destroy themselves before loading anything, so only the first instance
	    // reads the XML.
	    if (instance == null)  {
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
	    else {
	        Destroy(gameObject, 0);
	        return;
	    }

		string language;
		if (PlayerPrefs.HasKey("language"))
		{
			language = PlayerPrefs.GetString("language");
		}
		else
		{
			language = "french";
			PlayerPrefs.SetString("language", language);
		}	
		string path = string.Format("Base/XML/Loca/{0}", language);
		XMLStructure.Labels temp = XMLManager.OpenXml<XMLStructure.Labels>(path);
		// When loading fails, IsReady stays false and GetLabel gives empty strings.
		if (temp == null)
		{
			return;
		}
		else
		{
			currentLanguage = temp;
			isReady = true;
		}
	}
}

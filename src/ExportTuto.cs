/*
 * Round-trips the city tutorial data through XMLManager. Import reads the TutorielCity file under
 * Assets/Resources/City Builder/XML into tuto, and Export saves it back under that name.
 */
using UnityEngine;
using System.Linq.Expressions;
using System.IO;

using System.Xml.Serialization;

using UnityEngine.SceneManagement;
using static XMLStructure;

public class ExportTuto : MonoBehaviour 
{
	public TutoCityData tuto;
	public void Import()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		dir = Path.Combine(dir,"TutorielCity");
		tuto = XMLManager.OpenXml<TutoCityData>(dir);
	}

	public void Export()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		XMLManager.SaveXml(dir, "TutorielCity", tuto);
	}
}

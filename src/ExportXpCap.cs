/*
 * Round-trips the XP cap table through XMLManager. Import reads the XpCap file under
 * Assets/Resources/City Builder/XML into xpCap, and Export saves it back under that name.
 */
using UnityEngine;
using System.Linq.Expressions;
using System.IO;

using System.Xml.Serialization;

using UnityEngine.SceneManagement;
using static XMLStructure;

public class ExportXpCap : MonoBehaviour 
{
	public XpCap xpCap;
	public void Import()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		dir = Path.Combine(dir,"XpCap");
		xpCap = XMLManager.OpenXml<XpCap>(dir);
	}

	public void Export()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		XMLManager.SaveXml(dir, "XpCap", xpCap);
	}
}

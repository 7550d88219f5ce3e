/*
 * Round-trips the competence XP cap data through XMLManager. Import reads the XpCapCompetence file
 * under Assets/Resources/City Builder/XML, and Export saves the field back under that name.
 */
using UnityEngine;
using System.Linq.Expressions;
using System.IO;

using System.Xml.Serialization;

using UnityEngine.SceneManagement;
using static XMLStructure;

public class ExportXpCapCompetence : MonoBehaviour 
{
	public XpCapCompetence xpCap;
	public void Import()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		dir = Path.Combine(dir,"XpCapCompetence");
		xpCap = XMLManager.OpenXml<XpCapCompetence>(dir);
	}

	public void Export()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		XMLManager.SaveXml(dir, "XpCapCompetence", xpCap);
	}
}

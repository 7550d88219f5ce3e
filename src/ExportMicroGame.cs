/*
 * Round-trips the micro-game settings through XMLManager. Import reads the MicroGame file under
 * Assets/Resources/City Builder/XML into the public field, and Export writes that field back under
 * the same name.
 */
using UnityEngine;
using System.Linq.Expressions;
using System.IO;

using System.Xml.Serialization;

using UnityEngine.SceneManagement;
using static XMLStructure;

public class ExportMicroGame : MonoBehaviour 
{
	public MicroGame MicroGame;
	public void Import()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		dir = Path.Combine(dir,"MicroGame");
		MicroGame = XMLManager.OpenXml<MicroGame>(dir);
	}

	public void Export()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		XMLManager.SaveXml(dir, "MicroGame", MicroGame);
	}
}

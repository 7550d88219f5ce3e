/*
 * Round-trips the obstacle definitions through XMLManager. Import reads the Obstacle file under
 * Assets/Resources/City Builder/XML into the public field, and Export writes the field back under
 * the same name.
 */
using UnityEngine;
using System.Linq.Expressions;
using System.IO;

using System.Xml.Serialization;

using UnityEngine.SceneManagement;
using static XMLStructure;

public class ExportObstacle : MonoBehaviour 
{
	public ElementsCity Obstacle;
	public void Import()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		dir = Path.Combine(dir,"Obstacle");
		Obstacle = XMLManager.OpenXml<ElementsCity>(dir);
	}

	public void Export()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		XMLManager.SaveXml(dir, "Obstacle", Obstacle);
	}
}

/*
 * Round-trips the city-builder task list through XMLManager. Import reads the task file under
 * Assets/Resources/City Builder/XML into Task, and Export saves Task back under the same name.
 */
using UnityEngine;
using System.Linq.Expressions;
using System.IO;

using System.Xml.Serialization;

using UnityEngine.SceneManagement;
using static XMLStructure;

public class ExportTask : MonoBehaviour 
{
	public CityBuilderTasks Task;
	public void Import()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		dir = Path.Combine(dir,"task");
		Task = XMLManager.OpenXml<CityBuilderTasks>(dir);
	}

	public void Export()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		XMLManager.SaveXml(dir, "task", Task);
	}
}

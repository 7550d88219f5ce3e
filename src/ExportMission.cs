using UnityEngine;
using System.Linq.Expressions;
using System.IO;

using System.Xml.Serialization;

using UnityEngine.SceneManagement;
using static XMLStructure;

/// <summary>
/// Loads and saves the Mission XML, even though the field is named Task.
/// </summary>
public class ExportMission : MonoBehaviour 
{
	public CityBuilderMission Task;
	public void Import()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		dir = Path.Combine(dir,"mission");
		// Import path and Export name must stay the same string, "mission", or the round trip
		// breaks.
		Task = XMLManager.OpenXml<CityBuilderMission>(dir);
	}

	public void Export()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		XMLManager.SaveXml(dir, "mission", Task);
	}
}

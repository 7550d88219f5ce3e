using System.IO;
using UnityEngine;

/// <summary>
/// Runs in edit mode so ticking import or export in the inspector reads or writes the daily quest
/// XML; each flag clears itself after one pass.
/// </summary>
[ExecuteInEditMode]
public class MiniGolfDQ : MonoBehaviour
{
	/// <summary>
	/// The dQ.
	/// </summary>
	public XMLStructure.MiniGolfDailyQuest	DQ;

	/// <summary>
	/// The import.
	/// </summary>
	public bool							import;

	/// <summary>
	/// The export.
	/// </summary>
	public bool							export;

	/// <summary>
	/// Update this instance.
	/// </summary>
	public void						Update()
	{
		if (export)
		{
			string path = Path.Combine("Assets", "Resources");
			path = Path.Combine(path, "Mini Golf");
			path = Path.Combine(path, "XML");

			XMLManager.SaveXml(path, "dailyQuest", DQ);
			export = false;
		}
		if (import)
		{
			// Import path has no extension and adds the file name, while export passes the folder
			// and name apart.
			string path = Path.Combine("Assets", "Resources");
			path = Path.Combine(path, "Mini Golf");
			path = Path.Combine(path, "XML");
			path = Path.Combine(path, "dailyQuest");

			DQ = XMLManager.OpenXml<XMLStructure.MiniGolfDailyQuest>(path);
			import = false;
		}
	}
}

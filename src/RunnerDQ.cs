/*
 * Editor-time tool that saves or reloads the runner daily quest data as XML under
 * Assets/Resources/Runner/XML. Ticking a flag in the Inspector runs one pass in Update, which then
 * clears the flag.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using static XMLStructure;
using static XMLStructure.Currencies;

[ExecuteInEditMode]
public class RunnerDQ : MonoBehaviour
{
	public RunnerDailyQuest DQ;

	public bool import;
	public bool export;

	public void Update()
	{
		if (this.export)
		{
			string path = Path.Combine("Assets", "Resources");
			path = Path.Combine(path, "Runner");
			path = Path.Combine(path, "XML");
			XMLManager.SaveXml<RunnerDailyQuest>(path, "dailyQuest", this.DQ);
			this.export = false;
		}
		if (this.import)
		{
			string path2 = Path.Combine("Assets", "Resources");
			path2 = Path.Combine(path2, "Runner");
			path2 = Path.Combine(path2, "XML");
			// The name is joined without an extension; OpenXml appends ".xml" when it reads from
			// disk.
			path2 = Path.Combine(path2, "dailyQuest");
			this.DQ = XMLManager.OpenXml<RunnerDailyQuest>(path2);
			this.import = false;
		}
	}
}

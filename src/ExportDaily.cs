/*
 * Loads the DailyCity XML from Assets/Resources/City Builder/XML into Daily and saves it back to
 * that folder under the same name. Path.Combine adds the platform's separator between segments.
 */
using UnityEngine;

public class ExportDaily : MonoBehaviour
{
    public XMLStructure.DailyRewardSystem Daily;

    public void Import()
    {
        string path = System.IO.Path.Combine("Assets", "Resources");
        path = System.IO.Path.Combine(path, "City Builder");
        path = System.IO.Path.Combine(path, "XML");
        path = System.IO.Path.Combine(path, "DailyCity");
        Daily = XMLManager.OpenXml<XMLStructure.DailyRewardSystem>(path);
    }

    public void Export()
    {
        string path = System.IO.Path.Combine("Assets", "Resources");
        path = System.IO.Path.Combine(path, "City Builder");
        path = System.IO.Path.Combine(path, "XML");
        XMLManager.SaveXml(path, "DailyCity", Daily);
    }
}

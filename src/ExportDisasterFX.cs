/*
 * Editor helper that loads the DisasterFX XML from Assets/Resources/City Builder/XML into
 * Disasters and saves it back. ExecuteInEditMode lets it run outside Play mode, and Export reuses
 * the name Import reads.
 */
using UnityEngine;
using static XMLStructure;

[ExecuteInEditMode]
public class ExportDisasterFX : MonoBehaviour {

    public DisasterFX Disasters;

    public void Import()
    {
        string path = System.IO.Path.Combine("Assets", "Resources");
        path = System.IO.Path.Combine(path, "City Builder");
        path = System.IO.Path.Combine(path, "XML");
        path = System.IO.Path.Combine(path, "DisasterFX");
        Disasters = XMLManager.OpenXml<DisasterFX>(path);
    }

    public void Export()
    {
        string path = System.IO.Path.Combine("Assets", "Resources");
        path = System.IO.Path.Combine(path, "City Builder");
        path = System.IO.Path.Combine(path, "XML");
        XMLManager.SaveXml(path, "DisasterFX", Disasters);
    }
}

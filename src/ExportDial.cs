/*
 * Editor helper that loads the Dial XML from Assets/Resources/City Builder/XML into dial and
 * writes it back. ExecuteInEditMode lets Import and Export run outside Play mode.
 */
using UnityEngine;
using static XMLStructure;

[ExecuteInEditMode]
public class ExportDial : MonoBehaviour {

    public DialogueEditor dial;

    public void Import()
    {
        string path = System.IO.Path.Combine("Assets", "Resources");
        path = System.IO.Path.Combine(path, "City Builder");
        path = System.IO.Path.Combine(path, "XML");
        path = System.IO.Path.Combine(path, "Dial");
        dial = XMLManager.OpenXml<DialogueEditor>(path);
    }

    public void Export()
    {
        string path = System.IO.Path.Combine("Assets", "Resources");
        path = System.IO.Path.Combine(path, "City Builder");
        path = System.IO.Path.Combine(path, "XML");
        XMLManager.SaveXml(path, "Dial", dial);
	}
}

/*
 * Loads and saves the runner tutorial data as XML under Assets/Resources/Runner/XML. Import reads
 * the Tutoriel path into the public tuto field, and Export writes tuto back under the file name
 * Tutoriel. Exporting without importing first writes whatever tuto currently holds.
 */
using UnityEngine;
using static XMLStructure;
using System.IO;


[ExecuteInEditMode]
public class ExportTutoRunner : MonoBehaviour
{
    public RunnerTutoData tuto;

    public void Import()
    {
        string xmlPath = Path.Combine("Assets", "Resources");
        xmlPath = Path.Combine(xmlPath, "Runner");
        xmlPath = Path.Combine(xmlPath, "XML");
        xmlPath = Path.Combine(xmlPath, "Tutoriel");
        tuto = XMLManager.OpenXml<RunnerTutoData>(xmlPath);
    }

    public void Export()
    {
        string xmlPath = Path.Combine("Assets", "Resources");
        xmlPath = Path.Combine(xmlPath, "Runner");
        xmlPath = Path.Combine(xmlPath, "XML");
        XMLManager.SaveXml<RunnerTutoData>(xmlPath, "Tutoriel", tuto);
    }
}

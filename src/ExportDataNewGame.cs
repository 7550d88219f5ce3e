/*
 * Loads the NewGameData XML from Assets/Resources/City Builder/XML into newGameData and saves it
 * back to that folder under the same name. Import includes the file name in its path, while Export
 * passes it separately.
 */
using UnityEngine;

public class ExportDataNewGame : MonoBehaviour
{
    public XMLStructure.NewGameData newGameData;

    public void Import()
    {
        string path = System.IO.Path.Combine("Assets", "Resources");
        path = System.IO.Path.Combine(path, "City Builder");
        path = System.IO.Path.Combine(path, "XML");
        path = System.IO.Path.Combine(path, "NewGameData");
        newGameData = XMLManager.OpenXml<XMLStructure.NewGameData>(path);
    }

    public void Export()
    {
        string path = System.IO.Path.Combine("Assets", "Resources");
        path = System.IO.Path.Combine(path, "City Builder");
        path = System.IO.Path.Combine(path, "XML");
        XMLManager.SaveXml(path, "NewGameData", newGameData);
    }
}

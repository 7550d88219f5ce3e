/*
 * Editor helper that loads the buildings XML from Assets/Resources/City Builder/XML into Buildings
 * with Import and writes it back with Export. ExecuteInEditMode lets it run outside Play mode.
 */
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using static XMLStructure;

[ExecuteInEditMode]
public class ExportBuildings : MonoBehaviour {

    public CityBuilderBuildingsSettings Buildings;

    public void Import()
    {
        string path = Path.Combine("Assets", "Resources");
        path = Path.Combine(path, "City Builder");
        path = Path.Combine(path, "XML");
        path = Path.Combine(path, "buildings");
        // Import puts the base name inside the path, while Export passes the folder and the same
        // name as separate arguments.
        Buildings = XMLManager.OpenXml<CityBuilderBuildingsSettings>(path);
    }

    public void Export()
    {
        string path = Path.Combine("Assets", "Resources");
        path = Path.Combine(path, "City Builder");
        path = Path.Combine(path, "XML");
        XMLManager.SaveXml(path, "buildings", Buildings);
    }
}

/*
 * Loads and saves the heroes data through XMLManager under Assets/Resources/City Builder/XML.
 * Import passes the folder joined with "Heros" as one path, while Export passes the folder and the
 * name separately, so the two strings must stay in step.
 */
using UnityEngine;
using System.Linq.Expressions;
using System.IO;

using System.Xml.Serialization;

using static XMLStructure;

public class ExportHero : MonoBehaviour
{
    public HerosModel heros;

    public void Import()
    {
        string dir = Path.Combine("Assets", "Resources");
        dir = Path.Combine(dir, "City Builder");
        dir = Path.Combine(dir, "XML");
        dir = Path.Combine(dir, "Heros");
        heros = XMLManager.OpenXml<HerosModel>(dir);
    }

    public void Export()
    {
        string dir = Path.Combine("Assets", "Resources");
        dir = Path.Combine(dir, "City Builder");
        dir = Path.Combine(dir, "XML");
        XMLManager.SaveXml(dir, "Heros", heros);
    }
}

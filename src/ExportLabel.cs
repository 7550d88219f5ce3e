using UnityEngine;
using System.Collections.Generic;

using System.IO;

[ExecuteInEditMode]
public class ExportLabel : MonoBehaviour 
{
    /// <summary>
    /// Base folder used both for saving and for reopening each imported file.
    /// </summary>
    private string s = "Assets/Resources/Base/XML/Loca";

    [System.Serializable]
    public class ListLabel
    {
        public string FileName;
        public XMLStructure.Labels labels;
    }

    public List<ListLabel> Labels;


    public bool import = false;
    public bool export = false;

    /// <summary>
    /// When both flags are ticked, export runs first in the same frame and import then replaces the
    /// list.
    /// </summary>
    public void Update()
    {
        if (export)
        {
            foreach (ListLabel label in Labels)
            {
                XMLManager.SaveXml(s, label.FileName, label.labels);
            }
            export = false;
        }

        if(import)
        {
            // Import discards every unsaved Inspector edit before reading the files.
            Labels.Clear();
            // Searches subfolders too, so there is one list entry per .xml file found.
            string[] folder = Directory.GetFiles("Assets/Resources/Base/XML/Loca/", "*.xml", SearchOption.AllDirectories);

            foreach(string str in folder)
            {
                string[] filename = str.Split('/');
                string tmp = filename[filename.Length-1];

                // Keeps only the bare name. For example, ".../Loca/menu.xml" gives FileName
                // "menu".
                string path = tmp.Replace(".xml", string.Empty);

                ListLabel t = new ListLabel();
                XMLStructure.Labels l  = XMLManager.OpenXml<XMLStructure.Labels>(s + "/" + path);

                t.FileName = path;
                t.labels = l;
                Labels.Add(t);
            }
            import = false;
        }
    }
}

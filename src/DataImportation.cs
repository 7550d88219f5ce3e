using UnityEngine;
using System.IO;

public class DataImportation {

    /// <summary>
    /// Imports the data from report file (data must be a UTF8 string, the file is from EmailManager.cs).
    /// </summary>
    /// <param name="fileName">File name.</param>
    public static void ImportDataFromReportFile(string fileName)
    {
        // A missing file only logs an error and leaves the current profile unchanged.
        if (File.Exists(fileName))
        {
            string loadData = null;

            // UTF8 matches how the report body is read here. The text is ROT13 in the report, and
            // applying ROT13 again restores it.
            using (StreamReader sr = new StreamReader(fileName, System.Text.Encoding.UTF8))
            {
                loadData = sr.ReadToEnd();
            }
            //Load your data here.
            CityBuilderProfileManager.FromStringData(StringFormatingTools.ConvertToRot13(loadData));
        } else
        {
            Debug.LogError("Error: trying to import a file that does not exist " + fileName);
        }
    }
    
}

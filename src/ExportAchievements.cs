using System.Collections;
using System.IO;
using System.Reflection;
using static XMLStructure;
using UnityEngine;

public class ExportAchievements : MonoBehaviour
{
    public Achievements achievements;

    public void Import()
    {
        // Builds Assets/Resources/City Builder/XML/achievements with the platform's separators.
        // OpenXml receives the name without an extension.
        string path = Path.Combine("Assets", "Resources");
        path = Path.Combine(path, "City Builder");
        path = Path.Combine(path, "XML");
        path = Path.Combine(path, "achievements");
        achievements = XMLManager.OpenXml<Achievements>(path);
    }

    /// <summary>
    /// Writes to the same folder Import reads from, under the same file name, so a round trip stays
    /// on one file.
    /// </summary>
    public void Export()
    {
        string path = Path.Combine("Assets", "Resources");
        path = Path.Combine(path, "City Builder");
        path = Path.Combine(path, "XML");
        XMLManager.SaveXml(path, "achievements", achievements);
    }

    /// <summary>
    /// Gets a list of constants defined on a class (since C# doesn't have a way to do this through reflection).
    /// </summary>
    /// <param name="type">The full name of the type that you want a list of constants for.</param>
    /// <returns>A list of constants for the type specified.</returns>
    public FieldInfo[] GetConstants(System.Type type)
    {
        // Collects public static fields, including inherited ones, that are const. Readonly fields
        // are left out.
        ArrayList constants = new ArrayList();

        FieldInfo[] fieldInfos = type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);

        // Go through the list and only pick out the constants
        foreach (FieldInfo fi in fieldInfos)
            // IsLiteral determines if its value is written at 
            //   compile time and not changeable
            // IsInitOnly determine if the field can be set 
            //   in the body of the constructor
            // for C# a field which is readonly keyword would have both true 
            //   but a const field would have only IsLiteral equal to true
            if (fi.IsLiteral && !fi.IsInitOnly)
                constants.Add(fi);

        // Return an array of FieldInfos
        return (FieldInfo[])constants.ToArray(typeof(FieldInfo));
    }
}

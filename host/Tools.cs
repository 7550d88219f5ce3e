using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// What the editor does for an Export* tool: in the project folder (the one holding
/// Assets/Resources, CAMPING_RESOURCES when set), puts the component on an object and presses its
/// buttons in order, Import() / Export() or the import / export flags its Update reads.
/// Usage: host tool ExportBuildings import export
/// </summary>
public static class Tools
{
    public static int Run(string[] args)
    {
        Type type = args.Length > 2 ? typeof(XMLManager).Assembly.GetType(args[1]) : null;
        if (type == null || !typeof(MonoBehaviour).IsAssignableFrom(type))
        {
            Console.Error.WriteLine("usage: host tool <Export* component> import|export ...");
            return 2;
        }
        string resources = Environment.GetEnvironmentVariable("CAMPING_RESOURCES");
        if (!string.IsNullOrEmpty(resources))
            Directory.SetCurrentDirectory(Path.Combine(resources, "..", ".."));
        MonoBehaviour tool = new GameObject(type.Name, type).GetComponent<MonoBehaviour>();
        foreach (string button in args.Skip(2))
        {
            FieldInfo flag = type.GetField(button);
            if (flag != null && flag.FieldType == typeof(bool))
            {
                flag.SetValue(tool, true);
                Engine.Frame();
            }
            else
                type.GetMethod(char.ToUpper(button[0]) + button.Substring(1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(tool, null);
        }
        Engine.Quit();
        return 0;
    }
}

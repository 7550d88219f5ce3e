/*
 * Edit-mode tool for the sound-volume tweaks kept in the sdTweak XML under Assets/Resources/City
 * Builder/XML. Export turns each Inspector row into an entry holding the clip's asset name and
 * volume, then saves. Import reloads the tweak data and gathers the project's .mp3 paths under
 * Assets/Sounds.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.IO;

using System.Xml.Serialization;

using static XMLStructure;

[ExecuteInEditMode]
public class ExportSDTweak : MonoBehaviour
{
    [System.Serializable]
    public class SoundTweak
    {
        public AudioClip source;
        public float volume;
    }

    /// <summary>
    /// Private and set only by Import, so Import must run before Export in the same session.
    /// </summary>
    SDTweak tweak;

    public List<SoundTweak> lSoundTweak = new List<SoundTweak>();


    public void Export()
    {
        // Entries are added to whatever SDTweaks already holds, so each run of Export appends
        // another copy of every row.
        foreach(SoundTweak st in lSoundTweak)
        {
            SDTweak.SoundTweak t = new SDTweak.SoundTweak();
            // Only the clip's name is saved, and each row needs a clip assigned.
            t.source = st.source.name;
            t.volume = st.volume;

            tweak.SDTweaks.Add(t);
        }

        string dir = Path.Combine("Assets", "Resources");
        dir = Path.Combine(dir, "City Builder");
        dir = Path.Combine(dir, "XML");
        XMLManager.SaveXml(dir, "sdTweak", tweak);
        Debug.Log("EXPORT done");
    }

    public void Import()
    {
        string dir = Path.Combine("Assets", "Resources");
        dir = Path.Combine(dir, "City Builder");
        dir = Path.Combine(dir, "XML");
        dir = Path.Combine(dir, "sdTweak");
        tweak = XMLManager.OpenXml<SDTweak>(dir);

        string[] array = Directory.GetFiles("Assets/Sounds", "*.mp3", SearchOption.AllDirectories);

        for (int i = 0; i < array.Length; i++)
        {
            // Separators become '/' so the paths can be compared with the stored source names.
            array[i] = array[i].Replace("\\", "/");
        }

        foreach (SDTweak.SoundTweak st in tweak.SDTweaks)
        {
            SoundTweak t = new SoundTweak();

            for (int j = 0; j < array.Length; j++)
            {
                if (array[j].Contains(st.source))
                {
                    break;
                }
            }
        }
        Debug.Log("IMPORT done");
    }
}

/*
 * Plays sound clips through one AudioSource. A clip is picked from ListOfSound by index, exact
 * name or partial name, and is then played through the Play(bool) overload. That overload sets the
 * volume from a per-clip tweak table, which is loaded from XML when the component is enabled, or
 * resets it to 1 when the clip has no entry. Application pause and resume are passed on to the
 * source.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static XMLStructure;

[RequireComponent(typeof(AudioSource))]
public class AudioManager : MonoBehaviour
{
	public AudioSource ASource;
	public List<AudioClip> ListOfSound = new List<AudioClip>();
    private SDTweak sdTweaks;

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            Pause();
        }
        else
        {
            Resume();
        }
    }

    void OnEnable()
    {
        string path = "City Builder/XML/sdTweak";
        sdTweaks = XMLManager.OpenXml<SDTweak>(path);

        // If loading yields nothing, an empty tweak list is used, so Play's Find never runs on a
        // null list and every clip plays at volume 1.
        if (sdTweaks == null)
        {
            sdTweaks = new SDTweak();
            sdTweaks.SDTweaks = new System.Collections.Generic.List<SDTweak.SoundTweak>();
        }
    }

    public void Play(bool forcePlay = true)
    {
        // Nothing plays when no clip is assigned or the source's current volume is 0.
        if (ASource.clip != null && ASource.volume > 0)
        {
            // With forcePlay false, only a clip that is already playing is restarted.
            if (forcePlay || ASource.isPlaying)
            {
                // Tweaks match the clip name exactly, and the first matching entry in the list
                // wins.
                var tweak = sdTweaks.SDTweaks.Find(x => x.source == ASource.clip.name);

                if (tweak != null)
                {
                    ASource.volume = tweak.volume;
                }
                else
                {
                    ASource.volume = 1f;
                }

                ASource.Play();
            }
        }
    }

	public void Play(int idxListOfSound)
	{
		// idxListOfSound must lie within ListOfSound, otherwise the list indexer throws
		// ArgumentOutOfRangeException.
		if(ASource.clip != ListOfSound[idxListOfSound])
			ASource.clip = ListOfSound[idxListOfSound];

		Play();
	}
    
    //Ecouter un son dans ListOfSound a partir du nom de clip
    public void Play(string nameSound)
    {
        // Null entries are skipped. An unknown name plays nothing and leaves the current clip in
        // place.
        AudioClip clip = ListOfSound.Find(x => x != null && x.name == nameSound);

        if (clip != null)
        {
            if (ASource.clip != clip)
                ASource.clip = clip;

            Play();
        }
    }

    //Ecouter un son dans ListOfSound a partir du nom de clip
    public void Play(string nameSound, bool isPartialName)
    {
        if (!isPartialName)
        {
            Play(nameSound);
        }
        else
        {
            // The first clip in list order whose name contains nameSound wins, so "click" picks
            // "button_click" if that entry comes before "click".
            AudioClip clip = ListOfSound.Find(x => x != null && x.name.Contains(nameSound));

            if (clip != null)
            {
                if (ASource.clip != clip)
                    ASource.clip = clip;

                Play();
            }
        }
    }

	public void Stop()
	{
		ASource.Stop();
	}

	public void Pause()
	{
		ASource.Pause();
	}
	
	public void Resume()
	{
		ASource.UnPause();
	}
}

/*
 * Handles the win screen buttons. At level 8, Click returns to track selection, plays the unlock
 * animation for the next world's entry and removes the current run. At any other level, Click
 * resumes the music and loads the next level. ClickHome only hides the next world's entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class RunnerNextTrack : MonoBehaviour
{
    public PlayerManager PM;
    public GameObject WinScreen;
    public List<GameObject> ShowTrackSelection;
    public List<Animator> AnimToPlay;
    
    public void ClickHome()
    {
        if (PM.level == 8)
        {
            if ((PM.world + 1) < AnimToPlay.Count)
            {
                AnimToPlay[PM.world + 1].gameObject.SetActive(false);
            }
        }
    }
    
    public void Click()
    {
        if (PM.level == 8)
        {
            RunnerProfileManager.musicManager.Play("menu", true);
            foreach (GameObject go in ShowTrackSelection)
            {
                go.SetActive(true);
            }

            // The animation and sound play only if PM.world + 1 is a valid index and that entry is
            // still active, for example after ClickHome has not hidden it.
            if (AnimToPlay.Count > 0 && (PM.world + 1) < AnimToPlay.Count && AnimToPlay[PM.world + 1].gameObject.activeSelf)
            {
                AnimToPlay[PM.world + 1].Play("unlock");
                RunnerProfileManager.soundManagerFx.Play("unlocked", true);
            }
            PM.loader.DestroyCurrent();
            transform.parent.parent.gameObject.SetActive(false);
            PM.gameObject.SetActive(false);
        }
        else
		{
			if (RunnerProfileManager.musicManager != null) {
				RunnerProfileManager.musicManager.Resume ();
			}
            PM.loader.NextLevel();
		}
    }
}

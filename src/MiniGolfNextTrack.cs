/*
 * Drives the win screen's continue button. After the last track of a course it returns to track
 * selection and may play the next course's unlock animation. Otherwise it charges energy and loads
 * the following track. It reads and drives the loader held by the MiniGolfManager reference.
 */
using UnityEngine;
using System.Collections.Generic;

public class MiniGolfNextTrack : MonoBehaviour {

    public MiniGolfManager mGM;
    public GameObject WinScreen;
    public List<GameObject> ShowTrackSelection;
    public List<Animator> AnimToPlay;

    public void Click()
    {
        // The track index counts from zero, so this branch runs on the last track of the current
        // course.
        if (mGM.loader.index == LoadMiniGolf.MaxTrackPerCourse - 1)
        {
            mGM.loader.AManager.Play("menu", true);
            foreach (GameObject GO in ShowTrackSelection)
            {
                GO.SetActive(true);
            }

            if (AnimToPlay.Count > 0)
            {
                // AnimToPlay is indexed by course, so the entry after the current course belongs
                // to the next one. It only plays when that object is already active.
                if (mGM.loader.course + 1 < AnimToPlay.Count && AnimToPlay[mGM.loader.course + 1].gameObject.activeSelf)
                {
                    AnimToPlay[mGM.loader.course + 1].Play("unlock");
                    mGM.AManager.Play("unlocked", true);
                }
            }

            WinScreen.SetActive(false);
            mGM.loader.ResetButton();
        }
        else
        {
            // The first course costs 3 energy and later courses cost 4. If the debit fails,
            // nothing happens and the win screen stays open.
            int costEnergy = 0;
            if (mGM.loader.course == 0)
            {
                costEnergy = 3;
            }
            else
            {
                costEnergy = 4;
            }
            if (ProfileManager.DebitCurrency(XMLStructure.Currencies.TypeOfCurrency.Energy, costEnergy))
            {
                mGM.loader.AManager.Resume();
                mGM.AManager.Play("energy", true);
                // The flat track number is index plus course times MaxTrackPerCourse. For example,
                // with a per-course maximum of 9, course 1 index 2 gives 11, so Load(12) opens the
                // track after it.
                int index = mGM.loader.index + (mGM.loader.course * LoadMiniGolf.MaxTrackPerCourse);
                mGM.loader.ResetButton();
                mGM.loader.Load(index + 1);
                WinScreen.SetActive(false);
            }
        }
    }
}

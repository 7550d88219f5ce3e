/*
 * Runs the mini golf tutorial as a state machine over TutorialStep, where each step's number
 * selects a Tutorial in currentTutorial. Setting CurrentStep stops the old step and launches the
 * new one. Most step methods move on after that step's delay through the Delay coroutine. Init
 * resumes from the profile's saved step. Update keeps the tutorial limited to the first tracks of
 * the first course and toggles the in-game tab and power-up objects to match.
 */
using UnityEngine;
using System.Collections;

public class MiniGolfTutorialManager : TutorialManager
{
    public MiniGolfManager mGM;
    public bool IsTutorial { get; set; }

    public GameObject[] PUToHide;

    [System.Serializable]
    public enum TutorialStep
    {
        None = -1,
        CameraPinch, //0
        CameraPan, //1
        BallPlacement, //2
        BallSelection, //3
        PowerPhase, //4
        EndFirstPart, //5
        BallPlacementSecondPart, //6
        PowerUpChoose, //7
        PowerUpMenu, //8
        PowerUpUsing, //9
        Finished, //10
        Ended //11
    };
    
    /// <summary>
    /// None is -1 and has no tutorial object; LaunchStep and StopStep ignore it.
    /// </summary>
    private TutorialStep currentStep = TutorialStep.None;
    /// <summary>
    /// Incremented by StopDelayCoroutine so any Delay started earlier ends without changing the
    /// step.
    /// </summary>
    private int delayGeneration = 0;

    public TutorialStep CurrentStep
    {
        get { return currentStep; }
        set
        {
            // Assigning the current value again does nothing, so a step is never restarted by
            // re-setting it.
            if (currentStep != value)
            {
                StopStep((int)currentStep);
                currentStep = value;
                LaunchStep((int)currentStep);
            }
        }
    }

    void OnEnable()
    {
        Reset();
        Init();
    }

    void Update()
    {
        // The tutorial only runs on course 0, tracks 0 and 1. Anywhere else it is switched off
        // every frame.
        if (mGM.loader.course > 0 || mGM.loader.index > 1)
        {
            IsTutorial = false;
            return;
        }
        if (IsTutorial)
        {
            if (mGM.loader.TabInGame.activeSelf)
                mGM.loader.TabInGame.SetActive(false);
        }
        else
        {
            // Outside the tutorial the tab is shown unless a daily quest whose objective is not
            // none is active.
            if (!mGM.loader.TabInGame.activeSelf)
            {
                if (mGM.mGDM != null)
                {
                    if (mGM.mGDM.currentDailyQuest != null)
                    {
                        if (mGM.mGDM.currentDailyQuest.Obj == XMLStructure.MiniGolfDailyQuest.DailyQuest.TypeOfDaily.none)
                            mGM.loader.TabInGame.SetActive(true);
                        else
                            mGM.loader.TabInGame.SetActive(false);
                    }
                    else
                        mGM.loader.TabInGame.SetActive(true);
                }
                else
                    mGM.loader.TabInGame.SetActive(true);
            }
            // Because of this return, the step checks below run only while IsTutorial is true.
            return;
        }
        
        if (CurrentStep == TutorialStep.None || (CurrentStep == TutorialStep.Ended && !IsTutorial))
            return;
        
        if (CurrentStep == TutorialStep.Ended && IsTutorial)
        {
            IsTutorial = false;
            return;
        }

        // Until the loaded track matches the PowerUpChoose step's track, the power-up objects stay
        // hidden during the steps up to PowerUpChoose. For example, with that step bound to track
        // 1, they are hidden while track 0 is loaded.
        if (CurrentStep <= TutorialStep.PowerUpChoose && ((MiniGolfTutorial)currentTutorial[(int)TutorialStep.PowerUpChoose]).index != mGM.loader.index)
        {
            foreach (GameObject go in PUToHide)
            {
                go.SetActive(false);
            }
            return;
        }

        foreach (GameObject go in PUToHide)
        {
            go.SetActive(true);
        }

        // If the current step belongs to a different track than the loaded one, the tutorial is
        // turned off.
        if (((MiniGolfTutorial)currentTutorial[(int)CurrentStep]).index != mGM.loader.index)
        {
            IsTutorial = false;
            return;
        }
    }

    public override void LaunchStep(int idx)
    {
        // Only steps 0 to 10 are handled, so None and Ended are ignored. A step is launched only
        // when its tutorial's track index matches the loaded track.
        if (idx < 0 || idx > ((int)TutorialStep.Ended - 1))
            return;

        if (((MiniGolfTutorial)currentTutorial[idx]).index == mGM.loader.index)
        {
            base.LaunchStep(idx);
        }
    }

    public override void StopStep(int idx)
    {
        if (idx < 0 || idx > ((int)TutorialStep.Ended - 1))
            return;
        base.StopStep(idx);
    }

    public void PinchDone()
    {
        // Each advancing method waits for the current step's delay before setting the next step.
        // It reads currentTutorial at CurrentStep, so a step other than None must be current.
        StartCoroutine(Delay(currentTutorial[(int)CurrentStep].delay, TutorialStep.CameraPan));
    }
    
    public void PanDone()
    {}

    public void BallPlaced()
    {
        StartCoroutine(Delay(currentTutorial[(int)CurrentStep].delay, TutorialStep.BallSelection));
    }

    public void BallSelected()
    {
        StartCoroutine(Delay(currentTutorial[(int)CurrentStep].delay, TutorialStep.PowerPhase));
    }

    public void PowerPhase()
    {
        StartCoroutine(Delay(currentTutorial[(int)CurrentStep].delay, TutorialStep.EndFirstPart));
    }

    public void EndFirstPart()
    {
        // Advances only when EndFirstPart is the current step.
        if(CurrentStep == TutorialStep.EndFirstPart)
            BallPlacementSecondPart();
    }
    public void BallPlacementSecondPart()
    {
        StartCoroutine(Delay(currentTutorial[(int)CurrentStep].delay, TutorialStep.PowerUpChoose));
    }

    public void PowerUpChoose()
    {
        if (CurrentStep == TutorialStep.PowerUpChoose)
        {
            StartCoroutine(Delay(currentTutorial[(int)CurrentStep].delay, TutorialStep.PowerUpMenu));
        }
    }

    public void PowerUpMenu()
    {
        StartCoroutine(Delay(currentTutorial[(int)CurrentStep].delay, TutorialStep.PowerUpUsing));
    }

    public void PowerUpUsing()
    {
        if(IsTutorial)
            StartCoroutine(Delay(currentTutorial[(int)CurrentStep].delay, TutorialStep.Finished));
    }

    public void Finished()
    {
        CurrentStep = TutorialStep.Ended;
    }

    public void StopDelayCoroutine()
    {
        // Delay is started by its IEnumerator, so the name call does not stop it; the generation
        // counter makes any pending Delay end without changing the step.
        StopCoroutine("Delay");
        delayGeneration++;
    }

    public void Reset()
    {
        CurrentStep = TutorialStep.None;
        // Setting None first stops the running step. Stopping coroutines then cancels pending
        // advances, and every tutorial object is deactivated.
        StopAllCoroutines();
        foreach (Tutorial t in currentTutorial)
        {
            t.gameObject.SetActive(false);
        }
    }

    public void Pause()
    {
        if (CurrentStep == TutorialStep.None || CurrentStep == TutorialStep.Ended)
            return;

        // Hides the parent of the step's Cartridge and its world objects; Resume shows the parent
        // again and replays the animation.
        currentTutorial[(int)CurrentStep].Cartridge.transform.parent.gameObject.SetActive(false);
        currentTutorial[(int)CurrentStep].HideWorldObject();
    }

    public void Resume()
    {
        if (CurrentStep == TutorialStep.None || CurrentStep == TutorialStep.Ended)
            return;

        currentTutorial[(int)CurrentStep].Cartridge.transform.parent.gameObject.SetActive(true);
        currentTutorial[(int)CurrentStep].LaunchAnim();
    }

    public void Restart()
    {
        if (!IsTutorial)
            return;

        Reset();
        Init();
    }

    void Init()
    {
        // In GODMODE the tutorial is skipped entirely and the step stays None.
        if (ProfileManager.GODMODE)
        {
            IsTutorial = false;
            return;
        }

        TutorialStep ts = MiniGolfProfileManager.GetTutorialStep();

        if (ts == TutorialStep.Ended)
        {
            CurrentStep = ts;
            IsTutorial = false;
            return;
        }

        // A saved step before EndFirstPart restarts from CameraPinch, and a later one resumes the
        // second part at PowerUpChoose. For example, a saved PowerPhase (4) restarts at
        // CameraPinch, while PowerUpMenu (8) resumes at PowerUpChoose.
        if (ts < TutorialStep.EndFirstPart)
            CurrentStep = TutorialStep.CameraPinch;
        else
            CurrentStep = TutorialStep.PowerUpChoose;
        IsTutorial = (CurrentStep != TutorialStep.Ended);
    }

    IEnumerator Delay(float t, TutorialStep tS)
    {
        // Captures the generation at start. If StopDelayCoroutine incremented it during the wait,
        // the coroutine exits without changing the step.
        int generation = delayGeneration;
        yield return new WaitForSeconds(t);
        if (generation != delayGeneration)
            yield break;
        CurrentStep = tS;
        yield break;
    }
}

/*
 * Runs the petanque tutorial as a sequence of TutorialStep values. Each UI callback waits for the
 * current step's delay and then moves to the next step, and setting CurrentStep stops the old
 * step's object and launches the new one. On enable it resumes from the step saved in
 * PetanqueProfileManager. Finishing records Ended there, re-enables the gated buttons and shows
 * the score panel.
 */
using System;
using System.Collections;
using UnityEngine;

public class PetanqueTutorialManager : TutorialManager {

    public PetanqueManager PM;

    [Serializable]
    public enum TutorialStep
    {
        None            = -1,
        Initialisation  = 0,
        SelectJack      = 1,
        SetPower        = 2,
        EndJackPart     = 3,
        SelectTypeShot  = 4,
        DescribeShot    = 5,
        Goal            = 6,
        EndSecondPart   = 7,
        Ended           = 8
    }

    TutorialStep currentStep = TutorialStep.None;

    public bool IsTutorial { get; set;}

    /// <summary>
    /// Assigning the same value does nothing, so a step is never relaunched this way.
    /// </summary>
    public TutorialStep CurrentStep
    {
        get
        {
            return currentStep;
        }
        set
        {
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

    public void InitDone()
	{
		// The delay is read from the current step, and the step changes when the coroutine ends
		// unless Reset cancels it first.
		StartCoroutine (Delay (currentTutorial [(int)CurrentStep].delay, TutorialStep.SelectJack));
    }

	public void JackSelected()
	{
		StartCoroutine (Delay (currentTutorial [(int)CurrentStep].delay, TutorialStep.SetPower));
	}

	public void PowerSetted()
	{
		StartCoroutine (Delay (currentTutorial [(int)CurrentStep].delay, TutorialStep.EndJackPart));
	}


	public void EndJackPart()
	{
	}

	public void TypeShotSelected(int id)
	{
		CurrentStep = TutorialStep.DescribeShot;
		// id picks the label: id 0 gives "petanque_tuto_step_6" and id 2 gives
		// "petanque_tuto_step_8".
		currentTutorial[(int)CurrentStep].ChangeLabel(string.Format("petanque_tuto_step_{0}", 6 + id));
	}

	public void ShotDescribed()
	{
		StartCoroutine (Delay (currentTutorial [(int)CurrentStep].delay, TutorialStep.Goal));
	}

	public void GoalDescribed()
	{
        StartCoroutine(Delay(currentTutorial[(int)CurrentStep].delay, TutorialStep.EndSecondPart));
	}

	public void EndSecondPart()
	{
        // Ended is applied and saved before CurrentStep changes. Setting Ended then stops step 7
        // and launches nothing.
        PetanqueProfileManager.ActivateButtonTutoEnded(TutorialStep.Ended);
        PetanqueProfileManager.UpdatePetanqueProfile(TutorialStep.Ended);
        PM.ScoreText.transform.parent.gameObject.SetActive(true);
        CurrentStep = TutorialStep.Ended;
		IsTutorial = false;
	}
	//************************PUBLIC METHODS*********************************

	public void Reset()
	{
        // Setting None first stops the running step. StopAllCoroutines cancels any pending Delay
        // that would otherwise move the step on after the reset.
        CurrentStep = TutorialStep.None;
        StopAllCoroutines();

        foreach (var tutorial in currentTutorial)
        {
            tutorial.gameObject.SetActive(false);
        }
        PM.ScoreText.transform.parent.gameObject.SetActive(false);
	}

	public void Pause() 
	{
        if (CurrentStep == TutorialStep.None || CurrentStep == TutorialStep.Ended)
            return;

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
		Init ();
	}

	public override void LaunchStep(int idx)
    {
        // None and Ended are skipped because they have no entry in currentTutorial.
        if (idx < 0 || idx > 7)
            return;
        base.LaunchStep(idx);
    }

    public override void StopStep(int idx)
    {
        if (idx < 0 || idx > 7)
            return;
        base.StopStep(idx);
    }


    //**************PRIVATE METHODS*************************

    void Init()
    {
        // GODMODE skips the tutorial and leaves CurrentStep at None.
        if (ProfileManager.GODMODE)
        {
            IsTutorial = false;
            return;
        }
        CurrentStep = PetanqueProfileManager.GetTutorialStep();
        IsTutorial = CurrentStep != TutorialStep.Ended;
        PM.ScoreText.transform.parent.gameObject.SetActive(!IsTutorial);
    }

    IEnumerator Delay(float t, TutorialStep tS)
    {
        yield return new WaitForSeconds(t);
        CurrentStep = tS;
    }
}

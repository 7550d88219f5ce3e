/*
 * Moves the runner tutorial for one level forward, based on the player's position and input.
 * setMyLevelTuto picks the level's steps from RunnerProfileManager.RunnerTuto and clears their
 * flags. On each physics step, checkPosition marks steps as displayed once the player's x passes
 * their start, then moves currentStep forward by one or two past their end. actionTuto moves it
 * forward when an input matches a displayed step's exit condition. Up to two steps are tracked at
 * once: currentStep and currentStep + 1.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using static XMLStructure;

public class RunnerTutorialManagerV2 : MonoBehaviour {

    public PlayerManager PM;
    public GameObject tuto;
    public GameObject InfoBot;
    public Text infoLabel;

    /// <summary>
    /// Index of the first of the two tracked steps. setMyLevelTuto resets it to 0, and it can go
    /// past the end of the step list.
    /// </summary>
    int currentStep = 0;

    RunnerTutoData.Level myLevelTuto;

    void FixedUpdate()
    {
        checkPosition();
    }

    public void actionTuto(RunnerTutoData.ExitCondition input)
    {
        if (myLevelTuto == null)
            return;

        // With 5 steps, input is ignored from currentStep 3 onward, so the last two steps are
        // driven only by position.
        if (currentStep + 2 >= myLevelTuto.stepsTuto.Count)
            return;


        // Uppercut and dashDown match both of the branches below, so they clear the current and
        // next step and move forward by two. Jump or dash moves forward by one. The finishCharge
        // inputs move forward by one without touching displayed.
        if (input == myLevelTuto.stepsTuto[currentStep].exitCondition && myLevelTuto.stepsTuto[currentStep].displayed == true)
        {
            if (input == RunnerTutoData.ExitCondition.jump || input == RunnerTutoData.ExitCondition.uppercut || input == RunnerTutoData.ExitCondition.dashDown)
            {
                myLevelTuto.stepsTuto[currentStep].displayed = false;
                // When an uppercut step shares IDTutoBtn with the previous step and that step is
                // still displayed, the previous step is drawn inactive.
                if (myLevelTuto.stepsTuto[currentStep].exitCondition == RunnerTutoData.ExitCondition.uppercut && myLevelTuto.stepsTuto[currentStep - 1].displayed == true
                    && myLevelTuto.stepsTuto[currentStep].IDTutoBtn == myLevelTuto.stepsTuto[currentStep - 1].IDTutoBtn)
                {
                    drawTuto(myLevelTuto.stepsTuto[currentStep - 1], false, currentStep - 1);
                }
                currentStep += 1;
            }
            if (input == RunnerTutoData.ExitCondition.dash || input == RunnerTutoData.ExitCondition.uppercut || input == RunnerTutoData.ExitCondition.dashDown)
            {
                myLevelTuto.stepsTuto[currentStep].displayed = false;
                if (myLevelTuto.stepsTuto[currentStep].exitCondition == RunnerTutoData.ExitCondition.uppercut && myLevelTuto.stepsTuto[currentStep - 1].displayed == true
                    && myLevelTuto.stepsTuto[currentStep].IDTutoBtn == myLevelTuto.stepsTuto[currentStep-1].IDTutoBtn)
                {
                    drawTuto(myLevelTuto.stepsTuto[currentStep-1], false, currentStep-1);
                }
                currentStep += 1;
            }
            if (input == RunnerTutoData.ExitCondition.finishChargeDash)
            {
                currentStep += 1;
            }
            if (input == RunnerTutoData.ExitCondition.finishChargeJump)
            {
                currentStep += 1;
            }

        }

        //desactive lors de plane 
        if (currentStep + 1 < myLevelTuto.stepsTuto.Count
            && input == myLevelTuto.stepsTuto[currentStep + 1].exitCondition && myLevelTuto.stepsTuto[currentStep + 1].displayed == true)
        {
            if (input == RunnerTutoData.ExitCondition.jump || input == RunnerTutoData.ExitCondition.uppercut)
            {
                myLevelTuto.stepsTuto[currentStep + 1].displayed = false;
                desactivePreviousStep();
            }
            if (input == RunnerTutoData.ExitCondition.dash || input == RunnerTutoData.ExitCondition.uppercut)
            {
                myLevelTuto.stepsTuto[currentStep + 1].displayed = false;
                desactivePreviousStep();
            }
            if (input == RunnerTutoData.ExitCondition.finishChargeDash)
            {
            }
            if (input == RunnerTutoData.ExitCondition.finishChargeJump)
            {
            }
        }

    }

    public void setMyLevelTuto(int lvl)
    {
        // If no level matches, myLevelTuto is null and both actionTuto and checkPosition do
        // nothing. The steps belong to the shared static tutorial data, so the reset below lets a
        // level replay its steps.
        myLevelTuto = RunnerProfileManager.RunnerTuto.levels.Find(x => x.level == lvl);
        currentStep = 0;

        if (myLevelTuto != null)
        {
            for (int i = 0; i < myLevelTuto.stepsTuto.Count; i++)
            {

                myLevelTuto.stepsTuto[i].displayed = false;
                myLevelTuto.stepsTuto[i].ok = false;
            }
        }

        if (InfoBot != null && myLevelTuto != null)
        {
            InfoBot.SetActive(myLevelTuto.infoBot);
        }
        if (infoLabel != null && myLevelTuto != null)
        {
            infoLabel.text = Localization.Instance.GetLabel(myLevelTuto.LabelInfo);
        }
    }

    void desactivePreviousStep()
    {
        // Skips both tracked steps when the current one is still displayed and its exit condition
        // is not plane.
        if (myLevelTuto.stepsTuto[currentStep].displayed == true
            && myLevelTuto.stepsTuto[currentStep].exitCondition != RunnerTutoData.ExitCondition.plane)
        {
            currentStep += 2;
        }
    }

    void drawTuto(RunnerTutoData.Step step, bool active, int _currentStep = -1)
    {
        // -1 stands for the current step.
        if (_currentStep == -1)
            _currentStep = currentStep;
        if (step.position == RunnerTutoData.Position.Jump)
        {
        }
        if (step.position == RunnerTutoData.Position.LoadJump)
        {
        }
        if (step.position == RunnerTutoData.Position.Dash)
        {
        }
        if (step.position == RunnerTutoData.Position.LoadDash)
        {
        }
    }

    void checkPosition()
    {
        if (myLevelTuto == null || myLevelTuto.stepsTuto == null)
            return;
        // Needed because advancing by two can move currentStep past the last step.
        if (currentStep >= myLevelTuto.stepsTuto.Count)
            return;

        ///   2 STEP IS DISPLAYED
        /// ///////////////////////////////////////////////       FIRST STEP
        if (myLevelTuto.stepsTuto[currentStep].positionStart <= PM.transform.position.x && myLevelTuto.stepsTuto[currentStep].displayed == false
            && myLevelTuto.stepsTuto[currentStep].ok == false)
        {
            drawTuto(myLevelTuto.stepsTuto[currentStep], true);
            myLevelTuto.stepsTuto[currentStep].displayed = true;
            myLevelTuto.stepsTuto[currentStep].ok = true;
        }
        /// SECOND STEP
        if (currentStep + 1 < myLevelTuto.stepsTuto.Count)
        {
            if (myLevelTuto.stepsTuto[currentStep + 1].positionStart <= PM.transform.position.x && myLevelTuto.stepsTuto[currentStep + 1].displayed == false
            && myLevelTuto.stepsTuto[currentStep + 1].ok == false)
            {
                drawTuto(myLevelTuto.stepsTuto[currentStep + 1], true, currentStep + 1);
                myLevelTuto.stepsTuto[currentStep + 1].displayed = true;
                myLevelTuto.stepsTuto[currentStep + 1].ok = true;
            }
        }

        /// ///////////////////////////////////////////////       FIRST STEP
        if (currentStep >= 1)
        {
            // drawTuto with false leaves the displayed flag unchanged.
            if (myLevelTuto.stepsTuto[currentStep - 1].positionEnd <= PM.transform.position.x && myLevelTuto.stepsTuto[currentStep - 1].displayed == true)
            {
                drawTuto(myLevelTuto.stepsTuto[currentStep - 1], false, currentStep - 1);
            }
        }
        /// SECOND STEP
        bool disableAfter2Step = false;
        // If either tracked step is displayed and its end has been passed, the block below
        // advances.
        if (myLevelTuto.stepsTuto[currentStep].positionEnd <= PM.transform.position.x && myLevelTuto.stepsTuto[currentStep].displayed == true)
        {
            drawTuto(myLevelTuto.stepsTuto[currentStep], false);
            disableAfter2Step = true;
        }

        if (currentStep + 1 < myLevelTuto.stepsTuto.Count)
        {
            if (myLevelTuto.stepsTuto[currentStep + 1].positionEnd <= PM.transform.position.x && myLevelTuto.stepsTuto[currentStep + 1].displayed == true)
            {
                drawTuto(myLevelTuto.stepsTuto[currentStep + 1], false, currentStep + 1);
                disableAfter2Step = true;
            }
        }

        if (disableAfter2Step == true)
        {
            // Advances by two when the current step ends on dashDown or uppercut, and by one
            // otherwise. For example, currentStep 2 with an uppercut step moves to 4.
            if (myLevelTuto.stepsTuto[currentStep].exitCondition == RunnerTutoData.ExitCondition.dashDown || myLevelTuto.stepsTuto[currentStep].exitCondition == RunnerTutoData.ExitCondition.uppercut)
            {
                currentStep += 2;
            }
            else
            {
                currentStep += 1;
            }
        }
    }
}

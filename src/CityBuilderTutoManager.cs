/*
 * Runs a data-driven tutorial whose steps come from CityBuilderProfileManager.CityTuto.stepTuto.
 * Each step can show a dialogue, a cut-out mask, a pointing arrow, a camera focus and a newly
 * revealed HUD element. Update waits for the save, resumes from the saved step index and ends the
 * tutorial once the index passes the last step. NextStep advances only when it is given the
 * targetClick of the step just shown, and after each advance it stores the new index in the save
 * and, when online, sends it to the server. RestorHUD rebuilds which HUD elements are visible for
 * a resumed or skipped tutorial.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class CityBuilderTutoManager : MonoBehaviour
{
    public CityBuilderManager CM;
    public CityBuilderDial dial;
    public RectTransform tutoMask;
    /// <summary>
    /// Index of the next step to show; NextStep moves it up by one, and the same value is written
    /// to the save.
    /// </summary>
    public int currentStep = 0;

    /// <summary>
    /// HUD objects that are hidden when the tutorial starts or resumes and revealed one at a time
    /// by ShowNewHud.
    /// </summary>
    public GameObject SC, HC, XP, Menu, Shop, Smiley, Pop, Mission, Staff, Energy, Stars, btnPub;
    public Scrollbar scrollBarShop;
    public RectTransform arrow2D;

    /// <summary>
    /// start becomes true once a step has been shown, which lets NextStep act and blocks the resume
    /// logic in Update; startTuto turns false when the tutorial ends, so the end handling runs only
    /// once.
    /// </summary>
    public bool start = false, startTuto = true;

    void Update()
    {
        // In normal play this waits for the save to be processed; a FriendsManager only needs a
        // player save to exist.
        if ((!CityBuilderProfileManager.SaveHasBeenProcessed && !(CM is FriendsManager)) || (CM is FriendsManager && CityBuilderProfileManager.playerSave == null))
            return;
        // Ending the tutorial: this fires on the frame the index passes the last step. With an
        // empty step list it fires at once, because the index starts at 0.
        if(currentStep >= CityBuilderProfileManager.CityTuto.stepTuto.Count && startTuto)
        {
            startTuto = false;
            AdjustManager.Instance.RecordGameplayEvent(AdjustManager.MyAdjustEvents.TutorialComplete);
            CM.HardCurrencyButton.SetActive(true);
            CM.SoftCurrencyButton.SetActive(true);
            if (!(CM is FriendsManager))
            {
                // From now on, pressing the fold button on the quest panel shows the Menu again.
                Mission.transform.FindChild("btn_quest").FindChild("btn_fold").GetComponent<Button>().onClick.AddListener(() => { desactiveBtnFold(); });
            }
            return;
        }
        // Resume logic runs once, when the game phase reaches Playing or in friends mode.
        if (!start)
        {
            if (CM.CurrentGamePhase >= CityBuilderManager.GamePhase.Playing || CM is FriendsManager)
            {
                if (startTuto)
                {
                    // The saved value is the count of steps already advanced, which is the index
                    // of the next one.
                    currentStep = CityBuilderProfileManager.playerSave.player.currentStepTuto;
                    // A saved index at or past the step count skips to the else branch, which ends
                    // the tutorial without the completion event above.
                    if (currentStep < CityBuilderProfileManager.CityTuto.stepTuto.Count)
                    {
                        start = true;
                        if (Shop != null)
                        {
                            Shop.SetActive(false);
                        } 
                        // Fresh start: with currentStep 0, NextStep compares against step 0's own
                        // targetClick, so the call always matches, shows step 0 and sets the index
                        // to 1.
                        if (currentStep == 0)
                        {
                            currentStep = CityBuilderProfileManager.playerSave.player.currentStepTuto;
                            NextStep(CityBuilderProfileManager.CityTuto.stepTuto[currentStep].targetClick);

                            // This runs after NextStep, so any HUD element that step 0 revealed is
                            // hidden again.
                            SC.SetActive(false);
                            HC.SetActive(false);
                            XP.SetActive(false);
                            Menu.SetActive(false);
                            Shop.SetActive(false);
                            Smiley.SetActive(false);
                            Pop.SetActive(false);
                            Mission.SetActive(false);
                            Staff.SetActive(false);
                            Energy.SetActive(false);
                            Stars.SetActive(false);
                            btnPub.SetActive(false);
                        }
                        else
                        {
                            // Resumed at step k: the HUD is reset and every element revealed by
                            // steps 0 through k is shown again.
                            if (!(CM is FriendsManager))
                            {
                                SC.SetActive(false);
                                HC.SetActive(false);
                                XP.SetActive(false);
                                Menu.SetActive(false);
                                Shop.SetActive(false);
                                Smiley.SetActive(false);
                                Pop.SetActive(false);
                                Mission.SetActive(false);
                                Staff.SetActive(false);
                                Energy.SetActive(false);
                                Stars.SetActive(false);
                                btnPub.SetActive(false);
                                RestorHUD(currentStep);
                            }
                            // Passing step k-1's targetClick matches the check in NextStep, so
                            // step k is shown again; for example, a saved 4 replays step 4 and
                            // moves on to 5.
                            NextStep(CityBuilderProfileManager.CityTuto.stepTuto[currentStep - 1].targetClick);
                        }
                    }
                    else
                    {
                        // Already finished in an earlier session: Menu and Stars are shown and the
                        // tutorial never starts.
                        startTuto = false;
                        if (!(CM is FriendsManager))
                        {
                            Menu.SetActive(true);
                            Stars.SetActive(true);
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Turns on the mask and its parent together, since the mask stays hidden while its parent is
    /// inactive.
    /// </summary>
    public void activeMask()
    {
        tutoMask.transform.parent.gameObject.SetActive(true);
        tutoMask.gameObject.SetActive(true);
    }
    /// <summary>
    /// Same as the parameterless version, but it can also hide both.
    /// </summary>
    public void activeMask(bool active = true)
    {
        tutoMask.transform.parent.gameObject.SetActive(active);
        tutoMask.gameObject.SetActive(active);
    }


    /// <summary>
    /// checkClick must equal the targetClick of the step shown last, or of step 0 while the index
    /// is 0. For example, at currentStep 3 the click is compared with step 2's target, then step 3
    /// is shown and the index becomes 4. Calls that do not match do nothing, and so do calls made
    /// before start is set or after the last step.
    /// </summary>
    public void NextStep(string checkClick)
    {
        if (start && currentStep < CityBuilderProfileManager.CityTuto.stepTuto.Count)
        {
            if (checkClick == CityBuilderProfileManager.CityTuto.stepTuto[currentStep == 0 ? currentStep : currentStep - 1].targetClick)
            {
                // Also moves CM.Handler.next_step up by one for each accepted step.
                CM.Handler.next_step = CM.Handler.next_step + 1;
                if (CityBuilderProfileManager.CityTuto.stepTuto[currentStep].dialogueStep)
                {
                    if (!CityBuilderProfileManager.CityTuto.stepTuto[currentStep].maskStep)
                    {
                        tutoMask.gameObject.SetActive(false);
                    }
                    dial.SetActive(true);
                    dial.ActiveButton(true);
                    dial.ActiveIcon(false);
                    dial.ActiveCollect(false);
                    dial.ActiveObjectifCounter(false);
                    dial.ActiveReward(false);
                    dial.SetText(CityBuilderProfileManager.CityTuto.stepTuto[currentStep].dial.dialogue, string.Empty, string.Empty);
                    dial.SetDialogueCharacter(CityBuilderProfileManager.CityTuto.stepTuto[currentStep].dial.character);
                    // Only middle, top and bottom are mapped; any other position leaves the
                    // dialogue where it was.
                    if (CityBuilderProfileManager.CityTuto.stepTuto[currentStep].dial.position == XMLStructure.TutoCityData.DialogueInfoTuto.PositionDial.middle)
                    {
                        dial.SetPositionDial(CityBuilderDial.PosDial.mid);
                    }
                    else if (CityBuilderProfileManager.CityTuto.stepTuto[currentStep].dial.position == XMLStructure.TutoCityData.DialogueInfoTuto.PositionDial.top)
                    {
                        dial.SetPositionDial(CityBuilderDial.PosDial.up);
                    }
                    else if (CityBuilderProfileManager.CityTuto.stepTuto[currentStep].dial.position == XMLStructure.TutoCityData.DialogueInfoTuto.PositionDial.bottom)
                    {
                        dial.SetPositionDial(CityBuilderDial.PosDial.down);
                    }
                    dial.ActiveMask(true);
                }
                // A mask step hides the dialogue's own mask and button, and the player moves on by
                // clicking through the tutorial mask instead.
                if (CityBuilderProfileManager.CityTuto.stepTuto[currentStep].maskStep)
                {
                    if (!CityBuilderProfileManager.CityTuto.stepTuto[currentStep].dialogueStep)
                    {
                        dial.SetActive(false);
                    }
                    else
                    {
                        dial.ActiveMask(false);
                        dial.ActiveButton(false);
                    }
                    // The mask is turned on 0.01 s later through Invoke, while its position and
                    // size are set right away below.
                    Invoke("activeMask", 0.01f);
                    tutoMask.anchoredPosition = CityBuilderProfileManager.CityTuto.stepTuto[currentStep].maskInfo.posMask;
                    tutoMask.sizeDelta = CityBuilderProfileManager.CityTuto.stepTuto[currentStep].maskInfo.sizeMask;
                    tutoMask.anchorMax = new Vector2(CityBuilderProfileManager.CityTuto.stepTuto[currentStep].maskInfo.Anchors.x, CityBuilderProfileManager.CityTuto.stepTuto[currentStep].maskInfo.Anchors.y);
                    // With both anchors on one point, sizeDelta becomes the mask's actual size in
                    // pixels and anchoredPosition its offset from that point.
                    tutoMask.anchorMin = tutoMask.anchorMax;
                    dial.ActiveMask(false);
                }
                if (CityBuilderProfileManager.CityTuto.stepTuto[currentStep].arrowStep)
                {
                    TranslationSmooth translationSmooth = arrow2D.GetComponent<TranslationSmooth>();
                    translationSmooth.Stop();
                    // 2D Arrow
                    RectTransform tutoContainer = arrow2D.transform.parent.GetComponent<RectTransform>();
                    dial.activeBtnOk(false);
                    // The arrow is placed from the mask's current values, which are this step's
                    // values only if this is also a mask step; otherwise they are left over from
                    // an earlier step.
                    if (CityBuilderProfileManager.CityTuto.stepTuto[currentStep].positionArrow == XMLStructure.TutoCityData.StepTuto.Position.Left)
                    {
                        tutoContainer.anchoredPosition = tutoMask.anchoredPosition;
                        tutoContainer.anchorMax = tutoMask.anchorMax;
                        tutoContainer.anchorMin = tutoMask.anchorMin;

                        arrow2D.anchoredPosition = tutoMask.anchoredPosition;
                        arrow2D.anchorMax = tutoMask.anchorMax;
                        arrow2D.anchorMin = tutoMask.anchorMin;
                        // The arrow sits 25 px clear of the mask's left edge. With a mask 200 wide
                        // and an arrow 100 wide, x = -(200+100)*0.5 - 25 = -175. It then plays a
                        // 50 px move to the right over 1 s.
                        arrow2D.transform.localPosition = new Vector3(-(tutoMask.sizeDelta.x + arrow2D.sizeDelta.x) * 0.5f - 25, 0, 0);
                        arrow2D.transform.localEulerAngles = new Vector3(0, 0, 90);
                        arrow2D.GetComponent<TranslationSmooth>().Play(new Vector3(50, 0, 0), 1f);
                    }
                    else if (CityBuilderProfileManager.CityTuto.stepTuto[currentStep].positionArrow == XMLStructure.TutoCityData.StepTuto.Position.Right)
                    {
                        tutoContainer.anchoredPosition = tutoMask.anchoredPosition;
                        tutoContainer.anchorMax = tutoMask.anchorMax;
                        tutoContainer.anchorMin = tutoMask.anchorMin;

                        arrow2D.anchoredPosition = tutoMask.anchoredPosition;
                        arrow2D.anchorMax = tutoMask.anchorMax;
                        arrow2D.anchorMin = tutoMask.anchorMin;
                        // Mirror of the left case: for the same sizes x = +175, rotated the other
                        // way and moving 50 px to the left.
                        arrow2D.transform.localPosition = new Vector3((tutoMask.sizeDelta.x + arrow2D.sizeDelta.x) * 0.5f + 25, 0, 0);
                        arrow2D.transform.localEulerAngles = new Vector3(0, 0, -90);
                        arrow2D.GetComponent<TranslationSmooth>().Play(new Vector3(-50, 0, 0), 1f);
                    }
                    arrow2D.gameObject.SetActive(true);
                }
                else
                {
                    arrow2D.gameObject.SetActive(false);
                }
                // A step with neither mask nor dialogue clears both, unless it is a mission step;
                // then only the mask is hidden and the dialogue is left as it was.
                if (!CityBuilderProfileManager.CityTuto.stepTuto[currentStep].maskStep && !CityBuilderProfileManager.CityTuto.stepTuto[currentStep].dialogueStep && !CityBuilderProfileManager.CityTuto.stepTuto[currentStep].StepMission)
                {
                    dial.SetActive(false);
                    tutoMask.gameObject.SetActive(false);
                }
                if (!CityBuilderProfileManager.CityTuto.stepTuto[currentStep].maskStep && !CityBuilderProfileManager.CityTuto.stepTuto[currentStep].dialogueStep && CityBuilderProfileManager.CityTuto.stepTuto[currentStep].StepMission)
                {
                    tutoMask.gameObject.SetActive(false);
                }
                if (CityBuilderProfileManager.CityTuto.stepTuto[currentStep].InterfaceStep)
                {
                    ShowNewHud(CityBuilderProfileManager.CityTuto.stepTuto[currentStep].interfaceElement);
                }

                // Any open building or hero context is closed before the camera moves.
                if (CityBuilderProfileManager.CityTuto.stepTuto[currentStep].focusCamera)
                {
                    object currentRef = CM.Context.GetCurrentRef();
                    if (currentRef != null)
                    {
                        if (currentRef is Building)
                        {
                            ((Building)currentRef).CloseContext();
                        }
                        else if (currentRef is CityBuilderHero)
                        {
                            ((CityBuilderHero)currentRef).CloseContext();
                        }
                    }
                    Vector2 position = CityBuilderProfileManager.CityTuto.stepTuto[currentStep].PosCamera;
                    // The building branch runs only when x differs from -3.5 and y differs from
                    // 9.5; matching either value focuses the first hero instead.
                    if (position.x != -3.5f && position.y != 9.5f)
                    {
                        // Shifts the saved grid point before the lookup, for example (4, 6)
                        // becomes (3.5, 6.5); a building has to exist at that spot, because its
                        // gameObject is read with no null check.
                        position.x -= 0.5f;
                        position.y += 0.5f;
                        CM.CurrentCameraHolder.Focus(CM.Plots[0].GetBuildingAtPos(CM.Plots[0].GetPositionInWorld(position), true, false).gameObject);
                    }
                    else
                    {
                        CM.CurrentCameraHolder.Focus(CM.BuilderHerosManager.Heros[0].gameObject);
                    }
                }
                // The index is advanced, saved and sent only after the step is fully shown, so a
                // resume starts by showing this same step again.
                currentStep++;
                if (CityBuilderProfileManager.playerSave != null)
                {
                    CityBuilderProfileManager.playerSave.player.currentStepTuto = currentStep;
                }
                if (!ProfileManager.offline)
                {
                    NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.TutoStep, currentStep.ToString());
                }
            }
        }
    }
    /// <summary>
    /// The parameter hides the field of the same name. Steps 0 through currentStep inclusive are
    /// replayed, so the value must be below the step count.
    /// </summary>
    public void RestorHUD(int currentStep)
    {
        dial.SetActive(false);
        SC.SetActive(false);
        HC.SetActive(false);
        XP.SetActive(false);
        Menu.SetActive(false);
        Shop.SetActive(false);
        Smiley.SetActive(false);
        Pop.SetActive(false);
        Mission.SetActive(false);
        Staff.SetActive(false);
        Energy.SetActive(false);
        Stars.SetActive(false);
        btnPub.SetActive(false);
        for (int i = 0; i <= currentStep; i++)
        {
            if (CityBuilderProfileManager.CityTuto.stepTuto[i].InterfaceStep)
            {
                ShowNewHud(CityBuilderProfileManager.CityTuto.stepTuto[i].interfaceElement);
            }
        }
    }
    /// <summary>
    /// Listener added when the tutorial ends; it shows the Menu again after the quest panel's fold
    /// button is pressed.
    /// </summary>
    public void desactiveBtnFold()
    {
        Menu.gameObject.SetActive(true);
    }

    /// <summary>
    /// Jumps to the last step, so at least two steps are needed, because step count - 2 is read.
    /// NextStep only acts if start is already true.
    /// </summary>
    public void SkipTutorial()
    {
        currentStep = CityBuilderProfileManager.CityTuto.stepTuto.Count - 1;
        RestorHUD(currentStep);
        // The target of the second-to-last step matches the check, so the last step is shown and
        // the index reaches the step count; the next Update then runs the end handling.
        NextStep(CityBuilderProfileManager.CityTuto.stepTuto[currentStep - 1].targetClick);
        GPGSCenter.RequestAutoSave();
    }
    /// <summary>
    /// Maps an interface element to its HUD object; a value not listed here shows nothing.
    /// </summary>
    private void ShowNewHud(XMLStructure.TutoCityData.InterfaceTuto newItem)
    {
        if (newItem == XMLStructure.TutoCityData.InterfaceTuto.ENERGY)
        {
            Energy.SetActive(true);
        }
        else if (newItem == XMLStructure.TutoCityData.InterfaceTuto.HC)
        {
            HC.SetActive(true);
        }
        else if (newItem == XMLStructure.TutoCityData.InterfaceTuto.MENU)
        {
            Menu.SetActive(true);
        }
        else if (newItem == XMLStructure.TutoCityData.InterfaceTuto.MISSION)
        {
            Mission.SetActive(true);
        }
        else if (newItem == XMLStructure.TutoCityData.InterfaceTuto.POP)
        {
            Pop.SetActive(true);
        }
        else if (newItem == XMLStructure.TutoCityData.InterfaceTuto.SC)
        {
            SC.SetActive(true);
        }
        else if (newItem == XMLStructure.TutoCityData.InterfaceTuto.SHOP)
        {
            Shop.SetActive(true);
        }
        else if (newItem == XMLStructure.TutoCityData.InterfaceTuto.SMILEY)
        {
            Smiley.SetActive(true);
        }
        else if (newItem == XMLStructure.TutoCityData.InterfaceTuto.STAFF)
        {
            Staff.SetActive(true);
        }
        else if (newItem == XMLStructure.TutoCityData.InterfaceTuto.STARS)
        {
            Stars.SetActive(true);
        }
        else if (newItem == XMLStructure.TutoCityData.InterfaceTuto.XP)
        {
            XP.SetActive(true);
        }
    }

}

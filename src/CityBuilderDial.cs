/*
 * Runs a dialogue panel whose text comes from localized labels. Each call to NextAction advances a
 * small state machine kept in actionAfterDial and IndexDial. Depending on that state, NextAction
 * closes the panel, opens a quest, disaster or micro-game, awards a star, calls a stored delegate,
 * or steps through a multi-line dialogue, and then advances the main tutorial or the gambling
 * tutorial. Before that, callers prepare the panel with SetDialogue and the Set and Active
 * methods, and for missions with SetGoToButton and ActiveSkipMissionButton, which share
 * currentMissionInDial. The GoTo and OK buttons share one slot, kept in step by ShowGoToButton and
 * the mustHideBtnOk flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static XMLStructure;
using UnityEngine;
using UnityEngine.UI;

public class CityBuilderDial : MonoBehaviour
{
    public GameObject objAfterDial;
    /// <summary>
    /// Delegate run by NextAction in the functionCall state; it is invoked without a null check.
    /// </summary>
    public Action funcAfterDial;
    public Text texte;
    public Image portrait;
    public Image icon;
    public Text priceCollect;
    public Image picCollect;
    public Text objectifCounter;
    public Text priceReward;
    public Image picReward;

    /// <summary>
    /// Set by init; while it stays false, Update calls init again every frame.
    /// </summary>
    private bool binit = false;

    public GameObject dialGo;
    public GameObject levelupGo;

    public GameObject questGo;

    public GameObject tips;
    public Text textTips;

    public CityBuilderStarPopup missionEtoile;

    /// <summary>
    /// Semicolon-separated label keys, shown one per NextAction call in the multiDialStar state;
    /// "a;b;" splits into three entries, the last one empty.
    /// </summary>
    public string multiDialStar;

    public GameObject Mask;

    public GameObject collectBtn;

    /// <summary>
    /// Decides what NextAction does on its next call; several branches rewrite it, so the panel
    /// moves from multiDial to quest or close, and from multiDialStar to popupStar.
    /// </summary>
    public enum AfterDial { quest, microGame, disaster, dialogue, multiDial, multiDialStar, popupStar, giveStar, functionCall, close };

    public enum PosDial { mid, up, down, upGambling };
    public AfterDial actionAfterDial = AfterDial.close;

    private XMLStructure.DialogueEditor.Dialogue myDialogue;

    /// <summary>
    /// Vertical offsets used by SetPositionDial; up uses posDown and down uses posUp, so with the
    /// defaults the panel sits inward from the edge it is anchored to.
    /// </summary>
    public int posUp = 300;
    public int posDown = -300;

    /// <summary>
    /// Cursor into the current multi-line dialogue or multiDialStar list, shared by NextAction and
    /// SetTextStar; most NextAction branches reset it to 0.
    /// </summary>
    int IndexDial = 0;

    public GameObject btnOk;

    public CityBuilderManager CM;
    public GameObject facebookButton;
    public GameObject noButton;

    public GameObject skipMissionButton;

    public GameObject goToButton;

    public GameObject skipMissionConfirmPopup;

    public GamblingManager gamblingManager;

    /// <summary>
    /// One-shot flag set by ShowGoToButton; when it is true, the next ActiveCollect keeps the OK
    /// button hidden and the mask on, because the GoTo button holds the OK slot.
    /// </summary>
    bool mustHideBtnOk = false;

    #region public methods
    void Awake()
    {
        init();
    }

    /// <summary>
    /// Retries init until it sets binit.
    /// </summary>
    void Update()
    {
        if (!binit)
            init();
    }

    public void SetDialogue(XMLStructure.DialogueEditor.Dialogue _myDialogue)
    {
        myDialogue = _myDialogue;
    }

    public void ActiveMask(bool _active)
    {
        Mask.SetActive(_active);
    }

    public void ActiveTips(bool _active)
    {
        if (tips != null)
            tips.SetActive(_active);
    }

    public void SetTextTips(string str)
    {
        if (tips != null)
            textTips.text = Localization.Instance.GetLabel(str);
    }

    public void NextAction()
    {
        // Every call hides the facebookButton group first, whatever the state.
        ActivateFacebook(false);

        // giveStar skips this sound because its own branch plays new_star instead.
        if (actionAfterDial != AfterDial.giveStar)
        {
            CityBuilderManager.AudioInput.Play("select_dialog");
        }

        // Open quest popup
        if (actionAfterDial == AfterDial.quest && objAfterDial != null)
        {
            // objAfterDial must carry a CityBuilderButtonQuest. Clearing objAfterDial afterwards
            // lets the tutorial check below advance. A quest state with a null objAfterDial skips
            // this branch; since every other value has its own branch, it lands in the final else,
            // which closes the panel.
            objAfterDial.GetComponent<CityBuilderButtonQuest>().setActiveDialogueStart(false);
            objAfterDial.GetComponent<CityBuilderButtonQuest>().setActivePopup(true, false);
            objAfterDial = null;
            IndexDial = 0;
        }
        // Add star and go to Star message
        else if (actionAfterDial == AfterDial.popupStar)
        {
            // Switching to close means the next call only hides the panel.
            missionEtoile.SetActive(true);
            ActiveMask(false);
            SetActive(false);
            actionAfterDial = AfterDial.close;
            objAfterDial = null;
            IndexDial = 0;
        }
        // Add star
        else if (actionAfterDial == AfterDial.giveStar)
        {
            // The star is saved on the player profile before CM.AM is told the new total.
            // actionAfterDial is left as giveStar, and objAfterDial must still hold a quest
            // button.
            CityBuilderProfileManager.PlayerSave.player.nbStars += 1;
            CM.AM.NewStars(CityBuilderProfileManager.PlayerSave.player.nbStars);
            CityBuilderManager.AudioInput.Play("new_star");

            objAfterDial.GetComponent<CityBuilderButtonQuest>().setActiveDialogueStart(false);
            objAfterDial.GetComponent<CityBuilderButtonQuest>().setActivePopup(true, false);

            CM.GotStar.SetActive(true);

            ActiveMask(false);
            SetActive(false);
            if (levelupGo != null)
                levelupGo.SetActive(false);

            missionEtoile.SetActive(false);
            IndexDial = 0;
        }
        // Start micro game
        else if (actionAfterDial == AfterDial.microGame)
        {
            // The panel is hidden but the mask is left as it is for the micro-game.
            objAfterDial.GetComponent<CityBuilderMicroGame>().StartGame();
            SetActive(false);
            IndexDial = 0;
        }
        // Open popup disaster
        else if (actionAfterDial == AfterDial.disaster)
        {
            objAfterDial.GetComponent<Building>().OpenContext();
            ActiveMask(false);
            SetActive(false);
            IndexDial = 0;
        }
        // Call function
        else if (actionAfterDial == CityBuilderDial.AfterDial.functionCall)
        {
            ActiveMask(false);
            SetActive(false);
            if (levelupGo != null)
                levelupGo.SetActive(false);

            missionEtoile.SetActive(false);
            IndexDial = 0;
            // The delegate runs last, after the panel is hidden and the cursor reset, so it can
            // reopen the panel with a new state.
            funcAfterDial();
        }
        // Close
        else if (actionAfterDial == AfterDial.close)
        {
            ActiveMask(false);
            SetActive(false);
            if (levelupGo != null)
                levelupGo.SetActive(false);

            missionEtoile.SetActive(false);
            IndexDial = 0;
        }
        // Start next dialogue
        else if (actionAfterDial == AfterDial.dialogue)
        {
            // The mask is only raised outside the tutorial. The panel reappears unless the
            // tutorial has run past its last step: with 10 steps, currentStep 0 to 9 shows it and
            // 10 does not.
            if (!CM.TutoManager.startTuto)
                ActiveMask(true);

			if(!CM.TutoManager.startTuto || (CM.TutoManager.startTuto && CM.TutoManager.currentStep <= CityBuilderProfileManager.CityTuto.stepTuto.Count - 1))
				SetActive(true);
                
            if (levelupGo != null)
                levelupGo.SetActive(false);

            IndexDial = 0;
        }
        // Start next dialogue and go to start star message
        else if (actionAfterDial == AfterDial.multiDialStar)
        {
            if (!CM.TutoManager.startTuto)
                ActiveMask(true);

            SetActive(true);

            // With multiDialStar "a;b;c", three calls show a, b and c. After c, IndexDial reaches
            // 3 and wraps to 0, and the state becomes popupStar, so the fourth call opens the star
            // popup.
            string[] listDial = multiDialStar.Split(';');
            SetText(listDial[IndexDial]);
            missionEtoile.SetActive(false);
            IndexDial++;
            if (IndexDial >= listDial.Length)
            {
                IndexDial = 0;
                actionAfterDial = AfterDial.popupStar;
                myDialogue = null;
            }
        }
        // Start next dialogue
        else if (actionAfterDial == AfterDial.multiDial)
        {
            if (!CM.TutoManager.startTuto)
                ActiveMask(true);
            SetActive(true);

            // With three lines, calls show entries 0, 1 and 2. After the third, the state becomes
            // quest if objAfterDial is set and close otherwise, and myDialogue is dropped, so
            // SetDialogue must run again before another multiDial sequence.
            SetDialogueCharacter(myDialogue.dialogues[IndexDial].character);
            SetText(myDialogue.dialogues[IndexDial].dialogue);

            if (levelupGo != null)
                levelupGo.SetActive(false);

            IndexDial++;
            if (IndexDial >= myDialogue.dialogues.Count)
            {
                IndexDial = 0;
                if (objAfterDial == null)
                    actionAfterDial = AfterDial.close;
                else
                    actionAfterDial = AfterDial.quest;
                myDialogue = null;
            }
        }
        
        else
        {
            // Reached only in the quest state with a null objAfterDial; besides closing, it clears
            // the GoTo listeners and the skip button through ResetButtons.
            if (objAfterDial == null)
            {
                if (levelupGo != null)
                    levelupGo.SetActive(false);

                missionEtoile.SetActive(false);
                IndexDial = 0;
                ActiveMask(false);
                SetActive(false);
                ResetButtons();
            }
        }

        // Runs after the branch may have changed the state. When the last multiDial line switches
        // to quest with an object still set, no tutorial step is taken until the quest branch
        // clears objAfterDial on the following call.
        if (CM.TutoManager.startTuto)
        {
            if (actionAfterDial != AfterDial.quest || (actionAfterDial == AfterDial.quest && objAfterDial == null))
            {
                CM.TutoManager.NextStep(transform.name);
            }
        }

        // The gambling tutorial uses the same quest rule but only advances while the main tutorial
        // is not running, so the two never step on the same call.
        if (gamblingManager != null && gamblingManager.SettingsPrepped() && !gamblingManager.IsTutoDone())
        {
            if (!CM.TutoManager.startTuto)
            {
                if (actionAfterDial != AfterDial.quest || (actionAfterDial == AfterDial.quest && objAfterDial == null))
                {
                    gamblingManager.NextStep(transform.name);
                }
            }
        }
    }

    /// <summary>
    /// Keeps the current x and anchors the panel to the right edge at the middle, top or bottom.
    /// For example, up with the default posDown of -300 places the panel 300 units below the top
    /// edge; upGambling uses a fixed -150.
    /// </summary>
    public void SetPositionDial(PosDial pos = PosDial.mid)
    {
        if (pos == PosDial.mid)
        {
            RectTransform rt = dialGo.GetComponent<RectTransform>(); 
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, 0);
            rt.anchorMax = new Vector2(1, 0.5f);
            rt.anchorMin = new Vector2(1, 0.5f);
        }
        if (pos == PosDial.up)
        {
            RectTransform rt = dialGo.GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, posDown);
            rt.anchorMax = new Vector2(1, 1f);
            rt.anchorMin = new Vector2(1, 1f);
        }
        if (pos == PosDial.down)
        {
            RectTransform rt = dialGo.GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, posUp);
            rt.anchorMax = new Vector2(1, 0f);
            rt.anchorMin = new Vector2(1, 0f);
        }
        if (pos == PosDial.upGambling)
        {
            RectTransform rt = dialGo.GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -150);
            rt.anchorMax = new Vector2(1, 1f);
            rt.anchorMin = new Vector2(1, 1f);
        }

    }

    /// <summary>
    /// Shows the current multiDialStar entry and advances the shared IndexDial, so the next
    /// multiDialStar call of NextAction continues from the following entry.
    /// </summary>
    public void SetTextStar(string str)
    {
        string[] listDial = multiDialStar.Split(';');
        SetText(listDial[IndexDial]);
        IndexDial++;
    }

    public void activeBtnOk(bool _active)
    {
        btnOk.SetActive(_active);
    }

    /// <summary>
    /// Only str is used; it is treated as a localization key.
    /// </summary>
    public void SetText(string str, string element1 = "", string element2 = "")
    {
        texte.text = Localization.Instance.GetLabel(str);
    }

    /// <summary>
    /// Loads the portrait by character name from the Resources folder City Builder/Thumb/Heros;
    /// Resources.Load returns null when no sprite exists at that path.
    /// </summary>
    public void SetDialogueCharacter(string str)
    {
        Sprite sprite = new Sprite();
        sprite = Resources.Load<Sprite>("City Builder/Thumb/Heros/" + str);
        portrait.sprite = sprite;
    }

    /// <summary>
    /// Shows the icon's parent and loads the sprite from City Builder/Thumb in the same way as the
    /// portrait.
    /// </summary>
    public void SetIcon(string str)
    {
        Sprite sprite = new Sprite();
        ActiveIcon(true);
        sprite = Resources.Load<Sprite>("City Builder/Thumb/" + str);
        icon.sprite = sprite;
    }

    /// <summary>
    /// Showing or hiding also re-enables clicks on the panel. During a tutorial step flagged
    /// StepMission, showing delays the mask by 0.1 seconds through a by-name Invoke of maskActive,
    /// while hiding drops the mask at once. Past tutorial step 52 the mask simply follows _bool.
    /// </summary>
    public void SetActive(bool _bool)
    {
        ActiveButton(true);
        if (CM.TutoManager.startTuto && CM.TutoManager.currentStep < CityBuilderProfileManager.CityTuto.stepTuto.Count && CityBuilderProfileManager.CityTuto.stepTuto[CM.TutoManager.currentStep].StepMission == true)
        {
            if (_bool)
                Invoke("maskActive", 0.1f);
            else
                ActiveMask(_bool);
        }

        if (CM.TutoManager.currentStep > 52)
            ActiveMask(_bool);

        dialGo.SetActive(_bool);
    }

    public void SetActiveQuest(bool _bool)
    {
        ActiveMask(_bool);
        questGo.SetActive(_bool);
    }

    public void SetReward(string str)
    {
        priceReward.text = str;
    }

    public void ActiveReward(bool _bool)
    {
        // Toggles the reward block two levels above the price text.
        priceReward.transform.parent.parent.gameObject.SetActive(_bool);
    }

    public void SetRewardIcon(XMLStructure.Currencies.TypeOfCurrency myType)
    {
        // The reward and collect pictures both get the sprite for the currency enum's integer
        // value.
        picReward.sprite = ProfileManager.GetCoinSprite((int)myType);
        picCollect.sprite = ProfileManager.GetCoinSprite((int)myType);
    }

    public void SetCollect(string str)
    {
        priceCollect.text = str;
    }

    public void ActiveIcon(bool _active)
    {
        icon.transform.parent.gameObject.SetActive(_active);
    }

    public void ActiveCollect(bool _bool)
    {
        // Collect and OK are shown as alternatives unless the GoTo button has taken the OK slot.
        collectBtn.SetActive(_bool);
        activeBtnOk(!_bool);

        if (mustHideBtnOk)
        {
            activeBtnOk(false);
            ActiveMask(true);
            mustHideBtnOk = false;
        }
    }

    public void ActiveButton(bool _bool)
    {
        dialGo.GetComponent<Button>().interactable = _bool;
    }

    /// <summary>
    /// Does nothing unless facebookButton is assigned; noButton follows it. Showing hides OK, but
    /// hiding does not bring OK back.
    /// </summary>
    public void ActivateFacebook(bool _bool)
    {
        if (facebookButton != null)
        {
            facebookButton.SetActive(_bool);

            if (noButton != null)
            {
                noButton.SetActive(_bool);
            }

            if (_bool == true)
            {
                activeBtnOk(false);
            }
        }
    }

    #region Mission

    /// <summary>
    /// Mission settings last passed to SetGoToButton with a non-empty GoTo. ActiveSkipMissionButton
    /// reads them for the cost label and skipMission for the charge, so SetGoToButton must run
    /// first.
    /// </summary>
    CityBuilderMission.Settings currentMissionInDial = null;

    /// <summary>
    /// Quest button stored by ActiveSkipMissionButton; skipMission reopens its popup after a skip.
    /// </summary>
    CityBuilderButtonQuest currentMissionButtonQuest = null;

    public void SetObjectifCounter(string str)
    {
        objectifCounter.text = str;
    }

    public void ActiveObjectifCounter(bool _bool)
    {
        // Hiding the counter also hides the tips; showing it leaves the tips unchanged.
        if (!_bool)
            ActiveTips(_bool);
        objectifCounter.transform.parent.gameObject.SetActive(_bool);
    }

    public void ActiveSkipMissionButton(bool _activate, CityBuilderButtonQuest _currentButtonQuest)
    {
        if (skipMissionButton != null)
        {
            currentMissionButtonQuest = _currentButtonQuest;

            if (currentMissionInDial != null)
            {
                // The label is rewritten only for a positive cost, then refreshed; otherwise it
                // keeps its previous text.
                if (currentMissionInDial.skipMissionCost > 0)
                {
                    skipMissionButton.transform.GetComponentInChildren<SetLabel>().SetLabelNameWithSuffix("btn_skip_hc", currentMissionInDial.skipMissionCost.ToString());
                    skipMissionButton.transform.GetComponentInChildren<SetLabel>().ForceRefresh();
                }
            }

            skipMissionButton.SetActive(_activate);
        }
        else
        {
            // When no skip button is assigned, the quest button is not stored either.
            Debug.LogError("Error: Skip mission button is empty");
        }
    }

    /// <summary>
    /// Only fills in and shows the confirmation popup with the hard-currency icon; nothing is
    /// charged here.
    /// </summary>
    public void ConfirmSkipMission()
    {
        skipMissionConfirmPopup.GetComponent<SetTextAndIcon>().SetTitle("!Confirm HC spending");
        skipMissionConfirmPopup.GetComponent<SetTextAndIcon>().SetIcon(ProfileManager.GetCoinSprite(Currencies.TypeOfCurrency.Hard));
        skipMissionConfirmPopup.SetActive(true);
    }

    /// <summary>
    /// Charges skipMissionCost in Hard currency and does nothing when no mission is current or the
    /// cost is not positive. CanBuy checks funds and DebitCurrencyCB must succeed; then the saved
    /// mission with the same ID is marked Finish and the quest popup reopens.
    /// </summary>
    public void skipMission()
    {
        if (currentMissionInDial != null)
        {
            if (currentMissionInDial.skipMissionCost > 0)
            {
                // Take HC
                Currencies.LocalCurrency curency = new Currencies.LocalCurrency();
                curency.Id = Currencies.TypeOfCurrency.Hard;
                curency.Amount = currentMissionInDial.skipMissionCost;

                if (CityBuilderProfileManager.CanBuy(curency, false))
                {
                    if (CM.DebitCurrencyCB(curency))
                    {
                        CityBuilderMissionSaveData mission = CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID == currentMissionInDial.ID);

                        if (mission != null)
                        {
                            mission.Finish = true;
                            currentMissionButtonQuest.setActivePopup(true, true);
                        }
                    }
                }
                else
                {
                    Debug.Log("CANT SKIP MISSION!");
                }
            }
        }
    }

    /// <summary>
    /// SetGoToButton only adds listeners, so without RemoveAllListeners a second call would stack
    /// targets and run both sets of actions on one click.
    /// </summary>
    public void ResetButtons()
    {
        goToButton.SetActive(false);
        goToButton.GetComponent<Button>().onClick.RemoveAllListeners();

        skipMissionButton.SetActive(false);
    }

    /// <summary>
    /// Reads missionSettings.GoTo and wires the GoTo button to the mission target. Each target path
    /// adds listeners in the order camera focus, open context, COLLECTFORTEST, then NextAction, so
    /// the dialogue advances after the jump. The button is shown before the search and hidden again
    /// when no target matches. Null settings or an empty GoTo change nothing, including
    /// currentMissionInDial.
    /// </summary>
    public void SetGoToButton(CityBuilderMission.Settings missionSettings, CityBuilderManager CBM)
    {
        if (missionSettings == null)
            return;

        if (!string.IsNullOrEmpty(missionSettings.GoTo))
        {
            currentMissionInDial = missionSettings;

            Button tempButton = null;
            if (goToButton != null)
            {
                tempButton = goToButton.GetComponent<Button>();
                ShowGoToButton(true);
            }
            else
            {
                Debug.LogError("Error: GoTo button is empty");
                return;
            }

            // Shop
            if (missionSettings.GoTo.Contains("Shop/"))
            {
                // Remove(0, 5) drops the first five characters, so "Shop/Decor" gives "Decor"; the
                // prefix is taken to be at the start, although Contains matches it anywhere.
                string category = missionSettings.GoTo.Remove(0, 5);
                tempButton.onClick.AddListener(() => CBM.OpenShop());
                tempButton.onClick.AddListener(() => CBM.ClassicShop.OpenShop(category));
                tempButton.onClick.AddListener(() => NextAction());
            }
            // Map
            else if (missionSettings.GoTo.Contains("Map/"))
            {
                // Hero
                string type = missionSettings.GoTo.Remove(0, 4);
                // Remove(0, 4) drops "Map/", so "Map/Hero" gives "Hero". The first hero whose save
                // is not busy is chosen.
                if (string.Equals(type, "Hero"))
                {
                    CityBuilderHero availableHero = CBM.BuilderHerosManager.Heros.Find(x => x.myHeroSave.busy == false);
                    if (availableHero != null)
                    {
                        tempButton.onClick.AddListener(() => CBM.CurrentCameraHolder.Focus(availableHero.gameObject));
                        tempButton.onClick.AddListener(() => availableHero.OpenContextFromCBIH());
                        tempButton.onClick.AddListener(() => NextAction());
                    }
                    else
                    {
                        ShowGoToButton(false);
                    }
                }
                // Disaster
                else if (string.Equals(type, "Disaster"))
                {
                    // The lambdas read this variable at click time; the break keeps it on the
                    // found building, and when nothing matches it ends null and the button is
                    // hidden.
                    Building buildingWithDisaster = null;

                    foreach (PlotManager plot in CBM.Plots)
                    {
                        // A building qualifies when it has any disaster other than None or is
                        // flagged as an emergency.
                        buildingWithDisaster = plot.Buildings.Find(x => x.BuildingData != null && (x.BuildingData.CurrentDisaster != DisasterFX.TypeOfDisaster.None || (x.BuildingData.Emergency == true)));
                        if (buildingWithDisaster != null)
                        {
                            tempButton.onClick.AddListener(() => CBM.CurrentCameraHolder.Focus(buildingWithDisaster.gameObject));
                            tempButton.onClick.AddListener(buildingWithDisaster.OpenContext);
                            tempButton.onClick.AddListener(() => buildingWithDisaster.COLLECTFORTEST());
                            tempButton.onClick.AddListener(() => NextAction());

                            break;
                        }
                    }

                    if (buildingWithDisaster == null)
                    {
                        ShowGoToButton(false);
                    }
                }
                // Relique
                else if (type.Contains("relic"))
                {
                    Building relicToFocus = null;

                    // Find relic
                    foreach (PlotManager plot in CBM.Plots)
                    {
                        // The whole type string must equal the building's ID.
                        relicToFocus = plot.Buildings.Find(x => x.BuildingData != null && x.BuildingData.ID == type);
                        if (relicToFocus != null)
                        {
                            tempButton.onClick.AddListener(() => CBM.CurrentCameraHolder.Focus(relicToFocus.gameObject));
                            tempButton.onClick.AddListener(relicToFocus.OpenContext);
                            tempButton.onClick.AddListener(() => relicToFocus.COLLECTFORTEST());
                            tempButton.onClick.AddListener(() => NextAction());

                            break;
                        }
                    }

                    // Hide button cause no relic found
                    if (relicToFocus == null)
                    {
                        ShowGoToButton(false);
                    }
                }
                // Get relevant building
                else if (missionSettings.goals[0].WinCondition == UNLOCKEDWIN.startBuilding || missionSettings.goals[0].WinCondition == UNLOCKEDWIN.collectBuilding
                    || missionSettings.goals[0].WinCondition == UNLOCKEDWIN.usePopInBuilding || missionSettings.goals[0].WinCondition == UNLOCKEDWIN.fillPopInHouse)
                {
                    // Only goals[0] is consulted, so the settings need at least one goal; the
                    // first building whose type matches that goal's categorieBulding is chosen.
                    Building buildingToSelect = null;
                    
                    // Find building
                    foreach (PlotManager plot in CBM.Plots)
                    {
                        buildingToSelect = plot.Buildings.Find(x => x.BuildingSettings != null && x.BuildingSettings.CurrentType == missionSettings.goals[0].categorieBulding);
                        if (buildingToSelect != null)
                        {
                            tempButton.onClick.AddListener(() => CBM.CurrentCameraHolder.Focus(buildingToSelect.gameObject));
                            tempButton.onClick.AddListener(buildingToSelect.OpenContext);
                            tempButton.onClick.AddListener(() => buildingToSelect.COLLECTFORTEST());
                            tempButton.onClick.AddListener(() => NextAction());

                            break;
                        }
                    }

                    // Hide button cause no building found
                    if (buildingToSelect == null)
                    {
                        ShowGoToButton(false);
                    }
                }
                // Specific building level
                else if (missionSettings.tips.Contains("tips_upgrade"))
                {
                    // For "Farm_3", the name drops the last two characters to give "Farm" and the
                    // level is the last character, 3. Only single-digit levels parse; a non-digit
                    // final character makes int.Parse throw a FormatException.
                    string buildingName = type.Substring(0, type.Length - 2);
                    int currentBuildingLvl = int.Parse(type.Substring(type.Length-1, 1));

                    Building buildingToUpgrade = null;

                    // Find building
                    foreach (PlotManager plot in CBM.Plots)
                    {
                        // Like the other searches, this one skips buildings whose BuildingSettings
                        // or BuildingData is null.
                        buildingToUpgrade = plot.Buildings.Find(x => x.BuildingSettings != null && x.BuildingData != null && x.BuildingSettings.Name == buildingName && x.BuildingData.EvolutionLvl == currentBuildingLvl);
                        if (buildingToUpgrade != null)
                        {
                            tempButton.onClick.AddListener(() => CBM.CurrentCameraHolder.Focus(buildingToUpgrade.gameObject));
                            tempButton.onClick.AddListener(buildingToUpgrade.OpenContext);
                            tempButton.onClick.AddListener(() => buildingToUpgrade.COLLECTFORTEST());
                            tempButton.onClick.AddListener(() => NextAction());

                            break;
                        }
                    }

                    // Hide button cause no building found
                    if (buildingToUpgrade == null)
                    {
                        ShowGoToButton(false);
                    }
                }
                // Hide button cause it's not supported
                else
                {
                    ShowGoToButton(false);
                }
            }
            // Hide button if GoTo not found
            else
            {
                ShowGoToButton(false);       
            }
        }
    }

    /// <summary>
    /// Moves the GoTo button onto the OK button's position and shows exactly one of the two; it
    /// also records whether the next ActiveCollect must keep OK hidden.
    /// </summary>
    void ShowGoToButton(bool show)
    {
        mustHideBtnOk = show;

        goToButton.transform.position = btnOk.transform.position;
        goToButton.SetActive(show);
        btnOk.SetActive(!show);
    }

    #endregion Mission

    #endregion public methods
    #region private methods
    /// <summary>
    /// If collectBtn is unassigned, it is taken as the object three levels above priceCollect.
    /// </summary>
    void init()
    {
        if (collectBtn == null)
        {
            collectBtn = priceCollect.transform.parent.parent.parent.gameObject;
        }

        if (portrait != null)
            return;

        ActivateFacebook(false);
        binit = true;
    }
    #endregion private methods
}

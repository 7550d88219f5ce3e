/*
 * Drives one quest button in the mission list by opening the start, progress or end dialogue for
 * its mission. When the saved mission is finished, it pays the reward, moves the mission from
 * MissionsStock to MissionComplete and removes the button. Dialogue text passes through PopupText,
 * which fills the "@", "*" and "§" placeholders from the mission's first goal. The saved state is
 * looked up in the player save by mission ID on each call, so the button holds only the mission
 * settings and references to the dialogue and mission interface. Start must run before any method
 * that uses CBM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static XMLStructure;

public class CityBuilderButtonQuest : MonoBehaviour {

    public GameObject popupEtoile;

    public CityBuilderDial myDialogue;
    public CityBuilderMission.Settings mission;
    public CityBuilderMissionInterface missionManagerInterface;
    public CityBuilderMissionManager missionManager;
    public string idxMission;
    bool collecte = false;
    /// <summary>
    /// Fetched from the mission manager's object in Start and null until then.
    /// </summary>
    CityBuilderManager CBM;
    
    public bool feedBackFinish = false;
    bool feedBackFinishRun = false;
    public Image clock;

    void Start()
    {
        CBM = missionManager.GetComponent<CityBuilderManager>();
    }

    void OnEnable()
    {
        // Each time the button is shown with a full clock, its "light" animation plays.
        if (clock.fillAmount >= 1)
        {
            clock.GetComponent<Animator>().Play("light");
        }
    }

    /// <summary>
    /// Each placeholder is replaced at its first occurrence only, and only goals[0] is read. "@"
    /// becomes the localized element name, "*" becomes the count parsed from the element id (only
    /// when "@" is present), and "§" becomes the localized goal count.
    /// </summary>
    public string PopupText(string strbase)
    {
        string strpopup = strbase;
        int startIndex = strpopup.IndexOf("@");
        int startIndexQ = strpopup.IndexOf("§");
        int startIndexB = strpopup.IndexOf("*");
        bool useAndOrSpace = false;
        int goalCount = 0;

        if (startIndexQ != -1)
        {
            goalCount = mission.goals[0].count;
        }

        if (startIndex != -1)
        {
            strpopup = strpopup.Remove(startIndex, 1);
            string eID = mission.goals[0].ElementID;
            // An id whose second-to-last character is '_' loses its last two characters, unless it
            // contains "hero_" or "plot_". Example: "abc_1" becomes "abc" before localization.
            if (eID[eID.Length - 2] == '_' && !eID.Contains("hero_") && !eID.Contains("plot_"))
            {
                eID = eID.Remove(eID.Length - 2);
            }
            eID = Localization.Instance.GetLabel(eID);
            strpopup = strpopup.Insert(startIndex, eID);
            // The already localized name is looked up once more. A space in that result marks a
            // two-word name for the plural step below.
            if (Localization.Instance.GetLabel(eID).Contains(" "))
            {
                useAndOrSpace = true;
            }
            else
            {
                useAndOrSpace = false;
            }
            //Achat
            if (startIndexB != -1)
            {
                // Searched again because the "@" replacement has moved the text. The inserted
                // token is the last '_' piece of ElementID cut at its first space. Example:
                // "a_b_12 x" gives "12".
                startIndexB = strpopup.IndexOf("*");
                strpopup = strpopup.Remove(startIndexB, 1);
                string[] sElement = mission.goals[0].ElementID.Split('_');
                string[] sElementCount = sElement[sElement.Length - 1].Split(' ');
                strpopup = strpopup.Insert(startIndexB, sElementCount[0]);
            }

            // ADD S at mission xx
            if (startIndexQ != -1)
            {
                // The plural "s" is added only when the goal count exceeds 1. Example: "red barn"
                // inserted at startIndex gives "reds barns". The first s goes after "red", and
                // indexOfaddS + 2 skips that s and the space to reach "barn".
                if (goalCount > 1)
                {
                    // The "s" goes at the end of the first word of the name, or at the end of the text.
                    int indexOfaddS = EndOfWord(strpopup, startIndex);
                    strpopup = strpopup.Insert(indexOfaddS, "s");
                    if (useAndOrSpace)
                    {
                        int secondIndexOfaddS = EndOfWord(strpopup, indexOfaddS + 2);
                        strpopup = strpopup.Insert(secondIndexOfaddS, "s");
                    }
                }
            }

        }

        if (startIndexQ != -1)
        {
            // Found again because the earlier inserts shift positions; the count is passed through
            // GetLabel as a string.
            startIndexQ = strpopup.IndexOf("§");
            strpopup = strpopup.Remove(startIndexQ, 1);
            strpopup = strpopup.Insert(startIndexQ, Localization.Instance.GetLabel(mission.goals[0].count.ToString()));
        }

        return strpopup;
    }

    /// <summary>
    /// Returns the index just past the run of letters, digits, '-' and apostrophes that begins at
    /// start. That is start itself when that character isn't part of a word, and text.Length when
    /// the run reaches the end.
    /// </summary>
    private static int EndOfWord(string text, int start)
    {
        int i = start;
        while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '-' || text[i] == '\''))
        {
            i++;
        }
        return i;
    }

    /// <summary>
    /// b only affects unfinished missions, where it shows or hides the progress dialogue;
    /// showEndDial only affects finished ones.
    /// </summary>
    public void setActivePopup(bool b, bool showEndDial = false)
    {
        CityBuilderMissionSaveData myMission = CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(y => y.ID == mission.ID);
        if (myMission.Finish)
        {
            // Taken before removal. The same index removes the button from listButtonQuest, so
            // that list must stay in MissionsStock order.
            int idxToDelete = CityBuilderProfileManager.PlayerSave.player.MissionsStock.FindIndex(x => x.ID == mission.ID);
            //gain gold
            if (mission.reward.Count > 0)
            {
                // Only the first reward entry is paid.
                CBM.CreditCurrencyCB(mission.reward[0], true);
            }
            //save and delete quest from mission list
            CityBuilderProfileManager.PlayerSave.player.MissionComplete.Add(mission.ID);
            CityBuilderProfileManager.PlayerSave.player.MissionsStock.Remove(CityBuilderProfileManager.PlayerSave.player.MissionsStock[idxToDelete]);
            CityBuilderMissionManager.CheckLevelUp();
            CBM.SetXPCampingCB(mission.xpGlobal);
            CBM.SetXp.RefreshUI();
            // With five or more missions still in stock, the interface's exclamation marker is
            // turned on.
            if(CityBuilderProfileManager.PlayerSave.player.MissionsStock.Count >= 5)
            {
                missionManagerInterface.updateExclamation(true);
            }
            
            //hierarchy
            GameObject.DestroyImmediate(missionManagerInterface.listButtonQuest[idxToDelete]);
            // The button object was destroyed at once with DestroyImmediate and is now dropped
            // from the list as well, so PrintMissionStockAndActive runs without it.
            missionManagerInterface.listButtonQuest.Remove(missionManagerInterface.listButtonQuest[idxToDelete]);
            missionManagerInterface.justLeveledUp = true;

            missionManagerInterface.PrintMissionStockAndActive();

            myDialogue.ActiveMask(false);
            if(showEndDial)
            {
                myDialogue.SetActive(showEndDial);
                myDialogue.ActiveReward(false);
                myDialogue.ActiveObjectifCounter(false);            
                myDialogue.SetText(PopupText(Localization.Instance.GetLabel(mission.scenarioEnd)), string.Empty, string.Empty);
                myDialogue.SetDialogueCharacter(mission.CharacterDialogueEnd);
                myDialogue.SetIcon(mission.iconMission);
                // Reward details are shown only when the mission has a reward, like the payout above.
                if (mission.reward.Count > 0)
                {
                    myDialogue.SetCollect(Localization.Instance.GetLabel("label_reward") + mission.reward[0].Amount.ToString());
                    myDialogue.SetRewardIcon(mission.reward[0].Id);
                }
                myDialogue.actionAfterDial = CityBuilderDial.AfterDial.quest;
                myDialogue.ActiveCollect(false);
                myDialogue.ActiveMask(true);
            }
        }
        else
        {
            // For an unfinished mission, the progress dialogue shows the goal text and countValide
            // over the goal count, e.g. 2/5. The skip button appears only when skipMissionCost is
            // above 0.
            myDialogue.SetText(PopupText(Localization.Instance.GetLabel(mission.goals[0].description)), string.Empty, string.Empty);
            myDialogue.SetObjectifCounter(myMission.countValide + "/" + mission.goals[0].count);
            myDialogue.ActiveObjectifCounter(true);
            myDialogue.SetIcon(mission.iconMission);
            myDialogue.SetGoToButton(CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID == mission.ID), CBM);
            if (mission.tips != string.Empty)
            {
                myDialogue.ActiveTips(true);
                myDialogue.SetTextTips(mission.tips);
            }
            myDialogue.SetDialogueCharacter(mission.CharacterDialogueStart);
            if(mission.reward.Count > 0)
            {
                myDialogue.ActiveReward(true);
                myDialogue.ActiveCollect(false);
                myDialogue.SetReward(mission.reward[0].Amount.ToString());
                myDialogue.SetRewardIcon(mission.reward[0].Id);
            }
            myDialogue.ActiveSkipMissionButton(mission.skipMissionCost > 0, this);
            myDialogue.SetActive(b);

        }
    }

    /// <summary>
    /// x is true on a player click through BehaviorOnClicked. It controls the click sound for
    /// single-goal missions and whether the end dialogue is made visible.
    /// </summary>
    public void setActiveDialogueStart(bool x)
    {
        myDialogue.SetPositionDial(CityBuilderDial.PosDial.mid);
        if (mission.goals.Count < 2 && x)
        {
            CityBuilderManager.AudioInput.Play("clic_button");
        }

        int idxToSearch = CityBuilderProfileManager.PlayerSave.player.MissionsStock.FindIndex(y => y.ID == mission.ID);

        // Outside the tutorial, the quest list is folded away when a dialogue opens.
        if (!missionManagerInterface.cm.TutoManager.startTuto)
        {
            missionManagerInterface.holderQuest.SetActive(false);
            missionManagerInterface.btnMissionUnfold.SetActive(false);
            missionManagerInterface.btnMissionFold.SetActive(true);
        }


        if (!CityBuilderProfileManager.PlayerSave.player.MissionsStock[idxToSearch].Finish)
        {
            myDialogue.SetActive(true);
            myDialogue.ActiveReward(false);
            myDialogue.ActiveCollect(false);
            myDialogue.ActiveObjectifCounter(false);
            myDialogue.ActiveMask(true);

            // A mission with more than one goal uses the star popup, fed with the saved
            // countValide, and its dialogue continues with multiDialStar instead of quest.
            if (mission.goals.Count > 1)
            {
                popupEtoile.GetComponent<CityBuilderStarPopup>().updatePopup(mission, CityBuilderProfileManager.PlayerSave.player.MissionsStock[idxToSearch].countValide);
                myDialogue.SetDialogueCharacter(mission.CharacterDialogueStart);
                myDialogue.multiDialStar = mission.scenarioStart;
                myDialogue.SetTextStar(mission.scenarioStart);
                myDialogue.SetIcon(mission.iconMission);
                myDialogue.actionAfterDial = CityBuilderDial.AfterDial.multiDialStar;
            }
            else
            {
                myDialogue.SetText(PopupText(Localization.Instance.GetLabel(mission.scenarioStart)), string.Empty, string.Empty);
                myDialogue.SetDialogueCharacter(mission.CharacterDialogueStart);
                myDialogue.SetIcon(mission.iconMission);

                myDialogue.actionAfterDial = CityBuilderDial.AfterDial.quest;
                myDialogue.objAfterDial = gameObject;
            }
            
        }
        else if (!CBM.TutoManager.startTuto || (CBM.TutoManager.startTuto && CBM.TutoManager.currentStep < 38) || (CBM.TutoManager.startTuto && CBM.TutoManager.currentStep >= 38 && x))
        {
            // This end dialogue is set up in every case except during the tutorial at step 38 or
            // later with x false, and it is made visible only when x is true.
            myDialogue.SetActive(x);
            myDialogue.ActiveReward(false);
            myDialogue.ActiveObjectifCounter(false);
            myDialogue.SetText(PopupText(Localization.Instance.GetLabel(mission.scenarioEnd)), string.Empty, string.Empty);
            myDialogue.SetDialogueCharacter(mission.CharacterDialogueEnd);
            myDialogue.SetIcon(mission.iconMission);
            if (mission.reward.Count > 0)
            {
                myDialogue.SetCollect(Localization.Instance.GetLabel("label_reward") + mission.reward[0].Amount.ToString());
                myDialogue.SetRewardIcon(mission.reward[0].Id);
            }

            myDialogue.actionAfterDial = CityBuilderDial.AfterDial.quest;

            // With three or more goals, the after-dialogue action switches to giveStar; with one
            // or two it stays quest.
            if (mission.goals.Count > 2)
            {
                myDialogue.actionAfterDial = CityBuilderDial.AfterDial.giveStar;
            }

            myDialogue.ActiveCollect(true);
            myDialogue.ActiveMask(true);
            myDialogue.objAfterDial = gameObject;
        }
    }

    /// <summary>
    /// Checks the Finish flag on the mission settings rather than the save record, then hands the
    /// mission to the mission manager.
    /// </summary>
    public void activeMission()
    {
        if (!mission.Finish)
        {
            missionManager.StartMission(mission, 0);
        }
    }

    public void BehaviorOnClicked()
    {
        setActiveDialogueStart(true);
    }

}

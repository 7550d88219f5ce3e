/*
 * Runs the runner mode's daily quest. The quest table is read from XML on enable. LoadDQ picks the
 * day's entry from the saved profile status, fills the popup texts, points the loader at the
 * quest's world and level, and shows the quest or done screen. While the inherited checkDQ flag is
 * set, Update polls a checker every frame. Each checker ends in DisplayResultDQ, which clears
 * checkDQ, pays any reward and saves the day, the outcome and today's date for LoadDQ and IsDone
 * to read next time.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;


public class RunnerDailyManager : DailyManager {

    /// <summary>
    /// Entry for the day chosen by LoadDQ; null until then and after ResetDQ, which Pause and
    /// Resume test before doing anything.
    /// </summary>
    public XMLStructure.RunnerDailyQuest.DailyQuest currentDailyQuest;

    private XMLStructure.RunnerDailyQuest GlobalDailyQuest;

    /// <summary>
    /// Course split on '_': the first part is shown in the popup text and the second is parsed as
    /// the one-based world number.
    /// </summary>
    private string[] splitCourse;

    public PlayerManager RM;

    public int CoinGap = 5;

    protected override void OnEnable()
    {
        base.OnEnable();

        string aPath = string.Empty;

        aPath = string.Format("Runner/XML/{0}", "dailyQuest");

        currentDailyQuest = null;

        GlobalDailyQuest = XMLManager.OpenXml<XMLStructure.RunnerDailyQuest>(aPath);
    }

    protected override void Update()
    {
        if (checkDQ)
        {
            CheckDailyQuestResult();

            if (!ObjShortIG.transform.parent.gameObject.activeSelf)
            {
                ObjShortIG.transform.parent.gameObject.SetActive(true);
            }
        }
        else
        {
            if (ObjShortIG == null)
                return;
            if (ObjShortIG.transform.parent.gameObject.activeSelf)
            {
                ObjShortIG.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    public override void Reset()
    {
        base.Reset();
    }

    public void ResetDQ() {
        currentDailyQuest = null;
        checkDQ = false;
    }

    public override void LoadDQ()
    {
        // Advances to the next day when the saved date isn't today; in GODMODE it also advances on
        // the same day once the saved quest is done, so quests can be played one after another.
        if (RM.refProfileManager.CurrentRunnerProfile.RunnerDailyStatus.Date != System.DateTime.Today || (ProfileManager.GODMODE && RM.refProfileManager.CurrentRunnerProfile.RunnerDailyStatus.status))
            day = RM.refProfileManager.CurrentRunnerProfile.RunnerDailyStatus.lastDay + 1;
        else
            day = RM.refProfileManager.CurrentRunnerProfile.RunnerDailyStatus.lastDay;

        currentDailyQuest = GlobalDailyQuest.ListOfDailyQuest.Find(x => x.Day == day);

        // A day with no entry in the table falls back to day 1.
        if (currentDailyQuest == null)
        {
            day = 1;
            currentDailyQuest = GlobalDailyQuest.ListOfDailyQuest.Find(x => x.Day == day);
        }

        string[] label;

        if (currentDailyQuest.Value == "1")
            label = Localization.Instance.GetLabel(string.Format("runner_quest_obj_{0}_one", currentDailyQuest.Obj)).Split('@');
        else
            label = Localization.Instance.GetLabel(string.Format("runner_quest_obj_{0}", currentDailyQuest.Obj)).Split('@');

        splitCourse = currentDailyQuest.Course.Split('_');
        // The label is split on '@' and the pieces are interleaved with quest data: three pieces
        // take the track and the course prefix, four take the value, track and course prefix, and
        // any other count leaves the popup text as it was.
        switch (label.Length)
        {
            case 3:
                currentDailyQuestPopup.text = string.Format("{0}{1}{2}{3}", label[0], currentDailyQuest.Track, label[1], splitCourse[0]);
                break;
            case 4:
                currentDailyQuestPopup.text = string.Format("{0}{1}{2}{3}{4}{5}{6}", label[0], currentDailyQuest.Value, label[1], currentDailyQuest.Track, label[2], splitCourse[0], label[3]);
                break;
            default:
                break;
        }
        currentDailyQuestPopup.rectTransform.sizeDelta = new Vector2(currentDailyQuestPopup.preferredWidth, currentDailyQuestPopup.preferredHeight);
        currentDailyQuestPopupDone.text = currentDailyQuestPopup.text;
        Reward.text = currentDailyQuest.Reward.ToString();
        DayText.text = currentDailyQuest.Day.ToString();
        DayTextDone.text = DayText.text;

        // The stored numbers are one-based and the loader indices zero-based: a course of "x_2"
        // and a track of "3" give world 1 and level 2.
        RM.loader.pm.world = int.Parse(splitCourse[1]) - 1;
        RM.loader.pm.level = int.Parse(currentDailyQuest.Track) - 1;

        LoadScreen();
    }

    /// <summary>
    /// Done only when the saved last day is the day LoadDQ picked and that attempt succeeded; a
    /// failed attempt leaves the quest screen open.
    /// </summary>
    public bool IsDone()
    {
        return RM.refProfileManager.CurrentRunnerProfile.RunnerDailyStatus.lastDay == day && RM.refProfileManager.CurrentRunnerProfile.RunnerDailyStatus.status;
    }

    public void LoadScreen()
    {
        if (IsDone())
        {
            QuestDoneScreen.SetActive(true);
            QuestScreen.SetActive(false);
        }
        else
        {
            QuestScreen.SetActive(true);
            QuestDoneScreen.SetActive(false);
            InitScreenDQ();
        }
    }

    public override void Pause()
    {
        // Pause and resume reach the base behaviour only for level quests with a non-empty course.
        if (currentDailyQuest == null || currentDailyQuest.Course.Length == 0)
            return;

        if (currentDailyQuest.Obj == XMLStructure.RunnerDailyQuest.DailyQuest.TypeOfDaily.level)
        {
            base.Pause();
        }
    }

    public override void Resume()
    {
        if (currentDailyQuest == null || currentDailyQuest.Course.Length == 0)
            return;

        if (currentDailyQuest.Obj == XMLStructure.RunnerDailyQuest.DailyQuest.TypeOfDaily.level)
        {
            base.Resume();
        }
    }

    public void DisplayResultDQ(bool completed)
    {
        // Freezes the runner's physics and clears checkDQ first, so Update stops polling and the
        // result and reward are handled once.
        RM.GetComponent<Rigidbody>().isKinematic = true;
        checkDQ = false;
        if (completed)
        {
            RM.AManager.Play("victory", true);
            WinDQ.SetActive(true);

            ProfileManager.CreditCurrency(XMLStructure.Currencies.TypeOfCurrency.Soft, currentDailyQuest.Reward);

            RM.AManager.Play("reward", true);
            RM.ingameMenu.SetActive(false);
        }
        else
        {
            RM.AManager.Play("defeat", true);
            RM.Die();
            RM.ingameMenu.SetActive(false);
        }

        // The saved status is rebuilt from the quest's day, the outcome and today, which feeds the
        // day choice in LoadDQ.
        if (currentDailyQuest != null)
        {
            XMLStructure.RunnerProfile.DailyStatus status = new XMLStructure.RunnerProfile.DailyStatus();
            status.lastDay = currentDailyQuest.Day;
            status.status = completed;
            status.Date = System.DateTime.Today;
            RM.refProfileManager.UpdateRunnerProfile(null, status);
        }
    }

    private void InitScreenDQ()
    {

        ObjWinDQ.text = currentDailyQuestPopup.text;
        ValWinDQ.text = Reward.text;

        string[] label;

        if (currentDailyQuest.Value == "1")
            label = Localization.Instance.GetLabel(string.Format("runner_quest_obj_{0}_short_one", currentDailyQuest.Obj)).Split('@');
        else
            label = Localization.Instance.GetLabel(string.Format("runner_quest_obj_{0}_short", currentDailyQuest.Obj)).Split('@');

        // A short label containing '@' gets the quest value between its first two pieces;
        // otherwise the first piece is shown alone.
        if (label.Length > 1)
            ObjShortIG.text = string.Format("{0}{1}{2}", label[0], currentDailyQuest.Value, label[1]);
        else
            ObjShortIG.text = string.Format("{0}", label[0]);

    }

    private void CheckCollectDaily()
    {
        // Checked only once the level has ended: with a value of 50 and CoinGap 5, 45 to 55 coins
        // win, while 44 or 56 lose.
        if (RM.endLevel)
        {
            int coin = int.Parse(currentDailyQuest.Value);
            if (RM.coins >= coin - CoinGap && RM.coins <= coin + CoinGap)
            {
                DisplayResultDQ(true);
            }
            else
                DisplayResultDQ(false);
        }
    }

    private void CheckTargetDaily()
    {
        if (RM.transform.position.x > RM.targets[RM.targets.Count - 1].transform.position.x + 1)
        {
            int count = 0;
            // count resets on any target still active, so it equals the value only when all of the
            // first Value targets are inactive once the runner is more than one unit past the last
            // target.
            for (int i = 0; i < int.Parse(currentDailyQuest.Value); i++)
            {
                if (!RM.targets[i].activeSelf)
                {
                    count++;
                }
                else
                    count = 0;
            }
            if (count == int.Parse(currentDailyQuest.Value))
            {
                DisplayResultDQ(true);
            }
            else
                DisplayResultDQ(false);
        }
    }

    private void CheckDailyQuestResult()
    {
        switch (currentDailyQuest.Obj)
        {
            case XMLStructure.RunnerDailyQuest.DailyQuest.TypeOfDaily.coin:
                CheckCollectDaily();
                break;
            case XMLStructure.RunnerDailyQuest.DailyQuest.TypeOfDaily.target:
                CheckTargetDaily();
                break;
            case XMLStructure.RunnerDailyQuest.DailyQuest.TypeOfDaily.level:
                // Level quests win on reaching the end and lose when life reaches -1; otherwise
                // polling continues next frame.
                if (RM.endLevel)
                    DisplayResultDQ(true);
                else if (RM.life == -1)
                    DisplayResultDQ(false);
                break;
            default:
                break;
        }
    }

}

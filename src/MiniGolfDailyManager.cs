/*
 * Drives the mini golf daily quest. OnEnable loads the quest list from XML and allows the quest
 * button only once the tutorial is finished. LoadDQ picks the entry for the current day and fills
 * the quest texts and course choice, and LoadScreen then shows either the done screen or the quest
 * screen. While checkDQ is set, Update checks the quest every frame by objective type: shot count,
 * targets hit, or a countdown timer. DisplayResultDQ ends the quest, pays the reward on success
 * and saves the day's status to the profile.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniGolfDailyManager : DailyManager
{
	public XMLStructure.MiniGolfDailyQuest.DailyQuest currentDailyQuest;
	public Text TimerText;
	public GameObject TimerParent;
	public Button questButton;
	public MiniGolfManager mGM;

	XMLStructure.MiniGolfDailyQuest GlobalDailyQuest;

	public float timer { get; set; }

	RunnerLockEnergy dailyMGenergyLock;

	protected override void OnEnable()
	{
		base.OnEnable();
		timer = 0;
		string path = string.Empty;
		path = string.Format("Mini Golf/XML/{0}", "dailyQuest");
		currentDailyQuest = null;
		GlobalDailyQuest = XMLManager.OpenXml<XMLStructure.MiniGolfDailyQuest>(path);

		// The lock is looked up under QuestScreen, so the energy lock used by LoadScreen must sit
		// below that object.
		dailyMGenergyLock = QuestScreen.GetComponentInChildren<RunnerLockEnergy>();

		// The button is clickable only when the daily quest system is running and the mini golf
		// tutorial step is Ended.
		if(CityBuilderDailyQuest.Instance.DailyQuestUpAndRunning()) {
			Debug.Log("UP & RUNNING " + CityBuilderDailyQuest.Instance.GetMinigolfProfile().MiniGolfTutorialStep);
			if(CityBuilderDailyQuest.Instance.GetMinigolfProfile().MiniGolfTutorialStep != MiniGolfTutorialManager.TutorialStep.Ended) {
				questButton.interactable = false;
			}

			else
				questButton.interactable = true;
		}
		else {
			questButton.interactable = false;
		}
	}

	protected override void Update()
	{
		// The short in-game objective and the game tab swap visibility with checkDQ. The objective
		// shows while the quest is being checked and the tab shows otherwise, and each is toggled
		// only when its state differs.
		if (checkDQ)
		{
			CheckDailyQuestResult();
			if (!ObjShortIG.transform.parent.gameObject.activeSelf)
				ObjShortIG.transform.parent.gameObject.SetActive(true);
			if (mGM.loader.TabInGame.activeSelf)
				mGM.loader.TabInGame.SetActive(false);
		}
		else
		{
			if (ObjShortIG.transform.parent.gameObject.activeSelf)
				ObjShortIG.transform.parent.gameObject.SetActive(false);
			if (!mGM.loader.TabInGame.activeSelf)
				mGM.loader.TabInGame.SetActive(true);
		}
	}
	public override void Reset()
	{
		base.Reset();
		timer = 0;
		if (TimerParent != null)
			TimerParent.SetActive(false);
		// Starts at 1, so the first target keeps its alpha while the others are dimmed to half.
		for (int i = 1; i < mGM.loader.targets.Count; ++i)
			mGM.loader.targets[i].GetComponent<TargetBehaviour>().SetAlpha(0.5f);
	}
	public void ResetDQ()
	{
		currentDailyQuest = null;
	}
	public override void LoadDQ()
	{
		// A profile without a daily status takes the shared one and starts at day 1. Otherwise the
		// day comes from the shared daily quest state.
		if (mGM.refProfileManager.CurrentMiniGolfProfile.MiniGolfDailyStatus == null) {
			mGM.refProfileManager.CurrentMiniGolfProfile.MiniGolfDailyStatus = CityBuilderDailyQuest.Instance.GetMinigolfDailyStatus();
			day = 1;
		}  else {
			day = CityBuilderDailyQuest.Instance.GetCurrentDay();
		}
		Debug.Log("MGolf day > " + day);
		currentDailyQuest = GlobalDailyQuest.ListOfDailyQuest.Find(x => x.Day == day);
	


		// The reward is the camping level squared, so level 4 pays 16 soft currency.
		currentDailyQuest.Reward = (int)Mathf.Pow(CityBuilderProfileManager.GetLevelCamping(), 2);
		// The localized label is split on '@' and the quest Value is placed between the two
		// halves, so a label "Hit @ targets" with Value 3 reads "Hit 3 targets".
		string[] str = Localization.Instance.GetLabel(string.Format("minigolf_quest_obj_{0}", currentDailyQuest.Obj)).Split('@');

		string[] course = currentDailyQuest.Course.Split('_');

		currentDailyQuestPopup.text = string.Format("{0}{1}{2}", str[0], currentDailyQuest.Value, str[1]);
		currentDailyQuestPopup.rectTransform.sizeDelta = new Vector2(currentDailyQuestPopup.preferredWidth, currentDailyQuestPopup.preferredHeight);
		currentDailyQuestPopupDone.text = currentDailyQuestPopup.text;
		Reward.text = currentDailyQuest.Reward.ToString();
		DayText.text = currentDailyQuest.Day.ToString();
		DayTextDone.text = DayText.text;
		// Course is read as text, an underscore, then a number, and Track is read as a number.
		// Both become 0-based indices, so a Course ending in _2 with Track 3 gives course 1 and
		// index 2.
		mGM.loader.course = int.Parse(course[1])-1;
		mGM.loader.index = int.Parse(currentDailyQuest.Track ) - 1;
		LoadScreen();
	}
	public bool IsDone()
	{
		// The quest counts as done only if the saved status is for this same day and was a
		// success. A failed attempt today still shows the quest screen.
		return mGM.refProfileManager.CurrentMiniGolfProfile.MiniGolfDailyStatus.lastDay == day && mGM.refProfileManager.CurrentMiniGolfProfile.MiniGolfDailyStatus.status;
	}
	public void LoadScreen()
	{
		if (IsDone())
		{
			Debug.Log("is done");
			QuestDoneScreen.SetActive(true);
			QuestScreen.SetActive(false);
		}
		else
		{
			Debug.Log("is not done");
			// Sets the energy lock to daily mini golf and its cost only the first time the quest
			// screen is shown.
			if(!dailyMGenergyLock.dailyMinigolf) {
				dailyMGenergyLock.dailyMinigolf = true;
				dailyMGenergyLock.costEnergy = CityBuilderDailyQuest.Instance.minigolfEnergyCost;
			}

			QuestScreen.SetActive(true);
			QuestDoneScreen.SetActive(false);

			InitScreenDQ();
		}
	}

	public override void Pause()
	{
		// The timer pauses only for timer quests, and not at all when no quest is loaded or its
		// Course is empty.
		if (currentDailyQuest == null || currentDailyQuest.Course.Length == 0)
			return;
		if (currentDailyQuest.Obj == XMLStructure.MiniGolfDailyQuest.DailyQuest.TypeOfDaily.timer)
			base.Pause();
	}
	public override void Resume()
	{
		if (currentDailyQuest == null || currentDailyQuest.Course.Length == 0)
			return;
		if (currentDailyQuest.Obj == XMLStructure.MiniGolfDailyQuest.DailyQuest.TypeOfDaily.timer)
			base.Resume();
	}
	public void DisplayResultDQ(bool completed)
	{
		// Clears the aiming arrow and ball selection and sets checkDQ to false, so Update stops
		// checking before victory or defeat is shown.
		mGM.mGA.Reset();
		mGM.mGBS.BallSelection.SetActive(false);
		checkDQ = false;
		
		if (completed)
		{
			mGM.AManager.Play("victory", true);
			WinDQ.SetActive(true);
			ProfileManager.CreditCurrency(XMLStructure.Currencies.TypeOfCurrency.Soft, currentDailyQuest.Reward);
			mGM.AManager.Play("reward", true);
			mGM.loader.PowerUpCanvas.SetActive(false);
			mGM.CurrentGamePhase = MiniGolfManager.GamePhase.None;
		}
		else
		{
			mGM.AManager.Play("defeat", true);
			mGM.ShowResult(false);
			mGM.loader.PowerUpCanvas.SetActive(false);
			mGM.CurrentGamePhase = MiniGolfManager.GamePhase.None;
		}
		// Saves the quest Day, the outcome and today's date, so IsDone reports the day as done
		// only after a success.
		if (currentDailyQuest != null)
		{
			XMLStructure.MiniGolfProfile.DailyStatus dStatus = CityBuilderDailyQuest.Instance.GetMinigolfDailyStatus();
			dStatus.lastDay = currentDailyQuest.Day;
			dStatus.status = completed;
			dStatus.Date = System.DateTime.Today;
			mGM.refProfileManager.UpdateMiniGolfProfile(null, dStatus, mGM.mGTM.CurrentStep);
		}

		// Only a success clears the current quest and counts toward daily quest progress.
		if (completed) {
			ResetDQ();
			CityBuilderDailyQuest.Instance.UpdateDailyQuestProgress(CityBuilderDailyQuest.DailyQuestType.MinigolfTask, true);
		}
	}

	void InitScreenDQ()
	{
		ObjWinDQ.text = currentDailyQuestPopup.text;
		ValWinDQ.text = Reward.text;
		string[] str = Localization.Instance.GetLabel(string.Format("{0}_short", string.Format("minigolf_quest_obj_{0}", currentDailyQuest.Obj))).Split('@');
		ObjShortIG.text = string.Format("{0}{1}{2}", str[0], currentDailyQuest.Value, str[1]);
	}

	void CheckShotDaily()
	{
		// The quest fails once the shot count reaches Value while the game is back in ball
		// selection and the ball has not won. Otherwise the quest counts as completed only while
		// the shot count equals Value exactly. With Value 3, a third shot that misses the hole
		// fails it.
		if (mGM.nbShot >= uint.Parse(currentDailyQuest.Value) && mGM.CurrentGamePhase == MiniGolfManager.GamePhase.BallSelection && !mGM.cST.Win)
		{
			DisplayResultDQ(false);
		}
		else if (mGM.nbShot != uint.Parse(currentDailyQuest.Value))
			currentDailyQuestCompleted = false;
		else
			currentDailyQuestCompleted = true;
	}
	void CheckTargetDaily()
	{
		// Before play starts, only the first Value targets are left active, so Value 2 with four
		// targets keeps targets 0 and 1.
		if (mGM.CurrentGamePhase == MiniGolfManager.GamePhase.None && mGM.loader.targets.Count > 0)
		{
			for (int i = 0; i < mGM.loader.targets.Count; ++i)
			{
				if (i < int.Parse(currentDailyQuest.Value))
				{
					mGM.loader.targets[i].SetActive(true);
				}
				else
				{
					mGM.loader.targets[i].SetActive(false);
				}

			}
		}
		// The quest is judged after exactly one shot. Because nb resets on any active target, it
		// equals Value only when every one of the first Value targets is inactive. Any second shot
		// fails the quest.
		if (mGM.nbShot == 1 && mGM.CurrentGamePhase == MiniGolfManager.GamePhase.BallSelection)
		{
			int nb = 0;
			for (int i = 0; i < int.Parse(currentDailyQuest.Value); ++i) 
			{
				if (!mGM.loader.targets[i].activeSelf)
					nb++;
				else
					nb = 0;
			}

			if (nb == int.Parse(currentDailyQuest.Value)) 
			{
				currentDailyQuestCompleted = true;
				DisplayResultDQ(true); // show victory if the requirement is completed 
			}
			else
			{
				currentDailyQuestCompleted = false;
				DisplayResultDQ(false);
			}
		}
		else if (mGM.nbShot > 1)
		{
			currentDailyQuestCompleted = false;
			DisplayResultDQ(false);
		}
	}
	void CheckDailyQuestResult()
	{
		switch (currentDailyQuest.Obj)
		{
			case XMLStructure.MiniGolfDailyQuest.DailyQuest.TypeOfDaily.shot:
				CheckShotDaily();
				break;

			case XMLStructure.MiniGolfDailyQuest.DailyQuest.TypeOfDaily.target:
				CheckTargetDaily();
				break;

			case XMLStructure.MiniGolfDailyQuest.DailyQuest.TypeOfDaily.timer:
				TimerParent.SetActive(true);
				// The remaining time, Value minus timer, is refreshed even while paused; only the
				// counting below stops.
				TimerText.text = string.Format("Time: {0:00}", (float.Parse(currentDailyQuest.Value) - timer));
				if (OnPause) break;
				else
				{
					// The timer holds at 0 until the first shot or until the phase reaches
					// BallSelection. It then counts up to Value seconds, and the quest fails once
					// that is reached.
					if (mGM.nbShot == 0 && mGM.CurrentGamePhase < MiniGolfManager.GamePhase.BallSelection)
						timer = 0;
					else
						if (timer < float.Parse(currentDailyQuest.Value))
							timer += Time.deltaTime;
						else
						{
							DisplayResultDQ(false);
						}
				}
				break;

			default:
				break;
		}
	}
}

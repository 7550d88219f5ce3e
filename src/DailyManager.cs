/*
 * Base component for daily quest UI: it holds text and screen references plus a pause flag and
 * checkDQ, and leaves most virtual methods as empty hooks for subclasses.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyManager : MonoBehaviour {

	public Text currentDailyQuestPopup;
	public Text currentDailyQuestPopupDone;
	public Text Reward;
	public Text DayText;
	public Text DayTextDone;
	public GameObject WinDQ;
	public Text ObjWinDQ;
	public Text ValWinDQ;
	public Text ObjShortIG;
	public int day = -1;
	public GameObject QuestScreen;
	public GameObject QuestDoneScreen;

	public bool currentDailyQuestCompleted;
	protected bool OnPause;
	public bool checkDQ { get; set; }

	/// <summary>
	/// checkDQ is cleared on each enable, as in Reset.
	/// </summary>
	protected virtual void OnEnable() {
		checkDQ = false;
	}
		
	protected virtual void Update() {
		
	}

	public virtual void Reset() {

		checkDQ = false;
	}

	public virtual void LoadDQ() {
		
	}

	public virtual void Pause() {
		OnPause = true;

	}

	public virtual void Resume() {
		OnPause = false;
	}
}

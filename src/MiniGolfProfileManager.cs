/*
 * Holds the player's mini golf profile in a static field and turns it into track-selection UI
 * state. Offline, OnEnable takes the profile from the city builder manager or a save file, resets
 * the daily ad counter and unlocks buttons at once. Online, it sends a loading request, and Update
 * waits until the static profile is non-null, then builds the reward lists and unlocks once.
 * UpdateMiniGolfProfile merges a finished track's record and either sends it to the server or
 * saves it locally. The static getters let other classes query best shots, rewards and tutorial
 * step, returning sentinel values while no profile is loaded.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using static XMLStructure;
using System.Linq;

public class MiniGolfProfileManager : ProfileManager
{
	/// <summary>
	/// Set once the online profile has been processed, so Update builds rewards and unlocks only a
	/// single time for this component.
	/// </summary>
	private bool initWithServer;
	
	public List<GameObject> CourseThemeLock;
	public List<GameObject> TrackSelectionParent;
	
	//UI
	public Sprite NotCompleted;
	public Sprite Completed;
	public Text textCost;

	/// <summary>
	/// Static, so it is shared by every instance and read by the static getters. It stays null
	/// until a profile is assigned.
	/// </summary>
	public static MiniGolfProfile currentMiniGolfProfile;
	public MiniGolfProfile CurrentMiniGolfProfile { get { return currentMiniGolfProfile; } }

    public override void OnEnable()
    {
        base.OnEnable();
        if (offline)
        {
            currentMiniGolfProfile = CityBuilderProfileManager.miniGolfProfile;
			if ( currentMiniGolfProfile == null )
				currentMiniGolfProfile = XMLManager.OpenSaveFile<MiniGolfProfile>("MiniGolfProfile");
            // Both sides are formatted with the sortable "s" pattern, which includes the time. Any
            // timestamp other than midnight today, even a later time today, resets the ad step to
            // 0.
            if (currentMiniGolfProfile.AdsTimestamp.ToString ("s") != DateTime.Today.ToString("s"))
                currentMiniGolfProfile.CurrentStepAdsGolf = 0;

            InitCurrencies();
            Unlock();
        }
        else
		    ((Client)NetManager.Instance).InitMinigameLoadingRequest(NetworkLowAPI.Request.TypeOfRequest.MiniGolf);
    }


	 void Update()
	{
        if (offline)
            return; 
		
		//Receive the Profile -> Init
		if (currentMiniGolfProfile != null && !initWithServer) {
			initWithServer = true;
			GenerateProfile ();
			Unlock ();
		}
	}

	/// <summary>
	/// Generate the list of reward for each track
	/// </summary>
	public void GenerateProfile()
	{
		string xmlPath = string.Empty;
		// The path resolves to "Mini Golf/XML/exportTrack", read as the track definitions whose
		// Rewards.minShot is used below.
		xmlPath = string.Format("{0}/XML/{1}", "Mini Golf", "exportTrack");
		MiniGolf currentMiniGolf = XMLManager.OpenXml<MiniGolf>(xmlPath);

		foreach (MiniGolfProfile.TrackRecord record in currentMiniGolfProfile.MiniGolfRecord)
		{
			// Course and Index are stored as strings, so they are parsed to build the flat track
			// index. int.Parse throws on non-numeric text.
			int trackIndex = ((int.Parse(record.Course) * LoadMiniGolf.MaxTrackPerCourse) + int.Parse(record.Index));
			
			// Checks seven thresholds, from minShot to minShot+6. Each threshold above the best
			// shot count appends a validated reward, each one below inserts an unvalidated reward
			// at the front, and an equal one adds nothing. Example: minShot 3 and best 5 insert
			// two unvalidated rewards (3, 4) and append four validated ones (6 to 9).
			for (int i = currentMiniGolf.Tracks[trackIndex].Rewards.minShot; i <= currentMiniGolf.Tracks[trackIndex].Rewards.minShot + 6; i++)
			{
				if (record.BestNbShots < i)
				{
					MiniGolfProfile.Reward newReward = new MiniGolfProfile.Reward();
					newReward.validate = true;
					record.Rewards.Add(newReward);
				}
				else if (record.BestNbShots > i)
				{
					MiniGolfProfile.Reward newReward = new MiniGolfProfile.Reward();
					newReward.validate = false;
					record.Rewards.Insert(0, newReward);
				}
			}
		}
	}

	/// <summary>
	/// Refreshes the selection UI after one track of a course has been played.
	/// </summary>
	public void Unlock(int course, int index)
	{
		Transform nextUnlockCourse = null;
		bool courseCompleted = CourseCompleted(course);

		//Enable all the button when the tutorial is ended
		if (GetTutorialStep() == MiniGolfTutorialManager.TutorialStep.Ended)
		{
			foreach (Button but in ButtonToUnlock)
			{
				but.interactable = true;
			}
		}

		// The cup icon on the course button appears when CourseCompleted reports every track fully
		// rewarded.
		if (courseCompleted)
			CourseThemeLock[course].transform.FindChild("Button").FindChild("Text").FindChild("Cup").gameObject.SetActive(true);

		if (index == LoadMiniGolf.MaxTrackPerCourse - 1)
		{
			// Track buttons are children of "tracks" named with 1-based numbers, so track index i
			// is found under (i+1).ToString().
			MiniGolfSetLock(TrackSelectionParent[course].transform.FindChild("tracks").FindChild((index + 1).ToString()), course, index);;

			// When a next course exists, its button becomes interactable and both its images turn
			// white.
			if (course < CourseThemeLock.Count - 1)
			{
				nextUnlockCourse = CourseThemeLock[course + 1].transform.FindChild("Button");
				if (nextUnlockCourse != null)
				{
					nextUnlockCourse.GetComponent<Button>().interactable = true;
					nextUnlockCourse.GetComponent<Image>().color = Color.white;
					nextUnlockCourse.FindChild("Image").GetComponent<Image>().color = Color.white;
				}
			}
		}        
		else
		{
			MiniGolfSetLock(TrackSelectionParent[course].transform.FindChild("tracks").FindChild((index + 1).ToString()), course, index);
			// A best shot of 0 means the next track has no record yet, so its button is refreshed
			// too, which makes it playable.
			if (GetBestShot (course, index + 1) == 0)
            {
                Transform dispo = TrackSelectionParent[course].transform.FindChild("tracks").FindChild((index + 2).ToString());
                if (dispo != null)
                {
                    MiniGolfSetLock(dispo, course, index + 1);
                }
            }
		}
	}

	/// <summary>
	/// Update player profile & send it
	/// </summary>
	/// <param name="newRecord">Track record</param>
	/// <param name="dS">Daily status</param>
	/// <param name="tS">Tutorial step</param>
	public void UpdateMiniGolfProfile(MiniGolfProfile.TrackRecord newRecord, MiniGolfProfile.DailyStatus dS, MiniGolfTutorialManager.TutorialStep tS)
	{
        // A null daily status keeps the stored one, while the tutorial step is always overwritten.
        if (dS != null)
        {
            currentMiniGolfProfile.MiniGolfDailyStatus = dS;
        }
		currentMiniGolfProfile.MiniGolfTutorialStep = tS;

		if (newRecord != null)
		{
			if (currentMiniGolfProfile.MiniGolfRecord.Count > 0)
			{
				// Records are matched by their course and index strings, and only one record per
				// pair is kept.
				MiniGolfProfile.TrackRecord searchingRecord = currentMiniGolfProfile.MiniGolfRecord.Find(x => (x.Course == newRecord.Course && x.Index == newRecord.Index));
				if (searchingRecord == null)
					currentMiniGolfProfile.MiniGolfRecord.Add(newRecord);
				else
				{
					// The lower shot count is kept, since fewer shots is the better result.
					if (searchingRecord.BestNbShots > newRecord.BestNbShots)
						searchingRecord.BestNbShots = newRecord.BestNbShots;

					// A flag that differs between the two records becomes true, so a validated
					// reward never goes back to false. The loop walks newRecord's list and expects
					// the stored list to be at least as long.
					for (int i = 0; i < newRecord.Rewards.Count; i++)
					{
						if (searchingRecord.Rewards[i].validate != newRecord.Rewards[i].validate)
							searchingRecord.Rewards[i].validate = true;
					}
				}
			}
			else
				currentMiniGolfProfile.MiniGolfRecord.Add(newRecord);
		}

        if (!offline)
        {
            // The request payload is three '@'-separated parts: the record JSON or the literal
            // "null", the daily status JSON or "null", and the tutorial step JSON.
            string parameters = string.Format("{0}@{1}@{2}",
                        (newRecord == null ? "null" : NetManager.SerializeJSON(newRecord)),
                        (dS == null ? "null" : NetManager.SerializeJSON(dS)),
                        (NetManager.SerializeJSON(tS)));
            ((Client)NetManager.Instance).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.UpdateMiniGolf, parameters);
        }
        else
        {
            Debug.LogError("Saving MGP in MGPM");
            XMLManager.SaveXml(StorageDataPath.GetInternalDataPath(), "MiniGolfProfile", currentMiniGolfProfile);
        }
	}

	/// <summary>
	/// Return the best shot for a track
	/// </summary>
	/// <returns>The best shot.</returns>
	/// <param name="course">Course</param>
	/// <param name="index">Track</param>
	public static int GetBestShot(int course, int index)
	{
		// Returns -1 when no profile is loaded and 0 when the track has no record. Callers treat 0
		// as "not played yet".
		if (currentMiniGolfProfile == null)
			return -1;

		MiniGolfProfile.TrackRecord record = currentMiniGolfProfile.MiniGolfRecord.Find(x => (x.Course == course.ToString() && x.Index == index.ToString()));
		
		if (record != null)
			return record.BestNbShots;
		
		return 0;
	}

	/// <summary>
	/// Return the list of reward for a track
	/// </summary>
	/// <returns>The rewarded list.</returns>
	/// <param name="course">Course.</param>
	/// <param name="index">Index.</param>
	public static List<MiniGolfProfile.Reward> GetRewardedList(int course, int index)
	{
		// Returns null both when no profile is loaded and when the track has no record.
		if (currentMiniGolfProfile == null)
			return null;
		
		MiniGolfProfile.TrackRecord record = currentMiniGolfProfile.MiniGolfRecord.Find(x => (x.Course == course.ToString() && x.Index == index.ToString()));
		
		if (record != null)
			return record.Rewards;
		
		return null;
	}

	//Set the condition to unlock a track parent
	public void MiniGolfSetLock(Transform parent, int c = -1, int i = -1)
	{
        parent.GetComponent<Button> ().interactable = true;

		// The "cup" child is looked up without a null check; only "status" is tested before use.
		Transform status = parent.FindChild ("cup").FindChild ("status");
		Transform completedImage = parent.FindChild ("cup").FindChild ("Image");

        if (status != null)
        {
            status.GetComponent<Image>().sprite = NotCompleted;
            if (c != -1 && i != -1)
            {
                List<MiniGolfProfile.Reward> rewards = GetRewardedList(c, i);
                if (rewards != null)
                {
                    if (rewards.Find(x => x.validate == false) == null)
                    {
                        status.GetComponent<Image>().sprite = Completed;
                    }
                    else
                        status.GetComponent<Image>().sprite = NotCompleted;
                }
            }
        }
	}

	/// <summary>
	/// Return TUTORIAL STEP
	/// </summary>
	/// <returns>The tutorial step.</returns>
	public static MiniGolfTutorialManager.TutorialStep GetTutorialStep()
	{
		if (currentMiniGolfProfile == null)
			return MiniGolfTutorialManager.TutorialStep.None;

		return currentMiniGolfProfile.MiniGolfTutorialStep;
	}

	public void setTextEnergy(string str)
	{
		textCost.text = str;
	}

    /// <summary>
    /// Returns false at the first track that has no record or has any unvalidated reward. A track
    /// whose reward list is empty counts as completed, because Find then returns null.
    /// </summary>
    bool CourseCompleted(int course)
    {
        for (int i = 0; i < LoadMiniGolf.MaxTrackPerCourse; ++i)
        {
            List<MiniGolfProfile.Reward> rewards = GetRewardedList(course, i);

            if (rewards != null)
            {
                if (rewards.Find(x => x.validate == false) == null)
                    continue;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Full refresh used at startup. It activates all ButtonToUnlock entries but makes them
    /// interactable only once the tutorial has ended or GODMODE is on.
    /// </summary>
    void Unlock()
    {
        Transform nextUnlockCourse = null;
        bool courseCompleted = false;

        //Enable all the button when the tutorial is ended
        bool tutorialEnded = GetTutorialStep() == MiniGolfTutorialManager.TutorialStep.Ended;
        foreach (Button but in ButtonToUnlock)
        {
            if (tutorialEnded || GODMODE)
                but.interactable = true;
            but.gameObject.SetActive(true);
        }

        for (int co = 0; co < CourseThemeLock.Count; ++co)
        {
            courseCompleted = CourseCompleted(co);

            if (co + 1 < CourseThemeLock.Count)
            {
                nextUnlockCourse = CourseThemeLock[co + 1].transform.FindChild("Button");
            }
            
            if (courseCompleted)
                CourseThemeLock[co].transform.FindChild("Button").FindChild("Text").FindChild("Cup").gameObject.SetActive(true);

            for (int i = 0; i < LoadMiniGolf.MaxTrackPerCourse; ++i)
            {
                // In GODMODE every track button and each following course are opened regardless of
                // recorded results.
                if (GODMODE)
                {
                    if (i == LoadMiniGolf.MaxTrackPerCourse - 1 && nextUnlockCourse != null)
                    {
                        nextUnlockCourse.GetComponent<Button>().interactable = true;
                        nextUnlockCourse.GetComponent<Image>().color = Color.white;
                        nextUnlockCourse.FindChild("Image").GetComponent<Image>().color = Color.white;

                        Transform mask = nextUnlockCourse.FindChild("lock");
                        if (mask != null)
                            mask.gameObject.SetActive(false);
                    }
                    MiniGolfSetLock(TrackSelectionParent[co].transform.FindChild("tracks").FindChild((i + 1).ToString()), co, i);
                    Transform dispo = TrackSelectionParent[co].transform.FindChild("tracks").FindChild((i + 2).ToString());
                    if (dispo != null)
                    {
                        MiniGolfSetLock(dispo, co, i + 1);
                    }
                }
                else
                {
                    int bestShot = GetBestShot(co, i);

                    // A track with a recorded result refreshes its own button and the one after
                    // it, so playing track i opens track i+1. Finishing the last track also opens
                    // the next course and hides its "lock" child.
                    if (bestShot > 0)
                    {
                        if (i == LoadMiniGolf.MaxTrackPerCourse - 1 && nextUnlockCourse != null)
                        {
                            nextUnlockCourse.GetComponent<Button>().interactable = true;
                            nextUnlockCourse.GetComponent<Image>().color = Color.white;
                            nextUnlockCourse.FindChild("Image").GetComponent<Image>().color = Color.white;

                            Transform mask = nextUnlockCourse.FindChild("lock");
                            if (mask != null)
                                mask.gameObject.SetActive(false);
                        }
                        MiniGolfSetLock(TrackSelectionParent[co].transform.FindChild("tracks").FindChild((i + 1).ToString()), co, i);
                        Transform dispo = TrackSelectionParent[co].transform.FindChild("tracks").FindChild((i + 2).ToString());
                        if (dispo != null)
                        {
                            MiniGolfSetLock(dispo, co, i + 1);
                        }
                    }
                }
            }
        }
    }
}

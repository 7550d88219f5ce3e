/*
 * Holds the runner profile and drives unlocking on the track selection screen. OnEnable loads the
 * tutorial data. Offline, it takes the profile from the city builder, a save file or a new
 * profile, then unlocks at once. Online, it sends a request, and Update finishes setup on the
 * first frame the profile is set: it builds the reward flags and then unlocks. The profile, the
 * tutorial data and the audio managers are static, so RunnerNextTrack and RunnerTutorialManagerV2
 * reach them without a reference. UpdateRunnerProfile merges each result and then saves it locally
 * or sends it to the server.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using static XMLStructure;
using static XMLStructure.Currencies;

public class RunnerProfileManager : ProfileManager
{
	public List<GameObject> CourseThemeLock;
	public List<GameObject> TrackSelectionParent;
	public Sprite NotCompleted;
	public Sprite Completed;

	public AudioManager MusicManager;
	public AudioManager SoundManagerPlayer;
	public AudioManager SoundManagerFX;

	/// <summary>
	/// Static copies of the three inspector audio managers. They are assigned at the end of
	/// OnEnable and are null before that.
	/// </summary>
	public static AudioManager musicManager;
	public static AudioManager soundManagerPlayer;
	public static AudioManager soundManagerFx;

    public Text textValueEnergy;

    public static RunnerProfile currentRunnerProfile;
    static RunnerTutoData runnerTuto;

	/// <summary>
	/// Makes Update run online setup only once for each instance.
	/// </summary>
	bool initWithServer = false;

	public RunnerProfile CurrentRunnerProfile{get{ return currentRunnerProfile;}}
    public static RunnerTutoData RunnerTuto { get { return runnerTuto;} }

    public override void OnEnable()
    {
		string fileName;
		string folderPath = "Runner/XML";
		fileName = string.Format("{0}/{1}", folderPath, "Tutoriel");
		// The tutorial data is loaded before base.OnEnable, from "Runner/XML/Tutoriel".
		runnerTuto = XMLManager.OpenXml<RunnerTutoData>(fileName);

        base.OnEnable();

		if (offline)
		{
			// The offline profile comes from the first available source: the city builder's
			// profile, then the "RunnerProfile" save, then a new empty profile.
			currentRunnerProfile = CityBuilderProfileManager.runnerProfile;

			if (currentRunnerProfile == null)
			{
				currentRunnerProfile = XMLManager.OpenSaveFile<RunnerProfile>("RunnerProfile");
			}
			if (currentRunnerProfile == null)
			{
				currentRunnerProfile = new RunnerProfile();
			}

			// The "s" format includes the time of day, and Today is midnight. So the ads step
			// counter is kept only when AdsTimestamp is exactly today's midnight, and reset to
			// zero otherwise.
			if (currentRunnerProfile.AdsTimestamp.ToString("s") != DateTime.Today.ToString("s"))
				currentRunnerProfile.CurrentStepAdsRunner = 0;

            InitCurrencies(null);
			Unlock();
		}
		else
		{
			// Online, the profile arrives later, and Update completes unlocking once it is set.
			NetManager.Instance.InitMinigameLoadingRequest (NetworkLowAPI.Request.TypeOfRequest.Runner);
		}

		musicManager = MusicManager;
		soundManagerPlayer = SoundManagerPlayer;
		soundManagerFx = SoundManagerFX;
    }

    void Update()
    {
		if (offline)
			return;
		
		if (currentRunnerProfile != null && initWithServer == false)
		{
			initWithServer = true;
			// GenerateProfile must run before Unlock, because Unlock's completion checks read the
			// reward flags it creates.
			GenerateProfile();
			Unlock();
		}
    }

	public void GenerateProfile()
	{
		string fileName = string.Format("Runner/XML/{0}", "exportTrack");
		XMLStructure.Runner data = XMLManager.OpenXml<XMLStructure.Runner>(fileName);

		foreach (RunnerProfile.TrackRecord record in currentRunnerProfile.RunnerRecord) 
		{
			// Builds a flat level index from the course and track strings. For example, with
			// MaxTrackPerCourse = 9, course "1" and index "3" give 9 + 3 = 12. A string that is
			// not a number makes int.Parse throw.
			var idx = (int.Parse(record.Course) * LoadMiniGolf.MaxTrackPerCourse) + int.Parse(record.Index);
			var level = data.Levels [idx];

			// Adds one flag per reward threshold. Reached thresholds are inserted at the front and
			// missed ones are added at the end. Best score 30 against minCoin 10, 20, 40 gives
			// [true, true, false]. Existing flags are not cleared first.
			foreach (XMLStructure.Runner.reward myReward in level.Rewards) 
			{
				if (record.BestScore < myReward.minCoin) 
				{
					RunnerProfile.Reward newReward = new RunnerProfile.Reward ();
					newReward.validate = false;
					record.Rewards.Add (newReward);
				} 
				else if(record.BestScore >= myReward.minCoin)
				{
					RunnerProfile.Reward newReward = new RunnerProfile.Reward ();
					newReward.validate = true;
					record.Rewards.Insert (0, newReward);
				}
			}
		}
	}

    /// <summary>
    /// Refreshes the screen after a track result. It enables ButtonToUnlock, shows the course cup
    /// when tracks 1 to 8 all have only validated rewards, and refreshes the played track's button.
    /// For track 8, it opens the next course's button if there is one. Otherwise it opens the
    /// following track only if GetBestShot returns 0 for it.
    /// </summary>
    public void Unlock(int course, int index)
    {
        Transform nextCourseButton = null;
		bool checkIfCourseCompleted = CourseCompleted(course);

        foreach (Button b in ButtonToUnlock)
        {
            b.interactable = true;
        }

        if (checkIfCourseCompleted)
        {
            CourseThemeLock[course].transform.FindChild("Button").FindChild("Text").FindChild("Cup").gameObject.SetActive(true);
        }
        
        //Case unlock next Course (une coupe s'affiche sur le button course)
        if (index == 8)
        {
            // Track buttons are named from "1", so track index i is the child named (i + 1); track
            // 8 is child "9".
            RunnerSetLock(TrackSelectionParent[course].transform.FindChild("tracks").FindChild((index + 1).ToString()), course, index);
            if (course < (CourseThemeLock.Count - 1))
            {
                nextCourseButton = CourseThemeLock[course + 1].transform.FindChild("Button");
                if (nextCourseButton != null)
                {
                    nextCourseButton.GetComponent<Button>().interactable = true;
                    nextCourseButton.GetComponent<Image>().color = Color.white;
                    nextCourseButton.FindChild("Image").GetComponent<Image>().color = Color.white;
                }
            }
        }
        else
        {
            RunnerSetLock(TrackSelectionParent[course].transform.FindChild("tracks").FindChild((index + 1).ToString()), course, index);
            //DEBLOCK NEXT TRACK SI LE SCORE POUR debloquer est bon
            if (GetBestShot(course, index + 1) == 0)
            {
				// The child named (index + 2) is the next track. It is null after the last child,
				// and then nothing more unlocks.
				Transform nexTrack = TrackSelectionParent [course].transform.FindChild ("tracks").FindChild ((index + 2).ToString ());
                if (nexTrack != null)
                {
                    RunnerSetLock(nexTrack, course, index+1);
                }
            }
        }
    }

    public void UpdateValueEnergy(string str)
    {
        textValueEnergy.text = str;
    }

	/// <summary>
	/// Either argument may be null. A non-null daily status replaces the stored one, and a non-null
	/// record is merged.
	/// </summary>
	public void UpdateRunnerProfile(RunnerProfile.TrackRecord newRecord, RunnerProfile.DailyStatus dS)
	{
		if (dS != null)
		{
			currentRunnerProfile.RunnerDailyStatus = dS;
		}

		if (newRecord != null)
		{
			if (currentRunnerProfile.RunnerRecord.Count > 0)
			{
				// Records are matched by their Course and Index strings, and a pair not seen
				// before is added.
				RunnerProfile.TrackRecord finalRec = currentRunnerProfile.RunnerRecord.Find(x=> x.Course == newRecord.Course && x.Index == newRecord.Index);

				if (finalRec == null)
				{
					currentRunnerProfile.RunnerRecord.Add(newRecord);
				}
				else
				{
					// The best score can only go up.
					if (finalRec.BestScore < newRecord.BestScore)
						finalRec.BestScore = newRecord.BestScore;

					// Flags are merged by position: a differing flag becomes true, which is a
					// logical OR. The stored list needs at least as many entries as the new one.
					for(int i = 0; i < newRecord.Rewards.Count; i++)
					{
						if (finalRec.Rewards [i].validate != newRecord.Rewards [i].validate) 
						{
							finalRec.Rewards [i].validate = true;
						}
					}
				}
			}
			else
			{
				currentRunnerProfile.RunnerRecord.Add(newRecord);
			}
		}

        if (!offline)
        {
            // The online payload is "recordJSON@statusJSON", with the word "null" for a missing
            // part. Offline, the whole profile is written to the "RunnerProfile" save in internal
            // storage.
            string playload = string.Format("{0}@{1}", newRecord == null ? "null" : NetManager.SerializeJSON<RunnerProfile.TrackRecord>(newRecord), dS == null ? "null" : NetManager.SerializeJSON<RunnerProfile.DailyStatus>(dS));
			NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.UpdateRunner, playload);
        }
        else
        {
			XMLManager.SaveXml<RunnerProfile>(StorageDataPath.GetInternalDataPath(), "RunnerProfile", currentRunnerProfile);
        }
    }
    
	/// <summary>
	/// Returns -1 when no profile is loaded, 0 when the track has no record, and otherwise the
	/// stored best score. Unlock treats a score above 0 as played.
	/// </summary>
	public static int GetBestShot(int course, int index)
	{
		if (currentRunnerProfile == null)
			return -1;

		RunnerProfile.TrackRecord trackRecord = currentRunnerProfile.RunnerRecord.Find(x=> x.Course == course.ToString() && x.Index == index.ToString());
		if (trackRecord != null)
		{
			return trackRecord.BestScore;
		}
		return 0;
    }

	/// <summary>
	/// Returns null both when there is no profile and when there is no record. Otherwise it returns
	/// the profile's own list, not a copy.
	/// </summary>
	public static List<RunnerProfile.Reward> GetRewardedList(int course, int index)
	{
		if (currentRunnerProfile == null)
			return null;

		RunnerProfile.TrackRecord trackRecord = currentRunnerProfile.RunnerRecord.Find(x=> x.Course == course.ToString() && x.Index == index.ToString());
		if (trackRecord != null)
		{
			return trackRecord.Rewards;
		}
		return null;
	}

    /// <summary>
    /// Makes a track button interactable, sets its cup status sprite and tints its cup image. The
    /// "cup" child must exist. When c and i are given, Completed shows only if a record exists and
    /// none of its flags is false.
    /// </summary>
    public void RunnerSetLock(Transform parent, int c = -1, int i = -1)
    {
        parent.GetComponent<Button>().interactable = true;
        Transform go = parent.FindChild("cup").FindChild("status");
        Transform hat = parent.FindChild("cup").FindChild("Image");

        if (go != null)
        {
            go.GetComponent<Image>().sprite = NotCompleted;
            if (c != -1 && i != -1)
            {
                var rewarded = RunnerProfileManager.GetRewardedList(c, i);
                if (rewarded != null && rewarded.Find(x=> x.validate == false) == null)
                    go.GetComponent<Image>().sprite = Completed;
                else
                    go.GetComponent<Image>().sprite = NotCompleted;
            }
        }
        if (hat != null)
        {
            hat.GetComponent<Image>().color = new Color(168f / 255f, 134f / 255f, 102f / 255f, 255f / 255f);
        }
    }

	/// <summary>
	/// True only when tracks 1 to 8 each have a record with no false flag; track 0 is not checked.
	/// A record with an empty reward list counts as completed.
	/// </summary>
	bool CourseCompleted(int course)
	{
		for (int i = 1; i < 9; i++) 
		{
			var list = GetRewardedList (course, i);

			if (list != null && list.Find(x=> x.validate == false) == null)
				continue;
			
			return false;
		}
		return true;
    }

    /// <summary>
    /// Rebuilds the whole selection screen. For each course it shows the cup if the course is
    /// complete. It then walks tracks 0 to 8: in GODMODE each track and the one after it unlock.
    /// Otherwise, a track with a best score above 0 unlocks itself and the next one, and a scored
    /// track 8 opens the next course's button and hides its "lock" child.
    /// </summary>
    void Unlock()
    {
        Transform nextTrack = null;
        bool checkIfCourseCompleted;
        
        foreach (Button b in ButtonToUnlock)
        {
			// && binds tighter than ||, so GODMODE alone enables the buttons even when the profile
			// is null. The buttons are shown in every case.
			if (currentRunnerProfile != null && currentRunnerProfile.RunnerRecord.Count > 0 || ProfileManager.GODMODE) 
			{
				if (b != null)
					b.interactable = true;
			}
			if (b != null)
				b.gameObject.SetActive (true);
        }

        //lock course
        for (int j = 0; j < CourseThemeLock.Count; j++)
        {
            checkIfCourseCompleted = CourseCompleted(j);

            // For the last course this branch is skipped, so nextTrack keeps the value from the
            // previous pass, which is the last course's own button.
            if (j + 1 < CourseThemeLock.Count && CourseThemeLock[j + 1] != null)
            {
                //first track (next)
                nextTrack = CourseThemeLock[j + 1].transform.FindChild("Button");
            }

            if (checkIfCourseCompleted)
            {
                CourseThemeLock[j].transform.FindChild("Button").FindChild("Text").FindChild("Cup").gameObject.SetActive(true);
            }

            //lock track
            for (int i = 0; i < 9; i++)
            {
                //cheat mode
                if (ProfileManager.GODMODE == true)
                {
                    if (i == 8 && nextTrack != null)
                    {
                        nextTrack.GetComponent<Button>().interactable = true;
                        nextTrack.GetComponent<Image>().color = Color.white;
                        nextTrack.FindChild("Image").GetComponent<Image>().color = Color.white;
                        Transform nextLock = nextTrack.FindChild("lock");
                        if (nextLock != null)
                        {
                            nextLock.gameObject.SetActive(false);
                        }
                    }
                    RunnerSetLock(TrackSelectionParent[j].transform.FindChild("tracks").FindChild((i + 1).ToString()), j, i);
                    Transform currentTrack = TrackSelectionParent[j].transform.FindChild("tracks").FindChild((i + 2).ToString());
                    if (currentTrack != null)
                    {
                        RunnerSetLock(currentTrack, j, i + 1);
                    }
                }
                else
                {
                    // Without a profile this returns -1, so no track unlocks in this branch.
                    int bestScore = RunnerProfileManager.GetBestShot(j, i);
                    if (bestScore > 0)
                    {
                        if (i == 8 && nextTrack != null)
                        {
                            nextTrack.GetComponent<Button>().interactable = true;
                            nextTrack.GetComponent<Image>().color = Color.white;
                            nextTrack.FindChild("Image").GetComponent<Image>().color = Color.white;
                            Transform nextLock = nextTrack.FindChild("lock");
                            if (nextLock != null)
                            {
                                nextLock.gameObject.SetActive(false);
                            }
                        }
                        if (TrackSelectionParent[j] != null)
                        {
                            RunnerSetLock(TrackSelectionParent[j].transform.FindChild("tracks").FindChild((i + 1).ToString()), j, i);
                        }
                        if (TrackSelectionParent[j] != null)
                        {
                            // This child is null-checked because for i = 8 it names child "10".
                            Transform currentTrack = TrackSelectionParent[j].transform.FindChild("tracks").FindChild((i + 2).ToString());
                            if (currentTrack != null)
                            {
                                RunnerSetLock(currentTrack, j, i + 1);
                            }
                        }
                    }
                }
            }
        }
    }
}

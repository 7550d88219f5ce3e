/*
 * Drives one city-builder hero's tasks, from choosing them to paying for them. FillTaskAvailable
 * lists the tasks the camping level and the buildings on the plots allow. StartTask,
 * StartConstruct and StartActivity pick a target building, store it in currentBuilding, set
 * nextActionConstruct and request a path. LaunchTaskAfterAstar reads those two fields to start the
 * matching timed task, then tells the server or requests an autosave, so one of the start methods
 * must run first. FinishTask shows the gain and frees the hero, and GiveRewardTask credits the
 * currencies and clears the hero's current task.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using static NetworkLowAPI;
using static XMLStructure;
using static XMLStructure.Currencies;
using static XMLStructure.DialogueEditor;
using static XMLStructure.HeroEffects;
using UnityEngine.UI;

/// <summary>
/// Expects a CityBuilderHero on the same GameObject; Start fetches it, and almost every method here
/// goes through it.
/// </summary>
public class CityBuilderTaskInGame : MonoBehaviour {

	#region Properties
	/// <summary>
	/// Reloaded from CityBuilderProfileManager.Tasks by FillTaskAvailable and StartTask;
	/// TaskConstruct reads it without reloading, so one of those must have run first.
	/// </summary>
	public CityBuilderTasks myTask;
	public List<Building> buildingToBuild;
	private int allBuldingCount = 0;
	public List<CityBuilderTasks.Settings> taskAvailable;
	/// <summary>
	/// Unlike taskAvailable, it is not created in Start, so FillTaskAvailable needs the list to
	/// exist already when it calls Clear.
	/// </summary>
	public List<CityBuilderTasks.Settings> taskAvailableHistory;
	public CityBuilderBuildingInGrid targetBatiment;
	public string timerDebug;
	/// <summary>
	/// Candidate target buildings gathered by StartTask; ClosestBuilding searches only this list.
	/// FillTaskAvailable declares a local list with the same name, which leaves this field alone.
	/// </summary>
	private List<Building> allB;
	private Vector3 currentPath;
	public string currentTask;

	public CityBuilderHero myHero;
	/// <summary>
	/// Keeps SendServer from sending StartTask twice; online, FinishTask sets it back to false.
	/// </summary>
	public bool sendclient;
	[Header("GUI")]
	public GameObject CurrencyGUI;
	public Image CurrencyImage;
	public Text CurrencyText;

	/// <summary>
	/// Has player the following building ?
	/// </summary>
	public bool havePlayground= false;
	/// <summary>
	/// These flags are recomputed on every FillTaskAvailable call and are true only when that
	/// building currently allows a task.
	/// </summary>
	public bool haveSwimmingPool= false;
	public bool haveSanitary= false;
	public bool haveReception= false;
	public bool haveRescueCenter= false;
	#endregion

	// Use this for initialization
	void Start () {
		buildingToBuild = new List<Building>();
		taskAvailable = new List<CityBuilderTasks.Settings>();
		myHero = GetComponent<CityBuilderHero>();
		// Created here so that StartTask's Clear and AddRange on the field have a list to work on.
		allB = new List<Building>();
	}


	/// <summary>
	/// Target building shared by the start methods, LaunchTaskAfterAstar and FinishTask;
	/// ClosestBuilding also overwrites it.
	/// </summary>
	public Building currentBuilding = null;
	/// <summary>
	/// Picks the branch LaunchTaskAfterAstar runs: build, activity, or a generic task.
	/// </summary>
	nextAction nextActionConstruct = nextAction.activity;

	// Update is called once per frame
	void Update() {
		// SetGain sets the icon to opaque white, so the bubble stays visible until something
		// drives the icon's alpha to zero.
		if (CurrencyImage.color.a == 0) {
			CurrencyGUI.SetActive(false);
		}
	}

	/// <summary>
	/// Return true if the player has a building in the city.
	/// </summary>
	/// <param name="name">Building ID</param>
	/// <returns></returns>
	public bool getHasBuilding(string name) {
		if (name == "playground") { return havePlayground; }
		if (name == "swimming_pool") { return haveSwimmingPool; }
		if (name == "sanitary") { return haveSanitary; }
		if (name == "relic_reception") { return haveReception; }
		if (name == "relic_lifeguard_hq") { return haveRescueCenter; }
		return false;
	}

	/// <summary>
	/// Divides both world x and z by the grid size and truncates toward zero to get cell indices.
	/// The sign checks stop cells on either side of zero from merging. With GridSize 10, a hero at
	/// x = -3 gives -0.3 and a target at x = 4 gives 0.4; both truncate to 0, but the signs differ,
	/// so sameX stays false.
	/// </summary>
	public bool PlayerAndTargetInSamePlot(Vector3 fakeHero, GameObject target) {
		float x = fakeHero.x / CityBuilderProfileManager.GridSize;
		float z = fakeHero.z / CityBuilderProfileManager.GridSize;

		float tx = target.transform.position.x / CityBuilderProfileManager.GridSize;
		float tz = target.transform.position.z / CityBuilderProfileManager.GridSize;
		bool sameX = false;
		bool sameZ = false;

		if ((x >= 0 && tx >= 0) || (x < 0 && tx < 0)) {
			if ((int)x == (int)tx) { sameX = true; }
		}

		if ((z >= 0 && tz >= 0) || (z < 0 && tz < 0)) {
			if ((int)z == (int)tz) { sameZ = true; }
		}

		if (sameX && sameZ) { return true; }
		return false;
	}

	/// <summary>
	/// For each category, checks every task except task_01. A task counts as doable when the plots
	/// hold a free building of its target type and an evolved, healthy copy of it. The level window
	/// then decides whether the task goes to taskAvailable or to taskAvailableHistory.
	/// taskAvailable is filled in both modes; historyTask only chooses which list is returned and
	/// whether the two fixed tasks are added.
	/// </summary>
	public List<CityBuilderTasks.Settings> FillTaskAvailable(bool historyTask = false) {
		taskAvailable.Clear();
		taskAvailableHistory.Clear();
		myTask = CityBuilderProfileManager.Tasks;
		havePlayground = false;
		haveSwimmingPool = false;
		haveSanitary = false;
		haveReception = false;
		haveRescueCenter = false;

		int levelcompetence = CityBuilderProfileManager.GetLevelCamping();

		foreach (CATEGORYEXP category in System.Enum.GetValues(typeof(CATEGORYEXP))) {
			// Pour chaque catégories dispo à la fin du jeu
			// On cherche toutes les tasks. du joueur correspondant à cette category EXCEPTE la task_01 de construction de batiment
			List<CityBuilderTasks.Settings> allTask = myTask.TaskSettings.FindAll(x => x.category == category && x.ID != "task_01");
			foreach (CityBuilderTasks.Settings task in allTask) {
				// Pour chaque taches de la category, est-ce que l'on peut la faire avec notre niveau
				// On passe en revu toutes les task qui correspondent à la category
				bool checkNextTaskCat = false;


				List<Building> allB = new List<Building>();
				List<CityBuilderBuildingInGrid.PlotBuilding.BuildingData> alldata = new List<CityBuilderBuildingInGrid.PlotBuilding.BuildingData>();
				// The same index z is used for CBManager.Plots and for ListPlotBuilding, so the
				// two plot lists are expected to line up by index.
				for (int z = 0; z < myHero.myPlot.CBManager.Plots.Count; z++) {
					// Pour chaque plot
					allB.AddRange(myHero.myPlot.CBManager.Plots[z].Buildings.FindAll(x =>
						!x.heroInBuilding && // The building must be empty and hero not going to it.
						x.BuildingData != null &&
						x.BuildingData.ID == task.targetBuildingID));

					// Runs inside the plot loop, so after each plot is added, each hero on the
					// road takes out one building that shares its building's position.
					foreach (CityBuilderHero h in myHero.cityManager.BuilderHerosManager.Heros) {
						if (h.onRoadForTask) {
							int index = allB.FindIndex(x => x.BuildingData.Position == h.CurrentBuilding.BuildingData.Position);
							if (index != -1) {
								allB.RemoveAt(index);
							}
						}
					}

					// Grid data counts only with no disaster, no emergency, and no cycle data
					// containing "hero".
					alldata.AddRange(CityBuilderProfileManager.GlobalBuildingInGrid.ListPlotBuilding[z].ListBuilding.FindAll(x =>
						x.ID == task.targetBuildingID &&
							x.CurrentDisaster == XMLStructure.DisasterFX.TypeOfDisaster.None  &&
							!x.Emergency &&
							(x.Cycle == null || x.Cycle.data == null || !x.Cycle.data.Contains("hero"))
					));
				}
				// Get existing building with the world ID
				if (alldata.Find(x => x.EvolutionLvl >= 1) != null) {
					// We have a building, can we do the task ?
					if (allB.Count > 0) {
						// Needs an evolved (EvolutionLvl >= 1) copy in the grid data and at least
						// one free building object; these two need not be the same building.
						checkNextTaskCat = true;

						if (task.targetBuildingID == "playground") { havePlayground = true; }
						if (task.targetBuildingID == "swimming_pool") { haveSwimmingPool = true; }
						if (task.targetBuildingID == "sanitary") { haveSanitary = true; }
						if (task.targetBuildingID == "relic_reception") { haveReception = true; }
						if (task.targetBuildingID == "relic_lifeguard_hq") { haveRescueCenter = true; }
					}
				}

				// Both level bounds are inclusive.
				if (levelcompetence >= task.minLevel &&
					levelcompetence <= task.maxLevel &&
					checkNextTaskCat) {
					taskAvailable.Add(task);
				}

				// Gathers the tasks the hero has outgrown. Once level is at least 10, a task that
				// meets minLevel but is missing from taskAvailable must be above maxLevel. With
				// minLevel 5, maxLevel 12 and level 14, the task goes here.
				if (levelcompetence >= task.minLevel && levelcompetence >= 10 && checkNextTaskCat &&
					taskAvailable.Find(x => x.ID == task.ID) == null) {
					taskAvailableHistory.Add(task);
				}
			}
		}

		// Keeps buildingToBuild current for TaskConstruct.
		buildingToBuild = myHero.cityManager.ListBuldingToBuild();
		if (!historyTask) {
			// These two are added without any level or building check.
			taskAvailable.Add(myTask.TaskSettings.Find(x => x.ID == "task_04"));
			taskAvailable.Add(myTask.TaskSettings.Find(x => x.ID == "task_23"));
		}

		if (!historyTask) { return taskAvailable; }
		return taskAvailableHistory;
	}

	/// <summary>
	/// Returns 0 without doing anything when the hero is busy or timer is 0, and 1 once the
	/// activity is under way. Unlike StartConstruct, it marks the hero on the road, sets the task
	/// and saves right away, instead of leaving that to LaunchTaskAfterAstar.
	/// </summary>
	public int StartActivity(Vector3 tagetPos, int timer) {
		myHero.myUnit.pathEnd = false;
		if (myHero.myHeroSave.busy) { return 0; }
		nextActionConstruct = nextAction.activity;
		if (timer != 0) {
			// Moves the clicked position half a cell before GetBuildingAtPos; StartConstruct
			// applies the same offset.
			tagetPos.x -= 0.5f; tagetPos.z += 0.5f;
			for (int i = 0; i < CityBuilderProfileManager.globalMap.globalGrid.Count; i ++) {
				currentBuilding = myHero.cityManager.Plots[i].GetBuildingAtPos(tagetPos, false, false);
				if (currentBuilding != null) { break; }
			}
			// Plot IDs start at 1, so plot 3 reads ListPlotBuilding[2]. The path target is the
			// grid entry at the building's transform position.
			GetComponent<UnitV2>().FindPath2(
				CityBuilderProfileManager.globalBuildingInGrid.ListPlotBuilding[currentBuilding.GetPlotID() - 1].ListBuilding.Find(x => x.Position == currentBuilding.transform.position)
			);
			myHero.onRoadForTask = true;
			myHero.myHeroSave.onRoad = true;
		} else { return 0; }

		currentBuilding.WaitForHero();
		
		myHero.setCurrentTask("activity", timer, currentBuilding);

		myHero.SetSaveBusy(true);
		myHero.SetTaskSave("activity", currentBuilding.BuildingData);
		GPGSCenter.RequestAutoSave(.1f);
		return 1;
	}

	/// <summary>
	/// One entry in the build list: the shared task_01 settings, the name of the building to build,
	/// and its grid position.
	/// </summary>
	public struct ConstructTask {
		public CityBuilderTasks.Settings taskConstructBulding;
		public string targetBuildingID;
		public Vector3 myPathPos;
	};

	/// <summary>
	/// Sends "@"-separated fields. With a building, these are the hero name, then the task name for
	/// construct or activity and the task ID otherwise, then the building's grid x and z, its
	/// transform x and z, and the save date. With no building, it sends the name, the task ID, the
	/// hero's x and z, and the date.
	/// </summary>
	public void SendServer() {
		if (!sendclient) {
			Client NM = (Client)NetManager.Instance;
			if (myHero.CurrentBuilding != null) {
				if (myHero.currentTask.name == "construct" || myHero.currentTask.name == "activity") {
					NM.SendRequestOfType(Request.TypeOfRequest.StartTask, myHero.myHeroSave.name + "@" + myHero.currentTask.name + "@" + myHero.CurrentBuilding.BuildingData.Position.x + "@" + myHero.CurrentBuilding.BuildingData.Position.z + "@" + myHero.CurrentBuilding.transform.position.x + "@" + myHero.CurrentBuilding.transform.position.z + "@" + myHero.myHeroSave.taskSave.Date);
				} else {
					NM.SendRequestOfType(Request.TypeOfRequest.StartTask, myHero.myHeroSave.name + "@" + myHero.currentTask.ID + "@" + myHero.CurrentBuilding.BuildingData.Position.x + "@" + myHero.CurrentBuilding.BuildingData.Position.z + "@" + myHero.CurrentBuilding.transform.position.x + "@" + myHero.CurrentBuilding.transform.position.z + "@" + myHero.myHeroSave.taskSave.Date);
				}
			} else {
				NM.SendRequestOfType(Request.TypeOfRequest.StartTask, myHero.myHeroSave.name + "@" + myHero.currentTask.ID + "@" + myHero.transform.position.x + "@"  + myHero.transform.position.z + "@" + myHero.myHeroSave.taskSave.Date);
			}
			sendclient = true;
		}
	}

	/// <summary>
	/// Starts the task chosen by nextActionConstruct on currentBuilding, so a start method must
	/// have set both first.
	/// </summary>
	public void LaunchTaskAfterAstar() {
		myHero.onRoadForTask = true;
		myHero.myHeroSave.onRoad = true;
		myHero.cityManager.CurrentCameraHolder.Focus(myHero.gameObject);
		myHero.FxSelection.SetActive(true);
		currentBuilding.WaitForHero();
		myHero.SetSaveBusy(true);
		// Build: during mission_4_1, if that mission is in stock and not finished, building a
		// sanitary block first opens the speed-up dialogue. The task then lasts the building's
		// TimeToUp.
		if (nextActionConstruct == nextAction.construct) {
			if (currentBuilding.BuildingData.ID == "sanitary") {
				if (CityBuilderProfileManager.playerSave.player.MissionsStock.Find(x => x.ID == "mission_4_1") != null) {
					if (!CityBuilderProfileManager.playerSave.player.MissionsStock.Find(x => x.ID == "mission_4_1").Finish) {
						// Dial
						Dialogue dial = CityBuilderProfileManager.Dial.dialoguesData.Find(x => x.dialogues[0].dialogue == "dial_speedup_building");
						if (dial != null) {
							myHero.cityManager.dial.SetActive(true);
							myHero.cityManager.dial.SetText(dial.dialogues[0].dialogue, string.Empty, string.Empty);
							myHero.cityManager.dial.SetDialogueCharacter(dial.dialogues[0].character);
							myHero.cityManager.dial.ActiveCollect(false);
							myHero.cityManager.dial.ActiveObjectifCounter(false);
							myHero.cityManager.dial.ActiveReward(false);
							myHero.cityManager.dial.SetDialogue(dial);
							myHero.cityManager.dial.ActiveIcon(false);
							myHero.cityManager.dial.activeBtnOk(true);
							myHero.cityManager.dial.actionAfterDial = CityBuilderDial.AfterDial.close;
							myHero.cityManager.dial.objAfterDial = null;
						}
					}
				}
			}
			myHero.setCurrentTask("construct", currentBuilding.BuildingSettings.CurrentBuildingSetting.TimeToUp, currentBuilding);
			myHero.SetTaskSave("construct", currentBuilding.BuildingData);
		} else if (nextActionConstruct == nextAction.activity) {
			// The activity starts with a duration of 0 here; the timer passed to StartActivity is
			// not carried over.
			myHero.setCurrentTask("activity", 0, currentBuilding);
			myHero.SetTaskSave("activity", currentBuilding.BuildingData);
		} else {
			// Generic task: during mission_5_1, task_14 opens the speed-up dialogue. The task then
			// lasts TimeActionSecond.
			if (myHero.currentTask.ID == "task_14") {
				if (CityBuilderProfileManager.playerSave.player.MissionsStock.Find(x => x.ID == "mission_5_1") != null) {
					if (!CityBuilderProfileManager.playerSave.player.MissionsStock.Find(x => x.ID == "mission_5_1").Finish) {
						// Dial
						Dialogue dial = CityBuilderProfileManager.Dial.dialoguesData.Find(x => x.dialogues[0].dialogue == "dial_speedup_task");
						if (dial != null) {
							myHero.cityManager.dial.SetActive(true);
							myHero.cityManager.dial.SetText(dial.dialogues[0].dialogue, string.Empty, string.Empty);
							myHero.cityManager.dial.SetDialogueCharacter(dial.dialogues[0].character);
							myHero.cityManager.dial.ActiveCollect(false);
							myHero.cityManager.dial.ActiveObjectifCounter(false);
							myHero.cityManager.dial.ActiveReward(false);
							myHero.cityManager.dial.SetDialogue(dial);
							myHero.cityManager.dial.ActiveIcon(false);
							myHero.cityManager.dial.actionAfterDial = CityBuilderDial.AfterDial.close;
							myHero.cityManager.dial.objAfterDial = null;
						}
					}
				}
			}
			myHero.setCurrentTask("task", myHero.currentTask.TimeActionSecond, currentBuilding);
			myHero.SetTaskSave(myHero.currentTask.ID, currentBuilding.BuildingData);
		}
		// Online, only the server is told; the autosave request is made only offline.
		if (!ProfileManager.offline) {
			Debug.Log("NOT OFFLINE (CBTI)");
			Client NM = (Client)NetManager.Instance;
			SendServer();
		} else {
			GPGSCenter.RequestAutoSave(.1f);
		}
	}

	/// <summary>
	/// Returns 0 when the hero is busy or DebitBeforeConstruct refuses, so the cost is taken before
	/// any path is requested. Marking the hero on the road is left to LaunchTaskAfterAstar.
	/// </summary>
	public int StartConstruct(Vector3 tagetPos, int timer) {
		if (myHero.myHeroSave.busy) { return 0; }
		tagetPos.x -= 0.5f; tagetPos.z += 0.5f;
		for (int i = 0; i < CityBuilderProfileManager.globalMap.globalGrid.Count; i++) {
			currentBuilding = myHero.cityManager.Plots[i].GetBuildingAtPos(tagetPos, false, false);
			if (currentBuilding != null) { break; }
		}
		if (!currentBuilding.DebitBeforeConstruct(myHero)) { return 0; }
		GetComponent<UnitV2>().FindPath2(CityBuilderProfileManager.globalBuildingInGrid.ListPlotBuilding[currentBuilding.GetPlotID() - 1].ListBuilding.Find(x => x.Position == currentBuilding.transform.position));
		myHero.myUnit.pathEnd = false;
		nextActionConstruct = nextAction.construct;
		currentBuilding.WaitForHero();
		return 1;
	}

	public void CompareDistBuilding(int dist, Vector3 _currentBuilding, bool arrived = false) {
	}

	/// <summary>
	/// Compares squared distances, which gives the same order as real distances. -1 means "nothing
	/// found yet", and on a tie the first building is kept. As a side effect it sets
	/// currentBuilding, and it returns null when allB is empty.
	/// </summary>
	public CityBuilderBuildingInGrid.PlotBuilding.BuildingData ClosestBuilding() {
		Building final = null;
		float Mindist = -1;

		for (int i = 0; i < allB.Count; i ++) {
			float distance = (transform.position - allB[i].BuildingData.Position).sqrMagnitude;
			if (Mindist == -1) {
				Mindist = distance;
				final = allB[i];
			} else if (distance < Mindist) {
				Mindist = distance;
				final = allB[i];
			}
		}

		if (final != null) {
			currentBuilding = final;
			return final.BuildingData;
		}
	

		return null;
	}

	#region TaskPrime

	/// <summary>
	/// Branches on the copied task's targetBuildingID: "???" means build, any other non-empty value
	/// means a task at that building type, and an empty value means a timed task where the hero
	/// stands. It returns early while the hero is busy.
	/// </summary>
	public void StartTask(CityBuilderButtonTask ID) {
		currentTask = string.Empty;
		myHero.myUnit.pathEnd = false;
		if (myHero.myHeroSave.busy) { return; }
		nextActionConstruct = nextAction.activity;
		myTask = CityBuilderProfileManager.Tasks;
		// Keeps the last match; if no ID matches, myHero.currentTask keeps its old value.
		for (int i = 0; i < myTask.TaskSettings.Count; i ++) {
			if (myTask.TaskSettings[i].ID == ID.myTask.ID) {
				myHero.currentTask = CityBuilderTasks.Settings.deepCopy(myTask.TaskSettings[i]);
			}
		}

		if (myHero.currentTask.targetBuildingID == "???") {
			if (allB != null) { allB.Clear(); }
			// Matches the button's targetBuildingID, not the task's, and keeps only buildings
			// still marked MustBeBuilded.
			allB = myHero.cityManager.ListBuldingToBuild().FindAll(x => 
				x.BuildingSettings.Name == ID.targetBuildingID && x.MustBeBuilded
			);
			foreach (CityBuilderHero h in myHero.cityManager.BuilderHerosManager.Heros) {
				if (h.myHeroSave.busy && h.CurrentBuilding != null) {
					int index = allB.FindIndex(x => x.BuildingData.Position == h.CurrentBuilding.BuildingData.Position);
					if (index != -1) {
						allB.RemoveAt(index);
					}
				}
			}
			allBuldingCount = allB.Count;
			currentTask = "construct";
			nextActionConstruct = nextAction.construct;
			//Check if exist with the same plot than hero
			List<Building> temp = allB.FindAll(x => x.PlotManager.CurrentID == myHero.myPlot.CurrentID);
			// A single candidate on the hero's own plot is used directly. With zero or several,
			// ClosestBuilding searches every candidate, including those on other plots.
			if (temp == null || temp.Count == 0) {
				GetComponent<UnitV2>().FindPath2(ClosestBuilding());
			} else if (temp.Count == 1) {
				currentBuilding = temp[0];
				GetComponent<UnitV2>().FindPath2(temp[0].BuildingData);
			} else {
				GetComponent<UnitV2>().FindPath2(ClosestBuilding());
			}
		} else if (myHero.currentTask.targetBuildingID != string.Empty) {
			currentTask = myHero.currentTask.ID;
			nextActionConstruct = nextAction.task;
			if (allB != null) { allB.Clear(); }
			// Gathers every building of the target type from each plot, whatever its state.
			for (int i = 0; i < CityBuilderProfileManager.globalMap.globalGrid.Count; i ++) {
				allB.AddRange(myHero.cityManager.Plots[i].Buildings.FindAll(x =>
				x.BuildingSettings.Name == myHero.currentTask.targetBuildingID));
			}
			foreach (CityBuilderHero h in myHero.cityManager.BuilderHerosManager.Heros) {
				if (h.myHeroSave.busy) {
					int index = -1;
					if (h.CurrentBuilding == null) {
						index = -1;
					} else {
					    index = allB.FindIndex(x => x.BuildingData.Position == h.CurrentBuilding.BuildingData.Position);
					}
					// Removes a busy hero's building only when the object name also matches, not
					// just the position.
					if (index != -1 && allB[index].name == h.CurrentBuilding.name) {
						allB.RemoveAt(index);
					}
				}
			}
			// Unbuilt, emergency and disaster buildings are left out while another one remains.
			List<Building> usable = allB.FindAll(x => !x.MustBeBuilded && !x.BuildingData.Emergency && x.BuildingData.CurrentDisaster == XMLStructure.DisasterFX.TypeOfDisaster.None);
			if (usable.Count > 0)
				allB = usable;

			allBuldingCount = allB.Count;
			// Prefers a usable building on the hero's own plot, using the same filter as above.
			List<Building> temp = allB.FindAll(x => 
				x.PlotManager.CurrentID == myHero.myPlot.CurrentID && 
				!x.MustBeBuilded &&
				!x.BuildingData.Emergency &&
				x.BuildingData.CurrentDisaster == XMLStructure.DisasterFX.TypeOfDisaster.None
			);
			
			if (temp == null || temp.Count == 0) {
				GetComponent<UnitV2>().FindPath2(ClosestBuilding());
			} else if (temp.Count == 1) {
				currentBuilding = temp[0];
				GetComponent<UnitV2>().FindPath2(temp[0].BuildingData);
			} else {
				GetComponent<UnitV2>().FindPath2(ClosestBuilding());
			}
		} else {
			// Runs with no target building, so currentBuilding is cleared and the server hears
			// about the task before the timer is worked out.
			currentBuilding = null;
			myHero.SetTaskSave(myHero.currentTask.ID, transform.position);
			if (!ProfileManager.offline) {
				Client NM = (Client)NetManager.Instance;
				SendServer();
			}
			// Scales the duration by the hero's TaskTime effect for the category and truncates it;
			// 120 s with a factor of 0.75 gives 90.
			myHero.myHeroSave.StartTimerActivity = (int)(myHero.currentTask.TimeActionSecond * myHero.GetHeroEffectValueFromType(HeroEffects.EffectType.TaskTime, myHero.currentTask.category.ToString()));
			myHero.SetScrollDuration(myHero.myHeroSave.StartTimerActivity);
			myHero.timer.LaunchTimer(myHero.myHeroSave.StartTimerActivity);
			myHero.SetSaveBusy(true);
			myHero.setCurrentTask(myHero.currentTask, currentBuilding);
		}
		// Reached on every path except the busy early return.
		GPGSCenter.RequestAutoSave(.1f);
	}

	#endregion

	/// <summary>
	/// Applies FormuleRewardFromTask, then the hero's TaskGain effect, and truncates. If the base
	/// formula gives 60 and the effect is 1.5, the result is 90.
	/// </summary>
	public int FormuleRewardTask(int amount) {
		return (int)(FormuleRewardFromTask(amount, myHero.currentTask) * myHero.GetHeroEffectValueFromType(HeroEffects.EffectType.TaskGain, myHero.currentTask.category.ToString()));
	}

	/// <summary>
	/// Skips gains shown as "0" or "-0". The bubble only appears during the Play or Shop phase,
	/// though its sprite and text are always updated.
	/// </summary>
	public void SetGain(string text, Sprite icon) {
		if (text == "0" || text == "-0") {
			return;
		}
		CurrencyImage.sprite = icon;
		CurrencyImage.color = Color.white;
		CurrencyText.text = text;
		CurrencyText.transform.parent.gameObject.SetActive(true);
		if (myHero.cityManager.CurrentGamePhase == CityBuilderManager.GamePhase.Play || myHero.cityManager.CurrentGamePhase == CityBuilderManager.GamePhase.Shop)
		CurrencyGUI.SetActive(true);
	}

	/// <summary>
	/// Credits only the Soft and Smiley rewards, each scaled by FormuleRewardTask. Clearing
	/// currentTask afterwards makes any later FinishTask call return at once.
	/// </summary>
	public void GiveRewardTask() {
		if (myHero.currentTask.ID != null) {
			Debug.Log(myHero.currentTask.ID);
			LocalCurrency soft = myHero.currentTask.reward.Find(x => x.Id == TypeOfCurrency.Soft);
			LocalCurrency smiley = myHero.currentTask.reward.Find(x => x.Id == TypeOfCurrency.Smiley);
			if (soft != null) {
				myHero.cityManager.CreditCurrencyCB(soft.Id, FormuleRewardTask(soft.Amount), true);
			}
			if (smiley != null) {
				myHero.cityManager.CreditCurrencyCB(smiley.Id, FormuleRewardTask(smiley.Amount), true);
			}
			CurrencyText.transform.parent.GetComponent<Animator>().Play("collect_bubble");
			myHero.currentTask = null;
		} else {
			Debug.LogError("!ERROR! " + myHero.Name + " has no current task and we try to give him a reward! (CityBuildertaskinGame)");
		}
	}

	/// <summary>
	/// The bubble shows only reward[0], while GiveRewardTask credits Soft and Smiley separately.
	/// The hero is placed just beside the building. currentTask is left set for GiveRewardTask to
	/// use.
	/// </summary>
	public void FinishTask() {
		if (myHero.currentTask == null) { return; }
		if (!ProfileManager.offline) {
			Client NM = (Client)NetManager.Instance;
			NM.SendRequestOfType(Request.TypeOfRequest.FinishTask, myHero.myHeroSave.name + "@" + myHero.currentTask.name + "@" + "1");
			sendclient = false;
		}
		int currentValue = myHero.currentTask.reward[0].Amount;
		SetGain(FormuleRewardTask(myHero.currentTask.reward[0].Amount).ToString(), ProfileManager.GetCoinSprite((int)myHero.currentTask.reward[0].Id));

		if (currentBuilding != null) {
			Vector3 finalPos = currentBuilding.transform.position;
			finalPos.x -= .2f;
			finalPos.z += .2f;
			myHero.transform.position = finalPos;
		}
		myHero.SetCollect(true);
		myHero.SetSaveBusy(false);
		myHero.SetScrollDuration(-1);
		myHero.checkMyFeet();
		myHero.checkPosition();
	}

	public void ResetTask() {
	}

	#region Taches Heros

	/// <summary>
	/// Makes one entry per building in buildingToBuild, which FillTaskAvailable fills in; every
	/// entry shares the task_01 settings.
	/// </summary>
	public List<ConstructTask> TaskConstruct() {
		List<ConstructTask> allTask = new List<ConstructTask>();
		for (int i = 0; i < buildingToBuild.Count; i++) {
			ConstructTask currentTask = new ConstructTask();
			currentTask.taskConstructBulding = new CityBuilderTasks.Settings();
			currentTask.taskConstructBulding = myTask.TaskSettings.Find(x => x.ID == "task_01");
			currentTask.targetBuildingID = buildingToBuild[i].BuildingSettings.Name;
			currentTask.myPathPos = buildingToBuild[i].BuildingData.Position;
			allTask.Add(currentTask);
		}

		return allTask;
	}

	/// <summary>
	/// Picks one of three consecutive IDs by level band: 1–9 gives startID, 10–19 gives startID+1,
	/// and 20–998 gives startID+2. The ID is padded to two digits, so startID 5 at level 12 gives
	/// "task_06". A level of 0 or less, 999 or more, or building false adds nothing.
	/// </summary>
	void addCorrectTask(bool building, int levelcompetence, int startID) {
		string nameTask = "task_";
		if (building) {
			if (levelcompetence > 0 && levelcompetence < 10) {
				nameTask = string.Format("task_{0:00}", startID);
				taskAvailable.Add(myTask.TaskSettings.Find(x => x.ID == nameTask));
			} else if (levelcompetence >= 10 && levelcompetence < 20) {
				nameTask = string.Format("task_{0:00}", startID + 1);
				taskAvailable.Add(myTask.TaskSettings.Find(x => x.ID == nameTask));
			} else if (levelcompetence >= 20 && levelcompetence < 999) {
				nameTask = string.Format("task_{0:00}", startID + 2);
				taskAvailable.Add(myTask.TaskSettings.Find(x => x.ID == nameTask));
			}

		}
	}

	#endregion

	void resetAnimation() {
		// Sets the body Animator's "state" parameter back to 0.
		myHero.body.transform.GetComponent<Animator>().SetInteger("state", 0);
	}

	#region formule

	/// <summary>
	/// formule de calcul pour les reward (en fonction du niveau de camping
	/// </summary>
	/// <param name="amount"></param>
	/// <returns></returns>
	public static int FormuleRewardFromTask(int amount, CityBuilderTasks.Settings pTask) {
		int reward = -1;
		int mycurAmount = amount;
		int taskMinLvl = pTask.minLevel;
		reward = (int)(mycurAmount * (1 + 0.1 * (CityBuilderProfileManager.GetLevelCamping() - taskMinLvl)));
		return reward;
	}
	#endregion


	/// <summary>
	/// Stored in nextActionConstruct to choose LaunchTaskAfterAstar's branch.
	/// </summary>
	public enum nextAction { construct, activity, task }
}

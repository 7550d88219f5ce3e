/*
 * Spawns, restores and thins out the walking townspeople of one plot. FixedUpdate restores them
 * once each time the game enters Play or Social phase, and passing through Logs phase rearms that
 * restore. Otherwise it removes one idle peon per step while the count exceeds nbMaxPop or
 * destroyPeon is above zero. CreateTmpPeon rebuilds the plot's destination list, spawns a peon at
 * a position and hands it that list. In Social phase spawning runs as a coroutine and may dress
 * the peons of plot 0 as heroes.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using UnityEngine.EventSystems;
using static XMLStructure.CityBuilderBuildingInGrid.PlotBuilding;

public class CityBuilderPeonManager : MonoBehaviour {

	public List<GameObject> listPeon;
	public GameObject peonPrefab;
	private int population;

	public int nbMaxPop = 10;

	public PathRequestManager AStar;

	private CityBuilderManager manager;

	public Transform spawn;

	private int previousNbMaxPeon;



	private List<BuildingData> buildingInMyPlot;

	private int myPlot;

	// Use this for initialization
	void Start () {
		// The plot index is the number after the name's first four characters, minus one: a suffix
		// of 3 gives index 2 in manager.Plots.
		myPlot = int.Parse (transform.name.Substring (4)) - 1;
		manager = GetComponent<PlotManager> ().CBManager;
		listPeon = new List<GameObject> ();
		buildingInMyPlot = new List<BuildingData> ();
	}

	public bool oneTime;

	public bool friend;
	public int destroyPeon;

	void FixedUpdate () {

		if(CityBuilderProfileManager.PlayerSave == null){
			return;
		}
		population = listPeon.Count;
		if (manager.CurrentGamePhase == CityBuilderManager.GamePhase.Play || manager.CurrentGamePhase == CityBuilderManager.GamePhase.Social) {
            // oneTime limits the restore to one run per phase entry; phases other than Play,
            // Social and Logs return without rearming it.
            if (!oneTime) {
				if (manager.CurrentGamePhase == CityBuilderManager.GamePhase.Play)
					restorPeon ();
				else
					restorPeonSocial ();
			}
            oneTime = true;
            
		} else {
			if (manager.CurrentGamePhase == CityBuilderManager.GamePhase.Logs) {
				oneTime = false;
			}
			return;
		}


		if (population > nbMaxPop || destroyPeon > 0) {
			// A peon counts as idle when its target is null, which it sets itself once its path
			// ends.
			GameObject p = listPeon.Find(x => x.GetComponent<CityBuilderPeon>().target == null);

			if (p != null) {
				listPeon.Remove (p);
			}
			Destroy (p);

			// destroyPeon drops by one per step even when no idle peon was found.
			if (destroyPeon > 0) {
				destroyPeon--;
			}
				
		}
	}


	public void StopAllPeon(){
		for (int i = 0; i < listPeon.Count; i++) {
			listPeon [i].GetComponent<CityBuilderPeon> ().StopMe ();
		}
	}

	public void CreateTmpPeon(Vector3 pos){
		
		// The list is cleared and refilled on each call. The
		// list object is shared by every peon in the plot.
		buildingInMyPlot.Clear ();
		foreach (Building building in manager.Plots[myPlot].Buildings) {
			if ( (int) building.BuildingSettings.CurrentType >= 4000 && ! building.MustBeBuilded) {
				buildingInMyPlot.Add (building.BuildingData);
			}
		}

		// A peon is spawned only when there are at least two destinations, counting finished
		// buildings whose type value is 4000 or more.
		if (buildingInMyPlot.Count > 1) {
			string str = "City Builder/Prefabs/Characters";
			string str2 = $"{str}/{"Male_1"}";

			GameObject originGO = Resources.Load<GameObject> (str2);
			GameObject go = Instantiate (originGO);
			go.name = originGO.name;

			go.transform.SetParent (transform.FindChild ("Character"));
			go.transform.position = pos;

			UnitV2 unit = go.GetComponent<UnitV2> ();
			unit.currentPlotAStar = AStar;

			// The list has to be set before newTarget, which picks from it; the peon needs manager
			// only later, in its Update.
			go.GetComponent<CityBuilderPeon>().buildingInMyPlot = buildingInMyPlot;
			go.GetComponent<CityBuilderPeon> ().newTarget ();
			go.GetComponent<CityBuilderPeon> ().manager = manager;
           


			// On plot 0 of a friend's city, peons take hero bodies and hats in list order, one per
			// spawn, until listHeros runs out.
			if (friend && myPlot == 0 && CityBuilderProfileManager.listHeros != null && counterHeroInSocial < CityBuilderProfileManager.listHeros.Count) {
				go.GetComponent<CityBuilderPeon> ().LoadBodyHero (CityBuilderProfileManager.listHeros [counterHeroInSocial],CityBuilderProfileManager.listHats[counterHeroInSocial]);
				counterHeroInSocial++;
			} else {
				go.GetComponent<CityBuilderPeon> ().LoadBody ();
			}

			listPeon.Add (go);
		}




	}

	public void UpdateBuildingInMyPlotPeon(){
		
		buildingInMyPlot.Clear ();
		foreach (Building building in manager.Plots[myPlot].Buildings) {
			if ( (int) building.BuildingSettings.CurrentType >= 4000 && ! building.MustBeBuilded) {
				buildingInMyPlot.Add (building.BuildingData);
			}
		}

		foreach (var item in listPeon) {
			item.GetComponent<CityBuilderPeon> ().buildingInMyPlot = buildingInMyPlot;
		}
	}


	public void StartAllPeon(){
		for (int i = 0; i < listPeon.Count; i++) {
			listPeon [i].GetComponent<CityBuilderPeon> ().StartMe ();
		}
	}

	private void restorPeon(){

		// With two or more houses, a peon spawns at each house on the usual cycle; a single house
		// spawns none; with no houses, peons spawn at finished buildings whose type value is above
		// 3000.
		List<Building> houses = gameObject.GetComponent<PlotManager> ().Buildings.FindAll (x => x.BuildingSettings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House);
		List<Building> usual = houses.FindAll (x => x.BuildingData.Cycle.type == BuildingData.CycleType.UsualCycle);
		if (houses.Count > 1) {

								for (int i = 0; i < usual.Count; i++) {
										if (listPeon.Count < nbMaxPop) {
												CreateTmpPeon (usual [i].BuildingData.Position);
										}
								}
						} 
			
		if (houses.Count == 0) {

			List<Building> all = gameObject.GetComponent<PlotManager> ().Buildings.FindAll (x => (int)x.BuildingSettings.CurrentType > 3000 && !x.MustBeBuilded);

			if (all.Count > 1) {
				for (int i = 0; i < all.Count; i++) {
					if (listPeon.Count < nbMaxPop) {
						CreateTmpPeon (all [i].BuildingData.Position);
					}
				}
			}
		}


	}

	int counterHeroInSocial;
	/// <summary>
	/// Clears every peon, then spawns one per qualifying building with half a second between them;
	/// the wait still happens once the cap is reached.
	/// </summary>
	IEnumerator restorPeonSocialC(){
		foreach (var item in listPeon) {
			Destroy (item);
		}
		listPeon.Clear ();
		counterHeroInSocial = 0;
		List<Building> allb = gameObject.GetComponent<PlotManager> ().Buildings.FindAll (x => (int)x.BuildingSettings.CurrentType > 3000 && !x.MustBeBuilded);
		if (allb.Count > 1){
			for (int i = 0; i < allb.Count; i++){
				if (listPeon.Count < nbMaxPop){
					CreateTmpPeon (allb [i].BuildingData.Position);
				}
				yield return new WaitForSeconds (0.5F);
			}
		}
	}

	private void restorPeonSocial(){
		friend = true;
		// The coroutine is started by name, so the method must keep the name restorPeonSocialC.
		StartCoroutine ("restorPeonSocialC");
	}

}

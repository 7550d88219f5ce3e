/*
 * Walks one townsperson between the finished buildings of its plot and pauses at each stop before
 * moving on. CityBuilderPeonManager spawns the peon, gives it a building list shared by every peon
 * of the plot, and calls newTarget, which also fetches the UnitV2 that Update polls. Update waits
 * for UnitV2 to report the end of a path and hides the first child while a timer runs. It then
 * shows the child again and asks newTarget for another destination. LoadBody and LoadBodyHero
 * build the visible model from Resources prefabs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using UnityEngine.EventSystems;
using static XMLStructure.CityBuilderBuildingInGrid.PlotBuilding;

public class CityBuilderPeon : MonoBehaviour {

	/// <summary>
	/// Set to null on every frame once the path has ended, which is how CityBuilderPeonManager
	/// finds an idle peon to remove.
	/// </summary>
	public BuildingData target;

	private BuildingData previousTarget;
    private UnitV2 myUnit;

	private float _timer;

	public float timerInHouse = 1;


	private GameObject myHeadSet;

	public List<GameObject> bodys;
	public List<GameObject> heads_f;
	public List<GameObject> heads_m;

	public List<Texture> textures_f;
	public List<Texture> textures_m;

    public Texture seasonal_texture;



	/// <summary>
	/// The manager assigns the same list object to every peon of the plot and refills it in place.
	/// </summary>
	public List<BuildingData> buildingInMyPlot;
	public CityBuilderManager manager;

	void Update () {

		// With fewer than two buildings there is nowhere to walk, so the peon stays put.
		if (buildingInMyPlot.Count >= 2) {


			// myUnit is assigned by newTarget, which the manager calls right after spawning, so it
			// is set before this runs.
			if (myUnit.pathEnd) {

				transform.GetChild (0).gameObject.SetActive (false);

				_timer += Time.deltaTime;
				target = null;
			}

			if (target == null) {
				// The timer grows only while the path has ended, so with the default timerInHouse
				// of 1 the peon rests about one second.
				if (_timer > timerInHouse) {
					_timer = 0;

					if (manager.CurrentGamePhase == CityBuilderManager.GamePhase.Play || manager.CurrentGamePhase == CityBuilderManager.GamePhase.Social) {
						transform.GetChild (0).gameObject.SetActive (true);
					}

					newTarget ();

				}
			}
		}
	}

	public void OnDrawGizmos(){
		if (buildingInMyPlot.Count > 0) {
			for (int i = 0; i < buildingInMyPlot.Count; i++) {
				Gizmos.color = Color.black;
				Gizmos.DrawCube (buildingInMyPlot [i].Position, Vector3.one / 2);
			}
		}
	}

	public void StopMe(){
		transform.GetChild (0).gameObject.SetActive (false);
	}


	public void StartMe(){
		transform.GetChild (0).gameObject.SetActive (true);
	}

	/// <summary>
	/// The head set and texture list are chosen from the first letter of the instantiated name ('m'
	/// or 'f'), so this check must run before the rename to "mesh".
	/// </summary>
	public void LoadBody(){
		GameObject instanciateBody = Instantiate (Resources.Load ("City Builder/Prefabs/Characters/Models/" + bodys [UnityEngine.Random.Range (0, bodys.Count)].name) as GameObject);


		instanciateBody.transform.parent = this.transform;


		instanciateBody.transform.localPosition = Vector3.zero;



		if (instanciateBody.name [0] == 'm') {
			myHeadSet = Instantiate (Resources.Load ("City Builder/Prefabs/HeadSets/" + heads_m [UnityEngine.Random.Range (0, heads_m.Count)].name) as GameObject);
			instanciateBody.GetComponentInChildren<Renderer> ().material.mainTexture = textures_m [UnityEngine.Random.Range (0, textures_m.Count)];
		}

		if (instanciateBody.name [0] == 'f') {
			myHeadSet = Instantiate (Resources.Load ("City Builder/Prefabs/HeadSets/" + heads_f [UnityEngine.Random.Range (0, heads_f.Count)].name) as GameObject);
			instanciateBody.GetComponentInChildren<Renderer> ().material.mainTexture = textures_f [UnityEngine.Random.Range (0, textures_f.Count)];
		}


		instanciateBody.name = "mesh";




		myHeadSet.transform.parent = instanciateBody.GetComponent<CityBuilderRefHead> ().myHead.transform;
		myHeadSet.transform.localPosition = Vector3.zero;
		myHeadSet.transform.localEulerAngles = new Vector3 (0, 0, 0);
		myHeadSet.transform.localScale = Vector3.one;
	}

    /// <summary>
    /// Returns true only when the shop has a sale event whose description contains
    /// "shop_banner_event"; with no shop, or an empty event list, it returns false.
    /// </summary>
    public bool IsSeasonalEventActive() {
        if(manager.ClassicShop == null)// case where there is no shop for now
            return false;

        if (manager.ClassicShop.CurrentSaleEvents.Count > 0
            ||  manager.ClassicShop.AreCurrentSaleEventsValid()){
            var foundItem = manager.ClassicShop.CurrentSaleEvents.Find(
                x => x.description.Contains("shop_banner_event"));

            if (foundItem != null)
                return true;
            else
                return false;
        }

        return false;
    }

	public void LoadBodyHero(string id, string hat){

		GameObject instanciateBody = Instantiate (Resources.Load ("City Builder/Prefabs/Characters/Models/hero_"+id) as GameObject);


		instanciateBody.transform.parent = this.transform;


		instanciateBody.transform.localPosition = Vector3.zero;


			myHeadSet = Instantiate (Resources.Load ("City Builder/Prefabs/HeadSets/" + hat) as GameObject);
			instanciateBody.GetComponentInChildren<Renderer> ().material.mainTexture = Resources.Load<Texture> ("City Builder/Texture/Characters/hero_" + id);





			instanciateBody.name = "mesh";




		myHeadSet.transform.parent = instanciateBody.GetComponent<CityBuilderRefHead> ().myHead.transform;
		myHeadSet.transform.localPosition = Vector3.zero;
		myHeadSet.transform.localEulerAngles = new Vector3 (0, 0, 0);
		myHeadSet.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Picks a random index, moves off the building the peon stands on, and recurses on a zero
	/// position or a repeat of the last target.
	/// </summary>
	public void newTarget(){

		if (buildingInMyPlot.Count == 1) {
			return;
		}

		int num = UnityEngine.Random.Range(0,buildingInMyPlot.Count);
        
		if (Mathf.Approximately (transform.position.x, buildingInMyPlot [num].Position.x)) {
			if (Mathf.Approximately (transform.position.z, buildingInMyPlot [num].Position.z)) {
				// With three buildings and the peon on index 2, num becomes 3, which is past the
				// end, so it drops to 1; with two buildings, 1 becomes 2 and then 0.
				num++;
				if (num >= buildingInMyPlot.Count) {
					num -= 2;
				}
			}
		}

		target = buildingInMyPlot [num];
		if (target.Position == new Vector3(0,0,0) || (previousTarget == target && buildingInMyPlot.Count >= 2)) {
			newTarget ();
			return;
		}

        if (myUnit == null)
            myUnit = GetComponent<UnitV2>();

        _timer = 0;

        myUnit.pathEnd = false;
        // The path starts at the previous destination when there is one, otherwise at the current
        // position.
        if (previousTarget != null)
            myUnit.FindPath2(target, false, previousTarget.Position);
        else
            myUnit.FindPath2(target, false, transform.position);

        previousTarget = target;
	}



}

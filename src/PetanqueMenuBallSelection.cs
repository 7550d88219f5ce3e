/*
 * Lets one or two players pick a ball material from a grid of ball packs on a menu. On enable,
 * SortBallPacks lays out the packs, default materials are assigned, and each selector's starting
 * anchored position is saved. SetBall then moves the active player's selector onto the chosen pack
 * and, with two human players, hands the next pick to the other player. OnDisable puts the
 * selectors back at the saved positions, so those positions must be recorded before any SetBall
 * call.
 */
using UnityEngine;
using static XMLStructure.PetanqueProfile;
using System.Collections.Generic;

public class PetanqueMenuBallSelection : MonoBehaviour {

	public RectTransform[] PlayersSelector;
	public PetanquePlayerBehaviour[] PlayersBehaviour;
	public Material[] BallMats;
	public List<GameObject> BallPacks;
	public int initialY;

	private bool onlyOneSelector = false;
	public int offsetY = 400;
	public int offsetX = 500;
	public int initialX = 500;

	public bool OnlyOneSelector{
		get{
			return onlyOneSelector;
		}
	}

	private int playerID;
	private Vector2[] OffsetPlayersSelector;
	private int currentPlayerBallID;

	public void SetBall(int id){
		PlayersBehaviour [playerID].BallMaterial = BallMats [id];
		PlayersSelector [playerID].gameObject.SetActive (false);
		Vector2 tempAR = PlayersSelector [playerID].anchoredPosition;
		tempAR.x = OffsetPlayersSelector [playerID].x + 500 * (id % 10);
		tempAR.y = OffsetPlayersSelector [playerID].y - 400 * (id / 10);


		// Packs are matched by a name containing id + 1, so id 4 looks for the first pack whose
		// name contains "5"; with no match the selector keeps its previous position.
		int idx = BallPacks.FindIndex (x => x.name.Contains ((id + 1).ToString ()));

		if (idx != -1) {
			PlayersSelector [playerID].anchoredPosition = BallPacks [idx].GetComponent<RectTransform> ().anchoredPosition;
		}


		if (PlayersSelector.Length > 0) {
			PlayersSelector [playerID].gameObject.SetActive (true);
		}
		if (!onlyOneSelector) {
			// Alternates between 0 and 1 so the next pick goes to the other player; with a single
			// selector, player 0 keeps every pick.
			playerID = playerID == 1 ? 0 : 1;
		}

		currentPlayerBallID = id;
	}

	public Material GetIABallMaterial(){
		int id = Random.Range (0, BallMats.Length - 1);
		if (id == currentPlayerBallID) {
			id = (id + 1 < BallMats.Length-1 ? id + 1 : id-1);
		}
		return BallMats [id];
	}

	public void SetBall(bool versus){
		if (versus && !PlayersBehaviour [playerID].BallMaterial.name.Contains ("02") && !PlayersBehaviour [playerID].BallMaterial.name.Contains ("11")) {
			// The last two characters of the material name are read as a one-based number, so a
			// name ending in "07" calls SetBall(6).
			string id = PlayersBehaviour [playerID].BallMaterial.name.Substring (PlayersBehaviour [playerID].BallMaterial.name.Length - 2);
			SetBall (int.Parse(id) - 1);
		}
	}

	public void SortBallPacks(){
		int x = 0;
		int y = 0;

		List<PetanqueItem> listBallAdded = PetanqueProfileManager.GetItemsSorted ("ball");


		// The "02" and "11" packs are pinned at the origin and one row below it, and the loop
		// below skips them.
		int idx = BallPacks.FindIndex (bp => bp.name.Contains ("02"));
		if (idx != -1) {
			BallPacks [idx].GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;
		}
		
		idx = BallPacks.FindIndex (bp => bp.name.Contains ("11"));
		if (idx != -1) {
			BallPacks [idx].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, -offsetY);
		}
		


		for (int i = 0; i < listBallAdded.Count; i++) {
			if(!listBallAdded[i].Id.Contains("02") && !listBallAdded[i].Id.Contains("11")){
				// Remaining packs fill columns of two rows in profile order: the first goes to
				// (initialX, initialY), the second one offsetY lower, and the third starts the
				// next column at initialX + offsetX.
				Vector2 pos = new Vector2 (initialX + x * offsetX, initialY - y * offsetY);
				y++;
				if (y == 2) {
					x++;
					y = 0;
				}
				
				int index = BallPacks.FindIndex (bmp => bmp.name.Contains(listBallAdded[i].Id.Substring(listBallAdded[i].Id.Length - 2)));
				
				BallPacks [index].GetComponent<RectTransform> ().anchoredPosition = pos;
			}
		}
	}


	void OnEnable(){
		SortBallPacks ();

		playerID = 0;
		PlayersBehaviour [playerID].BallMaterial = BallMats [1];

		if (((PetanqueIAManager)PlayersBehaviour [1]).isIA) {
			onlyOneSelector = true;
			PlayersSelector [1].gameObject.SetActive (false);
			PlayersBehaviour [1].BallMaterial = BallMats[Random.Range(0, BallMats.Length-1)];
		} else {
			onlyOneSelector = false;
			PlayersSelector [1].gameObject.SetActive (true);
			PlayersBehaviour [1].BallMaterial = BallMats [10];
			Debug.Log ("BALL MATERIAL 10 SETTED");
		}

		if (PlayersSelector.Length > 0) {
			// These are saved after SortBallPacks and before any SetBall, and they are the
			// positions OnDisable restores.
			OffsetPlayersSelector = new Vector2[PlayersSelector.Length];
			for (int i = 0; i < PlayersSelector.Length; i++) {
				OffsetPlayersSelector [i] = PlayersSelector [i].anchoredPosition;
			}
		}
	}

	void OnDisable(){
		for (int i = 0; i < PlayersSelector.Length; i++) {
			PlayersSelector [i].anchoredPosition = OffsetPlayersSelector [i];
		}
	}
}

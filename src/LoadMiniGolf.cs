using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds one mini golf track from the XML export under this object, and fills the pause, in-game
/// and victory screens for it.
/// </summary>
public class LoadMiniGolf : MiniGameLoader
{
	public bool                         IsDaily { get; set; }
	public int                          MaxCourse = 3;
	public InputField                   C;
	public InputField                   I; 
	public Button                       B;
	public Button                 		R;
	public Button                       DQ;
	public InputField                   IDQ;
	public Text                 		T1;
	public Text                 		T2;
	public GameObject			        PowerUpCanvas;
	public Vector3                      CameraInitialPos { get; set; }
	public float                        MagnetOffset { get; set; }
	public int                          course;
	public int                          index;
	public XMLStructure.MiniGolf.reward currentReward;
	public List<XMLStructure.MiniGolfProfile.Reward> rew { get; set; } 
	public int                          bShot { get; set; }
	public static int                   MaxTrackPerCourse = 9;
	public bool                         load;

	public GameObject                   Core;
	public List<GameObject>             targets = new List<GameObject>();
	public GameObject                   Track { get; set; }
	public List<GameObject>             module = new List<GameObject>();
	public MiniGolfDailyManager         mGDM;

	public Text                         TitlePauseScreen;
	public Text                         TitleWinScreen;
	public Text                         GoldWinScreen;

	public GameObject					TabInGame;
	public List<GameObject>				RowWinScreen = new List<GameObject>();

	public List<GameObject>  			RowTabInGame = new List<GameObject> ();
	public Image 						BestScore;
	public Image						NewBestScore;

	public GameObject                   CommonObject;
	public Renderer                     FloorExtraTrack;
	public AudioManager		            AManager;

	public Animator AnimWhenLoad;
	public Text AnimText;

	// Update is called once per frame
	void Update ()
	{
		if(load)
		{
			// Leaves load set when course or index is out of range, so this check runs again every
			// frame until they change.
			if(course >= MaxCourse || index >= MaxTrackPerCourse)
				return;
			LoadLvl();
			load = false;
		}
	}

	// Destroy properly all the old level
	void DestroyLvl()
	{
		Destroy(Track);
		module.Clear();
		targets.Clear();
	}

	// Load Level
	void LoadLvl()
	{
		string pathToMap = string.Format("Mini Golf/XML/{0}", "exportTrack");
		XMLStructure.MiniGolf Map = XMLManager.OpenXml<XMLStructure.MiniGolf>(pathToMap);
		// Tracks are stored flat, course after course; with 9 tracks per course, course 1 index 2
		// is entry 11.
		int idx = course * MaxTrackPerCourse + index;
		// If out of bound return; all levels has been gone through
		if (Map.Tracks.Count <= idx)
			return;

		// Change the FloorExtraTrack Texture with the good course
		if (FloorExtraTrack != null)
		{
			// Courses are numbered from one in texture names, so course 0 loads "theme01_ground".
			string themeName = string.Format("theme{0:00}_ground", course + 1);
			string pathToTheme = string.Format("Mini Golf/Textures/{0}", themeName);
			FloorExtraTrack.material.mainTexture = Resources.Load<Texture>(pathToTheme);
		}

		CameraInitialPos = Map.Tracks [idx].CameraInitPos;
		MagnetOffset = Map.Tracks [idx].magnetOffset;
		Track = new GameObject ();
		Track.transform.parent = this.transform;
		Track.name = Map.Tracks [idx].Id;
		Track.transform.localPosition = Vector3.zero;

		// Load Each Module
		foreach(XMLStructure.MiniGolf.module mod in Map.Tracks[idx].ListOfModule)
		{
			GameObject go = LoadModule(Track.transform, mod);
			if (go != null)
				module.Add(go);
		}

		// Load All Prop on track
		GameObject propsRoot = new GameObject();
		propsRoot.name = "props";
		propsRoot.transform.parent = Track.transform;

		foreach(XMLStructure.MiniGolf.props prop in Map.Tracks[idx].ListOfProps)
		{
			GameObject go = LoadProps(propsRoot.transform, prop);
		}

		// Load Goal
		LoadEnd(this.transform, Map.Tracks [idx].EndPoint);

		currentReward = Map.Tracks[idx].Rewards;

		// Load Win Pause and InGame Screen
		InitPauseScreen();
		InitTabInGame();
		InitWinScreen();
		//End of Load Win Pause And InGame Screen

		if (mGDM != null && mGDM.currentDailyQuest != null && mGDM.currentDailyQuest.Obj == XMLStructure.MiniGolfDailyQuest.DailyQuest.TypeOfDaily.target && mGDM.currentDailyQuest.Course != null)
		{
			// Load Each Modules
			foreach (XMLStructure.MiniGolf.target tar in Map.Tracks[idx].ListOfTarget)
			{
				GameObject go = LoadTarget(Track.transform, tar);
				if(go != null)
					targets.Add(go);
			}
			// Every target after the first is drawn at half alpha, so only the first one stands
			// out.
			if (targets.Count > 1)
			{
				for (int i = 1; i < targets.Count; i++)
					targets[i].GetComponent<TargetBehaviour>().SetAlpha(0.5f);
			}
		}

		// Add edge collider
		MeshCollider meshEdge = Track.AddComponent<MeshCollider>();
		string meshNameEdge = string.Format("Mini Golf/Prefabs/Colliders/{0}", Map.Tracks[idx].edgeCollider);
		string pMatNameEdge = string.Format("Mini Golf/Prefabs/Colliders/{0}", "coating_edge");
		meshEdge.sharedMesh = Resources.Load<Mesh>(meshNameEdge);
		meshEdge.sharedMaterial = Resources.Load<PhysicMaterial>(pMatNameEdge);

		// Add Floor collider
		MeshCollider meshFloor = Track.AddComponent<MeshCollider>();
		string meshNameFloor = string.Format("Mini Golf/Prefabs/Colliders/{0}", Map.Tracks[idx].floorCollider);
		string pMatNameFloor = string.Format("Mini Golf/Prefabs/Colliders/{0}", "coating_floor");
		meshFloor.sharedMesh = Resources.Load<Mesh>(meshNameFloor);
		meshFloor.sharedMaterial = Resources.Load<PhysicMaterial>(pMatNameFloor);

		// Clear loaded asset
		Resources.UnloadUnusedAssets();		

		// Switches to the in-game music only when the menu clip is still playing, so reloading a
		// track does not restart it.
		if(AManager.ASource.clip.name.Contains("menu"))
			AManager.Play("ingame",true);
	}

	/// <summary>
	/// Collects floor mesh filters depth first: children come before their parent in the result.
	/// </summary>
	private List<MeshFilter> recGetMeshFilter(Transform t)
	{
		List<MeshFilter> result = new List<MeshFilter>();

		for (int i = 0; i < t.childCount; i++)
		{
			List<MeshFilter> mFilters = recGetMeshFilter(t.GetChild(i));
			foreach (MeshFilter mFilter in mFilters)
			{
				if (mFilter != null)
					result.Add(mFilter);
			}
		}

		MeshFilter mesh = GetMeshFilter(t);
		if (mesh != null)
			result.Add(mesh);
		return result;
	}

	private MeshFilter GetMeshFilter(Transform t)
	{
		// Only parts named with "floor" count, and decoration or start pieces are left out even if
		// they contain "floor".
		if (!t.name.Contains("floor") || t.name.Contains("deco") || t.name.Contains("start"))
			return null;
		return t.GetComponent<MeshFilter>();
	}

	// Load End Point
	void LoadEnd(Transform parent, XMLStructure.MiniGolf.endPoint eP)
	{
		// The end point is a child named "End" of this object, not of the track, so it is moved
		// rather than created and outlives DestroyLvl.
		Transform end = parent.FindChild ("End");
		end.localPosition = new Vector3(eP.PosX, eP.PosY, eP.PosZ);
	}

	// Load Target
	GameObject LoadTarget(Transform parent, XMLStructure.MiniGolf.target tar)
	{
		// Instantiate the target and parented it to the track
		string pathToTarget = string.Format("Mini Golf/Prefabs/Targets/{0}", tar.Id);
		GameObject targetGO = Instantiate(Resources.Load<GameObject>(pathToTarget));
		targetGO.name = tar.Id;
		if (targetGO != null)
		{
			targetGO.transform.parent = parent;
			targetGO.transform.localPosition = new Vector3(tar.PosX, tar.PosY, tar.PosZ);
			// Turn the target billboard
			targetGO.transform.LookAt(Camera.main.transform.position);		
			targetGO.transform.Rotate(Vector3.right, 90f);
			return targetGO;
		}
		return null;
	}

	// Load a Module, parented it to the Track, change the texture of each
	GameObject LoadModule(Transform parent, XMLStructure.MiniGolf.module mod, bool instantiate = true)
	{
		// If for some reason mods Id from xml doesn't lead to a prefab in Resources, then this will crash
		string pathToModule = string.Format("Mini Golf/Prefabs/Modules/{0}", mod.Id);
		GameObject modGO;
		if (instantiate)
		{
			modGO= Instantiate(Resources.Load<GameObject>(pathToModule));
			modGO.name = mod.Id;
		}
		else
		{
			// With instantiate false the module must already be a child of parent named by its Id.
			modGO = parent.FindChild(mod.Id).gameObject;
		}
		modGO.transform.parent = parent;
		modGO.transform.localPosition = new Vector3(mod.PosX, 0f, mod.PosZ);
		// MirrorX and MirrorZ are used as scale, so a value of -1 flips the module on that axis.
		modGO.transform.localScale = new Vector3(mod.MirrorX, 1, mod.MirrorZ);
		modGO.transform.localEulerAngles = new Vector3(0f, mod.EulerAngleY, 0f);


		// For each child of module (ie floor and walls)
		for (int i = 0; i < modGO.transform.childCount; i++)
		{
			Transform child = modGO.transform.GetChild (i);
			// Load the texture the xml tells
			LoadTextureAndDeco(child, mod);
		}
		// Return the loaded module
		return modGO;
	}

	// Necessary because texture has only floor, walls and module
	GameObject LoadProps(Transform parent, XMLStructure.MiniGolf.props props)
	{
		// If for some reason mods Id from xml doesn't lead to a prefab in Resources, then this will crash
		string pathToModule = string.Format("Mini Golf/Prefabs/Props/{0}", props.Id);
		GameObject modGO;
		modGO= Instantiate(Resources.Load<GameObject>(pathToModule));
		modGO.name = props.Id;
		modGO.transform.parent = parent;
		modGO.transform.localPosition = new Vector3(props.PosX, 0f, props.PosZ);
		modGO.transform.localScale = new Vector3(props.ScaleX, 1f, props.ScaleZ);
		return modGO;
	}

	// For wall, obstacles and floors, load their texture
	void LoadTextureAndDeco(Transform t, XMLStructure.MiniGolf.module mod)
	{
		string texturePath = string.Empty;

		// Is this part an object
		// If the name of the object from xml is equal to the part of the module and it is not null
		XMLStructure.MiniGolf.obj objGO = mod.ListOfObject.Find(x => ((t.name == x.Id)));
		if (objGO != null)
		{
			// If this part gets his texture through multiple part
			texturePath = string.Format("Mini Golf/Textures/{0}", objGO.Texture);
			Texture texture = Resources.Load<Texture>(texturePath);
			t.GetComponent<Renderer>().material.mainTexture = texture;
			LoadObjDeco(t, texturePath);
		}
		// Else if is it a module, call this function for each child
		else
		{
			XMLStructure.MiniGolf.module modGO = 
				// If the name of the module from xml is equal to the part of the module and it is not null
				mod.ListOfModule.Find(x => ((t.name == x.Id)));
			if (modGO != null)
			{
				for (int i = 0; i < t.childCount; i++){
					Transform child = t.GetChild(i);
					LoadTextureAndDeco(child, modGO);
				}
			}
		}
	}

	GameObject LoadObjDeco(Transform t, string texture)
	{
		string name = t.name;
		// Strips the side suffix so left and right parts share one deco prefab: "_left" is 5
		// characters, "_right" 6.
		if (name.Contains("_left"))
			name = name.Remove(name.Length - 5);
		else if (name.Contains("_right"))
			name = name.Remove(name.Length - 6);
		string path = string.Format("Mini Golf/Prefabs/Deco/{0}", name + "_deco");

		GameObject decoGO;
		GameObject decoPrefab = Resources.Load<GameObject>(path);
		// Parts with no deco prefab are allowed and simply get none.
		if (decoPrefab == null)
			return null;
		decoGO = Instantiate(decoPrefab);
		decoGO.name = name + "_deco";
		decoGO.transform.parent = t;
		decoGO.transform.localPosition = Vector3.zero;
		decoGO.transform.localScale = Vector3.one;
		decoGO.transform.localEulerAngles = Vector3.zero;

		Texture newTexture;
		// A texture already named with "deco" is used as is; otherwise the "_deco" variant of the
		// part texture is loaded.
		if (texture.Contains("deco"))
			newTexture = Resources.Load<Texture>(texture);
		else
			newTexture = Resources.Load<Texture>(texture + "_deco");
		decoGO.transform.GetComponent<Renderer>().material.mainTexture = newTexture;
		return decoGO;
	}

	/// <summary>
	/// Initialises the pause screen.
	/// </summary>
	public void InitPauseScreen()
	{
		// Shows the track number from one, so index 0 reads as track 1.
		string title = string.Format("{0} {1}", Localization.Instance.GetLabel("minigolf_victory"), index % MaxTrackPerCourse + 1);
		if (TitlePauseScreen != null)
			TitlePauseScreen.text = title;
		if (AnimText != null)
			AnimText.text = title;
	}

	/// <summary>
	/// Initialises the tab in game.
	/// </summary>
	public void InitTabInGame()
	{
		// Row k stands for minShot + k shots; its star shows when the reward at the same position
		// in rew is validated.
		rew = MiniGolfProfileManager.GetRewardedList(course, index);
		TabInGame.SetActive(true);
		int i = 0;
		for (int k = 0; k < RowTabInGame.Count; k++)
		{
			RowTabInGame[k].transform.FindChild("text").GetComponent<Text>().text = (currentReward.minShot + k).ToString();
			GameObject star = RowTabInGame[k].transform.FindChild("done").gameObject;
			star.SetActive(false);
			// rew is read at the same position as the row, so it must hold at least as many
			// entries as there are rows.
			if (rew != null && rew[i].validate)
				star.SetActive(true);
			i++;
		}
	}

	/// <summary>
	/// Initialises the win screen.
	/// </summary>
	public void InitWinScreen()
	{
		//INIT TITLE OF THE VICTORY SCREEN
		if (TitleWinScreen != null)
			TitleWinScreen.text = string.Format("{0} {1}", Localization.Instance.GetLabel("minigolf_victory"), index % MaxTrackPerCourse + 1);

		foreach (GameObject go in RowWinScreen)
			NewBestScore.gameObject.SetActive(false);
		
		int i = 0;

		//INIT DONE AND NEED TO DO ICON OF THE VICTORY/PAUSE SCREEN
		for (int k = 0; k < RowWinScreen.Count; k++)
		{
			RowWinScreen[k].transform.FindChild("text").GetComponent<Text>().text = (currentReward.minShot + k).ToString();
			GameObject doneIcon = RowWinScreen[k].transform.FindChild("done").gameObject;
			doneIcon.SetActive(false);
			GameObject bestIcon = RowWinScreen[k].transform.FindChild("best").gameObject;
			bestIcon.SetActive(false);
			bestIcon.transform.FindChild("fx_rays").gameObject.SetActive(false);
			if(rew != null && rew[i].validate)
				doneIcon.SetActive (true);
			i++;
		}
		// A best shot of 0 means none is recorded and the best score marker is hidden.
		if ((bShot = MiniGolfProfileManager.GetBestShot(course, index)) == 0)
		{
			BestScore.gameObject.SetActive(false);
		}
		else
		{
			BestScore.gameObject.SetActive(true);
			Vector3 tmp = BestScore.rectTransform.localPosition;
			// Shifts the marker one row width per shot above minShot; with minShot 2 and best 4 it
			// moves two widths left.
			tmp.x = -(bShot - currentReward.minShot) * BestScore.rectTransform.rect.width;
			BestScore.rectTransform.localPosition = tmp;
		}
		//END OF INIT VICTORY/PAUSE SCREEN
	}

	/// <summary>
	/// ButtonLoad event used in the editor
	/// Used to load a mini golf course independently from the mini game play structure (testing purpose)
	/// </summary>
	public void LoadButton()
	{
		// Check if the imputfield is not empty
		if(I.text.Length > 0)
		{
			// Try to parse the string into an int, if cannot parse then its value is 0
			int.TryParse(I.text, out index);
			LoadLvl();
			Core.SetActive(true);
			I.gameObject.SetActive(false);
			B.gameObject.SetActive(false);
			T2.gameObject.SetActive(false);
			if (DQ != null)
				DQ.gameObject.SetActive(false);
			if (IDQ != null)
				IDQ.gameObject.SetActive(false);
			R.gameObject.SetActive(true);
			if (PowerUpCanvas != null)
				PowerUpCanvas.SetActive(true);
		}
	}

	/// <summary>
	/// ResetButton event used in the editor
	/// Used in the mini golf editor (testing purpose)
	/// </summary>
	public void ResetButton()
	{
		index = 0;
		course = 0;
		IsDaily = false;
		DestroyLvl();
		Core.SetActive(false);
		if (mGDM != null)
		{
			mGDM.Reset();
			mGDM.ResetDQ();
		}
		if (PowerUpCanvas != null)
			PowerUpCanvas.SetActive(false);
	}

	/// <summary>
	/// Load a mini golf course from Mini Game structure
	/// </summary>
	public void Load()
	{
		LoadLvl();
		Core.SetActive(true);
		if (PowerUpCanvas != null)
			PowerUpCanvas.SetActive(true);
	}

	/// <summary>
	/// Loads the path to a specific mini golf course from the miniGolfNumber value. 
	/// </summary>
	/// <param name="i"></param>
	override
	public void Load(int i)
	{
		// The game number is split into course and track: 20 with 9 tracks per course gives course
		// 2, index 2.
		base.Load (i);
		mGDM.Reset();
		course = i / MaxTrackPerCourse;
		index = i % MaxTrackPerCourse;
		Load ();
	}
}

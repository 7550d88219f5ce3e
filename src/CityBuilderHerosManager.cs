/*
 * Keeps the player's heroes in two linked forms: HeroSave records in the profile save and
 * CityBuilderHero objects in the scene. init either creates the first hero, sending a Buy request
 * when online, or rebuilds a scene object for each saved hero. CreateInGame looks up the save
 * record by ID, so CreateHeroInData must run first for a new hero. A purchase through
 * ExitShopToNewHero also focuses the camera and plays a pose, and delayed Invoke calls later reset
 * it and open an intro dialogue.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class CityBuilderHerosManager : MonoBehaviour {

    /// <summary>
    /// Scene heroes in creation order; init also hands this list to CBIH.
    /// </summary>
    public List<CityBuilderHero> Heros;
    public GameObject heroPrefab;
    public GameObject Spawn;
    public ContextualAction Context;
    public CityBuilderInterfaceHeros CBIH;
    public CityBuilderProfileManager profiler;
    public Text HeroCounter;

    bool initialised;
    public CityBuilderManager CBM;

    /// <summary>
    /// ID of the hero bought most recently, read by the delayed resetAnimation and createDial
    /// calls.
    /// </summary>
    string lastHero;

	/// <summary>
	/// Body prefabs and textures, matched by name against the save's model field and its lowercased
	/// texture field.
	/// </summary>
	public List<GameObject> Models;
	public List<Texture> Textures;

    /// <summary>
    /// Select focus hero in MonoBehaviour
    /// </summary>
    public void SetFocusHero(string name)
    {
        foreach (CityBuilderHero g in Heros)
        {
            if (g.name == name)
            {
                g.focusHero = true;
            }
            else
            {
                g.focusHero = false;
                // Only unfocused heroes lose their selection effect; the focused hero's effect is
                // left as it is.
                g.FxSelection.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Create hero in save (XML)
    /// </summary>
    public void CreateHeroInData(string ID)
    {
        XMLStructure.HeroSave h = new XMLStructure.HeroSave();
        // Copies fields from the hero template with the same name. An unknown ID makes Find return
        // null, and the next line throws.
        XMLStructure.HerosModel.HeroModel aml = CityBuilderProfileManager.HerosModel.listHero.Find(x => x.name == ID);
        h.name = aml.name;
        h.specialty = aml.specialty;
        h.headSet = aml.headSet;
		h.model = aml.model;
		h.texture = aml.texture;
        CityBuilderProfileManager.PlayerSave.player.heros.Add(h);
    }
    public void CreateInGame(string ID, bool buy = false)
    {
        GameObject go = Instantiate(heroPrefab);
        go.name = ID;
        go.transform.position = Spawn.transform.position;
        go.transform.parent = Spawn.transform.parent;
        CityBuilderHero h = go.GetComponent<CityBuilderHero>();
		XMLStructure.HeroSave myheroModel = CityBuilderProfileManager.PlayerSave.player.heros.Find(x => x.name == ID);

		// The body prefab is picked by the save's model name, parented under the hero at its
		// origin and renamed mesh.
		h.body = Instantiate (Models.Find(x=> x.name == myheroModel.model));
		h.body.transform.parent = go.transform;
		h.body.transform.localPosition = Vector3.zero;
		h.body.name = "mesh";
		h.body.GetComponentInChildren<Renderer>().material.mainTexture = Textures.Find (x=> x.name == myheroModel.texture.ToLower());

        CityBuilderHero temp = go.GetComponent<CityBuilderHero>();
        temp.Name = myheroModel.name;
        // Effects come from the template, not from the save.
        temp.BaseEffectList = CityBuilderProfileManager.HerosModel.listHero.Find(x => x.name == myheroModel.name).EffectList;
        temp.myHeroSave = CityBuilderProfileManager.PlayerSave.player.heros.Find(x => x.name == ID);

        temp.Init(CBM, Context, CBIH);
        Heros.Add(temp);

        // After a purchase the animator is set to state 2. It goes back to 0 after 0.1 s, and the
        // intro dialogue opens after 0.8 s; both find the hero through lastHero.
        if (buy)
        {
            CBM.CurrentCameraHolder.Focus(go);
            h.body.transform.GetComponent<Animator>().SetInteger("state", 2);
            lastHero = ID;
            Invoke("resetAnimation", 0.1f);
            Invoke("createDial", 0.8f);

        }


    }
    public void ExitShopToNewHero(string ID)
    {
        

        CityBuilderManager manager = GetComponent<CityBuilderManager>();
       
        
        // Restores the reception and shop UI and returns to Play before the hero is created.
        manager.ReceptionObject.SetActive(true);
		manager.Shop.transform.parent.transform.gameObject.SetActive(true); 
		manager.CurrentGamePhase = CityBuilderManager.GamePhase.Play;
		CityBuilderManager.AudioInput.Play("new_hero");
        CreateHeroInData(ID);
        CreateInGame(ID, true);
        RefreshHeroCounter();

        // CreateInGame appends to Heros, so the last entry is the hero just made.
        manager.CurrentCameraHolder.Focus(Heros[Heros.Count - 1].gameObject);
    }
    /// <summary>
    /// Values are used as hero IDs through ToString, such as hero_1.
    /// </summary>
    public enum HeroEnum
    {
		none = -1,
        hero_1=0
        , hero_2=1
        , hero_3=2
        , hero_4=3
        , hero_5=4
    }

    public void init()
    {
        // An empty save means a new player, who gets hero_1.
        if (CityBuilderProfileManager.PlayerSave.player.heros.Count == 0)
        {

            if (!ProfileManager.offline)
            {
                Client smartFox = (Client)NetManager.Instance;
                smartFox.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Buy, HeroEnum.hero_1.ToString());
            }
            CreateHeroInData(HeroEnum.hero_1.ToString());
            CreateInGame(HeroEnum.hero_1.ToString());
        }
        else
        {
            // When two saved heroes share a headset, the first keeps it and each later one reverts
            // to its template's headset. Two heroes saved with headset A leave the second with its
            // template value.
            List<string> headset = new List<string>();
            foreach (XMLStructure.HeroSave a in CityBuilderProfileManager.PlayerSave.player.heros)
            {
                if (headset.Contains(a.headSet))
                {
                    a.headSet = CityBuilderProfileManager.HerosModel.listHero.Find(x => x.name == a.name).headSet;
                }
                else
                {
                    headset.Add(a.headSet);
                }
                CreateInGame(a.name);
            }
        }
        CBIH.listHero = Heros;
        RefreshHeroCounter();

	}

	public void HideHeros()
    {
        foreach (CityBuilderHero h in Heros)
        {
            h.Hide();
        }
    }
    public void ShowHeros()
    {
        foreach (CityBuilderHero h in Heros)
        {
            // Shows heroes outside a building, collecting, or still walking. Heroes parked in a
            // building whose path has ended stay hidden.
            if (h.CurrentBuilding == null || h.myHeroSave.Collect || !h.myUnit.pathEnd)
            {
                h.Show();
            }
        }
    }
    public void RefreshHeroCounter()
    {
        // Shows idle heroes over total; 2 of 3 not busy gives 2/3.
        List<CityBuilderHero> availableHero = Heros.FindAll(x => x.myHeroSave.busy == false);
        if (availableHero != null)
        {
            HeroCounter.text = String.Format("{0}/{1}", availableHero.Count, Heros.Count);
        }else
        {
            HeroCounter.text = String.Format("0/{0}",Heros.Count);
        }
    }
    public CityBuilderHero FindHeroAtPosition(Vector3 pos)
    {
        // Matches on exact Vector3 equality of the task destination and returns null when no hero
        // matches.
        return Heros.Find(x => x.myHeroSave != null && x.myHeroSave.taskSave != null && x.myHeroSave.taskSave.destination == pos);
    }

    public void RestoreHerosTasks()
    {
        for(int i = 0; i < Heros.Count; i++)
        {
            if(Heros[i].myHeroSave.taskSave != null)
            {
                Debug.LogError("Restoring task save for " + Heros[i].Name );
                Heros[i].RestoreHeroSave();
            }
        }
    }

    void resetAnimation()
    {
        Heros.Find(x => x.myHeroSave.name == lastHero).body.transform.GetComponent<Animator>().SetInteger("state",0);
    }
    void createDial()
    {
        // The dialogue key and character are built from the hero ID, such as dial_intro_hero_2 and
        // hero_2_neutral. Only the OK button is active, and the dialogue closes afterwards.
        CBM.dial.SetText("dial_intro_" + lastHero, String.Empty,String.Empty);
        CBM.dial.activeBtnOk(true);
        CBM.dial.ActiveReward(false);
        CBM.dial.ActiveCollect(false);
        CBM.dial.ActiveIcon(false);
        CBM.dial.ActiveTips(false);
        CBM.dial.SetDialogueCharacter(lastHero+"_neutral");
        CBM.dial.actionAfterDial = CityBuilderDial.AfterDial.close;
        CBM.dial.SetActive(true);
    }
}

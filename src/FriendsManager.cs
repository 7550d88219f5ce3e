/*
 * Runs the visit to another player's city and the collection of a limited number of gifts placed
 * on it. The city can belong to the rival, to a neighbour (negative player ids) or to a Facebook
 * friend. Load tears down the current visit's peons, buildings and gifts, then gets the target's
 * map from the profile manager or asks the network for it, and shows the loading panel. Update
 * waits until both the map and the building grid exist, then starts loading plot 0. ManageLoading
 * moves on one plot at a time and scatters gifts after the last plot. GatherGift and the two
 * CollectAll methods update each player's giftCollected in the shared social profile, credit
 * social points and, when online, report collects as "playerId@count".
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static XMLStructure;
using static XMLStructure.Social;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using static XMLStructure.Currencies;
using Facebook.Unity;
using UnityEngine.SceneManagement;

public class FriendsManager : CityBuilderManager
{
    /// <summary>
    /// Social points credited per gift: once per gift in GatherGift, and multiplied by the total
    /// remaining gifts in the bulk collects.
    /// </summary>
    public int SocialPointPerGift = 5;
    /// <summary>
    /// Gifts available per visited player; giftCollected counts up to this and the remaining count
    /// is NbGift minus giftCollected.
    /// </summary>
    public int NbGift = 3;

    public CityBuilderDial dialFriend;
    public Text GiftText;
    public FriendsXPUI xPUI;
    public Text MyLvl;
    public List<Image> MyStars;
    public FriendsHubManager FHM;

    /// <summary>
    /// Price debited by CollectAllSoft through ProfileManager.DebitCurrency; CostButtonHC below
    /// plays the same role for CollectAllHard.
    /// </summary>
    [HideInInspector]
	public LocalCurrency CostButtonSC;
    [HideInInspector]
    public LocalCurrency CostButtonHC;
    /// <summary>
    /// Fraction taken off the CollectAllSoft reward only, e.g. 0.25 keeps three quarters of the
    /// points.
    /// </summary>
    public float PenalitySC;

    public Image CurrentFriendImage;
    public Text CurrentFriendName;
    public Text CurrentFriendLvl;
    public List<Image> CurrentFriendStars;

    public FacebookSignUI SignIn;
    /// <summary>
    /// Negative values are the playerId of the rival (-1) or a neighbour; values of zero or more
    /// are read as FHM.friends[currentFriendId - 1], while Load assigns the matching entry's index
    /// in the social profile's player list.
    /// </summary>
    private int currentFriendId;
    /// <summary>
    /// Gift objects spawned for the current visit; null until the first RandomGift call.
    /// </summary>
    public List<GameObject> Gift { get; set; }
    /// <summary>
    /// Gifts gathered on the current visit; Load(SocialPlayer) seeds it from the profile so a
    /// return visit resumes the count.
    /// </summary>
    private int currentNbGift;
    /// <summary>
    /// Makes the hub and own-level setup in Update run once.
    /// </summary>
    private bool xPInit = false;
    /// <summary>
    /// Set when plot loading starts for a visit and cleared by Load, so Update starts loading only
    /// once per visited city.
    /// </summary>
    private bool onFriendMap = false;

    public GameObject DissociatePopup;
    /// <summary>
    /// Maps a plot index to the grid cell indices still free to receive a gift; RandomGift fills it
    /// and removes each cell it uses, and Load clears it between visits.
    /// </summary>
    public Dictionary<int, List<int>> ValidCase { get; set; }

	void Start()
	{
		// Step 0 shows the rival introduction once and moves to step 1; Load moves step 1 to 2 on
		// the first rival visit.
		if (CityBuilderProfileManager.playerSave.player.currentFrankyStep == 0)
		{
			SetupFrankyDial(CityBuilderProfileManager.playerSave.player.currentFrankyStep);
			CityBuilderProfileManager.playerSave.player.currentFrankyStep = 1;
		}
	}

    protected override void OnEnable()
    {
		base.OnEnable();
        // The loading panel's grandparent being active is the signal Update and Load use for "a
        // visited map is being loaded", so it starts hidden.
        loadingToFill.transform.parent.parent.gameObject.SetActive(false);
    }

    public override void Update()
    {
        base.Update();
        // The hub, and the player's own level and stars, are filled in once, on the first frame after
        // the social profile exists; online the friends' tiles too.
        if (FriendsProfileManager.SocialProfile != null && !xPInit)
        {
            xPInit = true;
            FHM.Init();
            if (!ProfileManager.offline)
                FHM.InitFriends();
            xPUI.RefreshUI();
            MyLvl.text = CityBuilderProfileManager.PlayerSave.player.levelCamping.ToString();
            for (int i = 0; i < MyStars.Count; i++)
            {
                if (i < CityBuilderProfileManager.PlayerSave.player.nbStars)
                    MyStars[i].color = Color.white;
                else
                    MyStars[i].color = new Color(0, 0, 0, 0.5f);
            }
        }

        // Si on charge la ville d'une friend et que le building in grid est bien remplis, on peut s'occuper du chargement des maps
        if (loadingToFill.gameObject.transform.parent.parent.gameObject.activeSelf && !onFriendMap && CityBuilderProfileManager.GlobalMap != null && CityBuilderProfileManager.GlobalBuildingInGrid != null)
        {
            // Plot loading waits until the building grid has one entry per entry of the map's
            // global grid, so no plot is built from partial data.
            if (CityBuilderProfileManager.GlobalBuildingInGrid.ListPlotBuilding.Count == CityBuilderProfileManager.GlobalMap.globalGrid.Count)
            {
                // Only plot 0 is loaded here; ManageLoading triggers each following plot. Setting
                // loadingMapInProgress also makes LoadMap return early during this load.
                currentPlotLoaded = 0;
                onFriendMap = true;
                loadingMapInProgress = true;
                if (!Plots[currentPlotLoaded].AlreadyLoad)
                    Plots[currentPlotLoaded].LoadMap();

                CurrentCameraHolder.transform.position = new Vector3(5, 25, 39);
            }
        }
    }

    public override void LoadMap()
    {
        // Loads every plot not yet loaded at once, unlike the one-plot-at-a-time path from Update,
        // and does nothing if a load is already in progress.
        if (loadingMapInProgress)
            return;

        loadingMapInProgress = true;
        foreach (PlotManager pm in Plots)
        {
            if (!pm.AlreadyLoad)
                pm.LoadMap();
        }

    }
    /// <summary>
    /// Called by name through Invoke in GatherGift, one second after the last gift, so renaming it
    /// breaks that call without a compile error.
    /// </summary>
    public void setupDialGift()
    {
        dialFriend.SetText("dial_social_collect_end", "", "");
        dialFriend.activeBtnOk(true);
        dialFriend.SetPositionDial(CityBuilderDial.PosDial.mid);
        dialFriend.SetDialogueCharacter("hero_1_happy");
        dialFriend.actionAfterDial = CityBuilderDial.AfterDial.close;
        dialFriend.SetActive(true);
    }

	public void SetupFrankyDial(int step)
	{
		// Step 0 shows the rival introduction text; any other step shows the gift tutorial text.
		if (step == 0)
		{
			dialFriend.SetText("dial_tuto_rival", "", "");
		}
		else
		{
			dialFriend.SetText("dial_tuto_gift", "", "");
		}
		dialFriend.activeBtnOk(true);
		dialFriend.SetPositionDial(CityBuilderDial.PosDial.mid);
		dialFriend.SetDialogueCharacter("rival_neutral");
		dialFriend.actionAfterDial = CityBuilderDial.AfterDial.close;
		dialFriend.SetActive(true);
	}

    public void SetupSpecialFrankyDial()
    {
        // Same dial setup as SetupFrankyDial, but SetText receives a literal sentence rather than
        // one of the identifiers used above.
        dialFriend.SetText("Felicitations! Tu as gagne 150 HC :)", "", "");
        dialFriend.activeBtnOk(true);
        dialFriend.SetPositionDial(CityBuilderDial.PosDial.mid);
        dialFriend.SetDialogueCharacter("rival_neutral");
        dialFriend.actionAfterDial = CityBuilderDial.AfterDial.close;
        dialFriend.SetActive(true);
    }

    public void SetFriendData(Sprite sprite, string fName, string lvl, int fStar)
    {
        CurrentFriendImage.sprite = sprite;
        CurrentFriendName.text = fName;
        CurrentFriendLvl.text = lvl;
        // The first fStar images are lit white and the rest dimmed to half-transparent black, e.g.
        // fStar 2 with three images lights images 0 and 1.
        for (int i = 0; i < CurrentFriendStars.Count; i++)
        {
            if (i < fStar)
                CurrentFriendStars[i].color = Color.white;
            else
                CurrentFriendStars[i].color = new Color(0, 0, 0, 0.5f);
        }
    }

	public override bool ClickUp(RaycastHit obj, out GameObject focus)
	{
		focus = null;
		PlotManager plot = null;

		String name = obj.transform.name;
		// Only hits on objects tagged "Plot" with a non-empty name are handled. The name is parsed
		// as a PlotManager.Plot value to find the plot, which then handles the click. Any other
		// hit returns false with a null focus.
		if (name != string.Empty)
			if (obj.transform.tag == "Plot")
				plot = Plots.Find(x => x.CurrentID == EnumParse.ParseEnum<PlotManager.Plot>(name));
		if (plot != null)
			return plot.ClickUp(obj, out focus);

		return false;
	}

    public DateTime GetLastVisit(string fID)
    {
        int fIdNum = 0;
        // Id rule shared by the lookups below: an empty string or a negative integer is matched on
        // playerId (an empty string leaves fIdNum at 0), and any other string on facebookId. Here
        // the player must already be in the profile, since Find returns null when nothing matches.
        if ((fID == string.Empty) || (int.TryParse(fID, out fIdNum) && fIdNum < 0))
        {
            return FriendsProfileManager.SocialProfile.players.Find(x => x.playerId == fIdNum).LastVisit;
        }
        else
        {
            return FriendsProfileManager.SocialProfile.players.Find(x => x.facebookId == fID).LastVisit;
        }
    }

    public bool IsAvailable(string fId)
    {
        bool ret = true;
        int fIdNum = 0;
        XMLStructure.Social.SocialPlayer sP;

        // On the playerId path a player with no record counts as available, since none of its
        // gifts were taken; on the Facebook path the record must exist.
        if ((fId == string.Empty) || (int.TryParse(fId, out fIdNum) && fIdNum < 0))
        {
            sP = FriendsProfileManager.socialProfile.players.Find(x => x.playerId == fIdNum);
            if (sP != null)
            {
                ret = (sP.giftCollected < NbGift);
            }
        }
        else
        {
            sP = FriendsProfileManager.SocialProfile.players.Find(x => x.facebookId == fId);
            ret = (sP.giftCollected < NbGift);
        }
        
        return ret;
    }

    public int GetNbGiftGathered(int iD)
    {
        // A playerId with no record in the profile counts as zero gifts gathered.
        return FriendsProfileManager.SocialProfile.players.Find(x => x.playerId == iD)?.giftCollected ?? 0;
    }

    /// <summary>
    /// E.g. NbGift 3 and giftCollected 1 gives 2; an unknown negative id gives the full NbGift,
    /// while a Facebook id must have a record.
    /// </summary>
    public int GetNbGiftRemaining(string fId)
    {
        int fIdNum = 0;
        if ((fId == string.Empty) || (int.TryParse(fId, out fIdNum) && fIdNum < 0))
        {
            return (NbGift - (FriendsProfileManager.SocialProfile.players.Find(x => x.playerId == fIdNum)?.giftCollected ?? 0));
        }
        else
        {
            return (NbGift - FriendsProfileManager.SocialProfile.players.Find(x => x.facebookId == fId).giftCollected);
        }
    }

    /// <summary>
    /// Makes all of a player's gifts collectable again and re-enables both bulk-collect buttons.
    /// Online it asks the server to reset that playerId; offline it stamps LastVisit with the
    /// current UTC time. Either way giftCollected goes back to 0.
    /// </summary>
    public void RestoreGift(string fId)
    {
        int fIdNum = 0;
        XMLStructure.Social.SocialPlayer sP;
        if ((fId == string.Empty) || (int.TryParse(fId, out fIdNum) && fIdNum < 0))
        {
            sP = FriendsProfileManager.SocialProfile.players.Find(x => x.playerId == fIdNum);
        }
        else
        {
            sP = FriendsProfileManager.SocialProfile.players.Find(x => x.facebookId == fId);
        }

        FHM.CollectSoftButton.interactable = true;
        FHM.CollectHardButton.interactable = true;
        if (!ProfileManager.offline)
        {
            NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.ResetGift, sP.playerId.ToString());
        }
        else
        {
            sP.LastVisit = DateTime.UtcNow;
        }
        sP.giftCollected = 0;
    }

    public void GatherGift()
    {
        // Extra calls after NbGift gifts have been gathered on this visit are ignored.
        if (currentNbGift < NbGift)
        {
            currentNbGift++;
            GiftText.text = string.Format("{0}/{1}", currentNbGift, NbGift);
            XMLStructure.Social.SocialPlayer sP = null;
            // Ids of zero or more go through the hub's friend list and are matched on Facebook id;
            // negative ids are used directly as playerId.
            if (currentFriendId >= 0)
            {
                sP = FriendsProfileManager.socialProfile.players.Find(x => x.facebookId == FHM.friends[currentFriendId - 1].FBId);
            }
            else
            {
                sP = FriendsProfileManager.SocialProfile.players.Find(x => x.playerId == currentFriendId);
            }

            if (sP != null)
            {
                sP.giftCollected++;
                // Only the last gift of the visit stamps LastVisit and schedules the
                // end-of-collect dial.
                if (currentNbGift == NbGift)
                {
                    Invoke("setupDialGift", 1f);
                    sP.LastVisit = DateTime.UtcNow;
                }
            }
            else
            {
                // The first gift from a player with no record creates one carrying currentFriendId
                // as playerId, so the count is kept in the profile.
                XMLStructure.Social.SocialPlayer sPNew = new XMLStructure.Social.SocialPlayer();
                sPNew.playerId = currentFriendId;
                sPNew.giftCollected++;
                if (currentNbGift == NbGift)
                {
                    Invoke("setupDialGift", 1f);
                    sPNew.LastVisit = DateTime.UtcNow;
                }
                FriendsProfileManager.SocialProfile.players.Add(sPNew);
                sP = sPNew;
            }

            FriendsProfileManager.CreditSocial(SocialPointPerGift);
            xPUI.RefreshUI();
            if (currentFriendId < 0)
            {
                FHM.UpdateFriends(currentFriendId);
            }
            else
            {
                FHM.UpdateFriends(FriendsProfileManager.socialProfile.players.Find(x => x.facebookId == FHM.friends[currentFriendId - 1].FBId).playerId);
            }
            if (!ProfileManager.offline)
                NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.SocialCollect, string.Format("{0}@{1}", sP.playerId, 1));
        }
    }

    public void LoadNext()
    {
        Debug.Log("nb friends => " + FriendsProfileManager.socialProfile.players.Count + " // current friend => " + currentFriendId);
        int maxList = FriendsProfileManager.socialProfile.players.Count;
        int index = currentFriendId;
        // Steps through the negative ids: -3 wraps to -1 and any other id goes down by one, e.g.
        // current -1 gives -2. The switch fills the banner from the matching hub tile, and the
        // player loaded is entry Math.Abs(index) - 1 of the profile list, so -1 reads entry 0, -2
        // entry 1 and -3 entry 2.
        if (currentFriendId == -3)
        {
            index = -1;
        }
        else
        {
            index = currentFriendId - 1;
        }
        
        switch (index)
        {
            case -1:
                SetFriendData(FHM.RivalUI.FriendsThumb.sprite, FHM.RivalUI.FriendsName.text, FHM.RivalUI.FriendsLvl.text, FHM.RivalUI.FStar);
                break;
            case -2:
                SetFriendData(FHM.Neighbour1.FriendsThumb.sprite, FHM.Neighbour1.FriendsName.text, FHM.Neighbour1.FriendsLvl.text, FHM.Neighbour1.FStar);
                break;
            case -3:
                SetFriendData(FHM.Neighbour2.FriendsThumb.sprite, FHM.Neighbour2.FriendsName.text, FHM.Neighbour2.FriendsLvl.text, FHM.Neighbour2.FStar);
                break;
            default:
                Debug.LogError("Wrong friend ID when trying to load next friend's map !");
                break;
        }

        Load(FriendsProfileManager.socialProfile.players[Math.Abs(index) - 1].facebookId);
    }

    public void Load(string fId)
    {
        // Hides the sign-in panel, then resolves the id with the same rule as GetLastVisit. A
        // negative id with no record gets a temporary SocialPlayer that is not added to the
        // profile.
        SignIn.gameObject.SetActive(false);

        int fIdNum = 0;
        XMLStructure.Social.SocialPlayer sP;

        if ((fId == string.Empty) || (int.TryParse(fId, out fIdNum) && fIdNum < 0))
        {
            sP = FriendsProfileManager.socialProfile.players.Find(x => x.playerId == fIdNum) ?? new XMLStructure.Social.SocialPlayer { playerId = fIdNum };
        }
        else
        {
            sP = FriendsProfileManager.socialProfile.players.Find(x => x.facebookId == fId);
        }

        Load(sP);
    }

    public void Load(XMLStructure.Social.SocialPlayer sP)
    {
        currentNbGift = GetNbGiftGathered(sP.playerId);

        // Compares the target with the current visit: negative players by playerId and others by
        // their index in the player list. Reloading the same target only respawns gifts when none
        // were gathered yet; any other target resets and loads a new city.
        if ((sP.playerId < 0 ? sP.playerId : FriendsProfileManager.socialProfile.players.FindIndex(x => x.playerId == sP.playerId)) == currentFriendId)
        {
            string fId = string.Empty;
            if (currentFriendId >= 0)
            {
                fId = FHM.friends[currentFriendId - 1].FBId;
            }

            if (IsAvailable(fId))
            {
                if (currentNbGift == 0)
                {
                    RandomGift();
                    GiftText.text = string.Format("{0}/{1}", currentNbGift, NbGift);
                }
            }
        }
        else
        {
            // Wait phase, cleared loading flags and null global map and grid make Update hold off
            // plot loading until fresh data for the new target arrives.
            CurrentGamePhase = GamePhase.Wait;
            loadingMapInProgress = false;
            onFriendMap = false;
            CityBuilderProfileManager.globalMap = null;
            CityBuilderProfileManager.globalBuildingInGrid = null;
            // Each plot loses its peons and buildings and its Buildings list is emptied, so the
            // new city is built on empty plots.
            foreach (PlotManager pM in Plots)
            {
                CityBuilderPeonManager cbPM = pM.GetComponent<CityBuilderPeonManager>();
                foreach (var p in cbPM.listPeon)
                {
                    Destroy(p, 0);
                }

                foreach (Building b in pM.Buildings)
                {
                    Destroy(b.gameObject, 0);
                }
                pM.Buildings.Clear();
            }

            if (Gift != null)
            {
                foreach (GameObject g in Gift)
                {
                    Destroy(g, 0);
                }
            }
            
            if (ValidCase != null)
                ValidCase.Clear();

            string fID = string.Empty;
            // Leaves currentFriendId at the index of the last entry matching the playerId; for
            // negative playerIds the block below replaces it with the playerId itself.
            for (int i = 0; i < FriendsProfileManager.socialProfile.players.Count; i++)
            {
                if (FriendsProfileManager.socialProfile.players[i].playerId == sP.playerId)
                {
                    fID = FriendsProfileManager.socialProfile.players[i].facebookId;
                    currentFriendId = i;
                }
            }
                
            if (sP.playerId < 0)
            {
                currentFriendId = sP.playerId;
                // -1 is the rival, loaded locally; during tutorial step 1 its first visit shows
                // the gift tutorial and moves to step 2. Other negative ids load a neighbour.
                if (currentFriendId == -1)
                {
                    FriendsProfileManager.LoadRival();

					if (CityBuilderProfileManager.playerSave.player.currentFrankyStep == 1)
					{
						SetupFrankyDial(CityBuilderProfileManager.playerSave.player.currentFrankyStep);
						CityBuilderProfileManager.playerSave.player.currentFrankyStep = 2;
					}
                }
                else
                {
                    FriendsProfileManager.LoadNeighbour(currentFriendId);
                }
            }
            else
            {
                if (!ProfileManager.offline)
                {
                    // Facebook friends are fetched online with three requests for map, building
                    // grid and hero; offline nothing is requested here.
                    NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.GetFriendMap, sP.facebookId);
                    NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.GetFriendBuildingInGrid, sP.facebookId);
                    NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.GetFriendHero, sP.facebookId);
                }
            }

            // Showing the panel is what lets Update start plot loading once the map and building
            // grid are set.
            loadingToFill.transform.parent.parent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Nothing happens unless CostButtonSC can be debited. Then both bulk buttons are disabled
    /// until RestoreGift, and every player with gifts left is marked fully collected, stamped and
    /// reported.
    /// </summary>
    public void CollectAllSoft()
    {

        if (ProfileManager.DebitCurrency(CostButtonSC))
        {
            int nbGift = 0;
            FHM.CollectSoftButton.interactable = false;
            FHM.CollectHardButton.interactable = false;
            foreach (XMLStructure.Social.SocialPlayer sP in FriendsProfileManager.SocialProfile.players)
            {
                // nbGift is a running total across all players; each player with gifts left is
                // reset and sent only its own remaining count.
                int nbPlayerGift = NbGift - sP.giftCollected;
                nbGift += nbPlayerGift;
                if (nbPlayerGift > 0)
                {
                    sP.LastVisit = DateTime.UtcNow;
                    sP.giftCollected = NbGift;
                    if (!ProfileManager.offline)
                        NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.SocialCollect,
                            string.Format("{0}@{1}", sP.playerId, nbPlayerGift));
                    
                }
                FHM.UpdateFriends(sP.playerId);
            }


            // E.g. 5 points per gift, 6 gifts and a penalty of 0.25 give 30 * 0.75 = 22.5, which
            // the int cast truncates to 22.
            float realNB = (SocialPointPerGift*nbGift)*(1.0f - PenalitySC);
            FriendsProfileManager.CreditSocial((int)realNB);
            xPUI.RefreshUI();
        }
    }

    /// <summary>
    /// Same pass as CollectAllSoft but paid with CostButtonHC and without the penalty, e.g. 6 gifts
    /// at 5 points credit the full 30.
    /// </summary>
    public void CollectAllHard()
    {

        if (ProfileManager.DebitCurrency(CostButtonHC))
        {
            int nbGift = 0;
            FHM.CollectSoftButton.interactable = false;
            FHM.CollectHardButton.interactable = false;
            foreach (XMLStructure.Social.SocialPlayer sP in FriendsProfileManager.SocialProfile.players)
            {
                int nbPlayerGift = NbGift - sP.giftCollected;
                nbGift += nbPlayerGift;
                if (nbPlayerGift > 0)
                {
                    sP.LastVisit = DateTime.UtcNow;
                    sP.giftCollected = NbGift;
                    if (!ProfileManager.offline)
                        NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.SocialCollect,
                            string.Format("{0}@{1}", sP.playerId, nbPlayerGift));
                }
                    
                FHM.UpdateFriends(sP.playerId);
            }

            FriendsProfileManager.CreditSocial((SocialPointPerGift * nbGift));
            xPUI.RefreshUI();
        }
    }

	public void BackToCity()
	{
		// Offline the social profile and player save are exported before leaving; online the
		// tutorial step is sent while the tutorial runs and the client is reset. Both paths then
		// load the city scene.
		if (ProfileManager.offline)
		{
			FriendsProfileManager.ExportSocialProfile();
			CityBuilderProfileManager.ExportPlayerSave();
		}
		else
        {
            Client nClient = NetManager.Instance as Client;
			if (TutoManager.startTuto)
			{
				nClient.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.TutoStep, TutoManager.currentStep.ToString());
			}
			nClient.Reset();
		}
        SceneManager.LoadScene("city");
    }

    public void Dissociate()
    {
        // Only opens the confirmation popup. ConfirmeDissociate sends RemoveFriends and then
        // FacebookSign with the signed-in user's Facebook id and refetches the friends;
        // CancelDissociate logs out of the sign-in panel.
        DissociatePopup.SetActive(true);
    }

    public void ConfirmeDissociate()
    {
        NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.RemoveFriends, FacebookManager.Instance.UserData.id);
        NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.FacebookSign, FacebookManager.Instance.UserData.id);
        FHM.GetFriends();
    }

    public void CancelDissociate()
    {
        SignIn.LogOut();
    }

    void RandomGift()
    {
        // Counts free cells over all plots; when fewer than NbGift remain, every plot's grid is
        // scanned again.
        int nbCase = 0;
        foreach (int p in ValidCase.Keys)
        {
            nbCase += ValidCase[p].Count;
        }

        if (nbCase < NbGift)
        {
            for (int p = 0; p < Plots.Count; p++)
            {
                for (int i = 0; i < CityBuilderProfileManager.GlobalMap.globalGrid[p].grid.Length; i++)
                {
                    // Only cells whose grid value lies from 2000 up to 2999 can receive a gift.
                    if (CityBuilderProfileManager.GlobalMap.globalGrid[p].grid[i] >= 2000 && 
                        CityBuilderProfileManager.GlobalMap.globalGrid[p].grid[i] < 3000)
                    {
                        if (!ValidCase.ContainsKey(p))
                        {
                            ValidCase[p] = new List<int>();
                        }
                        ValidCase[p].Add(i);
                        nbCase++;
                    }
                }
            }
        }

        // The first call creates the list; later calls destroy the gifts already spawned and clear
        // the list before spawning again. Either way NbGift - currentNbGift gifts are placed.
        if (Gift == null)
        {
            Gift = new List<GameObject>();
            for (int i = currentNbGift; i < NbGift; i++)
            {
                // The plot index is drawn among ValidCase's keys whose list still holds a cell.
                // RemoveAt below shrinks the chosen plot's list, so the same cell is never handed
                // out twice in one call.
                int plotId = RandomValidPlot();
                int rand = UnityEngine.Random.Range(0, ValidCase[plotId].Count);
                int caseId = ValidCase[plotId][rand];
                ValidCase[plotId].RemoveAt(rand);

                GameObject go = Instantiate(PreloadAssets.Instance.GetAssets("gift")) as GameObject;
                // A cell index splits into row and column by GridSize, e.g. GridSize 20 and caseId
                // 45 give posX 2 and posY 5. The gift goes at plot x - 2 and plot z + 5, under the
                // plot's "Build" child.
                int posX = (int)((float)caseId / CityBuilderProfileManager.GridSize);
                int posY = caseId % CityBuilderProfileManager.GridSize;
                go.name = "gift";
                go.transform.position = new Vector3(Plots[plotId].transform.position.x - posX, 0, Plots[plotId].transform.position.z + posY);
                go.transform.parent = Plots[plotId].transform.FindChild("Build");
                // Each gift gets this manager as fManager.
                go.GetComponent<GiftBehaviour>().fManager = this;
                Gift.Add(go);
            }
        }
        else
        {
            foreach (GameObject g in Gift)
            {
                Destroy(g);
            }
            Gift.Clear();

            for (int i = currentNbGift; i < NbGift; i++)
            {
                int plotId = RandomValidPlot();
                int rand = UnityEngine.Random.Range(0, ValidCase[plotId].Count);
                int caseId = ValidCase[plotId][rand];
                ValidCase[plotId].RemoveAt(rand);

                GameObject go = Instantiate(PreloadAssets.Instance.GetAssets("gift")) as GameObject;
                int posX = (int)((float)caseId / CityBuilderProfileManager.GridSize);
                int posY = caseId % CityBuilderProfileManager.GridSize;
                go.name = "gift";
                go.transform.position = new Vector3(Plots[plotId].transform.position.x - posX, 0, Plots[plotId].transform.position.z + posY);
                go.transform.parent = Plots[plotId].transform.FindChild("Build");
                go.GetComponent<GiftBehaviour>().fManager = this;
                Gift.Add(go);
            }
        }
    }

    private int RandomValidPlot()
    {
        // Picks uniformly among plots that still have a free cell, not weighted by cell count. At
        // least one such plot is needed, since an empty list has no element to return.
        List<int> plots = new List<int>();
        foreach (int p in ValidCase.Keys)
        {
            if (ValidCase[p].Count > 0)
                plots.Add(p);
        }
        return plots[UnityEngine.Random.Range(0, plots.Count)];
    }

    void PlayBuildingAnimsInSocial()
    {
        // Gathers each distinct ComplexBuildingAnim found under Leisure, Business or Essential
        // buildings. Those not playing are started with PlayInSocial, so stopped animations
        // restart on every ManageLoading call.
        List<ComplexBuildingAnim> cbaAnims = new List<ComplexBuildingAnim>();
        foreach (PlotManager pM in Plots)
        {
            for (int i = 0; i < pM.Buildings.Count; i++)
            {
                if (pM.Buildings[i].transform.GetComponentInChildren<ComplexBuildingAnim>() != null)
                {
                    if (pM.Buildings[i].BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure ||
                            pM.Buildings[i].BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Business ||
                            pM.Buildings[i].BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Essential)
                    {
                        if (!cbaAnims.Contains(pM.Buildings[i].transform.GetComponentInChildren<ComplexBuildingAnim>()))
                        {
                            cbaAnims.Add(pM.Buildings[i].transform.GetComponentInChildren<ComplexBuildingAnim>());
                        }
                    }
                    
                }
            }
        }

        foreach (ComplexBuildingAnim cba in cbaAnims)
        {
            if (!cba.IsPlaying())
            {
                cba.PlayInSocial();
            }
        }

        cbaAnims.Clear();
    }

    protected override void ManageLoading()
    {
        // A plot counts as loaded when CaseLoaded reaches GridSize squared. After the last plot,
        // loading ends and the panel hides; gifts are spawned if the visited player still has
        // some, and the Social phase starts.
        if (Plots[currentPlotLoaded].CaseLoaded == CityBuilderProfileManager.GridSize * CityBuilderProfileManager.GridSize)
        {
            currentPlotLoaded++;
            if (currentPlotLoaded == Plots.Count)
            {
                loadingMapInProgress = false;
                loadingToFill.gameObject.transform.parent.parent.gameObject.SetActive(false);
                if (currentFriendId < 0 && IsAvailable(currentFriendId.ToString()))
                {
                    RandomGift();
                    GiftText.text = string.Format("{0}/{1}", GetNbGiftGathered(currentFriendId), NbGift);
                }
                else if (currentFriendId >= 0 && IsAvailable(FHM.friends[currentFriendId - 1].FBId))
                {
                    RandomGift();
                    GiftText.text = string.Format("{0}/{1}", GetNbGiftGathered(FriendsProfileManager.socialProfile.players.Find(x => x.facebookId == FHM.friends[currentFriendId - 1].FBId).playerId), NbGift);
                }
                else
                {
                    // "{0}/{0}" shows NbGift over NbGift, e.g. "3/3", when the player has no gifts
                    // left.
                    GiftText.text = string.Format("{0}/{0}", NbGift);
                }
                CurrentGamePhase = GamePhase.Social;
            }
            else
            {
                if (Plots[currentPlotLoaded].AlreadyLoad == false)
                {
                    Plots[currentPlotLoaded].LoadMap();
                }
                // Loading bar fill is plots done over total, e.g. 2 of 4 plots gives 0.5.
                loadingToFill.size = currentPlotLoaded / (float)Plots.Count;
            }
        }

        PlayBuildingAnimsInSocial();
    }

    /// <summary>
    /// Overridden with an empty body and without calling base, so no disaster handling runs during
    /// a visit.
    /// </summary>
    protected override void ManageDisasters()
    {
        
    }

    private void UNetVersion()
    { 
    
    }

    /// <summary>
    /// Adds no data of its own; wrote stays false, so the result is whatever the base serialization
    /// returns.
    /// </summary>
    public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll)
    {
        bool wrote = false;

        bool wrote2 = base.OnSerialize(writer, forceAll);

        return wrote || wrote2;
    }

    public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
    {
        // Delegates entirely to the base deserialization.
        base.OnDeserialize(reader, initialState);
    }
}

/*
 * Runs the client side of the link to the game server. It connects, identifies the device,
 * downloads the player's city data one request at a time and sends each reply, by request type, to
 * a handler that updates shared profile state or disconnects when an acknowledgement is wrong.
 * Awake registers the network callbacks and fills a queue of loading requests. Once connected in
 * the city scene, Update sends the head of that queue, and each loading reply handler calls
 * LoadingRequestDequeue to move on to the next request. Update also polls GotAllData for a
 * progress fraction and calls CBM.LoadMap once every piece is present, while DisconnectWithError
 * is the shared failure path that ends the session and loads the fakeMenu scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System.Collections.Generic;
using System;

/// <summary>
/// Manage commuication with the server
/// </summary>
public class Client : NetManager
{
    #region member

    //current app version
    const uint major = 1;
    const uint minor = 1;
    const uint release = 0;
    const uint build = 0;

    /// <summary>
    /// Reference of the CityBuilderHero Manager
    /// </summary>
    public CityBuilderHerosManager HeroManager;

    /// <summary>
    /// Reference of the CityBuilderMission Manager
    /// </summary>
    public CityBuilderMissionManager missionManager;

    /// <summary>
    /// Reference of the City Builder's Manager
    /// </summary>
    public CityBuilderManager CBM;

    /// <summary>
    /// Set by GetData only in the friends scene. The SocialCollect and FacebookSign reply handlers
    /// look it up on the CityManager object when it is still null.
    /// </summary>
    public FriendsManager FBM;

    public CityBuilderCalendar CBC;

    /// <summary>
    /// Filled by the Ping reply through DateTime.Parse. While it holds default(DateTime) the last
    /// check in GotAllData fails, so city loading cannot finish. FlushCityData and
    /// DisconnectWithError put it back to default.
    /// </summary>
    public DateTime ServerDate;

    /// <summary>
    /// Load button
    /// </summary>
    public Button LoadGame;

    /// <summary>
    /// UIs that must be activated when login completed
    /// </summary>
    public List<GameObject> ObjectsActivatedOnLoad;

    /// <summary>
    /// UIs that must be deactivated when login completed
    /// </summary>
    public List<GameObject> ObjectsDeactivatedOnLoad;

    /// <summary>
    /// Screen displaying a caution message
    /// </summary>
    public GameObject CautionScreen;

    /// <summary>
    /// Text of the caution message
    /// </summary>
    public Text CautionText;

    /// <summary>
    /// Energie max
    /// </summary>
    public int maxEnergy;

    public Text IdText;
    #endregion member

    #region property

    /// <summary>
    /// Is is a client
    /// </summary>
    public bool IsClient
    {
        // Inverts the inherited _isServer flag, so it depends entirely on how the base class set
        // that flag.
        get { return !_isServer;}
    }

    /// <summary>
    /// Is managing network
    /// </summary>
    public bool IsStarted
    {
        get { return _isStarted; }
    }

    /// <summary>
    /// Is client connected
    /// </summary>
    public bool IsConnected
    {
        // Becomes true only when the server answers the Connection request sent by Load. Update
        // waits for it before it starts loading, and DisconnectWithError clears it.
        get { return _isConnected; }
    }

    /// <summary>
    /// Is the server available
    /// </summary>
    public bool IsServerAvailable
    {
        // OnConnected sets it on the first Connect callback. Nothing in this class clears it, so
        // the Version request goes out only once per instance.
        get { return _isServerAvailable; }
    }
    #endregion property

    /// <summary>
    /// Getter of the application version
    /// </summary>
    public string GetVersion()
    {
        return string.Format("{0}.{1}.{2}.{3}", major, minor, release, build);
    }

	//Unregister and shut down the app
    public override void ShutDown()
    {
        // The Disconnect message goes out on the current connection id before the base shutdown
        // runs, while that connection still exists.
        Send(m_ConnectionId, MsgType.Disconnect, null);
        base.ShutDown();
    }

    /// <summary>
    /// On envoi une requette
    /// </summary>
    /// <param name="id">Type de la requette</param>
    /// <param name="data">Données supplémentaire</param>
    public void SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest id, string data = "")
    {
        // Sends a request to the server but never waits for an answer. Replies come back later
        // through ManageReception and are routed by ReceiptRequestOfType, which matches them on
        // the same request type.
        switch(id)
        {
            // Ping sends the FromClient message with a null payload and no request id or data. The
            // reply is handled by ReceiptPingRequest, which sets ServerDate.
            case NetworkLowAPI.Request.TypeOfRequest.Ping:
                Send(m_ConnectionId, NetworkLowAPI.CampingMsgType.FromClient, null);
                break;
            case NetworkLowAPI.Request.TypeOfRequest.Invitation:
            // Invitation calls CBM.AM.NewFriend before sending, so CBM must already be assigned.
            // Outside the friends scene, GetData assigns it.
            CBM.AM.NewFriend();
                Send(m_ConnectionId, NetworkLowAPI.CampingMsgType.FromClient, id, data);
                break;
            case NetworkLowAPI.Request.TypeOfRequest.Connection:
			case NetworkLowAPI.Request.TypeOfRequest.Disconnection:
			case NetworkLowAPI.Request.TypeOfRequest.Camping:
			case NetworkLowAPI.Request.TypeOfRequest.Currency:
            case NetworkLowAPI.Request.TypeOfRequest.StartTask:
			case NetworkLowAPI.Request.TypeOfRequest.FinishTask:
			case NetworkLowAPI.Request.TypeOfRequest.CollectHero:
			case NetworkLowAPI.Request.TypeOfRequest.StartMission:
			case NetworkLowAPI.Request.TypeOfRequest.FinishMission:
			case NetworkLowAPI.Request.TypeOfRequest.PlayerTimers:
			case NetworkLowAPI.Request.TypeOfRequest.Collect:
			case NetworkLowAPI.Request.TypeOfRequest.Construct:
			case NetworkLowAPI.Request.TypeOfRequest.Buy:
			case NetworkLowAPI.Request.TypeOfRequest.Destroy:
            case NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid:
			case NetworkLowAPI.Request.TypeOfRequest.InitBuildingInGrid:
			case NetworkLowAPI.Request.TypeOfRequest.PlayerSave:
			case NetworkLowAPI.Request.TypeOfRequest.SetXp:
			case NetworkLowAPI.Request.TypeOfRequest.UpdateSaveMission:
			case NetworkLowAPI.Request.TypeOfRequest.Inventory:
			case NetworkLowAPI.Request.TypeOfRequest.AddInInventory:
			case NetworkLowAPI.Request.TypeOfRequest.RemoveFromInventory:
			case NetworkLowAPI.Request.TypeOfRequest.SetPathPos:
			case NetworkLowAPI.Request.TypeOfRequest.AddChildren:
			case NetworkLowAPI.Request.TypeOfRequest.RemoveChildren:
			case NetworkLowAPI.Request.TypeOfRequest.AddParent:
			case NetworkLowAPI.Request.TypeOfRequest.RemoveParent:
			case NetworkLowAPI.Request.TypeOfRequest.CreditCurrency:
			case NetworkLowAPI.Request.TypeOfRequest.DebitCurrency:
			case NetworkLowAPI.Request.TypeOfRequest.Disaster:
			case NetworkLowAPI.Request.TypeOfRequest.Emergency:
            case NetworkLowAPI.Request.TypeOfRequest.TimerEmergency:
			case NetworkLowAPI.Request.TypeOfRequest.TutoStep:
			case NetworkLowAPI.Request.TypeOfRequest.Social:
			case NetworkLowAPI.Request.TypeOfRequest.SocialCollect:
			case NetworkLowAPI.Request.TypeOfRequest.MiniGolf:
			case NetworkLowAPI.Request.TypeOfRequest.UpdateMiniGolf:
            case NetworkLowAPI.Request.TypeOfRequest.Runner:
            case NetworkLowAPI.Request.TypeOfRequest.UpdateRunner:
            case NetworkLowAPI.Request.TypeOfRequest.Petanque:
            case NetworkLowAPI.Request.TypeOfRequest.UpdatePetanque:
			case NetworkLowAPI.Request.TypeOfRequest.UpdateMission:
			case NetworkLowAPI.Request.TypeOfRequest.ValidateMission:
			case NetworkLowAPI.Request.TypeOfRequest.UpdateXpHero:
			case NetworkLowAPI.Request.TypeOfRequest.UpdateStarsPlayerSave:
			case NetworkLowAPI.Request.TypeOfRequest.PowerUp:
			case NetworkLowAPI.Request.TypeOfRequest.UpdatePowerUp:
			case NetworkLowAPI.Request.TypeOfRequest.MaxPopulation:
			case NetworkLowAPI.Request.TypeOfRequest.UpdatePopulation:
			case NetworkLowAPI.Request.TypeOfRequest.Analytics:
			case NetworkLowAPI.Request.TypeOfRequest.AcceptFriend:
			case NetworkLowAPI.Request.TypeOfRequest.CancelInvite:
			case NetworkLowAPI.Request.TypeOfRequest.RemoveFriend:
			case NetworkLowAPI.Request.TypeOfRequest.FacebookSign:
			case NetworkLowAPI.Request.TypeOfRequest.GetFriendMap:
			case NetworkLowAPI.Request.TypeOfRequest.GetFriendBuildingInGrid:
			case NetworkLowAPI.Request.TypeOfRequest.LocalCampingLvl:
			case NetworkLowAPI.Request.TypeOfRequest.AssociateCamping:
			case NetworkLowAPI.Request.TypeOfRequest.GameCenterCampingLvl:
			case NetworkLowAPI.Request.TypeOfRequest.DailyCombo:
			case NetworkLowAPI.Request.TypeOfRequest.EquipeHat:
			case NetworkLowAPI.Request.TypeOfRequest.MiniGameCup:
			case NetworkLowAPI.Request.TypeOfRequest.StepAds:
			case NetworkLowAPI.Request.TypeOfRequest.NewPositionTask:
            case NetworkLowAPI.Request.TypeOfRequest.XpAfterConstruct:
            case NetworkLowAPI.Request.TypeOfRequest.SetDisaster:
			case NetworkLowAPI.Request.TypeOfRequest.RemoveFriends:
            case NetworkLowAPI.Request.TypeOfRequest.AddFriends:
            case NetworkLowAPI.Request.TypeOfRequest.ResetGift:
            case NetworkLowAPI.Request.TypeOfRequest.GetFriendHero:
			case NetworkLowAPI.Request.TypeOfRequest.PetanqueResult:
            case NetworkLowAPI.Request.TypeOfRequest.Version:
                Send(m_ConnectionId, NetworkLowAPI.CampingMsgType.FromClient, id, data);
            break;
            // A type that is not listed, such as ProfilIsReady or BroadCast, falls through to here
            // and sends nothing. When ProfilIsReady heads the loading queue, the queue stays there
            // until a ProfilIsReady message comes back from the server.
            default:
                break;
        }
    }

    public override void StartClient()
    {
        // The address comes from PreloadAssets, so that object must be loaded before Awake calls
        // StartClient.
        ip = PreloadAssets.Instance.SIP;
        port = PreloadAssets.Instance.SPort;
        base.StartClient();
    }

    /// <summary>
    /// Treatment of the request received from the server
    /// </summary>
    public void ReceiptRequestOfType(NetworkLowAPI.Request r)
    {
        // Routes one decoded server reply on its Id. Loading replies store data in the static
        // profile managers and advance the queue. Acknowledgement replies check a status string
        // and call DisconnectWithError when it is not the expected value. Types that match no case
        // are ignored.
        switch (r.Id)
        {
                case NetworkLowAPI.Request.TypeOfRequest.Ping:
                    ReceiptPingRequest(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.Connection:
                    // This flag lets Update run its one-time initialisation in the city scene and
                    // send the first queued loading request.
                    _isConnected = true;
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.Disconnection:
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.EquipeHat:
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.MiniGameCup:
                    ReceiptMiniGameCup(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.StartTask:
                    ReceiptStartTaskRequest(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.FinishTask:
                    ReceiptFinishTaskRequest(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.StartMission:
                    ReceiptStartMissionRequest(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.FinishMission:
                    ReceiptFinishMissionRequest(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.UpdateMission:
                    ReceiptUpdateMissionRequest(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.ValidateMission:
                    ReceiptValidateMissionRequest(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.UpdateXpHero:
                    ReceiptUpdateXpHeroRequest(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.CollectHero:
                    ReceiptCollectHero(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.UpdateStarsPlayerSave:
                    ReceiptStarsPlayerSave(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.Collect:
                    ReceiptCollectRequest(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.ProfilIsReady:
                    // This reply carries no data. It only removes the ProfilIsReady entry at the
                    // head of the queue, which sends the Currency request next.
                    LoadingRequestDequeue(NetworkLowAPI.Request.TypeOfRequest.ProfilIsReady);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.Currency:
                    //On met à jour les currencies
                    ProfileManager.currentCurrencies = DeserializeJSON<XMLStructure.Currencies>(r.Data);
                    // Every loading reply stores its payload first and then asks for a dequeue. A
                    // dequeue only happens when this type is at the head of the queue, so a reply
                    // that arrives out of turn still overwrites the data but sends nothing new.
                    LoadingRequestDequeue(NetworkLowAPI.Request.TypeOfRequest.Currency);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.PlayerSave:
                    //On met à jour la palyer save
                    XMLStructure.CityBuilderPlayerSave playerSave = DeserializeJSON<XMLStructure.CityBuilderPlayerSave>(r.Data);
                    // Dates arrive as binary longs and are rebuilt with DateTime.FromBinary.
                    // Heroes whose taskSave is null are skipped, and the daily ads date is always
                    // rebuilt.
                    foreach (XMLStructure.HeroSave hero in playerSave.player.heros)
                    {
                        if (hero.taskSave != null)
                            hero.taskSave.Date = DateTime.FromBinary(hero.taskSave.dateBinary);
                    }
                    playerSave.player.DailyAds = DateTime.FromBinary(playerSave.player.dateAdsBinary);
                    CityBuilderProfileManager.playerSave = playerSave;

                    // Both population counters are set to zero after the save is stored, so any
                    // population values sent by the server are discarded.
                    CityBuilderProfileManager.playerSave.player.freePopulation = 0;
                    CityBuilderProfileManager.playerSave.player.maxPopulation = 0;

                    LoadingRequestDequeue(NetworkLowAPI.Request.TypeOfRequest.PlayerSave);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.Camping:
                    //On met à jour la map
                    CityBuilderProfileManager.globalMap = DeserializeJSON<XMLStructure.CityBuilderGrid>(r.Data);
                    LoadingRequestDequeue(NetworkLowAPI.Request.TypeOfRequest.Camping);
                    // Cleared only by the Camping reply. FlushCityData and GetExtraCityData set it
                    // again.
                    _waitForExtraData = false;
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.InitBuildingInGrid:
                    ReceiptInitBuildingInGridRequest(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.Buy:
                    // A Buy acknowledgement must be exactly "1". Any other text ends the session
                    // through DisconnectWithError.
                    if (r.Data != "1")
                    {
                        DisconnectWithError();
                    }
                break;
                case NetworkLowAPI.Request.TypeOfRequest.Construct:
                    ReceiptConstructRequest(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid:
                    ReceiptBuildingInGridRequest(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.Destroy:
                    ReceiptDestroyRequest(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.PlayerTimers:
                    CityBuilderProfileManager.timers = DeserializeJSON<XMLStructure.PlayerTimer>(r.Data);
                    LoadingRequestDequeue(NetworkLowAPI.Request.TypeOfRequest.PlayerTimers);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.Inventory:
                    XMLStructure.CityBuilderInventory i = DeserializeJSON<XMLStructure.CityBuilderInventory>(r.Data);
                    CityBuilderProfileManager.currentInventory = DeserializeJSON<XMLStructure.CityBuilderInventory>(r.Data);
                    LoadingRequestDequeue(NetworkLowAPI.Request.TypeOfRequest.Inventory);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.AddInInventory:
                    ReceiptStockObjectRequest(r);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.Disaster:
                    CityBuilderProfileManager.disasters = DeserializeJSON<XMLStructure.Disasters>(r.Data);
                    LoadingRequestDequeue(NetworkLowAPI.Request.TypeOfRequest.Disaster);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.MiniGolf:
                    // The reply is deserialized twice, once for each profile manager field.
                    // Petanque below fills only one field.
                    MiniGolfProfileManager.currentMiniGolfProfile = DeserializeJSON<XMLStructure.MiniGolfProfile>(r.Data);
                    CityBuilderProfileManager.miniGolfProfile = DeserializeJSON<XMLStructure.MiniGolfProfile>(r.Data);
                    LoadingRequestDequeue(NetworkLowAPI.Request.TypeOfRequest.MiniGolf);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.Runner:
                    RunnerProfileManager.currentRunnerProfile = DeserializeJSON<XMLStructure.RunnerProfile>(r.Data);
                    CityBuilderProfileManager.runnerProfile = DeserializeJSON<XMLStructure.RunnerProfile>(r.Data);
                    LoadingRequestDequeue(NetworkLowAPI.Request.TypeOfRequest.Runner);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.Petanque:
                    PetanqueProfileManager.currentPetanqueProfile = DeserializeJSON<XMLStructure.PetanqueProfile>(r.Data);
                    LoadingRequestDequeue(NetworkLowAPI.Request.TypeOfRequest.Petanque);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.PowerUp:
                    // PowerUp is not one of the queued loading requests, so this case stores the
                    // profile and does not call LoadingRequestDequeue.
                    ProfileManager.currentPowerUpProfile = DeserializeJSON<XMLStructure.PowerUpProfile>(r.Data);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.Social:
				    // Each player's last-visit date is rebuilt from its binary form before the
				    // social profile replaces the stored one.
				    XMLStructure.Social social = DeserializeJSON<XMLStructure.Social>(r.Data);
				    foreach (XMLStructure.Social.SocialPlayer sp in social.players)
				    {
					    sp.LastVisit = DateTime.FromBinary(sp.dateBinary);
				    }				
				    FriendsProfileManager.socialProfile = social;
				    break;
                case NetworkLowAPI.Request.TypeOfRequest.Invitation:
                    // A reply of "0" changes nothing. Any other text is treated as one invitation:
                    // it is added as is to socialInvitation, passed to GetInboxName, and
                    // inboxDataChanged is raised.
                    if (r.Data != "0")
                    {
                        FriendsProfileManager.SocialProfile.socialInvitation.Add(r.Data);
                        FacebookManager.Instance.GetInboxName(r.Data);
                        FacebookManager.Instance.inboxDataChanged = true;
                    }
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.AcceptFriend:
                    // Unless the reply is "0", it holds one SocialPlayer as JSON. That player gets
                    // its date rebuilt, is added to the friends list, and its facebookId is passed
                    // to AcceptFriend and GetRemoveName.
                    if (r.Data != "0")
                    {
                        XMLStructure.Social.SocialPlayer sP = DeserializeJSON<XMLStructure.Social.SocialPlayer>(r.Data);
                        sP.LastVisit = DateTime.FromBinary(sP.dateBinary);
                        FriendsProfileManager.SocialProfile.players.Add(sP);
                        FriendsProfileManager.fHManager.AcceptFriend(sP.facebookId);
						FacebookManager.Instance.GetRemoveName(sP.facebookId);
						FacebookManager.Instance.removeDataChanged = true;
                    }
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.CancelInvite:
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.RemoveFriend:
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.GetFriendMap:
                    ReceiptFriendMap(r.Data);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.GetFriendHero:
                    ReceiptFriendHero(r.Data);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.GetFriendBuildingInGrid:
                    ReceiptFriendBuildingInGrid(r.Data);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.LocalCampingLvl:
                case NetworkLowAPI.Request.TypeOfRequest.GameCenterCampingLvl:
                    ReceiptCampingLvl(r.Data);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.AssociateCamping:
                    //nothing to do
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.DailyCombo:
                    //sauvegarde du dailycombo
                    ReceiptDailyCombo(r.Data);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.SocialCollect:
				    // FBM may still be null outside the friends scene, so it is looked up on the
				    // CityManager object first. The update runs only if that lookup succeeds.
				    if (FBM == null)
				    {
					    GameObject o = GameObject.Find("CityManager");
					    FBM = o.GetComponent<FriendsManager>();
				    }
				    if (FBM != null)
				    {
					    FBM.FHM.UpdateSocialCapThumbFold();
				    }
				    break;
                case NetworkLowAPI.Request.TypeOfRequest.FacebookSign:
				    if (FBM == null)
				    {
					    GameObject o = GameObject.Find("CityManager");
					    FBM = o.GetComponent<FriendsManager>();
				    }
				    // FacebookSignCallBack calls FBM.Dissociate when the reply is "-1". It relies
				    // on the lookup above having found a FriendsManager.
				    FacebookSignCallBack(r.Data);
				    break;
                case NetworkLowAPI.Request.TypeOfRequest.BroadCast:
                    // BroadCast can arrive at any time. It shows a warning in game or opens the
                    // caution screen, depending on the loading state.
                    BroadCast(r.Data);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.Version:
                    // This is the answer to the Version request sent by OnConnected. Any reply
                    // other than "1" shows the caution_version label but does not disconnect.
                    if (r.Data != "1")
                    {
                        CautionScreen.SetActive(true);
                        CautionText.text = Localization.Instance.GetLabel("caution_version");
                    }
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.SetXp:
                case NetworkLowAPI.Request.TypeOfRequest.RemoveFromInventory:
                case NetworkLowAPI.Request.TypeOfRequest.SetPathPos:
                case NetworkLowAPI.Request.TypeOfRequest.AddChildren:
                case NetworkLowAPI.Request.TypeOfRequest.RemoveChildren:
                case NetworkLowAPI.Request.TypeOfRequest.AddParent:
                case NetworkLowAPI.Request.TypeOfRequest.RemoveParent:
                case NetworkLowAPI.Request.TypeOfRequest.CreditCurrency:
                case NetworkLowAPI.Request.TypeOfRequest.DebitCurrency:
                case NetworkLowAPI.Request.TypeOfRequest.Emergency:
                case NetworkLowAPI.Request.TypeOfRequest.TutoStep:
                case NetworkLowAPI.Request.TypeOfRequest.UpdateMiniGolf:
                case NetworkLowAPI.Request.TypeOfRequest.UpdateRunner:
                case NetworkLowAPI.Request.TypeOfRequest.UpdatePetanque:
                case NetworkLowAPI.Request.TypeOfRequest.UpdatePowerUp:
                case NetworkLowAPI.Request.TypeOfRequest.MaxPopulation:
                case NetworkLowAPI.Request.TypeOfRequest.UpdatePopulation:
                case NetworkLowAPI.Request.TypeOfRequest.Analytics:
                case NetworkLowAPI.Request.TypeOfRequest.StepAds:
                case NetworkLowAPI.Request.TypeOfRequest.NewPositionTask:
                case NetworkLowAPI.Request.TypeOfRequest.XpAfterConstruct:
                case NetworkLowAPI.Request.TypeOfRequest.SetDisaster:
                case NetworkLowAPI.Request.TypeOfRequest.RemoveFriends:
                case NetworkLowAPI.Request.TypeOfRequest.AddFriends:
                case NetworkLowAPI.Request.TypeOfRequest.ResetGift:
                case NetworkLowAPI.Request.TypeOfRequest.PetanqueResult:
                    // All of these are plain acknowledgements: "1" means accepted. Any other
                    // reply, including an empty one, ends the session through DisconnectWithError.
                    if (r.Data != "1")
                    {
                        DisconnectWithError();
                    }
                    break;
                default:
                break;
        }
    }

    private void BroadCast(string data)
    {
        // Only the text before the first '@' is used. For example, "Maintenance@x" shows
        // "Maintenance", and text with no '@' is used whole.
        string[] dataSplit = data.Split('@');

        string message = dataSplit[0];

        // The message is shown as a warning only when connected, initialised and no longer
        // loading. In any other state the caution screen opens with the caution_version label
        // instead of the broadcast text.
        if (_isConnected && init && !_isLoading)
            ProfileManager.SetWarningText(message);
        else
        {
            CautionScreen.SetActive(true);
            CautionText.text = Localization.Instance.GetLabel("caution_version");
        }
    }

    /// <summary>
    /// Get all references on the others scripts
    /// </summary>
    public void GetData()
    {
        // Reads the managers from the CityManager object of the active scene. That object must
        // exist, or GetComponent is called on null.
        GameObject o = GameObject.Find("CityManager");
        if (SceneManager.GetActiveScene().name == "friends")
        {
            FBM = o.GetComponent<FriendsManager>();
        }
        else
        {
            CBM = o.GetComponent<CityBuilderManager>();
        }

        missionManager = o.GetComponent<CityBuilderMissionManager>();
        HeroManager = o.GetComponent<CityBuilderHerosManager>();
        if (LoadGame == null)
        {
            // When no button was assigned, it is found as the child named "Button" under the
            // CanvasLoading object.
            LoadGame = GameObject.Find("CanvasLoading").transform.FindChild("Button").GetComponent<Button>();
        }
        // The button stays disabled and _isLoading is set, so Update keeps filling the loading bar
        // until GotAllData succeeds.
        LoadGame.interactable = false;
        _isLoading = true;
    }

    public void GetExtraCityData()
    {
        // Sends the first building page and a Ping directly, without going through the loading
        // queue. Their replies only cause a dequeue if those types happen to be at the head of the
        // queue.
        _waitForExtraData = true;
        SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.InitBuildingInGrid, "0@0");
        SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Ping, string.Empty);
    }

    /// <summary>
    /// Queue to Load data et send
    /// </summary>
    public void InitMinigameLoadingRequest(NetworkLowAPI.Request.TypeOfRequest rMinigame)
    {
        // Both requests are appended to the existing queue. Peek returns the oldest entry, so if
        // earlier requests are still waiting, that older request is sent instead of Currency.
        LoadingRequest.Enqueue(new NetworkLowAPI.Request(NetworkLowAPI.Request.TypeOfRequest.Currency, string.Empty));
        LoadingRequest.Enqueue(new NetworkLowAPI.Request(rMinigame, string.Empty));

        NetworkLowAPI.Request rToSend = LoadingRequest.Peek();
        SendRequestOfType(rToSend.Id, rToSend.Data);
    }

    /// <summary>
    /// Queue to Load data et send
    /// </summary>
    public void InitCityLoadingRequest(bool initialConnection)
    {
        // The first connection queues 11 requests. A reload queues 9, because ProfilIsReady and
        // DailyCombo are left out. Each request is sent only after the reply to the one before it.
        if (initialConnection)
        {
            LoadingRequest.Enqueue(new NetworkLowAPI.Request(NetworkLowAPI.Request.TypeOfRequest.ProfilIsReady, string.Empty));
        }

        LoadingRequest.Enqueue(new NetworkLowAPI.Request(NetworkLowAPI.Request.TypeOfRequest.Currency, string.Empty));
        LoadingRequest.Enqueue(new NetworkLowAPI.Request(NetworkLowAPI.Request.TypeOfRequest.PlayerSave, string.Empty));
        LoadingRequest.Enqueue(new NetworkLowAPI.Request(NetworkLowAPI.Request.TypeOfRequest.Inventory, string.Empty));
        LoadingRequest.Enqueue(new NetworkLowAPI.Request(NetworkLowAPI.Request.TypeOfRequest.PlayerTimers, string.Empty));
        // The calendar reads the timers, so it is asked for once they are in.
        if (initialConnection)
            LoadingRequest.Enqueue(new NetworkLowAPI.Request(NetworkLowAPI.Request.TypeOfRequest.DailyCombo, string.Empty));
        LoadingRequest.Enqueue(new NetworkLowAPI.Request(NetworkLowAPI.Request.TypeOfRequest.Disaster, string.Empty));
        LoadingRequest.Enqueue(new NetworkLowAPI.Request(NetworkLowAPI.Request.TypeOfRequest.MiniGameCup, string.Empty));
        // Camping must come before InitBuildingInGrid, because the building handler reads
        // globalMap.globalGrid.Count to know which plot is last. Ping comes last and supplies the
        // ServerDate that GotAllData checks at the end.
        LoadingRequest.Enqueue(new NetworkLowAPI.Request(NetworkLowAPI.Request.TypeOfRequest.Camping, string.Empty));
        LoadingRequest.Enqueue(new NetworkLowAPI.Request(NetworkLowAPI.Request.TypeOfRequest.InitBuildingInGrid, "0@0"));
        LoadingRequest.Enqueue(new NetworkLowAPI.Request(NetworkLowAPI.Request.TypeOfRequest.Ping, string.Empty));
    }

    public void FlushCityData()
    {
        Debug.LogError("FlushCityData");

        // Setting this to -1 makes GotAllData return false until the last plot reports its
        // building total again.
        _NbBuildLastPlot = -1;
        _waitForExtraData = true;

        // Clearing these references makes GotAllData start again from 0 percent, because each
        // check fails on null.
        ProfileManager.currentCurrencies = null;
        CityBuilderProfileManager.playerSave = null;
        CityBuilderProfileManager.globalMap = null;
        CityBuilderProfileManager.currentInventory = null;
        CityBuilderProfileManager.globalBuildingInGrid = null;
        CityBuilderProfileManager.timers = null;
        CityBuilderProfileManager.disasters = null;
        CityBuilderProfileManager.miniGolfProfile = null;
        CityBuilderProfileManager.runnerProfile = null;
        ServerDate = new DateTime();

        // The reload requests are appended to whatever is still in the queue; the queue is not
        // cleared first.
        InitCityLoadingRequest(false);
    }

    /// <summary>
    /// Reset all data
    /// </summary>
    public void Reset()
    {
        // Releasing the scene references makes GetData look them up again on the next load.
        CBM = null;
        missionManager = null;
        HeroManager = null;
        LoadGame = null;
        FlushCityData();
        // Clearing _IdSended lets Load send a Connection request again. Clearing init makes Update
        // call GetData and send the head of the queue once more.
        _IdSended = false;
        _isLoading = false;
        init = false;
    }

    /// <summary>
    /// On envoi et on réceptionne l'id unique du téléphone.
    /// </summary>
    public void Load(bool HWID = true)
    {
        // Only one Connection request is sent per session, until Reset clears the flag.
        if (_IdSended)
            return;
        _IdSended = true;
        string GCID = string.Empty;

        GCID = GPGSCenter.Instance.GetGameCenterID();

        string sendingID = string.Empty;
        // When GPGSCenter returns an ID it is preferred, and the empty slot holds "NULL". For
        // example, "g1" gives "NULL@g1", while an empty ID with device id "abc" gives "abc@NULL".
        if (GCID != string.Empty)
        {
            sendingID = "NULL@" + GCID;
        }
        else
        {
            sendingID = SystemInfo.deviceUniqueIdentifier + "@NULL";
        }
        SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Connection, sendingID);
    }

    /// <summary>
    /// Disconnect all heros that are on road
    /// </summary>
    public void Disconnect()
    {
        // Heroes that are busy and on the road get their task updated by task name, construct or
        // activity, with any other name handled as a target task. Each then sends its task to the
        // server before the connection is closed.
        if(CBM != null && CBM.BuilderHerosManager != null)
        {
            foreach(CityBuilderHero h in CBM.BuilderHerosManager.Heros)
            {
                if(h.myHeroSave.busy && h.onRoadForTask)
                {
                    if (h.currentTask.name == "construct")
                    {
                        h.UpdateConstructTask();
                    }
                    else if (h.currentTask.name == "activity")
                    {
                        h.UpdateActivityTask();
                    }
                    else
                    {
                        h.UpdateTargetTask();
                    }
                    // The on-road flag is cleared before SendServer, so a hero is handled only
                    // once here.
                    h.onRoadForTask = false;
                    h.myTaskManager.SendServer();
                }
            }
        }
        // After the heroes are handled, the session always goes through the same teardown as any
        // connection error.
        DisconnectWithError();
    }
    #region private member

    /// <summary>
    /// Set by the first Update in the city scene, where it starts the loading queue. BroadCast also
    /// requires it before it shows a message in game.
    /// </summary>
    private bool init;
    private bool _isConnected;
    private bool _isServerAvailable;
    /// <summary>
    /// Guards Load, so the device id is sent at most once until Reset.
    /// </summary>
    private bool _IdSended;
    /// <summary>
    /// True between GetData and a successful GotAllData. While it is set, Update keeps the loading
    /// bar visible and updated.
    /// </summary>
    private bool _isLoading;

    /// <summary>
    /// Queue to Load data et send
    /// </summary>
    private Queue<NetworkLowAPI.Request> LoadingRequest;
    /// <summary>
    /// Starts true and is cleared only by the Camping reply. FlushCityData and GetExtraCityData set
    /// it again.
    /// </summary>
    private bool _waitForExtraData = true;
    /// <summary>
    /// The building total reported for the last plot of globalMap. It stays -1 until that plot's
    /// first InitBuildingInGrid reply arrives.
    /// </summary>
    private int _NbBuildLastPlot = -1;

    /// <summary>
    /// when the scene is load we have to  call methode to get scripts and data call "GotAllData"
    /// </summary>
    public void ReadyToLoadUI(bool displayPressToContinue)
    {
        // Enables the load button only when called with true. Objects in ObjectsDeactivatedOnLoad
        // are hidden whatever the argument, and null entries in either list are skipped.
        if (LoadGame != null)
        {
            LoadGame.interactable = displayPressToContinue;
        }
        // on désactive le message à la fin du loading
        if (displayPressToContinue && CBM != null && CBM.loadingToFill != null && !CBM.loadingToFill.transform.parent.gameObject.activeSelf)
        {
            CityBuilderProfileManager.ActivePressToContinue(true);
            // on active touts les objets requis qui étaient désactivés
            foreach (GameObject o in ObjectsActivatedOnLoad)
            {
                if (o != null)
                    o.SetActive(true);
            }
        }
        foreach (GameObject o in ObjectsDeactivatedOnLoad)
        {
            if (o != null)
                o.SetActive(false);
        }
    }
    #endregion private member

    ///[Handle] Messages
    #region private member

    private void OnReceive(NetworkMessage netMsg)
    {
        NetworkLowAPI.Request r = new NetworkLowAPI.Request();
        // Reads the request from the message reader, logs its data and passes it to the same
        // dispatcher that ManageReception uses.
        r.Deserialize(netMsg.reader);
        AddTextInLog("On Receive " + r.Data.ToString(), "#FFFFFFFF", LogType.Log);
        ReceiptRequestOfType(r);
    }

    private void OnAnswerFromServer(NetworkMessage obj)
    {
        // Registered in Awake for FromServer messages. It hands the message to the inherited
        // Receive.
        Receive(obj);
    }

    /// <summary>
    /// OnErrorMessage
    /// </summary>
    private void OnError(NetworkMessage obj)
    {
        // Any network error is logged and ends the session in the same way as a disconnect.
        AddTextInLog("Error", "#FFFFFFFF", LogType.Log);
        DisconnectWithError();
    }

    private void OnDisconnected(NetworkMessage obj)
    {
        DisconnectWithError();
    }

    private void OnConnected(NetworkMessage obj)
    {
        // Only the first Connect callback marks the server as available and sends the version
        // check. Later callbacks do nothing.
        if (!_isServerAvailable)
        {
            _isServerAvailable = true;
            SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Version, GetVersion());
        }
    }

    private void FacebookSignCallBack(string data)
    {
        // Only "-1" triggers Dissociate. Any other reply is ignored.
        if (data == "-1")
        {
            FBM.Dissociate();
        }
    }

    private void DisconnectWithError()
    {
        // The three audio objects are destroyed when they exist, before the scene change.
        if (CityBuilderManager.AudioMusic != null)
        {
            Destroy(CityBuilderManager.AudioMusic.gameObject, 0f);
        }
        if (CityBuilderManager.AudioSFX != null)
        {
            Destroy(CityBuilderManager.AudioSFX.gameObject, 0f);
        }
        if (CityBuilderManager.AudioInput != null)
        {
            Destroy(CityBuilderManager.AudioInput.gameObject, 0f);
        }
        // The overridden ErrorConnection shows the disconnected screen first. ShutDown then sends
        // Disconnect before closing, and Reset flushes the cached data and queues a fresh set of
        // loading requests for the next connection.
        ErrorConnection(NetworkError.Timeout);
        ShutDown();
        Reset();
        ServerDate = new DateTime();

        _isConnected = false;
        // Loading fakeMenu leaves the city scene, so Update stops driving the loading until a new
        // connection is made.
        SceneManager.LoadScene("fakeMenu");
    }

    private void ReceiptPingRequest(NetworkLowAPI.Request r)
    {
        // The reply is plain date text parsed with DateTime.Parse, which throws on text it cannot
        // read. Ping is the last queued loading step, so this dequeue normally empties the queue.
        ServerDate = DateTime.Parse(r.Data);
        LoadingRequestDequeue(NetworkLowAPI.Request.TypeOfRequest.Ping);
    }

    private void ReceiptUpdateMissionRequest(NetworkLowAPI.Request r)
    {
    }

    private void ReceiptStarsPlayerSave(NetworkLowAPI.Request r)
    {
    }

    private void ReceiptValidateMissionRequest(NetworkLowAPI.Request r)
    {
    }

    private void ReceiptMiniGameCup(NetworkLowAPI.Request r)
    {
        // Each '@'-separated segment is deserialized on its own as one MiniGameReward and added to
        // CBM.ClassicShop.mGR. Only then is MiniGameCup dequeued.
        string[] dataSplit = r.Data.Split('@');
        foreach (string data in dataSplit)
        {
            // on désérialise
            XMLStructure.MiniGameReward mGR = DeserializeJSON<XMLStructure.MiniGameReward>(data);

            // on le met à jour
            CBM.ClassicShop.mGR.Add(mGR);
        }
        LoadingRequestDequeue(NetworkLowAPI.Request.TypeOfRequest.MiniGameCup);
    }

    private void ReceiptUpdateXpHeroRequest(NetworkLowAPI.Request r)
    {
    }

    private void ReceiptStartTaskRequest(NetworkLowAPI.Request r)
    {
        string[] dataSplit = r.Data.Split('@');

        // on trouve le héro
        XMLStructure.HeroSave heroToSet = CityBuilderProfileManager.PlayerSave.player.heros.Find(x => x.name == dataSplit[0]);
    }

    private void ReceiptFinishTaskRequest(NetworkLowAPI.Request r)
    {
        string[] datasplit = r.Data.Split('@');
        if (datasplit[1] == "1")
        {
        }
        else if (datasplit[1] == "0")
        {
        }
    }

    private void ReceiptStartMissionRequest(NetworkLowAPI.Request r)
    {
        string[] dataSplit = r.Data.Split('@');
    }

    private void ReceiptFinishMissionRequest(NetworkLowAPI.Request r)
    {
        // The expected format is "missionID@bool". When the bool is true, the matching mission in
        // MissionsStock is marked Finish and the mission manager is told. When it is false, the
        // reply is only logged.
        string[] dataSplit = r.Data.Split('@');

        if (bool.Parse(dataSplit[1]))
        {
            CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID == dataSplit[0]).Finish = true;
            missionManager.MissionIsFinish(dataSplit[0]);
        }
        else
        {
            Debug.Log("error : mission non terminé");
        }
    }

    private void ReceiptCollectHero(NetworkLowAPI.Request r)
    {
        // The expected format is "heroName@status". Status "1" clears the hero's sendclient flag,
        // and any other status changes nothing.
        string[] dataSplit = r.Data.Split('@');
        if (dataSplit[1] == "1")
        {
            //on valide la réception de l'ordre en mettant sendclient à false
            HeroManager.Heros.Find(x => x.Name == dataSplit[0]).myTaskManager.sendclient = false;
        }
    }

    private void ReceiptCollectRequest(NetworkLowAPI.Request r)
    {
        // A Collect reply must be exactly "2". Anything else is logged and the session ends.
        if (r.Data != "2")
        {
            Debug.Log("error : cannot collect");
            DisconnectWithError();
        }
    }

    private void ReceiptFriendBuildingInGrid(string data)
    {
        // The first segment is dropped. The remaining segments are joined back with '@' because
        // the JSON itself may contain '@'. For example, "3@{a@b}" gives "{a@b}".
        string[] dataSplit = data.Split('@');

        // on init le buildGrid s'il est vide
        if (CityBuilderProfileManager.globalBuildingInGrid == null)
        {
            // The building grid is created when it is missing, so a friend's plots can be appended
            // after FlushCityData.
            CityBuilderProfileManager.globalBuildingInGrid = new XMLStructure.CityBuilderBuildingInGrid();
            CityBuilderProfileManager.globalBuildingInGrid.ListPlotBuilding = new List<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding>();
        }

        string data2 = dataSplit[1];
        for ( int i = 2; i < dataSplit.Length; i++ )
        {
            data2 += string.Format("@{0}", dataSplit[i]);
        }

        XMLStructure.CityBuilderBuildingInGrid.PlotBuilding bP = DeserializeJSON<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding>(data2);
        CityBuilderProfileManager.globalBuildingInGrid.ListPlotBuilding.Add(bP);
    }

    private void ReceiptDailyCombo(string data)
    {
        // "-1" hides the calendar. Any other reply is split on '@': segments 1 and 2 are integers,
        // segments 3 to 7 are five reward JSON strings, and the last segment is parsed as an
        // integer into timers. Because of that, timers must already be loaded.
        if (data == "-1")
        {
            CBM.CBC.Hide();
        }
        else
        {
            CBM.CBC.gameObject.SetActive(true);
            string[] buildingCycle = data.Split('@');

            int point = int.Parse(buildingCycle[1]);
            int consecutiveDays = int.Parse(buildingCycle[2]);

            int randomGift = 0;
            // The random gift value passed to CBM.AM.DailyCombo is parsed only when there are
            // exactly 9 segments. Otherwise it stays 0.
            if (buildingCycle.Length == 9)
                randomGift = int.Parse(buildingCycle[8]);

            CBM.AM.DailyCombo(randomGift);

            DailyCombo.lDayReward lDayReward = new DailyCombo.lDayReward();
            lDayReward.rewards = new List<DailyCombo.DayReward>();
            for (int i = 0; i < 5; i++ )
            {
                DailyCombo.DayReward dR = new DailyCombo.DayReward();
                // Each reward is read once as the base Reward to get its id. Then the matching
                // subclass is created, the id is copied and DeserializeJSONOVERWRITE fills the
                // remaining fields. An id other than Currency or RandomGift leaves dR.reward
                // unset, but the day is still added.
                DailyCombo.DayReward.Reward r = DeserializeJSON<DailyCombo.DayReward.Reward>(buildingCycle[3 + i]);
                switch (r.id)
                {
                    case DailyCombo.DayReward.TypeOfReward.Currency:
                        DailyCombo.DayReward.CurrencyReward currencyReward = new DailyCombo.DayReward.CurrencyReward();
                        currencyReward.id = r.id;
                        DeserializeJSONOVERWRITE(buildingCycle[3 + i], currencyReward);
                        dR.reward = currencyReward;
                        break;
                    case DailyCombo.DayReward.TypeOfReward.RandomGift:
                        DailyCombo.DayReward.RandomGiftReward randomGiftReward = new DailyCombo.DayReward.RandomGiftReward();
                        randomGiftReward.id = r.id;
                        DeserializeJSONOVERWRITE(buildingCycle[3 + i], randomGiftReward);
                        dR.reward = randomGiftReward;
                        break;
                }
                lDayReward.rewards.Add(dR);
            }

            System.Object rg = null;
            // si on a gagné le random gift
            if(buildingCycle[0] == "1")
            {
                DailyCombo.RandomGift.Gift g = DeserializeJSON<DailyCombo.RandomGift.Gift>(buildingCycle[8]);
                switch (g.id)
                {
                    case DailyCombo.RandomGift.TypeOfRandomGift.Currency:
                        DailyCombo.RandomGift.RandomCurrency randomCurrency = new DailyCombo.RandomGift.RandomCurrency();
                        randomCurrency.id = g.id;
                        randomCurrency.percent = g.percent;
                        DeserializeJSONOVERWRITE(buildingCycle[8], randomCurrency);
                        rg = randomCurrency;
                        break;
                    case DailyCombo.RandomGift.TypeOfRandomGift.Item:
                        DailyCombo.RandomGift.RandomItem randomItem = new DailyCombo.RandomGift.RandomItem();
                        randomItem.id = g.id;
                        randomItem.percent = g.percent;
                        DeserializeJSONOVERWRITE(buildingCycle[8], randomItem);
                        rg = randomItem;
                        break;
                }
            }

            // The stored consecutive-day count is updated before SetDailyCombo, which receives the
            // new count together with CBM.lastConsecutiveDays.
            CityBuilderProfileManager.timers.dailyComboStatus.consecutiveDays = int.Parse(buildingCycle[buildingCycle.Length - 1]);
            CBM.CBC.SetDailyCombo(point, consecutiveDays, CityBuilderProfileManager.timers.dailyComboStatus.consecutiveDays, CBM.lastConsecutiveDays, CityBuilderProfileManager.DailyRewards, rg);
        }
        // Dequeued in both branches, so a "-1" reply still moves the loading queue on.
        LoadingRequestDequeue(NetworkLowAPI.Request.TypeOfRequest.DailyCombo);
    }

    private void ReceiptCampingLvl(string data)
    {
        // "-1" is stored as -1. Any other reply must be an integer, or int.Parse throws.
        if (data == "-1")
            GPGSCenter.Instance.Lvl = -1;
        else
            GPGSCenter.Instance.Lvl = int.Parse(data);
    }

    private void ReceiptFriendMap(string data)
    {
        // This overwrites the same globalMap that the city load fills, so the friend's map
        // replaces the player's map in memory.
        CityBuilderProfileManager.globalMap = DeserializeJSON<XMLStructure.CityBuilderGrid>(data);
    }

    private void ReceiptFriendHero(string data)
    {
        // Both lists are rebuilt from scratch each time this runs.
        string[] dataSplit = data.Split('@');

        CityBuilderProfileManager.listHeros = new List<string>();
        CityBuilderProfileManager.listHats = new List<string>();

        CityBuilderProfileManager.listHeros.Clear();
        // Segments are read in name and hat pairs. For example, "a@h1@b@h2" gives heroes [a, b]
        // and hats [h1, h2], while "a@h1@b" drops the unpaired "b".
        for(int i = 0; i + 1 < dataSplit.Length; i += 2)
        {
            CityBuilderProfileManager.listHeros.Add(dataSplit[i]);
            CityBuilderProfileManager.listHats.Add(dataSplit[i+1]);
        }
    }

    private void ReceiptInitBuildingInGridRequest(NetworkLowAPI.Request r)
    {
        // data IDplot, indexBuild, nombre de batiment total, marche pour un
        string[] data = r.Data.Split('@');
        // The reply format is "plotId@index@total@json". For example, "0@1@2@{...}" is building 1
        // of 2 in plot 0.
        int plotId = int.Parse(data[0]);
        int expectedBuildBuild = int.Parse(data[1]);
        int buildNbTot = int.Parse(data[2]);

        // The JSON is joined back from every segment after the third, because it may contain '@'
        // itself.
        string data2 = data[3];
        for (int i = 4; i < data.Length; i++)
        {
            data2 = data2 + "@" + data[i];
        }

        XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData bD = DeserializeJSON<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData>(data2);
        // When the reply is for the last plot of globalMap, its total is stored in
        // _NbBuildLastPlot so that GotAllData can tell when the last plot is full.
        bD.Cycle.Date = DateTime.FromBinary(bD.Cycle.dateBinary);
        // si on arrive au dernier plot
        if (plotId == CityBuilderProfileManager.globalMap.globalGrid.Count - 1)
        {
            // on retient le nb de batiment qu'il doit y avoir dedant
            _NbBuildLastPlot = buildNbTot;
        }

        // on init le buildGrid s'il est vide
        if (CityBuilderProfileManager.globalBuildingInGrid == null)
        {
            CityBuilderProfileManager.globalBuildingInGrid = new XMLStructure.CityBuilderBuildingInGrid();
            CityBuilderProfileManager.globalBuildingInGrid.ListPlotBuilding = new List<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding>();
        }

        // A new plot entry is appended only when plotId equals the current plot count. Plots are
        // expected in order starting at 0; plotId then indexes the list directly.
        if (plotId == CityBuilderProfileManager.globalBuildingInGrid.ListPlotBuilding.Count)
        {
            XMLStructure.CityBuilderBuildingInGrid.PlotBuilding pB = new XMLStructure.CityBuilderBuildingInGrid.PlotBuilding();
            pB.ListBuilding = new List<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData>();
            CityBuilderProfileManager.globalBuildingInGrid.ListPlotBuilding.Add(pB);
        }

        // on init le plotID si besoin
        CityBuilderProfileManager.globalBuildingInGrid.ListPlotBuilding[plotId].ListBuilding.Add(bD);

        // Example with a 3-plot map: reply "0@0@2@…" gives plot 0 one building, 1 < 2, so "0@1" is
        // sent next. Reply "0@1@2@…" fills plot 0, and since 1 plot < 3, "1@0" is sent. This
        // continues until the last plot is full.
        string request = string.Empty;
        // si on n'a pas encore fini
        if (CityBuilderProfileManager.globalBuildingInGrid.ListPlotBuilding[plotId].ListBuilding.Count < buildNbTot)
        {
            // on demande les données suivantes
            request = string.Format("{0}@{1}", plotId, expectedBuildBuild + 1);
        }
        else if (CityBuilderProfileManager.globalBuildingInGrid.ListPlotBuilding.Count < CityBuilderProfileManager.globalMap.globalGrid.Count)
        {
            request = string.Format("{0}@{1}", plotId + 1, 0);
        }

        if (request != string.Empty)
        {
            SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.InitBuildingInGrid, request);
        }
        else
        {
            // With nothing left to ask for, InitBuildingInGrid is dequeued and the Ping request
            // that follows it in the queue is sent.
            LoadingRequestDequeue(NetworkLowAPI.Request.TypeOfRequest.InitBuildingInGrid);
        }
    }

    private void ReceiptConstructRequest(NetworkLowAPI.Request r)
    {
        // Only "0" is a rejected construction. Any other reply is accepted.
        if (r.Data == "0")
        {
            Debug.Log("error : building cannot be build at this pos");
            DisconnectWithError();
        }
    }

    private void ReceiptDestroyRequest(NetworkLowAPI.Request r)
    {
        // A negative number is a refusal and ends the session. Text that is not a number makes
        // int.Parse throw.
        if (int.Parse(r.Data) < 0)
        {
            Debug.Log("error : cannot destroy this build");
            DisconnectWithError();
        }
    }

    private void ReceiptStockObjectRequest(NetworkLowAPI.Request r)
    {
        // The item sent back by the server is matched in the local inventory: by name alone when
        // its Lvl is 0, otherwise by name and level. Different quantities end the session.
        XMLStructure.CityBuilderInventory.Item itemDeserialized = DeserializeJSON<XMLStructure.CityBuilderInventory.Item>(r.Data);
        XMLStructure.CityBuilderInventory.Item item;
        if (itemDeserialized.Lvl == 0)
            item = CityBuilderProfileManager.CurrentInventory.InventoryItem.Find(x => x.Name == itemDeserialized.Name);
        else
            item = CityBuilderProfileManager.CurrentInventory.InventoryItem.Find(x => x.Name == itemDeserialized.Name && x.Lvl == itemDeserialized.Lvl);

        if (itemDeserialized.Quantity != item.Quantity)
        {
            Debug.Log("error : Stock build");
            DisconnectWithError();
        }
    }

    private void ReceiptBuildingInGridRequest(NetworkLowAPI.Request r)
    {
        // Only segment 1 is used, and only when at least two segments exist. The building with the
        // same ID and Position in plot PlotID is overwritten in place and its cycle date rebuilt.
        // When no building matches, nothing happens.
        string[] dataSplit = r.Data.Split('@');
        if (dataSplit.Length > 1)
        {
            XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData bD = DeserializeJSON<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData>(dataSplit[1]);
            // on cherche le batiment que l'on veut update
            XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData toUpdateBD = CityBuilderProfileManager.globalBuildingInGrid.ListPlotBuilding[(int)bD.PlotID].ListBuilding.Find(x => x.ID == bD.ID && x.Position == bD.Position);
            if (toUpdateBD != null)
            {
                DeserializeJSONOVERWRITE(dataSplit[1], toUpdateBD);
                toUpdateBD.Cycle.Date = DateTime.FromBinary(toUpdateBD.Cycle.dateBinary);
            }
        }
    }

    #endregion

    #region unity callback

    /// <summary>
    /// Verify existence, init ...
    /// </summary>
	protected override void Awake()
    {
        // In offline mode the object is deactivated before any network setup, so Update and the
        // callbacks never run.
        if (ProfileManager.offline)
        {
            gameObject.SetActive(false);
            return;
        }

        // This is read before base.Awake, so callbacks are registered and the client started only
        // when no NetManager instance existed beforehand.
        bool instanciated = (NetManager.Instance == null);
        base.Awake();
 
        if (instanciated)
        {
            RegisterCallback(MsgType.Connect, OnConnected);
            RegisterCallback(MsgType.Disconnect, OnDisconnected);
            RegisterCallback(MsgType.Error, OnError);
            RegisterCallback(NetworkLowAPI.CampingMsgType.FromServer, OnAnswerFromServer);
            StartClient();
        }

        // les requettes de chargement
        LoadingRequest = new Queue<NetworkLowAPI.Request>();

        // The queue is created and filled on every Awake, including when the client was not
        // started here.
        InitCityLoadingRequest(true);

        // on init les boutons et l'écran de ChallengeHolder
        bool gc = true;
        // When GPGSCenter is missing, gc is false. Otherwise it follows IsReady, and only a ready
        // center enables the load button here.
        if (GPGSCenter.Instance == null)
            gc = false;
        else
            gc = GPGSCenter.Instance.IsReady;

        if (gc)
        {
            ReadyToLoadUI(true);
        }
    }

    /// <summary>
    /// On Erreur
    /// </summary>
    protected override void ErrorConnection(NetworkError nE)
    {
        // The disconnected screen is shown before the base error handling runs.
        DisconnectedScreen.Instance.Disconnect();
        base.ErrorConnection(nE);
    }

    protected override void ManageReception(NetworkLowAPI.Request r, int connectionId )
    {
        // After the base handling, every received request goes to the same dispatcher.
        base.ManageReception(r, connectionId);
        ReceiptRequestOfType(r);
    }

    /// <summary>
    /// verfie si on recu les datas
    /// </summary>
    /// <returns></returns>
    protected virtual bool GotAllData(out float percent)
    {
        // Checks the pieces in the order they are loaded and returns at the first one missing,
        // with percent holding the weight of the pieces before it. Each piece adds 0.04, except
        // the mini game rewards, which add 0.08. With every piece present percent is 0.44, and
        // when only the building total is missing it stops at 0.32.
        percent = 0;
        bool res = true;

        // on check si on a les currencies
        res = (ProfileManager.currentCurrencies != null);
        if (!res)
            return res;
        percent += 0.04f;

        // on check si on a la player save
        res = res && (CityBuilderProfileManager.playerSave != null);
        if (!res)
            return res;
        percent += 0.04f;

        // on check si on a l'inventaire
        res = res && (CityBuilderProfileManager.currentInventory != null);
        if (!res)
            return res;
        percent += 0.04f;

        // on check si on a le player timer
        res = res && (CityBuilderProfileManager.timers != null);
        if (!res)
            return res;
        percent += 0.04f;

        // on check si on a les disasters
        res = res && (CityBuilderProfileManager.disasters != null);
        if (!res)
            return res;
        percent += 0.04f;

        // on check si on a les mini game cup
        res = res && (CBM.ClassicShop.mGR != null);
        if (!res)
            return res;
        percent += 0.08f;

        // on check si on a la map
        res = res && (CityBuilderProfileManager.globalMap != null);
        if (!res)
            return res;
        percent += 0.04f;

        // A negative total means the last plot has not reported yet, so loading is not complete
        // even if the map is present.
        if (_NbBuildLastPlot < 0)
            return false;
        // on check si on a le dernier plot rempli
        res = res && (CityBuilderProfileManager.globalBuildingInGrid.ListPlotBuilding[CityBuilderProfileManager.globalMap.globalGrid.Count - 1].ListBuilding.Count == _NbBuildLastPlot);
        if (!res)
            return res;
        percent += 0.04f;

        // on check si on a le server date
        res = res && ServerDate != default(DateTime);
        if (!res)
            return res;
        percent += 0.04f;

        return res;
    }

    /// <summary>
    /// dequeu the loading request if correct
    /// </summary>
    protected void LoadingRequestDequeue(NetworkLowAPI.Request.TypeOfRequest tOR)
    {
        // si on demande de dequeue des truc déja fait on se barre
        if (LoadingRequest.Count == 0)
        {
            return;
        }

        // Only a reply matching the head of the queue removes it. Then the new head is sent, which
        // keeps at most one loading request waiting for an answer at a time.
        if (LoadingRequest.Peek().Id == tOR)
        {
            LoadingRequest.Dequeue();

            // si il y à encore en attente
            if (LoadingRequest.Count > 0)
            {
                NetworkLowAPI.Request rToSend = LoadingRequest.Peek();
                SendRequestOfType(rToSend.Id, rToSend.Data);
            }
        }
    }

    /// <summary>
    /// Data deserialization
    /// </summary>
    protected override void Update()
    {
        // Loading is driven only in the city scene and only after the Connection reply has set
        // _isConnected.
        base.Update();
        //on regarde si le serveur nous a repondu
        if(SceneManager.GetActiveScene().name == "city" && _isConnected)
        {
            // On the first such frame, the scene references are gathered and the head of the queue
            // is sent. Every later request is sent by LoadingRequestDequeue.
            if (!init)
            {
                init = true;
                GetData();
                // on lance la requete suivante
                NetworkLowAPI.Request rToSend = LoadingRequest.Peek();
                SendRequestOfType(rToSend.Id, rToSend.Data);
            }
            if (_isLoading)
            {
                // While loading, the press-to-continue prompt is hidden and the loading bar's
                // parent is kept visible.
                CityBuilderProfileManager.ActivePressToContinue(false);
                if (!CBM.loadingToFill.transform.parent.gameObject.activeSelf)
                {
                    CBM.loadingToFill.transform.parent.gameObject.SetActive(true);
                }
                // on check si on a tous les trucs pour lancer le chargement real (y a un 2eme check dans le manager)
                // on met aussi a jour le remplissage
                float percent = 0f;
                if (GotAllData(out percent))
                {
                    _isLoading = false;
                    // The bar is set to the fraction GotAllData returned, whether or not loading
                    // succeeded. When everything is present, _isLoading is cleared first so this
                    // block does not run again.
                    CBM.loadingToFill.size = percent;
                    // The server's save is complete: it is processed as the local one is offline.
                    CityBuilderProfileManager.SaveIsReadyToProcess = true;
                    // The map is built only after SaveIsReadyToProcess is set.
                    CBM.LoadMap();
                }
                else
                {
                    CBM.loadingToFill.size = percent;
                }
            }
        }
    }
    #endregion unity callback
}

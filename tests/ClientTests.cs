using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IXSARIA.Server;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Windows;
using Xunit;
using static XMLStructure;

/// <summary>
/// The client program's scenes as `host client` builds them: the licence, then the camping loaded
/// from the local save offline, or from a game server (with its master, in this process) online.
/// </summary>
public class ClientTests
{
    static readonly int ServerPort = Pumped.FreePort();

    static readonly FieldInfo Started = typeof(NetworkLowAPI).GetField("_isStarted", BindingFlags.NonPublic | BindingFlags.Instance);
    static readonly FieldInfo HostId = typeof(NetworkLowAPI).GetField("m_GenericHostId", BindingFlags.NonPublic | BindingFlags.Instance);
    static readonly FieldInfo Connection = typeof(NetworkLowAPI).GetField("m_ConnectionId", BindingFlags.NonPublic | BindingFlags.Instance);

    public ClientTests()
    {
        Scenes.Register("client");
    }

    [Fact]
    public void LicenceHoldsTheStartUntilAcceptedThenTheLocalSaveLoadsOffline()
    {
        PlayerPrefs.SetInt("CLUF", 0);
        string path = Application.persistentDataPath;
        XMLManager.SaveXml(path, "Currencies", new Currencies { listOfCurrency = { new Currencies.LocalCurrency(Currencies.TypeOfCurrency.Soft, 1234), new Currencies.LocalCurrency(Currencies.TypeOfCurrency.Energy, 0) } });
        XMLManager.SaveXml(path, "CityBuilderInventory", new CityBuilderInventory { InventoryItem = new List<CityBuilderInventory.Item> { new CityBuilderInventory.Item { Name = "house_1", Lvl = 1, Quantity = 3 } } });
        XMLManager.SaveXml(path, "CityBuilderSavePlayer", new CityBuilderPlayerSave { player = new CityBuilderPlayerSave.Player { levelCamping = 3, currentStepTuto = 100, heros = new List<HeroSave>() } });
        Scenes.Offline = true;
        SceneManager.LoadScene("start");
        Engine.Frame();
        GameObject.Find("InitialSceneManager").GetComponent<InitialSceneManager>().TimeToHideWELRANIX = 0.1f;

        Assert.False(Engine.RunUntil(() => SceneManager.GetActiveScene().name != "start", 1));
        GameObject.Find("CLUFHolder").transform.Find("Accept").GetComponent<Button>().onClick.Invoke();
        CityBuilderManager cbm = null;
        Assert.True(Engine.RunUntil(() => (cbm = GameObject.Find("CityManager")?.GetComponent<CityBuilderManager>()) != null
            && cbm.CurrentGamePhase == CityBuilderManager.GamePhase.Play, 20));

        Assert.True(CityBuilderProfileManager.SaveHasBeenProcessed);
        Assert.Equal(3, CityBuilderProfileManager.PlayerSave.player.levelCamping);
        Assert.Equal(1234, ProfileManager.GetCurrencyAmount(Currencies.TypeOfCurrency.Soft));
        Assert.Equal(3, CityBuilderProfileManager.GetQuantityItem("house_1", 1));
        Assert.Equal("relic_reception", cbm.relic_reception.BuildingData.ID);
        Assert.Equal("hero_1", cbm.BuilderHerosManager.Heros.Single().Name);
    }

    [Fact]
    public void PlayPressedAnswersTheLoadingQueueAndLoadsTheServersCampingThenItsCalendarAndAFriendsCampingTheNextDay()
    {
        // A new player: this device's profile from an earlier run is dropped.
        DatabaseManager.DeleteRequest(DatabaseManager.DataBase.GameBase, "Player", "Hardware_Id = '" + SystemInfo.deviceUniqueIdentifier + "'");
        Pumped.Server server = Servers(out MasterServer master);
        Client client = PlayPressed(server, master);

        Server.PlayerProfile profile = ((IDictionary)typeof(Server).GetField("networkMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).Values.Cast<Server.PlayerProfile>().Single();
        Assert.Equal(profile.PlayerSave.player.levelCamping, CityBuilderProfileManager.PlayerSave.player.levelCamping);
        Assert.Equal(profile.buildings.ListPlotBuilding.Select(p => p.ListBuilding.Count), client.CBM.Plots.Select(p => p.Buildings.Count));
        Assert.All(client.CBM.Plots, p => Assert.True(p.AlreadyLoad));
        Assert.NotEmpty(client.CBM.BuilderHerosManager.Heros);
        Assert.False(client.CBM.CBC.gameObject.activeSelf);

        // The new player's tutorial has begun: its first step has reached the server.
        Pump(() => profile.PlayerSave.player.currentStepTuto == 1, server, master);
        // Back the next day, the tutorial done and yesterday's reward (third day) collected.
        profile.PlayerSave.player.currentStepTuto = 70;
        profile.dailyCombo.consecutiveDays = 2;
        profile.dailyCombo.status = true;
        bool exported = false;
        Application.LogCallback onLog = (text, stack, type) => exported |= text == "profil is exported";
        Application.logMessageReceived += onLog;
        NetworkTransport.Disconnect((int)HostId.GetValue(client), (int)Connection.GetValue(client), out byte error);
        Pump(() => exported, server, master);
        Application.logMessageReceived -= onLog;
        // A friend who plays too: a player with a Facebook id, a camping like this one's, level 12 with 2 stars and their
        // hero, whom this one has in their visits.
        string friend = FeatureTests.Sql("DELETE FROM Player WHERE Facebook_Id = 'fb_friend'; INSERT INTO Player (Facebook_Id) VALUES ('fb_friend'); " +
            "INSERT INTO PlayerMap (Player_Id, Matrix, PlotBuilding_1, PlotBuilding_2, PlotBuilding_3, PlotBuilding_4, PlotBuilding_5, PlotBuilding_6) " +
            "SELECT f.Id, Matrix, PlotBuilding_1, PlotBuilding_2, PlotBuilding_3, PlotBuilding_4, PlotBuilding_5, PlotBuilding_6 FROM PlayerMap, Player p, Player f WHERE Player_Id = p.Id AND p.Hardware_Id = @device AND f.Facebook_Id = 'fb_friend'; " +
            "INSERT INTO PlayerXP (Player_Id, Lvl) SELECT Id, 12 FROM Player WHERE Facebook_Id = 'fb_friend'; INSERT INTO PlayerStar (Player_Id, Number_Star) SELECT Id, 2 FROM Player WHERE Facebook_Id = 'fb_friend'; " +
            "INSERT INTO PlayerHero (Player_Id, Hero_Id, Date, Head_Set) SELECT Id, 1, NOW(), 'hat_1' FROM Player WHERE Facebook_Id = 'fb_friend'; " +
            "INSERT INTO PlayerVisit (Player_Id, Visit_Id, Gift_Collected, Last_Visit) SELECT p.Id, f.Id, 0, '1753-01-01' FROM Player p, Player f WHERE p.Hardware_Id = @device AND f.Facebook_Id = 'fb_friend'; " +
            "SELECT Id FROM Player WHERE Facebook_Id = 'fb_friend'").Single();
        DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerTimer", new[] { new DatabaseManager.UpdateCol("Disconnection_Date", server.EncapsulateForDB(DateTime.Today.AddDays(-1).ToString("s"))) }, "Player_Id = (SELECT Id FROM Player WHERE Hardware_Id = " + server.EncapsulateForDB(SystemInfo.deviceUniqueIdentifier) + ")");
        new FreshProcess().After(null);
        server = Servers(out master);
        client = PlayPressed(server, master);

        Assert.True(client.CBM.CBC.gameObject.activeSelf);
        Assert.True(client.CBM.CBC.lCalendarDay[3].CollectBtn.interactable);
        Assert.True(client.CBM.CBC.lCalendarDay[2].AlreadyCollectImg.activeSelf);
        // Collected: its reward (day 4's 80 soft) is credited here and on the server, which is told it is collected.
        profile = ((IDictionary)typeof(Server).GetField("networkMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).Values.Cast<Server.PlayerProfile>().Single();
        int soft = profile.currencies.listOfCurrency.Find(c => c.Id == Currencies.TypeOfCurrency.Soft).Amount;
        client.CBM.CBC.lCalendarDay[3].CollectBtn.onClick.Invoke();
        Assert.Equal(soft + 80, ProfileManager.GetCurrencyAmount(Currencies.TypeOfCurrency.Soft));
        Pump(() => profile.dailyCombo.status, server, master);
        Assert.Equal(soft + 80, profile.currencies.listOfCurrency.Find(c => c.Id == Currencies.TypeOfCurrency.Soft).Amount);

        // The friends' camping, from the menu's friends button: the friend is in the server's social profile; the
        // Facebook sign-in fails.
        List<string> logged = new List<string>();
        onLog = (text, stack, type) => { lock (logged) logged.Add(text); };
        Application.logMessageReceived += onLog;
        FriendsProfileManager.socialProfile = null;
        CityBuilderManagerTests.Press(client.CBM.TutoManager.Menu, "btn_friends");
        FriendsManager fm = null;
        Pump(() => (fm = GameObject.Find("CityManager")?.GetComponent<FriendsManager>()) != null && fm.FHM != null && fm.FHM.friends.Count == 1, server, master);
        CityBuilderManagerTests.Press(fm.SignIn.SignIn, "btn_sign");
        Assert.False(fm.SignIn.signTry);
        // The friend's tile: the server is asked for their camping, buildings and hero, and the camping loads.
        fm.FHM.friends[0].FriendsButton.onClick.Invoke();
        Pump(() => fm.CurrentGamePhase == CityBuilderManager.GamePhase.Social, server, master);
        Application.logMessageReceived -= onLog;
        foreach (string asked in new[] { "GetFriendMap", "GetFriendBuildingInGrid", "GetFriendHero" })
            Assert.Contains(logged, l => l.Contains("Manage " + asked + "... with Data :\nfb_friend"));
        Assert.Equal(profile.buildings.ListPlotBuilding.Select(p => p.ListBuilding.Count), fm.Plots.Select(p => p.Buildings.Count));
        // A gift collected there is counted on the server.
        fm.Gift[0].GetComponent<GiftBehaviour>().OnMouseUpAsButton();
        Pump(() => profile.social.players.Exists(p => p.playerId == int.Parse(friend) && p.giftCollected == 1), server, master);
        // A neighbour is in the server's profile only once a gift of theirs is collected.
        fm.FHM.Neighbour1.FriendsButton.onClick.Invoke();
        Pump(() => fm.CurrentGamePhase == CityBuilderManager.GamePhase.Social, server, master);
        Assert.Equal("0/3", fm.GiftText.text);
        fm.Gift[0].GetComponent<GiftBehaviour>().OnMouseUpAsButton();
        Pump(() => profile.social.players.Exists(p => p.playerId == -2 && p.giftCollected == 1), server, master);
    }

    // The servers first, none of them NetManager's instance, which the client is in its program.
    static Pumped.Server Servers(out MasterServer master)
    {
        ProfileManager.offline = true;
        Pumped.Server server = new GameObject("Server", typeof(Pumped.Server)).GetComponent<Pumped.Server>();
        master = new GameObject("MasterServer", typeof(Pumped.Master)).GetComponent<MasterServer>();
        typeof(NetManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        UnityEngine.Object.DontDestroyOnLoad(server);
        UnityEngine.Object.DontDestroyOnLoad(master);
        master.StartServer();
        ConsoleInput.Call(server, "StartClientOnPort " + ServerPort);
        MasterServer m = master;
        Pump(() => m.FindInstance("127.0.0.1", (uint)ServerPort).Count > 0, server, master);
        return server;
    }

    // What the master answered, handed over as ClientMasterServer does in "fakeMenu", to a
    // client without city data yet, as in a new process; then the loading screen's button.
    static Client PlayPressed(Pumped.Server server, MasterServer master)
    {
        CityBuilderProfileManager.globalBuildingInGrid = null;
        SceneManager.LoadScene("fakeMenu");
        Engine.Frame();
        PreloadAssets.Instance.SIP = "127.0.0.1";
        PreloadAssets.Instance.SPort = ServerPort;
        Client client = null;
        Pump(() => (client = NetManager.Instance as Client) != null && client.IsServerAvailable, server, master);
        GameObject.Find("CanvasLoading").transform.Find("Button").GetComponent<Button>().onClick.Invoke();
        Pump(() => client.CBM != null && client.CBM.CurrentGamePhase == CityBuilderManager.GamePhase.Play && CityBuilderProfileManager.SaveHasBeenProcessed, server, master);
        return client;
    }

    /// <summary>
    /// Runs frames, handing each transport event to the one whose host it is for; the client,
    /// once there, reads none itself.
    /// </summary>
    static void Pump(Func<bool> done, Pumped.Server server, MasterServer master)
    {
        Assert.True(Engine.RunUntil(() =>
        {
            Client c = NetManager.Instance as Client;
            if (c != null)
                Started.SetValue(c, false);
            NetworkEventType e;
            // A fresh buffer for each event, as NetworkLowAPI.Update reads one: a Ping has no body.
            byte[] buffer;
            while ((e = NetworkTransport.Receive(out int host, out int conn, out int channel, buffer = new byte[65536], 65536, out int size, out byte error)) != NetworkEventType.Nothing)
            {
                short type = e == NetworkEventType.ConnectEvent ? MsgType.Connect : e == NetworkEventType.DisconnectEvent ? MsgType.Disconnect : (short)-1;
                NetworkLowAPI to = c != null && host == (int)HostId.GetValue(c) ? c : server.Owns(host) ? server : master;
                to.Receive(conn, channel, host, buffer, type);
                // The client reads one event per frame, as its Update does: its Update, which acts
                // on what it read (the city's references once connected), runs before the next.
                if (to == c)
                    break;
            }
            return done();
        }, 60));
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static XMLStructure;
using static XMLStructure.Currencies;
using Item = XMLStructure.ShopItems.CityBuilderShop.Item;
using TypeOfRequest = NetworkLowAPI.Request.TypeOfRequest;

/// <summary>
/// The camping's shop, gambling, social, daily rewards and achievements, driven through their
/// handlers as the UI calls them, offline, in a camping joined as the "city" scene joins it.
/// </summary>
public class FeatureTests
{
    // ---- shop -----------------------------------------------------------------------------

    [Fact]
    public void ShopOpensACategoryAndABuildingBoughtGoesToPlacement()
    {
        Camp c = City();
        c.Tile("cat_buildings", "sanitary").Buy();

        Assert.Equal("sanitary", c.BM.BuildingToBuild);
        Assert.Equal(200, c.BM.Currency.Amount);
        Assert.Equal(500, Amount(TypeOfCurrency.Soft));
        Assert.Equal(CityBuilderManager.GamePhase.Build, c.CM.CurrentGamePhase);
        Assert.False(c.Shop.gameObject.activeSelf);
    }

    [Fact]
    public void ShopDebitsAPlotAndAnAccessoryAtOnceAndCreditsACurrencyPackBoughtInHardCurrency()
    {
        Camp c = City();

        c.Tile("cat_plots", "plot_2").Buy();
        Assert.Equal(200, Amount(TypeOfCurrency.Soft));
        Assert.Equal(1, CityBuilderProfileManager.GetQuantityItem("plot_2"));
        Assert.True(c.CM.Plots[1].IsPossessed);
        Assert.Equal(CityBuilderManager.GamePhase.Play, c.CM.CurrentGamePhase);

        // No hero free to put it on (the camping's first hero is out on a task): it goes to the inventory.
        c.CM.BuilderHerosManager.Heros.ForEach(h => h.myHeroSave.busy = true);
        c.Tile("cat_accessories", "hat_1").Buy();
        Assert.Equal(100, Amount(TypeOfCurrency.Soft));
        Assert.Equal(1, CityBuilderProfileManager.GetQuantityItem("hat_1"));

        c.Tile("cat_packs", "pack_sc_1000").Buy();
        Assert.True(c.Shop.hcConfirmPopup.activeSelf);
        Assert.Equal(20, Amount(TypeOfCurrency.Hard));
        c.Shop.FinishTransaction(true);
        Assert.Equal(10, Amount(TypeOfCurrency.Hard));
        Assert.Equal(1100, Amount(TypeOfCurrency.Soft));

        SetAmount(TypeOfCurrency.Hard, 60);
        c.Tile("cat_characters", "hero_2").Buy();
        c.Shop.FinishTransaction(true);
        Assert.Equal(10, Amount(TypeOfCurrency.Hard));
        Assert.Equal(1, CityBuilderProfileManager.GetQuantityItem("hero_2"));
        Assert.Contains(c.CM.BuilderHerosManager.Heros, h => h.Name == "hero_2");
    }

    [Fact]
    public void ArchitectShowsTheInventoryAndAnItemTakenGoesToPlacement()
    {
        Camp c = City();
        CityBuilderProfileManager.AddInventoryItem("house_1", 1);

        c.CM.OpenArchitectMode();
        c.CM.Archi.Categories.First(x => x.name == "cat_houses").GetComponent<ShopButton>().Select();
        ShopItem tile = c.CM.Archi.Items.Select(x => x.GetComponent<ShopItem>()).Single(x => x.gameObject.activeSelf);
        Assert.Equal("x1", tile.Price.text);
        tile.Build();

        Assert.Equal("house_1", c.BM.BuildingToBuild);
        Assert.Equal(CityBuilderManager.GamePhase.Architect, c.CM.CurrentGamePhase);
        Assert.True(c.BM.Preview3D.activeSelf);
    }

    [Fact]
    public void DailyRollDealsTodaysMonthlySaleAndDiscountedFlashSales()
    {
        Camp c = City(data: camp =>
        {
            camp.Roll.monthlyXml.itemsList.item = new List<MonthlySales.ItemsList.Item> { new MonthlySales.ItemsList.Item { id = "deco_1", date = DateTime.Today } };
            camp.Roll.currentDeal = DailyRoll.CurrentDeal.DailyDeal;
            foreach (string id in new[] { "road_1", "house_1", "deco_1", "swimming_pool" })
                ShopItem(id).Categories.Add(new Item.Category { Id = "cat_news", filter = "subcat_all" });
        });

        ShopItemV2 hardSale = c.Tile("cat_news", "swimming_pool");
        Assert.True(c.Shop.discountCountDown.gameObject.activeSelf);
        Assert.Equal("swimming_pool", CityBuilderProfileManager.timers.flashSales.itemId[0]);
        Assert.Equal(DateTime.Today, CityBuilderProfileManager.timers.flashSales.FinishSales);
        Assert.Equal("14", hardSale.price.Text.text);
        Assert.Contains(c.Shop.Items, x => x.activeSelf && x.GetComponent<ShopItemV2>().CurrentItem.Id == "deco_1" && x.GetComponent<ShopItemV2>().CurrentItem.Banner == "daily_roll_top_exclu");

        hardSale.Buy();
        c.Shop.FinishTransaction(true);
        Assert.Equal("swimming_pool", c.BM.BuildingToBuild);
        Assert.Equal(14, c.BM.Currency.Amount);
    }

    // ---- real money, ads ------------------------------------------------------------------

    [Fact]
    public void RealMoneyPackIsCreditedWhenTheStorePays()
    {
        Camp c = City(data: _ =>
        {
            AddShopItem("pack_hc_s_250", "cat_packs", "subcat_hc", TypeOfCurrency.RealMoney, 499, ShopItems.TypeOfItem.Pack);
        });
        UnityEngine.Purchasing.UnityPurchasing.StoreAnswersPaidForTests = true;
        c.IAP.InitializePurchasing();

        c.Tile("cat_packs", "pack_hc_s_250").Buy();

        Assert.Equal(20 + HCPackTools.GetUpdatedPackQty(250), Amount(TypeOfCurrency.Hard));
    }

    [Fact]
    public void NoAdIsReadyAndEnergyIsBoughtWithHardCurrency()
    {
        Camp c = City();
        AdsSystem ads = Add<AdsSystem>(Off("EnergyPopup"));
        ads.MG_HC.transform.parent.gameObject.AddComponent<Button>();
        ads.gameObject.SetActive(true);
        SetAmount(TypeOfCurrency.Energy, 10);

        ads.ShowAd("rewardedVideo");
        Assert.Equal(0, CityBuilderProfileManager.playerSave.player.CurrentStepAds);
        Assert.Equal(500, Amount(TypeOfCurrency.Soft));

        ads.Init_MG_Popup();
        Assert.Equal("20", ads.MG_HC.text);
        Assert.True(ads.MG_HC.transform.parent.GetComponent<Button>().interactable);
        ads.BuyErnergy();
        Assert.Equal(30, Amount(TypeOfCurrency.Energy));
        Assert.Equal(0, Amount(TypeOfCurrency.Hard));
        Assert.False(ads.gameObject.activeSelf);
    }

    // ---- gambling -------------------------------------------------------------------------

    [Fact]
    public void GamblingWheelSpinPaidInHardCurrencyCreditsItsPrize()
    {
        Camp c = City();
        CityBuilderProfileManager.playerSave.player.gambleProgress.tutoDone = true;
        CityBuilderProfileManager.playerSave.player.gambleProgress.alreadyPlayed = true;
        SetAmount(TypeOfCurrency.Hard, 100);
        c.CM.OpenAnimGamble();
        Assert.Equal("20", c.CM.Gambling.textPrice.text);

        c.CM.Gambling.LaunchGambling();

        // 20 paid; a prize in hard currency is 5 at most.
        Assert.InRange(Amount(TypeOfCurrency.Hard), 80, 85);
        Assert.True(Amount(TypeOfCurrency.Soft) > 500 || Amount(TypeOfCurrency.Smiley) > 0 || Amount(TypeOfCurrency.Hard) > 80
            || CityBuilderProfileManager.CurrentInventory.InventoryItem.Exists(x => x.FromGambling));
        Assert.Equal("15", c.CM.Gambling.textPrice.text);
    }

    // ---- social ---------------------------------------------------------------------------

    /// <summary>
    /// The friends' camping, loaded from the city as its hub button does.
    /// </summary>
    static FriendsManager Friends(Camp c)
    {
        SceneManager.Register("friends", Scenes.BuildFriends);
        c.CM.LoadSocialHub();
        Engine.Frame();
        FriendsManager fm = GameObject.Find("CityManager").GetComponent<FriendsManager>();
        Engine.Frame();
        return fm;
    }

    static XMLStructure.Social.SocialPlayer SocialPlayer(int id) => FriendsProfileManager.SocialProfile.players.Find(x => x.playerId == id);

    [Fact]
    public void VisitingTheRivalAndANeighbourLoadsTheirCampingAndAGiftIsCollected()
    {
        Camp c = City();
        FriendsProfileManager.socialProfile = null;
        FriendsManager fm = Friends(c);
        Assert.Equal("Francky", fm.FHM.RivalUI.FriendsName.text);

        fm.FHM.RivalUI.Load();
        Assert.True(Engine.RunUntil(() => fm.CurrentGamePhase == CityBuilderManager.GamePhase.Social, 5));
        Assert.Contains(fm.Plots[0].Buildings, b => b.name == "relic_reception");
        Assert.Equal(3, fm.Gift.Count);
        fm.Gift[0].GetComponent<GiftBehaviour>().OnMouseUpAsButton();
        Assert.Equal(5, FriendsProfileManager.SocialProfile.socialXP);
        Assert.Equal(1, SocialPlayer(-1).giftCollected);
        Assert.Equal("1/3", fm.GiftText.text);

        fm.FHM.Neighbour1.Load();
        Assert.True(Engine.RunUntil(() => fm.CurrentGamePhase == CityBuilderManager.GamePhase.Social, 5));
        Assert.Contains(fm.Plots[0].Buildings, b => b.name == "house_1");
        Assert.Equal(3, fm.Gift.Count);
    }

    [Fact]
    public void VisitingAFriendOnlineAsksTheServerForTheirCampingAndLoadsIt()
    {
        Camp c = City();
        ServerEnd server = ServerEnd.Connect(c);
        FriendsProfileManager.socialProfile = null;
        FriendsManager fm = Friends(c);
        Assert.True(server.Wait(TypeOfRequest.Social));
        XMLStructure.Social social = new XMLStructure.Social { socialLvl = 1, socialInvitation = new List<string>(), players = new List<XMLStructure.Social.SocialPlayer>
        {
            new XMLStructure.Social.SocialPlayer { playerId = -1, facebookId = string.Empty, friendLvl = 50, nbStars = 5 },
            new XMLStructure.Social.SocialPlayer { playerId = 7, facebookId = "fb7", friendLvl = 12, nbStars = 2 },
        } };
        server.Answer(TypeOfRequest.Social, NetManager.SerializeJSON(social));
        Assert.True(server.Until(() => fm.FHM.friends.Count == 1));
        fm.SignIn.Sign();
        Assert.False(fm.SignIn.signTry);

        fm.FHM.friends[0].Load();
        Assert.True(server.Wait(TypeOfRequest.GetFriendMap, "fb7"));
        Assert.True(server.Wait(TypeOfRequest.GetFriendBuildingInGrid, "fb7"));
        Assert.True(server.Wait(TypeOfRequest.GetFriendHero, "fb7"));
        CityBuilderGrid grid = XMLManager.OpenXml<CityBuilderGrid>("City Builder/XML/Social/RivalMap/fakeGrid");
        server.Answer(TypeOfRequest.GetFriendMap, NetManager.SerializeJSON(grid));
        for (int i = 0; i < grid.globalGrid.Count; i++)
            server.Answer(TypeOfRequest.GetFriendBuildingInGrid, i + "@" + NetManager.SerializeJSON(
                XMLManager.OpenXml<CityBuilderBuildingInGrid.PlotBuilding>("City Builder/XML/Social/RivalMap/PlotBuilding" + i)));
        server.Answer(TypeOfRequest.GetFriendHero, "hero_1@hat_1");
        Assert.True(server.Until(() => fm.CurrentGamePhase == CityBuilderManager.GamePhase.Social));
        Assert.Contains(fm.Plots[0].Buildings, b => b.name == "house_1");

        fm.Gift[0].GetComponent<GiftBehaviour>().OnMouseUpAsButton();
        Assert.True(server.Wait(TypeOfRequest.SocialCollect, "7@1"));
        Assert.Equal(1, SocialPlayer(7).giftCollected);

        // A neighbour is in the server's profile only once a gift of theirs is collected.
        fm.FHM.Neighbour1.Load();
        Assert.True(server.Until(() => fm.CurrentGamePhase == CityBuilderManager.GamePhase.Social));
        Assert.Equal("0/3", fm.GiftText.text);
        fm.Gift[0].GetComponent<GiftBehaviour>().OnMouseUpAsButton();
        Assert.True(server.Wait(TypeOfRequest.SocialCollect, "-2@1"));
        Assert.Equal(1, SocialPlayer(-2).giftCollected);
    }

    // ---- daily rewards, achievements -------------------------------------------------------

    static DailyCombo.Combo Combo => CityBuilderProfileManager.timers.dailyComboStatus;

    [Fact]
    public void DailyCalendarShowsTodaysRewardAndCollectingCreditsIt()
    {
        Camp c = City(level: 2);
        CityBuilderProfileManager.timers.DisconnectionDate = DateTime.UtcNow.AddDays(-1);

        c.CM.CheckDailyCombo();

        Assert.True(c.CM.CBC.gameObject.activeSelf);
        Assert.True(c.CM.CBC.lCalendarDay[0].CollectBtn.interactable);
        Assert.False(c.CM.CBC.lCalendarDay[1].CollectBtn.interactable);
        c.CM.CBC.lCalendarDay[0].Collect();
        Assert.Equal(550, Amount(TypeOfCurrency.Soft));
        Assert.True(Combo.status);
        Assert.False(c.CM.CBC.lCalendarDay[0].CollectBtn.interactable);
    }

    [Fact]
    public void CalendarShowsTheServersDailyComboAndCollectingTellsTheServer()
    {
        Camp c = City(level: 2);
        ServerEnd server = ServerEnd.Connect(c);
        Child("Button", c.CM.loadingToFill.transform.parent.parent).AddComponent<Button>();
        server.Client.GetData();
        string rewards = string.Join("@", CityBuilderProfileManager.DailyRewards[0].Reward.rewards.Select(r => NetManager.SerializeJSON(r.reward)));

        server.Answer(TypeOfRequest.DailyCombo, "0@0@1@" + rewards + "@1");
        Assert.True(server.Until(() => c.CM.CBC.Day == 1));
        Assert.True(c.CM.CBC.lCalendarDay[1].CollectBtn.interactable);
        c.CM.CBC.lCalendarDay[1].Collect();

        Assert.Equal(560, Amount(TypeOfCurrency.Soft));
        Assert.True(server.Wait(TypeOfRequest.CreditCurrency, "0@60"));
        Assert.True(server.Wait(TypeOfRequest.DailyCombo, "1"));
    }

    [Fact]
    public void DailyQuestsDoneUnlockTheirRewardInHardCurrency()
    {
        Camp c = City();
        CityBuilderProfileManager.miniGolfProfile = new MiniGolfProfile { MiniGolfRecord = new List<MiniGolfProfile.TrackRecord>() };
        CityBuilderDailyQuest quest = Add<CityBuilderDailyQuest>(Off("DailyQuest"));
        quest.gameObject.SetActive(true);
        // The quest's HUD button and its popup, as their prefabs are laid out.
        GameObject prefab = Child("DailyQuestButton", c.CM.transform);
        At(prefab, 0, 0, 0, 0).AddComponent<Image>();
        GameObject popup = At(Child("DailyQuestPanel", c.CM.transform), 0);
        At(popup.transform.parent.gameObject, 4);
        At(popup, 1, 0, 5).AddComponent<Text>();
        for (int i = 0; i < 3; i++)
        {
            At(popup, 1, 1, i, 0).AddComponent<SetLabel>();
            At(popup, 1, 1, i, 1).AddComponent<Scrollbar>();
        }
        At(popup, 1, 1, 2, 4);
        GameObject reward = At(popup, 1, 2, 0);
        Button collect = reward.AddComponent<Button>();
        At(reward, 1).AddComponent<Text>();

        quest.InitDailyQuests(prefab, popup);
        Assert.Equal("mission_daily_1", quest.GetDailyCityMission().ID);
        Assert.False(collect.interactable);

        quest.UpdateDailyQuestProgress(CityBuilderDailyQuest.DailyQuestType.CampingTask, true);
        quest.UpdateDailyQuestProgress(CityBuilderDailyQuest.DailyQuestType.PetanqueTask, true);
        quest.GetMinigolfDailyStatus().status = true;
        quest.UpdateDailyQuestProgress(CityBuilderDailyQuest.DailyQuestType.MinigolfTask, true);
        Assert.True(collect.interactable);
        collect.onClick.Invoke();
        Assert.Equal(28, Amount(TypeOfCurrency.Hard));
        Assert.False(prefab.activeSelf);
    }

    [Fact]
    public void AchievementsAreReachedButNotReportedWhileSignInFails()
    {
        Camp c = City();
        List<string> log = new List<string>();
        Application.LogCallback record = (m, st, t) => log.Add(m);
        Application.logMessageReceived += record;

        c.CM.AM.NewFriend();
        c.CM.AM.DailyCombo(5);
        Application.logMessageReceived -= record;

        Assert.Contains("Achieve achievement_la_fte_des_voisins -> achievement_la_fte_des_voisins_1 => 1", log);
        Assert.Contains("Achieve achievement_fidle_au_poste -> achievement_fidle_au_poste_5 => 5", log);
        Assert.False(GPGSCenter.IsAuthenticated);
        Assert.Null(GPGSCenter.Instance.AchievementInProgress);
    }

    // ---- labels, popups, audio, volume -----------------------------------------------------

    [Fact]
    public void LabelsAreLocalisedAndSoundsFollowTheVolumeToggle()
    {
        Camp c = City();
        GameObject g = Off("Title");
        SetLabel label = Add<SetLabel>(g);
        label.SetLabelNameWithSuffix("neighbor_2", " !");
        g.SetActive(true);
        Assert.Equal("Voisin 2 !", g.GetComponent<Text>().text);

        AudioClip gold = new AudioClip { name = "collect_gold" };
        CityBuilderManager.AudioInput.ListOfSound.Add(gold);
        c.CM.CreditCurrencyCB(TypeOfCurrency.Soft, 10, true);
        Assert.Same(gold, CityBuilderManager.AudioInput.ASource.clip);

        PlayerPrefs.SetInt("SFX", 0);
        GameObject t = Off("SFX");
        Toggle toggle = t.AddComponent<Toggle>();
        CityVolumeManager volume = Add<CityVolumeManager>(t);
        volume.IsSFX = true;
        volume.InitToggle();
        t.SetActive(true);
        Assert.True(CityBuilderManager.AudioSFX.ASource.mute);
        Assert.False(toggle.isOn);
        toggle.isOn = true;
        volume.ClickSound();
        volume.ChangePlayerPrefsPublic();
        Assert.False(CityBuilderManager.AudioInput.ASource.mute);
        Assert.Equal(1, PlayerPrefs.GetInt("SFX"));
    }

    // ---- the rules ------------------------------------------------------------------------

    [Fact]
    public void ShopRefusesWhatThePlayerCannotPayAndSaysSo()
    {
        Camp c = City();
        SetAmount(TypeOfCurrency.Soft, 100);
        c.Tile("cat_buildings", "sanitary").Buy();
        Assert.Equal(string.Empty, c.BM.BuildingToBuild);
        Assert.Equal(CityBuilderManager.GamePhase.Shop, c.CM.CurrentGamePhase);
        Assert.True(c.CBPM.buyMoreCurrencyPopup.activeSelf);

        c.CBPM.buyMoreCurrencyPopup.SetActive(false);
        SetAmount(TypeOfCurrency.Hard, 10);
        c.Tile("cat_buildings", "swimming_pool").Buy();
        Assert.False(c.Shop.hcConfirmPopup.activeSelf);
        Assert.True(c.CBPM.buyMoreCurrencyPopup.activeSelf);

        Assert.False(c.CM.DebitCurrencyCB(TypeOfCurrency.Hard, 11));
        Assert.Equal(10, Amount(TypeOfCurrency.Hard));
        Assert.Equal("warning_no_currency", c.CBPM.WarningText.text);
    }

    [Fact]
    public void RealMoneyPackIsNotCreditedWhileTheStoreAnswersUnpaid()
    {
        Camp c = City(data: _ =>
        {
            AddShopItem("pack_hc_s_250", "cat_packs", "subcat_hc", TypeOfCurrency.RealMoney, 499, ShopItems.TypeOfItem.Pack);
        });
        c.IAP.InitializePurchasing();

        c.Tile("cat_packs", "pack_hc_s_250").Buy();

        Assert.Equal(20, Amount(TypeOfCurrency.Hard));
    }

    [Fact]
    public void AFreeTicketPaysASmallSpinInsteadOfHardCurrencyAndRestartsTheRelicsCycle()
    {
        Camp c = City();
        CityBuilderProfileManager.playerSave.player.gambleProgress.tutoDone = true;
        CityBuilderProfileManager.playerSave.player.gambleProgress.alreadyPlayed = true;
        SetAmount(TypeOfCurrency.Hard, 100);
        SetAmount(TypeOfCurrency.FreeTicket, 1);
        c.CM.OpenAnimGamble();
        Assert.Equal("0", c.CM.Gambling.textPrice.text);

        c.CM.Gambling.LaunchGambling();
        Assert.Equal(0, Amount(TypeOfCurrency.FreeTicket));
        Assert.InRange(Amount(TypeOfCurrency.Hard), 100, 105);
        Assert.Equal(1, CityBuilderProfileManager.playerSave.player.gambleProgress.degressiveStep);
        Assert.Equal(CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle, c.CM.relic_reception.BuildingData.Cycle.type);
        Assert.Equal("20", c.CM.Gambling.textPrice.text);

        int before = Amount(TypeOfCurrency.Hard);
        c.CM.Gambling.LaunchGambling();
        Assert.InRange(Amount(TypeOfCurrency.Hard), before - 20, before - 15);
        Assert.Equal(2, CityBuilderProfileManager.playerSave.player.gambleProgress.degressiveStep);
    }

    [Fact]
    public void AGiftIsCollectedOnceAndAVisitedCampingHasNoneLeft()
    {
        Camp c = City();
        FriendsProfileManager.socialProfile = null;
        FriendsManager fm = Friends(c);
        fm.FHM.RivalUI.Load();
        Assert.True(Engine.RunUntil(() => fm.CurrentGamePhase == CityBuilderManager.GamePhase.Social, 5));

        GiftBehaviour gift = fm.Gift[0].GetComponent<GiftBehaviour>();
        gift.OnMouseUpAsButton();
        gift.OnMouseUpAsButton();
        Assert.Equal(1, SocialPlayer(-1).giftCollected);
        Assert.Equal(5, FriendsProfileManager.SocialProfile.socialXP);
        foreach (GameObject g in fm.Gift.ToList())
            g.GetComponent<GiftBehaviour>().OnMouseUpAsButton();
        Assert.Equal(3, SocialPlayer(-1).giftCollected);
        Assert.Equal(15, FriendsProfileManager.SocialProfile.socialXP);

        fm.FHM.Neighbour1.Load();
        Assert.True(Engine.RunUntil(() => fm.CurrentGamePhase == CityBuilderManager.GamePhase.Social, 5));
        fm.FHM.RivalUI.Load();
        Assert.True(Engine.RunUntil(() => fm.CurrentGamePhase == CityBuilderManager.GamePhase.Social, 5));
        Assert.Equal("3/3", fm.GiftText.text);
        Assert.All(fm.Gift, g => Assert.True(g == null));
    }

    [Fact]
    public void CalendarMovesOnTheNextDayAndABrokenChainRestartsButCanBeBoughtBack()
    {
        Camp c = City(level: 2);
        Combo.consecutiveDays = 1;
        Combo.status = true;
        CityBuilderProfileManager.timers.DisconnectionDate = DateTime.UtcNow.AddDays(-1);
        c.CM.CheckDailyCombo();
        Assert.Equal(2, Combo.consecutiveDays);
        Assert.True(c.CM.CBC.lCalendarDay[2].CollectBtn.interactable);
        Assert.True(c.CM.CBC.lCalendarDay[1].AlreadyCollectImg.activeSelf);

        Combo.status = true;
        CityBuilderProfileManager.timers.DisconnectionDate = DateTime.UtcNow.AddDays(-3);
        c.CM.CheckDailyCombo();
        Assert.Equal(0, Combo.consecutiveDays);
        Assert.Equal(3, c.CM.lastConsecutiveDays);
        Assert.True(c.CM.CBC.lCalendarDay[0].CollectBtn.interactable);
        Assert.True(c.CM.CBC.lCalendarDay[3].MissObject.activeSelf);
        c.CM.CBC.lCalendarDay[3].CollectWithCurrency();
        Assert.Equal(18, Amount(TypeOfCurrency.Hard));
        Assert.Equal(580, Amount(TypeOfCurrency.Soft));
        Assert.Equal(3, Combo.consecutiveDays);
        Assert.True(Combo.status);

        CityBuilderProfileManager.timers.DisconnectionDate = DateTime.UtcNow;
        c.CM.CheckDailyCombo();
        Assert.False(c.CM.CBC.gameObject.activeSelf);
    }

    // ---- the camping, as the scene holds it -------------------------------------------------

    /// <summary>
    /// The game server's end of the client's connection, played here: it listens where
    /// PreloadAssets sends the client, keeps the requests the client sends and answers them. The
    /// transport has one event queue for the process, so the client's own events are handed to it
    /// here, its Update being off.
    /// </summary>
    class ServerEnd
    {
        public readonly List<NetworkLowAPI.Request> Requests = new List<NetworkLowAPI.Request>();
        public Client Client;
        int host, connection = -1;

        /// <summary>
        /// The city goes online: the client joins the scene and connects to this end.
        /// </summary>
        public static ServerEnd Connect(Camp c)
        {
            ServerEnd end = new ServerEnd();
            System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            c.Preload.SPort = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            c.Preload.SIP = "127.0.0.1";
            ConnectionConfig config = new ConnectionConfig();
            config.AddChannel(QosType.ReliableSequenced);
            config.AddChannel(QosType.ReliableFragmented);
            end.host = NetworkTransport.AddHost(new HostTopology(config, 10), c.Preload.SPort);
            ProfileManager.offline = false;
            GameObject g = Off("Client");
            end.Client = g.AddComponent<Client>();
            end.Client.enabled = false;
            Add<FacebookManager>(Off("FacebookManager")).gameObject.SetActive(true);
            g.SetActive(true);
            Assert.True(end.Wait(TypeOfRequest.Version));
            return end;
        }

        public void Pump()
        {
            byte[] buffer = new byte[1 << 16];
            NetworkEventType e;
            while ((e = NetworkTransport.Receive(out int hostId, out int connectionId, out int channelId, buffer, buffer.Length, out int size, out byte error)) != NetworkEventType.Nothing)
            {
                byte[] data = buffer.Take(size).ToArray();
                if (hostId != host)
                    Client.Receive(connectionId, channelId, hostId, size == 0 ? new byte[4] : data, e == NetworkEventType.ConnectEvent ? MsgType.Connect
                        : e == NetworkEventType.DisconnectEvent ? MsgType.Disconnect : (short)-1);
                else if (e == NetworkEventType.ConnectEvent)
                    connection = connectionId;
                else if (e == NetworkEventType.DataEvent)
                {
                    NetworkReader reader = new NetworkReader(data);
                    reader.ReadInt16();
                    reader.ReadInt16();
                    NetworkLowAPI.Request r = new NetworkLowAPI.Request();
                    r.Deserialize(reader);
                    Requests.Add(r);
                }
            }
        }

        /// <summary>
        /// Runs frames until the client has sent that request (with that data, when given).
        /// </summary>
        public bool Wait(TypeOfRequest id, string data = null) =>
            Engine.RunUntil(() => { Pump(); return Requests.Exists(r => r.Id == id && (data == null || r.Data == data)); }, 5);

        public bool Until(Func<bool> done) => Engine.RunUntil(() => { Pump(); return done(); }, 5);

        public void Answer(TypeOfRequest id, string data)
        {
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(NetworkLowAPI.CampingMsgType.FromServer);
            new NetworkLowAPI.Request(id, data).Serialize(writer);
            writer.FinishMessage();
            byte[] b = writer.ToArray();
            NetworkTransport.Send(host, connection, b.Length > 1024 ? 1 : 0, b, b.Length, out byte error);
        }
    }

    /// <summary>
    /// A new GameObject of the scene; a root stays inactive until the scene is joined, so that
    /// inspector references are set before Awake/OnEnable, as in a loaded scene.
    /// </summary>
    static GameObject Off(string name, Transform parent = null)
    {
        var g = new GameObject(name);
        if (parent != null) g.transform.SetParent(parent, false);
        g.SetActive(parent != null);
        return g;
    }

    /// <summary>
    /// Adds T, and gives every engine-typed inspector field left empty its own child object, as
    /// the prefab's hierarchy does (a holder per field, so a parent shown or hidden is its own).
    /// </summary>
    static T Add<T>(GameObject g) where T : Component
    {
        T c = g.AddComponent<T>();
        Wire(c, g.transform);
        return c;
    }

    static void Wire(object o, Transform t)
    {
        for (Type type = o.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                Type ft = f.FieldType;
                object v = f.GetValue(o);
                bool engine = (ft.Namespace ?? "").StartsWith("UnityEngine") && !ft.IsAbstract;
                if (engine && ft == typeof(GameObject) && (v as GameObject) == null)
                    f.SetValue(o, Child(f.Name, Child(f.Name, t).transform));
                else if (engine && typeof(Component).IsAssignableFrom(ft) && (v as Component) == null)
                    f.SetValue(o, AddComponent(Child(f.Name, Child(f.Name, t).transform), ft));
                else if (v != null && ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && ft.Namespace == null && !typeof(UnityEngine.Object).IsAssignableFrom(ft))
                    Wire(v, t);
            }
    }

    /// <summary>
    /// The object at that path of child indexes below root, making the missing ones.
    /// </summary>
    static GameObject At(GameObject root, params int[] path)
    {
        Transform t = root.transform;
        foreach (int i in path)
        {
            while (t.childCount <= i) Child("child" + t.childCount, t);
            t = t.GetChild(i);
        }
        return t.gameObject;
    }

    static GameObject Child(string name, Transform parent)
    {
        GameObject g = new GameObject(name);
        g.transform.SetParent(parent, false);
        return g;
    }

    static Component AddComponent(GameObject g, Type t) =>
        (Component)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(t).Invoke(g, null);

    /// <summary>
    /// A prefab asset: held under an inactive holder outside the scenes, so only its instances wake.
    /// </summary>
    static GameObject Prefab(string name)
    {
        if (prefabs == null)
        {
            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(prefabs);
        }
        return Child(name, prefabs.transform);
    }

    static GameObject prefabs;

    /// <summary>
    /// The Building component that the prefab of each type of building holds.
    /// </summary>
    static readonly Dictionary<CityBuilderBuildingsSettings.Settings.TypeOfBuilding, Type> buildingTypes = new Dictionary<CityBuilderBuildingsSettings.Settings.TypeOfBuilding, Type>
    {
        { CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Relic, typeof(GambleManager) },
        { CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House, typeof(HousingManager) },
        { CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path, typeof(CityBuilderPathManager) },
        { CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco, typeof(DecoManager) },
        { CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Essential, typeof(EssentialManager) },
        { CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure, typeof(LeisureManager) },
        { CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles, typeof(CityBuilderObstacle) },
    };

    /// <summary>
    /// A building's prefab: its "mesh" (first child), its type's Building with its timer and GUI.
    /// </summary>
    static GameObject BuildingPrefab(CityBuilderBuildingsSettings.Settings settings)
    {
        GameObject go = Prefab(settings.Name);
        GameObject mesh = Child("mesh", go.transform);
        mesh.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh();
        Add<ComplexBuildingAnim>(mesh).sMR = mesh.GetComponent<SkinnedMeshRenderer>();
        Building b = (Building)AddComponent(go, buildingTypes[settings.CurrentType]);
        b.CBTimer = go.AddComponent<CityBuilderTimer>();
        Wire(b, go.transform);
        b.HolderGUI.gameObject.AddComponent<Canvas>();
        Child("Image", b.GroundGUI).AddComponent<Image>();
        b.GainGUICurrency1Text.transform.parent.gameObject.AddComponent<Animator>();
        return go;
    }

    static void Set(object o, string field, object value) =>
        o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, value);

    static void SetStatic(Type t, string field, object value) =>
        t.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);

    static int Amount(TypeOfCurrency id) => ProfileManager.GetCurrencyAmount(id) ?? -1;

    static void SetAmount(TypeOfCurrency id, int amount)
    {
        LocalCurrency c = ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == id);
        if (c == null) ProfileManager.currentCurrencies.listOfCurrency.Add(new LocalCurrency(id, amount));
        else c.Amount = amount;
    }

    static Item ShopItem(string id) => ProfileManager.CurrentShopStatic.CityBuilderShopItem.Items.Find(x => x.Id == id);

    /// <summary>
    /// An item of the shop's data in the shape of shop.xml, for what the plain data file lacks.
    /// </summary>
    static Item AddShopItem(string id, string category, string filter, TypeOfCurrency currency, int price, ShopItems.TypeOfItem type = ShopItems.TypeOfItem.Unique)
    {
        Item item = new Item { Id = id, Type = type, Currency = new LocalCurrency(currency, price), Categories = new List<Item.Category> { new Item.Category { Id = category, filter = filter } } };
        ProfileManager.CurrentShopStatic.CityBuilderShopItem.Items.Add(item);
        return item;
    }

    class Camp
    {
        public CityBuilderProfileManager CBPM;
        public CityBuilderManager CM;
        public CityBuilderTutoManager Tuto;
        public ShopManagerV2 Shop;
        public BuildingManager BM;
        public IAPManager IAP;
        public DailyRoll Roll;
        public PreloadAssets Preload;

        /// <summary>
        /// The shop's tile showing that item, once its category is opened as the category button does.
        /// </summary>
        public ShopItemV2 Tile(string category, string id)
        {
            CM.OpenShop();
            Shop.SetCategory(category);
            return Shop.Items.Select(x => x.GetComponent<ShopItemV2>()).First(x => x.gameObject.activeSelf && x.CurrentItem.Id == id);
        }
    }

    /// <summary>
    /// The "city" scene's objects this area runs through, joined by their inspector references,
    /// with a player past the tutorial holding the new game's currencies.
    /// </summary>
    static Camp City(int level = 5, Action<Camp> data = null)
    {
        Camp c = new Camp();
        Engine.Quit();
        // Offline, as the start scene's profile manager sets it for the offline build.
        ProfileManager.offline = true;
        // The "city" scene is the active one; its objects follow.
        SceneManager.Register("city", () => { });
        SceneManager.LoadScene("city");
        Engine.Frame();
        // A new player: no save left by another run.
        foreach (string save in Directory.GetFiles(Application.persistentDataPath, "*.xml"))
            File.Delete(save);
        // What outlives the scenes: services, localisation, audio, the preloaded prefabs.
        GameObject gpgs = Off("GPGS");
        Add<GPGSCenter>(Off("GPGSCenter", gpgs.transform));
        GameObject adjust = Off("Adjust");
        Add<AdjustManager>(adjust);
        GameObject loca = Off("Localization");
        Add<Localization>(loca);
        foreach (string a in new[] { "AudioInput", "AudioSFX", "AudioMusic" })
        {
            GameObject g = Off(a);
            CityBuilderAudioManager am = Add<CityBuilderAudioManager>(g);
            am.ASource = g.GetComponent<AudioSource>();
            g.SetActive(true);
        }
        GameObject preload = Off("PreloadAssets");
        c.Preload = Add<PreloadAssets>(preload);

        GameObject city = Off("CityManager");
        c.CM = Add<CityBuilderManager>(city);
        Add<CityBuilderMissionManager>(city);
        c.Tuto = Add<CityBuilderTutoManager>(Off("Tuto"));
        c.Tuto.CM = c.CM;
        c.Tuto.startTuto = false;
        c.CM.TutoManager = c.Tuto;
        c.CM.AM = Add<AchievementManager>(city);
        c.CM.BuilderHerosManager = Add<CityBuilderHerosManager>(city);
        GameObject loading = Off("CanvasLoading");
        c.CM.loadingToFill = Add<Scrollbar>(Off("bar", Off("panel", loading.transform).transform));
        GameObject hud = Off("HUD");
        c.CM.Shop = Off("btn_shop", hud.transform);
        c.CM.SetEnergy = Add<SetCurrencyScrollBar>(Off("Energy", hud.transform));
        c.CM.SetEnergy.CBM = c.CM;
        c.CM.SetEnergy.typeCurrency = TypeOfCurrency.Energy;
        c.CM.SetXp = Add<SetExpLabel>(Off("XP", hud.transform));

        c.CBPM = Add<CityBuilderProfileManager>(Off("ProfileManager"));
        c.CBPM.tutoManager = c.Tuto;
        c.CBPM.OfflineMode = true;
        c.CBPM.EmergencyBehaviour = Add<Emergency>(Off("Emergency", c.CBPM.transform));
        c.CBPM.EmergencyBehaviour.Timers = c.CBPM.EmergencyBehaviour.gameObject.AddComponent<CityBuilderTimer>();
        c.CBPM.EmergencyBehaviour.CBManager = c.CM;

        GameObject shop = Off("ClassicShop");
        shop.AddComponent<RectTransform>();
        c.Shop = Add<ShopManagerV2>(shop);
        c.Shop.contentHolder.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(300, 600);
        c.Shop.contentHolder.gameObject.AddComponent<GridLayoutGroup>();
        c.Shop.CBPM = c.CBPM;
        c.Shop.CBM = c.CM;
        c.BM = Add<BuildingManager>(Off("BuildManager"));
        c.BM.CBM = c.CM;
        c.Shop.BM = c.BM;
        c.IAP = Add<IAPManager>(Off("IAP"));
        c.IAP.CBManager = c.CM;
        c.Shop.InAppPurchasesManager = c.IAP;
        c.Shop.discountCountDown = Add<DiscountCounter>(Off("Discount", shop.transform));
        c.Roll = Add<DailyRoll>(Off("DailyRoll", shop.transform));
        c.Roll.CBPM = c.CBPM;
        c.Roll.dealText = Add<SetLabel>(Off("DealText", c.Roll.transform));
        c.Shop.dailyRoll = c.Roll;
        c.Shop.hcConfirmPopup.AddComponent<SetTextAndIcon>().Also(x => Wire(x, x.transform));
        c.CM.ClassicShop = c.Shop;
        c.Shop.hcConfirmPopup.SetActive(false);
        c.CBPM.buyMoreCurrencyPopup.SetActive(false);
        // The buildings' and heroes' context menu: its title and its five action buttons.
        c.CM.Context = Add<ContextualAction>(Off("Context", hud.transform));
        c.CM.Context.CM = c.CM;
        c.CM.Context.Label = Add<MiniGolfSetLabel>(Off("Title", c.CM.Context.transform));
        GameObject help = Child("btn_help", Child("title", Child("holder", c.CM.Context.transform).transform).transform);
        Child("on", help.transform);
        Child("off", help.transform);
        c.CM.Context.sLD = Add<ShopLoadData>(Off("ShopLoadData", c.CM.Context.transform));
        for (int i = 0; i < 5; i++)
        {
            ContextualAction.CA_CallBacks cb = new ContextualAction.CA_CallBacks();
            Wire(cb, c.CM.Context.transform);
            Child("Image", cb.button.transform).AddComponent<Image>();
            Child("Action", cb.button.transform).AddComponent<Text>();
            cb.price.AddComponent<Text>();
            c.CM.Context.CallBacks.Add(cb);
        }
        c.CBPM.CBMI = Add<CityBuilderMissionInterface>(Off("MissionInterface", hud.transform));
        c.CBPM.CBMI.cm = c.CM;
        city.GetComponent<CityBuilderMissionManager>().missionInterface = c.CBPM.CBMI;

        // The daily calendar: five rows of five days.
        c.CM.CBC = Add<CityBuilderCalendar>(Off("Calendar", hud.transform));
        c.CM.CBC.CBM = c.CM;
        c.CM.CBC.Scroll.verticalScrollbar = Child("Scrollbar", c.CM.CBC.Scroll.transform).AddComponent<Scrollbar>();
        Set(c.CM.CBC, "Row", Enumerable.Range(0, 5).Select(i => Child("Row" + i, c.CM.CBC.transform).Also(x => x.AddComponent<RectTransform>()).AddComponent<Image>()).ToArray());
        for (int i = 0; i < 25; i++)
        {
            CalendarDay day = Add<CalendarDay>(Off("Day" + i, c.CM.CBC.transform));
            day.HintText = Add<SetLabel>(Off("Hint", day.transform));
            c.CM.CBC.lCalendarDay.Add(day);
        }

        // The gambling wheel's screen.
        GameObject wheel = Off("Gambling", hud.transform);
        wheel.AddComponent<Animator>();
        c.CM.Gambling = Add<GamblingManager>(wheel);
        c.CM.Gambling.rewardOnWheel = Add<GamblingRewards>(Off("RewardOnWheel", wheel.transform));
        c.CM.Gambling.gambleRewards = Enumerable.Range(0, 10).Select(i => Add<GamblingRewards>(Off("Reward" + i, c.CM.Gambling.winnerPanel.transform))).ToList();
        foreach (GamblingRewards r in c.CM.Gambling.gambleRewards.Append(c.CM.Gambling.rewardOnWheel))
        {
            r.starsImage = Enumerable.Range(0, 5).Select(i => Child("star" + i, r.transform).AddComponent<Image>()).ToArray();
            r.medalModels = Enumerable.Range(1, 5).Select(i => Resources.Load<Sprite>("medal_" + i)).ToArray();
        }
        Child("Layout", c.CM.Gambling.winnerPanel.transform).AddComponent<HorizontalLayoutGroup>().gameObject.AddComponent<RectTransform>();
        c.CM.Gambling.launchAfterAnimIn = Add<LaunchFunctionAfterAnim>(Off("AnimIn", wheel.transform));
        c.CM.Gambling.launchAfterAnimOut = Add<LaunchFunctionAfterAnim>(Off("AnimOut", wheel.transform));
        c.CM.Gambling.animatorPrice.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip(), new AnimationClip(), new AnimationClip() } };
        foreach (GameObject b in new[] { c.CM.Gambling.leftButton, c.CM.Gambling.rightButton })
            for (int i = 0; i < 3; i++) Child("state" + i, b.transform);
        wheel.SetActive(false);
        GameObject archi = Off("ArchitectShop");
        c.CM.Archi = Add<ShopManager>(archi);
        c.CM.Archi.IsArchitect = true;
        c.CM.Archi.CBPM = c.CBPM;
        c.CM.Archi.CBM = c.CM;
        c.CM.Archi.CategoryHolder = c.CM.Archi.CategoryHolder.gameObject.AddComponent<RectTransform>();
        c.CM.Archi.FilterHolder = c.CM.Archi.FilterHolder.gameObject.AddComponent<RectTransform>();
        c.CM.Archi.ItemHolder = c.CM.Archi.ItemHolder.gameObject.AddComponent<RectTransform>();
        c.CM.Archi.ItemHolder.gameObject.AddComponent<ContentSizeFitter>();
        c.CM.Archi.ItemHolder.parent.gameObject.AddComponent<ScrollRect>();
        Child("mesh", Child("0", c.BM.Preview.transform).transform);
        c.BM.PreviewGround.gameObject.AddComponent<Image>();
        c.CM.Plots = new List<PlotManager>();
        foreach (string name in new[] { "Plot1", "Plot2" })
        {
            GameObject plotGo = Off(name);
            Child("fog", plotGo.transform);
            Child("Build", plotGo.transform);
            PlotManager plot = Add<PlotManager>(plotGo);
            plot.BManager = c.BM;
            plot.CBManager = c.CM;
            plot.MyGrid = plotGo.AddComponent<Grid>();
            c.CM.Plots.Add(plot);
        }
        c.CM.CurrentCameraHolder = Add<CityBuilderCamera>(Off("Main Camera"));
        c.CM.Handler = c.CM.CurrentCameraHolder.gameObject.AddComponent<CityBuilderHandler>();
        c.CM.CurrentCameraHolder.refHandler = c.CM.Handler;
        c.CM.Handler.CameraHolder = c.CM.CurrentCameraHolder;
        c.CM.Handler.refCityBuilderManager = c.CM;
        SetStatic(typeof(IAPManager), "m_StoreController", null);
        SetStatic(typeof(IAPManager), "m_StoreExtensionProvider", null);

        // The prefabs, as PreloadAssets holds them once loaded.
        List<GameObject> prefabs = XMLManager.OpenXml<CityBuilderBuildingsSettings>("City Builder/XML/buildings").BuildingsSettings.Where(b => buildingTypes.ContainsKey(b.CurrentType)).Select(BuildingPrefab).ToList();
        GameObject scaffold = Prefab("Scaffold");
        Child("mesh", scaffold.transform).AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh();
        prefabs.Add(scaffold);
        GameObject cat = Prefab("CategoryV2");
        Add<ShopCategoryButton>(cat);
        prefabs.Add(cat);
        GameObject itemV3 = Prefab("ItemV3");
        ShopItemV2 si = Add<ShopItemV2>(itemV3);
        Child("Text", si.banner.transform).AddComponent<Text>();
        for (int i = 0; i < 3; i++)
        {
            si.cycleGainList.Add(new ShopItemV2.UIData().Also(u => Wire(u, itemV3.transform)));
            si.AccessoryEffectList.Add(new ShopItemV2.UIData().Also(u => Wire(u, itemV3.transform)));
        }
        itemV3.AddComponent<Animator>();
        itemV3.AddComponent<RectTransform>();
        prefabs.Add(itemV3);
        GameObject catArch = Prefab("Category_arch");
        catArch.AddComponent<ShopButton>();
        Child("Text", Child("Header", catArch.transform).AddComponent<Image>().transform).AddComponent<Text>();
        prefabs.Add(catArch);
        prefabs.Add(Prefab("item_arch").Also(x => Add<ShopItem>(x)));
        // The heroes' prefab and their models.
        GameObject hero = Prefab("Hero");
        hero.AddComponent<UnitV2>();
        hero.AddComponent<CityBuilderTaskInGame>();
        hero.AddComponent<CityBuilderHero>().timer = hero.AddComponent<CityBuilderTimer>();
        c.CM.BuilderHerosManager.heroPrefab = hero;
        foreach (HerosModel.HeroModel model in XMLManager.OpenXml<HerosModel>("City Builder/XML/Heros").listHero)
        {
            GameObject body = Prefab(model.model);
            body.AddComponent<SkinnedMeshRenderer>();
            body.AddComponent<Animator>();
            Add<CityBuilderRefHead>(body);
            c.CM.BuilderHerosManager.Models.Add(body);
            c.CM.BuilderHerosManager.Textures.Add(new Texture2D { name = model.texture.ToLower() });
        }
        c.CM.BuilderHerosManager.Spawn = Child("Spawn", c.CM.Plots[0].transform);
        c.CM.BuilderHerosManager.CBM = c.CM;
        c.CM.BuilderHerosManager.Context = c.CM.Context;
        c.CM.BuilderHerosManager.CBIH = Add<CityBuilderInterfaceHeros>(Off("InterfaceHeros", hud.transform));
        c.CM.BuilderHerosManager.CBIH.herosManager = c.CM.BuilderHerosManager;
        foreach (KeyValuePair<string, Action<GameObject>> asset in Scenes.FriendsAssets)
            prefabs.Add(Prefab(asset.Key).Also(asset.Value));
        foreach (GameObject prefab in prefabs.Append(hero))
            foreach (MonoBehaviour b in prefab.transform.GetComponents<MonoBehaviour>())
                Wire(b, prefab.transform);
        Set(c.Preload, "loaded", prefabs);

        foreach (GameObject g in new[] { gpgs, adjust, loca, preload, loading, hud, c.CBPM.gameObject, city, c.Tuto.gameObject, c.BM.gameObject, c.IAP.gameObject, shop, archi, c.CM.CurrentCameraHolder.gameObject }.Concat(c.CM.Plots.Select(x => x.gameObject)))
            g.SetActive(true);

        // A player past the tutorial (as the save process leaves it), the new game's currencies.
        CityBuilderProfileManager.playerSave = new CityBuilderPlayerSave { player = new CityBuilderPlayerSave.Player() };
        CityBuilderPlayerSave.Player p = CityBuilderProfileManager.playerSave.player;
        p.levelCamping = level;
        p.currentStepTuto = 100;
        p.gambleProgress = new CityBuilderPlayerSave.GamblerProgress();
        p.heros = new List<HeroSave>();
        CityBuilderProfileManager.timers = new PlayerTimer();
        if (CityBuilderProfileManager.currentInventory == null)
            CityBuilderProfileManager.currentInventory = new CityBuilderInventory { InventoryItem = new List<CityBuilderInventory.Item>() };
        CityBuilderProfileManager.currentInventory.InventoryItem.Clear();
        foreach (LocalCurrency lc in ProfileManager.currentCurrencies.listOfCurrency)
            lc.Amount = lc.Id == TypeOfCurrency.Soft ? 500 : lc.Id == TypeOfCurrency.Hard ? 20 : 0;
        CityBuilderProfileManager.timers.DisconnectionDate = DateTime.UtcNow;
        data?.Invoke(c);
        // The game center answers (sign-in fails) and the save is processed: heroes, map, calendar.
        Assert.True(Engine.RunUntil(() => c.CM.CurrentGamePhase == CityBuilderManager.GamePhase.Play, 5));
        // The energy cap a camping with its mini-game buildings has.
        c.CM.MaxEnergy = 30;
        c.CM.SetEnergy.RefreshLabel();
        return c;
    }
}

static class TestExtensions
{
    public static T Also<T>(this T o, Action<T> a)
    {
        a(o);
        return o;
    }
}

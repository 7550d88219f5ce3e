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
/// handlers as the UI calls them, in the camping that `host client offline` opens.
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
        Assert.Equal("x" + CityBuilderProfileManager.GetQuantityItem("house_1", 1), tile.Price.text);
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
        // Yesterday's flash sales are over.
        CityBuilderProfileManager.timers.flashSales.FinishSales = DateTime.Today.AddDays(-1);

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

    // ---- buildings, heroes -------------------------------------------------------------------

    /// <summary>
    /// A building bought in the shop, dragged onto that cell and confirmed; the placement is then left.
    /// </summary>
    static Building Place(Camp c, string category, string id, Vector3 at)
    {
        c.Tile(category, id).Buy();
        c.CM.Move(Hit(at));
        c.BM.CanvasImage.transform.Find("Valid").GetComponent<Button>().onClick.Invoke();
        c.BM.CanvasImage.transform.Find("Cancel").GetComponent<Button>().onClick.Invoke();
        return c.CM.Plots[0].Buildings.Last(b => b.BuildingSettings.Name == id);
    }

    static RaycastHit Hit(Vector3 point) => CityBuilderManagerTests.HitAt(point);

    /// <summary>
    /// A tap on the map, then on the context menu's button of that slot when one is given.
    /// </summary>
    static void Tap(Camp c, Vector3 at, int slot = -1)
    {
        c.CM.ClickUp(Hit(at), out GameObject focus);
        if (slot >= 0)
            c.CM.Context.CallBacks[slot].button.onClick.Invoke();
    }

    /// <summary>
    /// A sanitary block placed, built by the first hero and opened, the timers running at the
    /// speed of their own god mode, so that minutes pass in seconds; tapped on its far corner, off
    /// the hero who stands at its door.
    /// </summary>
    static Building Built(Camp c, out Vector3 on)
    {
        Building b = Place(c, "cat_buildings", "sanitary", new Vector3(-6.5f, 0, 6.5f));
        on = b.transform.position + new Vector3(-1.5f, 0, 1.5f);
        Assert.True(b.MustBeBuilded);
        CityBuilderManager.TGodMode = true;
        CityBuilderManager.MTimer = 0.002f;
        Tap(c, on, 0);
        Assert.True(Engine.RunUntil(() => b.EvolutionMustBeValidated, 20));
        Tap(c, on);
        Assert.False(b.MustBeBuilded);
        return b;
    }

    [Fact]
    public void AHeroBuildsABuildingWhoseCycleIsThenCollected()
    {
        Camp c = City();
        Building b = Built(c, out Vector3 on);
        Assert.True(b.CycleInProgress);
        Assert.True(Engine.RunUntil(() => b.CycleCanBeCollected && b.BuildingData.Cycle.gain[0].Amount > 0, 10));
        int gain = b.BuildingData.Cycle.gain[0].Amount;
        Tap(c, on);
        Assert.Equal(300 + gain, Amount(TypeOfCurrency.Soft));
    }

    [Fact]
    public void AHeroWalksToItsTaskFromTheTaskListAndIsPaid()
    {
        Camp c = City();
        Building b = Built(c, out Vector3 on);
        CityBuilderHero hero = c.CM.BuilderHerosManager.Heros[0];
        // The block moved away from the hero who built it, in the architect's mode.
        c.CM.OpenArchitectMode();
        Tap(c, on);
        c.CM.Move(Hit(new Vector3(-12.5f, 0, 12.5f)));
        c.BM.CanvasImage.transform.Find("Valid").GetComponent<Button>().onClick.Invoke();
        c.CM.ExitShop();
        int soft = Amount(TypeOfCurrency.Soft);

        // The hero's menu, its task list, the block's cleaning; the hero walks there, works, and
        // is paid when tapped.
        Tap(c, hero.transform.position, 2);
        Transform tasks = c.CM.BuilderHerosManager.CBIH.positionRef.parent.parent.Find("secondary");
        Enumerable.Range(0, tasks.childCount).Select(i => tasks.GetChild(i).GetChild(0)).Single(t => t.GetComponent<CityBuilderButtonTask>().myTask.ID == "task_14")
            .GetComponent<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => hero.myHeroSave.Collect, 20));
        Assert.True(Vector3.Distance(hero.transform.position, b.transform.position) < 1);
        Tap(c, hero.transform.position);
        // The task's 50, raised by the hero's bonuses.
        Assert.True(Amount(TypeOfCurrency.Soft) >= soft + 50);
        Assert.False(hero.myHeroSave.Collect);
    }

    [Fact]
    public void AnAccessoryBoughtIsPutOnAFreeHeroInItsDressingRoom()
    {
        Camp c = City();
        CityBuilderHero hero = c.CM.BuilderHerosManager.Heros[0];
        c.Tile("cat_accessories", "hat_1").Buy();
        Assert.Equal(400, Amount(TypeOfCurrency.Soft));
        Assert.Equal("hat_1", hero.myHeroSave.headSet);
        Assert.Equal("hat_1(Clone)", hero.body.GetComponent<CityBuilderRefHead>().myHead.transform.GetChild(0).name);
        Assert.True(c.CM.BuilderHerosManager.CBIH.MenuHero.activeSelf);
        Assert.Equal("heroBodyPreview", c.CM.BuilderHerosManager.CBIH.mesh3DPos.parent.Find("heroBodyPreview").name);
    }

    [Fact]
    public void AConstructionIsSpedUpForHardCurrencyButNotWhenShort()
    {
        Camp c = City();
        Building b = Place(c, "cat_buildings", "sanitary", new Vector3(-6.5f, 0, 6.5f));
        Vector3 on = b.transform.position + new Vector3(-1.5f, 0, 1.5f);
        Tap(c, on, 0);
        Assert.True(Engine.RunUntil(() => b.UpgradeInProgress, 20));

        SetAmount(TypeOfCurrency.Hard, 0);
        Tap(c, on, 0);
        Assert.False(c.CM.Context.gameObject.activeSelf);
        Assert.True(b.UpgradeInProgress);

        SetAmount(TypeOfCurrency.Hard, 20);
        Tap(c, on, 0);
        Assert.True(Engine.RunUntil(() => b.EvolutionMustBeValidated, 7));
        Assert.Equal(19, Amount(TypeOfCurrency.Hard));
    }

    // ---- social ---------------------------------------------------------------------------

    /// <summary>
    /// The friends' camping, loaded from the city as its hub button does.
    /// </summary>
    static FriendsManager Friends(Camp c)
    {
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
        // From level 8 the camping's save process sets them up.
        Camp c = City(level: 8);
        CityBuilderDailyQuest quest = CityBuilderDailyQuest.Instance;
        Button collect = c.CBPM.dailyQuestPopup.transform.GetChild(1).GetChild(2).GetComponentInChildren<Button>();
        Assert.Equal("mission_daily_1", quest.GetDailyCityMission().ID);
        Assert.False(collect.interactable);

        quest.UpdateDailyQuestProgress(CityBuilderDailyQuest.DailyQuestType.CampingTask, true);
        quest.UpdateDailyQuestProgress(CityBuilderDailyQuest.DailyQuestType.PetanqueTask, true);
        quest.GetMinigolfDailyStatus().status = true;
        quest.UpdateDailyQuestProgress(CityBuilderDailyQuest.DailyQuestType.MinigolfTask, true);
        Assert.True(collect.interactable);
        collect.onClick.Invoke();
        Assert.Equal(28, Amount(TypeOfCurrency.Hard));
        Assert.False(c.CBPM.dailyQuestPrefab.activeSelf);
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

    // ---- the camping ------------------------------------------------------------------------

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
    /// Adds T with its inspector's fields filled as the program's scenes fill them.
    /// </summary>
    static T Add<T>(GameObject g) where T : Component
    {
        T c = g.AddComponent<T>();
        Scenes.Plain(c, g.transform);
        return c;
    }

    static GameObject Child(string name, Transform parent)
    {
        GameObject g = new GameObject(name);
        g.transform.SetParent(parent, false);
        return g;
    }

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
        public CityBuilderManager CM;
        public ShopManagerV2 Shop => CM.ClassicShop;
        public CityBuilderProfileManager CBPM => Shop.CBPM;
        public BuildingManager BM => Shop.BM;
        public IAPManager IAP => Shop.InAppPurchasesManager;
        public DailyRoll Roll => Shop.dailyRoll;
        public PreloadAssets Preload => PreloadAssets.Instance;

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
    /// The camping that `host client offline` opens, for a player past the tutorial at that level
    /// with the new game's currencies, as its offline save holds them; data runs once the "city"
    /// scene is joined, before its save is processed.
    /// </summary>
    static Camp City(int level = 5, Action<Camp> data = null)
    {
        Engine.Quit();
        foreach (string save in Directory.GetFiles(Application.persistentDataPath, "*.xml"))
            File.Delete(save);
        XMLManager.SaveXml(Application.persistentDataPath, "Currencies", new Currencies { maxEnergy = 30, listOfCurrency = { new LocalCurrency(TypeOfCurrency.Soft, 500), new LocalCurrency(TypeOfCurrency.Hard, 20), new LocalCurrency(TypeOfCurrency.Energy, 0), new LocalCurrency(TypeOfCurrency.Smiley, 0) } });
        XMLManager.SaveXml(Application.persistentDataPath, "CityBuilderSavePlayer", new CityBuilderPlayerSave { player = new CityBuilderPlayerSave.Player { levelCamping = level, currentStepTuto = 100, heros = new List<HeroSave>() } });
        OfflineCamping.Start();
        Camp c = new Camp();
        SceneManager.Register("city", () =>
        {
            SceneManager.Register("city", Scenes.BuildCity);
            Scenes.BuildCity();
            c.CM = GameObject.Find("CityManager").GetComponent<CityBuilderManager>();
            data?.Invoke(c);
        });
        Assert.True(Engine.RunUntil(() => c.CM != null && c.CM.CurrentGamePhase == CityBuilderManager.GamePhase.Play, 30));
        // The energy cap a camping with its mini-game buildings has.
        c.CM.MaxEnergy = 30;
        c.CM.SetEnergy.RefreshLabel();
        return c;
    }
}

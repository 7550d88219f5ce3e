using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using MySqlConnector;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static XMLStructure;
using static XMLStructure.Currencies;

/// <summary>
/// The camping's shop, gambling, social, daily rewards and achievements, level-ups and upgrades,
/// driven through the buttons a tap presses (where the scene has none, the handlers the UI calls),
/// in the camping that `host client offline` opens.
/// </summary>
public class FeatureTests
{
    // ---- shop -----------------------------------------------------------------------------

    [Fact]
    public void ShopOpensACategoryAndABuildingBoughtIsPlacedAndPaid()
    {
        Camp c = City();
        // A real-money price, in hundredths, shows as the game's runtime showed it.
        Assert.Equal("0.99", c.Tile("cat_packs", "pack_hc_xxs_50").price.Text.text);
        c.Buy("cat_buildings", "sanitary");

        Assert.Equal("sanitary", c.BM.BuildingToBuild);
        Assert.Equal(200, c.BM.Currency.Amount);
        Assert.Equal(500, Amount(TypeOfCurrency.Soft));
        Assert.Equal(CityBuilderManager.GamePhase.Build, c.CM.CurrentGamePhase);
        Assert.False(c.Shop.gameObject.activeSelf);

        c.BM.CanvasImage.transform.Find("Valid").GetComponent<Button>().onClick.Invoke();
        Assert.Contains(c.CM.Plots[0].Buildings, b => b.BuildingSettings.Name == "sanitary");
        Assert.Equal(300, Amount(TypeOfCurrency.Soft));
    }

    [Fact]
    public void ShopDebitsAPlotAndAnAccessoryAtOnceAndCreditsACurrencyPackBoughtInHardCurrency()
    {
        Camp c = City();

        c.Buy("cat_plots", "plot_2");
        Assert.Equal(200, Amount(TypeOfCurrency.Soft));
        Assert.Equal(1, CityBuilderProfileManager.GetQuantityItem("plot_2"));
        Assert.True(c.CM.Plots[1].IsPossessed);
        Assert.Equal(CityBuilderManager.GamePhase.Play, c.CM.CurrentGamePhase);

        // No hero free to put it on (the camping's first hero is out on a task): it goes to the inventory.
        c.CM.BuilderHerosManager.Heros.ForEach(h => h.myHeroSave.busy = true);
        c.Buy("cat_accessories", "hat_1");
        Assert.Equal(100, Amount(TypeOfCurrency.Soft));
        Assert.Equal(1, CityBuilderProfileManager.GetQuantityItem("hat_1"));

        c.Buy("cat_packs", "pack_sc_1000");
        Assert.True(c.Shop.hcConfirmPopup.activeSelf);
        Assert.Equal(20, Amount(TypeOfCurrency.Hard));
        c.Confirm();
        Assert.Equal(10, Amount(TypeOfCurrency.Hard));
        Assert.Equal(1100, Amount(TypeOfCurrency.Soft));

        SetAmount(TypeOfCurrency.Hard, 60);
        c.Buy("cat_characters", "hero_2");
        c.Confirm();
        Assert.Equal(10, Amount(TypeOfCurrency.Hard));
        Assert.Equal(1, CityBuilderProfileManager.GetQuantityItem("hero_2"));
        Assert.Contains(c.CM.BuilderHerosManager.Heros, h => h.Name == "hero_2");
    }

    [Fact]
    public void DailyRollDealsTodaysMonthlySaleAndDiscountedFlashSales()
    {
        // Today in the calendar of monthly sales (the shipped one dates only Christmas's), on a
        // weekday's deal, whatever today is.
        Camp c = City(data: camp =>
        {
            camp.Roll.monthlyXml.itemsList.item = new List<MonthlySales.ItemsList.Item> { new MonthlySales.ItemsList.Item { id = "deco_1", date = DateTime.Today } };
            camp.Roll.currentDeal = DailyRoll.CurrentDeal.DailyDeal;
        });
        // Yesterday's flash sales are over.
        CityBuilderProfileManager.timers.flashSales.FinishSales = DateTime.Today.AddDays(-1);

        ShopItemV2 hardSale = c.Tile("cat_news", "swimming_pool");
        Assert.True(c.Shop.discountCountDown.gameObject.activeSelf);
        Assert.Equal("swimming_pool", CityBuilderProfileManager.timers.flashSales.itemId[0]);
        Assert.Equal(DateTime.Today, CityBuilderProfileManager.timers.flashSales.FinishSales);
        Assert.Equal("14", hardSale.price.Text.text);
        Assert.Contains(c.Shop.Items, x => x.activeSelf && x.GetComponent<ShopItemV2>().CurrentItem.Id == "deco_1" && x.GetComponent<ShopItemV2>().CurrentItem.Banner == "daily_roll_top_exclu");

        hardSale.itemButton.onClick.Invoke();
        c.Confirm();
        Assert.Equal("swimming_pool", c.BM.BuildingToBuild);
        Assert.Equal(14, c.BM.Currency.Amount);
    }

    // ---- levels, upgrades -----------------------------------------------------------------

    [Fact]
    public void LevelUpPopupShowsTheLevelsUnlocksThenItsDialogue()
    {
        Camp c = City(level: 1);
        CityBuilderPopupLvlUp popup = c.CBPM.popupLevelUp;
        c.CM.SetXPCampingCB(CityBuilderProfileManager.XpCap.xpCap[1]);

        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal("2", popup.UILevel.text);
        Assert.Equal(new[] { "playground", "niveau 1", "house_1", "niveau 2" }, new[] { popup.titleElement1.text, popup.levelElement1.text, popup.titleElement2.text, popup.levelElement2.text });
        popup.GetComponentsInChildren<Button>().Single().onClick.Invoke();
        Assert.True(c.CM.dial.dialGo.activeSelf);
        Assert.False(popup.gameObject.activeSelf);
        Assert.Equal("dial_level_2", c.CM.dial.texte.text);
        Button next = c.CM.dial.dialGo.GetComponent<Button>();
        next.onClick.Invoke();
        Assert.Equal("dial_level_2_2", c.CM.dial.texte.text);
        next.onClick.Invoke();
        Assert.False(c.CM.dial.dialGo.activeSelf);
    }

    [Fact]
    public void AHouseTakenFromTheInventoryIsUpgradedAndSpedUpForHardCurrencyButNotWhenShort()
    {
        Camp c = City();
        // The first frame's emergency check is over before the house stands (it may strike it).
        Engine.Frame();
        // The new game's house, taken from the architect's inventory.
        Press(c.CM.TutoManager.Menu, "btn_architect");
        c.CM.Archi.Categories.First(x => x.name == "cat_houses").GetComponent<Button>().onClick.Invoke();
        ShopItem tile = c.CM.Archi.Items.Select(x => x.GetComponent<ShopItem>()).Single(x => x.gameObject.activeSelf);
        Assert.Equal("x" + CityBuilderProfileManager.GetQuantityItem("house_1", 1), tile.Price.text);
        tile.ItemButton.onClick.Invoke();
        Assert.Equal("house_1", c.BM.BuildingToBuild);
        Assert.Equal(CityBuilderManager.GamePhase.Architect, c.CM.CurrentGamePhase);
        Assert.True(c.BM.Preview3D.activeSelf);
        c.BM.CanvasImage.transform.Find("Valid").GetComponent<Button>().onClick.Invoke();
        Press(c.CM.Archi.gameObject, "btn_close");
        Building house = c.CM.Plots[0].Buildings.Last();
        Assert.Equal(1, house.BuildingData.EvolutionLvl);

        Tap(c, On(house));
        Action(c, ContextualAction.TypeOfAction.Upgrade);
        // A house needs no hero: its upgrade starts at once, paid in soft currency.
        Action(c, ContextualAction.TypeOfAction.Upgrade);
        Assert.Equal(300, Amount(TypeOfCurrency.Soft));

        // Short of hard currency, the speed-up closes the menu and the construction goes on.
        SetAmount(TypeOfCurrency.Hard, 0);
        Tap(c, On(house));
        Action(c, ContextualAction.TypeOfAction.SpeedUp);
        Assert.False(c.CM.Context.gameObject.activeSelf);
        Assert.True(house.UpgradeInProgress);
        // The speed-up is paid once its cancel window runs out; the construction ends and is validated.
        SetAmount(TypeOfCurrency.Hard, 20);
        Tap(c, On(house));
        Action(c, ContextualAction.TypeOfAction.SpeedUp);
        Assert.True(Engine.RunUntil(() => house.EvolutionMustBeValidated, 7));
        Assert.Equal(19, Amount(TypeOfCurrency.Hard));
        Tap(c, On(house));
        Assert.Equal(2, house.BuildingData.EvolutionLvl);
    }

    [Fact]
    public void AStartAgainKeepsTheCampingsPopulation()
    {
        // The checkpoint's camping, with its built house.
        City(map: "CheckPoint1");
        (int, int) Population() => (CityBuilderProfileManager.playerSave.player.freePopulation, CityBuilderProfileManager.playerSave.player.maxPopulation);
        (int, int) population = Population();
        Assert.NotEqual(0, population.Item2);

        Engine.Quit();
        OfflineCamping.Start();
        OfflineCamping.InCamping();
        Assert.Equal(population, Population());
    }

    // ---- real money, ads ------------------------------------------------------------------

    [Fact]
    public void RealMoneyPackIsCreditedOnlyWhenTheStorePays()
    {
        Camp c = City();
        c.IAP.InitializePurchasing();
        c.Buy("cat_packs", "pack_hc_s_250");
        Assert.Equal(20, Amount(TypeOfCurrency.Hard));

        UnityEngine.Purchasing.UnityPurchasing.StoreAnswersPaidForTests = true;
        c.IAP.InitializePurchasing();
        c.Buy("cat_packs", "pack_hc_s_250");
        Assert.Equal(20 + HCPackTools.GetUpdatedPackQty(250), Amount(TypeOfCurrency.Hard));
    }

    [Fact]
    public void NoAdIsReadyAndEnergyIsBoughtWithHardCurrencyOrRefusedShort()
    {
        Camp c = City();
        Button open = c.CM.SetEnergy.transform.Find("AddEnergy").GetComponent<Button>();
        SetAmount(TypeOfCurrency.Energy, 10);
        SetAmount(TypeOfCurrency.Hard, 19);
        open.onClick.Invoke();
        AdsSystem ads = GameObject.Find("EnergyPopup").GetComponent<AdsSystem>();
        Button buy = ads.MG_HC.transform.parent.GetComponent<Button>();
        Assert.Equal("20", ads.MG_HC.text);
        Assert.False(buy.interactable);

        SetAmount(TypeOfCurrency.Hard, 20);
        open.onClick.Invoke();
        ads.Ads_Btn_MG.onClick.Invoke();
        Assert.Equal(0, CityBuilderProfileManager.playerSave.player.CurrentStepAds);
        Assert.Equal(500, Amount(TypeOfCurrency.Soft));
        Assert.True(buy.interactable);
        buy.onClick.Invoke();
        Assert.Equal(30, Amount(TypeOfCurrency.Energy));
        Assert.Equal(0, Amount(TypeOfCurrency.Hard));
        Assert.False(ads.gameObject.activeSelf);

        // Above 30 energy the price falls below zero, and nothing can be bought.
        SetAmount(TypeOfCurrency.Energy, 35);
        open.onClick.Invoke();
        Assert.False(buy.interactable);
    }

    // ---- gambling -------------------------------------------------------------------------

    /// <summary>
    /// The wheel, opened from the relic's menu.
    /// </summary>
    static void Wheel(Camp c)
    {
        Tap(c, On(c.CM.relic_reception));
        Action(c, ContextualAction.TypeOfAction.PlayGambling);
        Assert.True(c.CM.Gambling.gameObject.activeInHierarchy);
    }

    [Fact]
    public void GamblingWheelSpinPaidInHardCurrencyCreditsItsPrize()
    {
        Camp c = City();
        CityBuilderProfileManager.playerSave.player.gambleProgress.tutoDone = true;
        CityBuilderProfileManager.playerSave.player.gambleProgress.alreadyPlayed = true;
        SetAmount(TypeOfCurrency.Hard, 100);
        Wheel(c);
        Assert.Equal("20", c.CM.Gambling.textPrice.text);

        c.CM.Gambling.lever.onClick.Invoke();

        // 20 paid; a prize in hard currency is 5 at most.
        Assert.InRange(Amount(TypeOfCurrency.Hard), 80, 85);
        Assert.True(Amount(TypeOfCurrency.Soft) > 500 || Amount(TypeOfCurrency.Smiley) > 0 || Amount(TypeOfCurrency.Hard) > 80
            || CityBuilderProfileManager.CurrentInventory.InventoryItem.Exists(x => x.FromGambling));
        Assert.Equal(2, CityBuilderProfileManager.playerSave.player.gambleProgress.degressiveStep);
        Assert.Equal("15", c.CM.Gambling.textPrice.text);
        // The spin hides the hard currency until its result has been shown on the wheel and in the winner panel.
        Assert.False(c.CBPM.tutoManager.HC.activeSelf);
        Assert.True(Engine.RunUntil(() => c.CM.Gambling.winnerPanel.activeSelf, 10));
        Assert.True(c.CBPM.tutoManager.HC.activeSelf);

        Press(c.CM.Gambling.gameObject, "btn_quit");
        Assert.False(c.CM.Gambling.gameObject.activeSelf);
    }

    [Fact]
    public void ANewPlayersFirstWheelIsItsTutorialSpunWithTheFreeTicketItGives()
    {
        Camp c = City();
        Wheel(c);
        // The screen reaches its state: the tutorial's one step, the lever, is shown and done.
        Engine.Frame();
        Assert.True(CityBuilderProfileManager.playerSave.player.gambleProgress.tutoDone);
        Assert.Equal("0", c.CM.Gambling.textPrice.text);

        c.CM.Gambling.lever.onClick.Invoke();
        Assert.Equal(0, Amount(TypeOfCurrency.FreeTicket));
        Assert.InRange(Amount(TypeOfCurrency.Hard), 20, 25);
        Assert.Equal("20", c.CM.Gambling.textPrice.text);
    }

    // ---- emergency --------------------------------------------------------------------------

    [Fact]
    public void AnEmergencysMicroGameIsPlayedAndPaysSmileys()
    {
        // Below level 4, no reward-info dialogue comes up over the game.
        Camp c = City(level: 3, map: "CheckPoint1");
        Building house = c.CM.Plots[0].Buildings.Single(b => b.BuildingSettings.Name == "house_1");
        CityBuilderMicroGame game = c.CM.MicroGame;
        // What the emergency's countdown calls.
        c.CM.LaunchEmergency();
        Assert.True(house.BuildingData.Emergency);

        Assert.True(Tap(c, On(house)));
        Assert.Equal(CityBuilderManager.GamePhase.MicroGame, c.CM.CurrentGamePhase);
        c.CM.dial.btnOk.GetComponent<Button>().onClick.Invoke();
        // Each enemy tapped as it comes.
        while (game.gameObject.activeSelf)
        {
            Assert.True(Engine.RunUntil(() => game.listEnemy.Count > 0 || !game.gameObject.activeSelf, 10));
            foreach (GameObject enemy in game.listEnemy.ToList())
                enemy.GetComponent<CityBuilderMicroUnit>().myBtn.GetComponent<Button>().onClick.Invoke();
        }
        Assert.Equal(CityBuilderManager.GamePhase.Play, c.CM.CurrentGamePhase);
        Assert.False(house.BuildingData.Emergency);
        c.CM.dial.btnOk.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(3 * 5, Amount(TypeOfCurrency.Smiley));
    }

    // ---- leisure ----------------------------------------------------------------------------

    [Fact]
    public void APlaygroundsActivityIsRunByTheHeroAndPaysItsSmileys()
    {
        Camp c = City(level: 3, map: "CheckPoint1");
        // The hero's walks and the speed-ups' cancel times pass faster.
        Time.timeScale = 5;
        Building playground = Place(c, "cat_buildings", "playground", new Vector3(-6.5f, 0, 6.5f));
        Vector3 on = On(playground);
        // Built by the hero, sped up for hard currency (once its cancel time is over), then inaugurated.
        Tap(c, on);
        Action(c, ContextualAction.TypeOfAction.Hero);
        Assert.True(Engine.RunUntil(() => playground.UpgradeInProgress, 10));
        Tap(c, on);
        Action(c, ContextualAction.TypeOfAction.SpeedUp);
        Assert.True(Engine.RunUntil(() => playground.EvolutionMustBeValidated, 10));
        Tap(c, on);

        Action(c, ContextualAction.TypeOfAction.Start);
        Action(c, ContextualAction.TypeOfAction.Hero);
        Assert.True(Engine.RunUntil(() => playground.CycleInProgress, 10));
        Tap(c, on);
        Action(c, ContextualAction.TypeOfAction.SpeedUp);
        Assert.True(Engine.RunUntil(() => playground.CycleCanBeCollected, 10));
        Tap(c, on);
        Assert.Equal(10, Amount(TypeOfCurrency.Smiley));
        Assert.Equal(18, Amount(TypeOfCurrency.Hard));
    }

    // ---- buildings, heroes -------------------------------------------------------------------

    /// <summary>
    /// A building bought in the shop, dragged onto that cell and confirmed; the placement is then left.
    /// </summary>
    static Building Place(Camp c, string category, string id, Vector3 at)
    {
        c.Buy(category, id);
        c.CM.Move(Hit(at));
        c.BM.CanvasImage.transform.Find("Valid").GetComponent<Button>().onClick.Invoke();
        c.BM.CanvasImage.transform.Find("Cancel").GetComponent<Button>().onClick.Invoke();
        return c.CM.Plots[0].Buildings.Last(b => b.BuildingSettings.Name == id);
    }

    static RaycastHit Hit(Vector3 point) => CityBuilderManagerTests.HitAt(point);

    static void Press(GameObject holder, string button) => CityBuilderManagerTests.Press(holder, button);

    /// <summary>
    /// A tap on the map (the press, then the release), as the camera's handler passes it on; true
    /// when the release was taken.
    /// </summary>
    static bool Tap(Camp c, Vector3 at)
    {
        c.CM.ClickOn(Hit(at));
        return c.CM.ClickUp(Hit(at), out GameObject focus);
    }

    /// <summary>
    /// A point of that building's footprint, by its corner.
    /// </summary>
    static Vector3 On(Building b) => b.transform.position + new Vector3(-0.5f, 0, 0.5f);

    /// <summary>
    /// The shown menu's button of that action (its buttons hold the menu's actions in their order).
    /// </summary>
    static void Action(Camp c, ContextualAction.TypeOfAction action)
    {
        Button button = c.CM.Context.CallBacks[c.CM.Context.ListOfContext.IndexOf(action)].button;
        Assert.True(button.gameObject.activeInHierarchy && button.interactable);
        button.onClick.Invoke();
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
        Tap(c, on);
        Action(c, ContextualAction.TypeOfAction.Hero);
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
        Press(c.CM.TutoManager.Menu, "btn_architect");
        Tap(c, on);
        c.CM.Move(Hit(new Vector3(-12.5f, 0, 12.5f)));
        c.BM.CanvasImage.transform.Find("Valid").GetComponent<Button>().onClick.Invoke();
        Press(c.CM.Archi.gameObject, "btn_close");
        int soft = Amount(TypeOfCurrency.Soft);

        // The hero's menu, its task list, the block's cleaning; the hero walks there, works, and
        // is paid when tapped.
        Tap(c, hero.transform.position);
        Action(c, ContextualAction.TypeOfAction.Tasks);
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
        c.Buy("cat_accessories", "hat_1");
        Assert.Equal(400, Amount(TypeOfCurrency.Soft));
        Assert.Equal("hat_1", hero.myHeroSave.headSet);
        Assert.Equal("hat_1(Clone)", hero.body.GetComponent<CityBuilderRefHead>().myHead.transform.GetChild(0).name);
        Assert.True(c.CM.BuilderHerosManager.CBIH.MenuHero.activeSelf);
        Assert.Equal("heroBodyPreview", c.CM.BuilderHerosManager.CBIH.mesh3DPos.parent.Find("heroBodyPreview").name);
    }

    // ---- social ---------------------------------------------------------------------------

    /// <summary>
    /// The friends' camping, loaded from the city as its hub button does.
    /// </summary>
    static FriendsManager Friends(Camp c)
    {
        Press(c.CM.TutoManager.Menu, "btn_friends");
        Engine.Frame();
        FriendsManager fm = GameObject.Find("CityManager").GetComponent<FriendsManager>();
        Engine.Frame();
        return fm;
    }

    static XMLStructure.Social.SocialPlayer SocialPlayer(int id) => FriendsProfileManager.SocialProfile.players.Find(x => x.playerId == id);

    [Fact]
    public void VisitingTheRivalAndANeighbourLoadsTheirCampingAndEachGiftIsCollectedOnce()
    {
        Camp c = City();
        FriendsProfileManager.socialProfile = null;
        FriendsManager fm = Friends(c);
        Assert.Equal("Francky", fm.FHM.RivalUI.FriendsName.text);
        // The first visit's dialogue about the rival, closed by its OK button.
        Assert.Equal("dial_tuto_rival", fm.dial.texte.text);
        Assert.True(Scenes.Press("ok"));
        Assert.False(fm.dial.dialGo.activeInHierarchy);
        List<string> thrown = new List<string>();
        Application.LogCallback record = (m, st, t) => { if (t == LogType.Exception) thrown.Add(m); };
        Application.logMessageReceived += record;

        fm.FHM.RivalUI.FriendsButton.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => fm.CurrentGamePhase == CityBuilderManager.GamePhase.Social, 5));
        Assert.Contains(fm.Plots[0].Buildings, b => b.name == "relic_reception");
        // Its townspeople walk out of its buildings, one every half second.
        Assert.True(Engine.RunUntil(() => fm.Plots[0].transform.Find("Character").childCount == 3, 3));
        Application.logMessageReceived -= record;
        Assert.Empty(thrown);
        Assert.Equal(3, fm.Gift.Count);
        GiftBehaviour gift = fm.Gift[0].GetComponent<GiftBehaviour>();
        gift.OnMouseUpAsButton();
        gift.OnMouseUpAsButton();
        Assert.Equal(5, FriendsProfileManager.SocialProfile.socialXP);
        Assert.Equal(1, SocialPlayer(-1).giftCollected);
        Assert.Equal("1/3", fm.GiftText.text);
        foreach (GameObject g in fm.Gift.ToList())
            g.GetComponent<GiftBehaviour>().OnMouseUpAsButton();
        Assert.Equal(3, SocialPlayer(-1).giftCollected);
        Assert.Equal(15, FriendsProfileManager.SocialProfile.socialXP);

        fm.FHM.Neighbour1.FriendsButton.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => fm.CurrentGamePhase == CityBuilderManager.GamePhase.Social, 5));
        Assert.Contains(fm.Plots[0].Buildings, b => b.name == "house_1");
        Assert.Equal(3, fm.Gift.Count);
        // Back at the rival's, whose gifts are all collected.
        fm.FHM.RivalUI.FriendsButton.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => fm.CurrentGamePhase == CityBuilderManager.GamePhase.Social, 5));
        Assert.Equal("3/3", fm.GiftText.text);
        Assert.All(fm.Gift, g => Assert.True(g == null));

        // Home, to the camping.
        Press(GameObject.Find("CityBuilder"), "btn_home");
        Assert.True(Engine.RunUntil(() => GameObject.Find("CityManager")?.GetComponent<CityBuilderManager>() is CityBuilderManager m && !(m is FriendsManager) && m.CurrentGamePhase == CityBuilderManager.GamePhase.Play, 30));
    }

    // ---- reward import --------------------------------------------------------------------

    internal static List<string> Sql(string sql)
    {
        List<string> rows = new List<string>();
        using MySqlConnection connection = new MySqlConnection(new MySqlConnectionStringBuilder
        {
            Server = Environment.GetEnvironmentVariable("CAMPING_DB_HOST") ?? "127.0.0.1", Database = "camping paradis",
            UserID = Environment.GetEnvironmentVariable("CAMPING_DB_USER"), Password = Environment.GetEnvironmentVariable("CAMPING_DB_PASSWORD"),
        }.ConnectionString);
        connection.Open();
        MySqlCommand command = new MySqlCommand(sql, connection);
        command.Parameters.AddWithValue("@device", SystemInfo.deviceUniqueIdentifier);
        using MySqlDataReader reader = command.ExecuteReader();
        while (reader.Read()) rows.Add(reader.GetValue(0).ToString());
        return rows;
    }

    /// <summary>
    /// The game server, on the database, where the import's client connects (port 7080), and its
    /// master: programs of their own, so the camping stays offline and neither is its NetManager.
    /// Then the options' import button, which wakes the client; the returned pump hands the
    /// transport's next event to its side (the camping's own connection to the master, made at its
    /// start, is none of theirs).
    /// </summary>
    static Func<bool> Import(out ImportRewardManager import)
    {
        Pumped.Server server = new GameObject("Server", typeof(Pumped.Server)).GetComponent<Pumped.Server>();
        Pumped.Master master = new GameObject("MasterServer", typeof(Pumped.Master)).GetComponent<Pumped.Master>();
        ProfileManager.offline = true;
        typeof(NetManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        master.StartServer();
        server.StartClient();
        import = GameObject.Find("ImportReward").GetComponent<ImportRewardManager>();
        import.importButton.onClick.Invoke();
        Assert.False(import.importButton.interactable);
        ImportRewardClient client = import.importClient;
        client.enabled = false;
        int clientHost = (int)typeof(NetworkLowAPI).GetField("m_GenericHostId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
        return () =>
        {
            byte[] buffer = new byte[1 << 16];
            NetworkEventType e = NetworkTransport.Receive(out int host, out int connection, out int channel, buffer, buffer.Length, out _, out _);
            NetworkLowAPI to = host == clientHost ? client : server.Owns(host) ? server : master.Owns(host) ? master : null;
            if (e != NetworkEventType.Nothing && to)
                to.Receive(connection, channel, host, buffer,
                    e == NetworkEventType.ConnectEvent ? MsgType.Connect : e == NetworkEventType.DisconnectEvent ? MsgType.Disconnect : (short)-1);
            return true;
        };
    }

    [Fact]
    public void ImportedRewardArrivesFromTheGameServerIsCreditedOnceAndResetThere()
    {
        // A player the game server doesn't know gets a new profile there, with nothing to import.
        Sql("DELETE FROM Player WHERE Hardware_Id = @device");
        Camp c = City();
        Func<bool> pumped = Import(out ImportRewardManager import);
        Assert.True(Engine.RunUntil(() => pumped() && !import.importClient, 10));
        Assert.True(c.CM.dial.dialGo.activeSelf);
        Assert.Equal(CityBuilderDial.AfterDial.close, c.CM.dial.actionAfterDial);
        Assert.Equal(500, Amount(TypeOfCurrency.Soft));

        // Back in another session, with the balance left on the game server by an earlier version.
        Sql("UPDATE PlayerCurrency JOIN Player ON Player.Id = Player_Id JOIN Currency ON Currency.Id = Currency_Id " +
            "SET Value = CASE Currency.Name WHEN 'Soft' THEN 500 WHEN 'Hard' THEN 20 WHEN 'Smiley' THEN 7 ELSE 9 END WHERE Hardware_Id = @device");
        c = City();
        pumped = Import(out import);
        ImportRewardClient client = import.importClient;
        Assert.True(Engine.RunUntil(() => pumped() && c.CM.dial.actionAfterDial == CityBuilderDial.AfterDial.functionCall, 10));
        c.CM.dial.btnOk.GetComponent<Button>().onClick.Invoke();
        Assert.True(import.Pinata.activeSelf);
        import.Pinata.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(new[] { 1000, 40, 9, 7 }, new[] { TypeOfCurrency.Soft, TypeOfCurrency.Hard, TypeOfCurrency.Energy, TypeOfCurrency.Smiley }.Select(Amount));
        Assert.True(Engine.RunUntil(() => pumped() && !client, 10));
        Assert.Equal(new[] { "0", "0", "0", "0" }, Sql("SELECT Value FROM PlayerCurrency JOIN Player ON Player.Id = Player_Id WHERE Hardware_Id = @device"));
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
        Assert.Single(c.CM.CBC.lCalendarDay, d => d.CollectBtn.interactable);
        Assert.True(c.CM.CBC.lCalendarDay[0].CollectBtn.interactable);
        Assert.False(c.CM.CBC.lCalendarDay[1].CollectBtn.interactable);
        c.CM.CBC.lCalendarDay[0].CollectBtn.onClick.Invoke();
        Assert.Equal(550, Amount(TypeOfCurrency.Soft));
        Assert.True(Combo.status);
        Assert.False(c.CM.CBC.lCalendarDay[0].CollectBtn.interactable);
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

        // The camping's part is today's quest in the list: tapped, its tasks done, then collected.
        CityBuilderMissionInterface quests = c.CM.GetComponent<CityBuilderMissionInterface>();
        Assert.True(Engine.RunUntil(() => quests.listButtonQuest.Count > 0, 3));
        Engine.Frame();
        CityBuilderButtonQuest daily = quests.listButtonQuest[0].GetComponent<CityBuilderButtonQuest>();
        daily.transform.Find("button").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("mission_daily_start", quests.dialogue.texte.text);
        quests.dialogue.btnOk.GetComponent<Button>().onClick.Invoke();
        for (int i = 0; i < quest.GetDailyCityMission().goals[0].count; i++)
            c.CM.GetComponent<CityBuilderMissionManager>().FinshTask("task_04");
        Assert.True(quest.IsDailyCityMissionDone());
        daily.transform.Find("button").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("mission_daily_end", quests.dialogue.texte.text);
        quests.dialogue.collectBtn.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(500 + 8 * 8, Amount(TypeOfCurrency.Soft));
        Assert.Contains("mission_daily_1", CityBuilderProfileManager.PlayerSave.player.MissionComplete);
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
        SetLabel label = c.Roll.dealText;
        label.SetLabelNameWithSuffix("neighbor_2", " !");
        label.ForceRefresh();
        Assert.Equal("Voisin 2 !", label.GetComponent<Text>().text);

        AudioClip gold = new AudioClip { name = "collect_gold" };
        CityBuilderManager.AudioInput.ListOfSound.Add(gold);
        c.CM.CreditCurrencyCB(TypeOfCurrency.Soft, 10, true);
        Assert.Same(gold, CityBuilderManager.AudioInput.ASource.clip);

        // The sound's toggle, as the options button shows it, follows the kept preference.
        PlayerPrefs.SetInt("SFX", 0);
        Assert.True(Scenes.Press("options"));
        CityVolumeManager volume = c.CM.Options.transform.Find("SFX").GetComponent<CityVolumeManager>();
        Toggle toggle = volume.GetComponent<Toggle>();
        Assert.True(c.CM.Options.activeSelf);
        Assert.True(CityBuilderManager.AudioSFX.ASource.mute);
        Assert.False(toggle.isOn);
        toggle.isOn = true;
        volume.ClickSound();
        volume.ChangePlayerPrefsPublic();
        Assert.False(CityBuilderManager.AudioInput.ASource.mute);
        Assert.Equal(1, PlayerPrefs.GetInt("SFX"));
        // The options' close button hides them.
        Assert.True(Scenes.Press("closeoptions"));
        Assert.False(c.CM.Options.activeSelf);
    }

    [Fact]
    public void ADuePopupShowsOnceThenTheRateUsPrompt()
    {
        // Below level 4 the first popup not yet shown uses up the chance, hidden.
        Camp c = City(level: 3);
        Engine.RunUntil(() => false, 0.3f);
        Transform popups = GameObject.Find("Popups").transform;
        Assert.False(popups.Find("RewardInfo").gameObject.activeSelf);
        Assert.False(popups.Find("RateUs").gameObject.activeSelf);

        c = City(level: 8);
        popups = GameObject.Find("Popups").transform;
        Assert.True(Engine.RunUntil(() => popups.Find("RewardInfo").gameObject.activeSelf, 1));
        // Its dialogue shows its text once it starts.
        Assert.True(Engine.RunUntil(() => c.CM.dial.texte.text.StartsWith("Bravo !"), 1));
        Assert.True(c.CM.dial.dialGo.activeSelf);
        Assert.False(popups.Find("RateUs").gameObject.activeSelf);

        // Next time the reward popup is spent and the rate-us one is due.
        City(level: 8);
        popups = GameObject.Find("Popups").transform;
        Assert.True(Engine.RunUntil(() => popups.Find("RateUs").gameObject.activeSelf, 1));
        Assert.False(popups.Find("RewardInfo").gameObject.activeSelf);
        popups.Find("RateUs/later").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(9, PlayerPrefs.GetInt("RATEUS"));
    }

    [Fact]
    public void ABugReportMailsTheSaveWhichReadsBack()
    {
        City();
        List<string> log = new List<string>();
        Application.LogCallback record = (m, st, t) => log.Add(m);
        Application.logMessageReceived += record;
        EmailManager.ActivateBugReportButtonOnLoad();
        Button report = GameObject.Find("CanvasLoading").transform.Find("BugReport").GetComponent<Button>();
        Assert.True(report.gameObject.activeSelf);
        report.onClick.Invoke();
        Application.logMessageReceived -= record;

        string mail = log.Single(m => m.StartsWith("OpenURL mailto:"));
        string file = Path.GetTempFileName();
        File.WriteAllText(file, Uri.UnescapeDataString(mail.Substring(mail.IndexOf("&body=") + 6)).Split("-----------")[3].Trim());
        SetAmount(TypeOfCurrency.Soft, 1);
        DataImportation.ImportDataFromReportFile(file);
        File.Delete(file);
        Assert.Equal(500, Amount(TypeOfCurrency.Soft));
    }

    // ---- the rules ------------------------------------------------------------------------

    [Fact]
    public void ShopRefusesWhatThePlayerCannotPayAndSaysSo()
    {
        Camp c = City();
        SetAmount(TypeOfCurrency.Soft, 100);
        c.Buy("cat_buildings", "sanitary");
        Assert.Equal(string.Empty, c.BM.BuildingToBuild);
        Assert.Equal(CityBuilderManager.GamePhase.Shop, c.CM.CurrentGamePhase);
        Assert.True(c.CBPM.buyMoreCurrencyPopup.activeSelf);

        c.CBPM.buyMoreCurrencyPopup.SetActive(false);
        SetAmount(TypeOfCurrency.Hard, 10);
        c.Buy("cat_buildings", "swimming_pool");
        Assert.False(c.Shop.hcConfirmPopup.activeSelf);
        Assert.True(c.CBPM.buyMoreCurrencyPopup.activeSelf);

        Assert.False(c.CM.DebitCurrencyCB(TypeOfCurrency.Hard, 11));
        Assert.Equal(10, Amount(TypeOfCurrency.Hard));
        Assert.Equal("warning_no_currency", c.CBPM.WarningText.text);
    }

    [Fact]
    public void AFreeTicketPaysASmallSpinInsteadOfHardCurrencyAndRestartsTheRelicsCycle()
    {
        Camp c = City();
        CityBuilderProfileManager.playerSave.player.gambleProgress.tutoDone = true;
        CityBuilderProfileManager.playerSave.player.gambleProgress.alreadyPlayed = true;
        SetAmount(TypeOfCurrency.Hard, 100);
        SetAmount(TypeOfCurrency.FreeTicket, 1);
        Wheel(c);
        Assert.Equal("0", c.CM.Gambling.textPrice.text);

        c.CM.Gambling.lever.onClick.Invoke();
        Assert.Equal(0, Amount(TypeOfCurrency.FreeTicket));
        Assert.InRange(Amount(TypeOfCurrency.Hard), 100, 105);
        // The ticket leaves the step as it was: the next spin costs the first step's price.
        Assert.Equal(1, CityBuilderProfileManager.playerSave.player.gambleProgress.degressiveStep);
        Assert.Equal(CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle, c.CM.relic_reception.BuildingData.Cycle.type);
        Assert.Equal("20", c.CM.Gambling.textPrice.text);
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

        // The fifth day, a random gift, is bought back too: its gift is drawn then.
        CityBuilderProfileManager.timers.DisconnectionDate = DateTime.UtcNow.AddDays(-3);
        c.CM.CheckDailyCombo();
        Assert.True(c.CM.CBC.lCalendarDay[4].MissObject.activeSelf);
        c.CM.CBC.lCalendarDay[4].CollectWithCurrency();
        Assert.Equal(4, Combo.consecutiveDays);

        CityBuilderProfileManager.timers.DisconnectionDate = DateTime.UtcNow;
        c.CM.CheckDailyCombo();
        Assert.False(c.CM.CBC.gameObject.activeSelf);
    }

    // ---- the camping ------------------------------------------------------------------------

    static int Amount(TypeOfCurrency id) => ProfileManager.GetCurrencyAmount(id) ?? -1;

    static void SetAmount(TypeOfCurrency id, int amount)
    {
        LocalCurrency c = ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == id);
        if (c == null) ProfileManager.currentCurrencies.listOfCurrency.Add(new LocalCurrency(id, amount));
        else c.Amount = amount;
    }

    class Camp
    {
        public CityBuilderManager CM;
        public ShopManagerV2 Shop => CM.ClassicShop;
        public CityBuilderProfileManager CBPM => Shop.CBPM;
        public BuildingManager BM => Shop.BM;
        public IAPManager IAP => Shop.InAppPurchasesManager;
        public DailyRoll Roll => Shop.dailyRoll;

        public ShopItemV2 Tile(string category, string id) => CityBuilderManagerTests.Tile(CM, category, id);

        /// <summary>
        /// That item's tile pressed (a tap presses only an enabled one).
        /// </summary>
        public void Buy(string category, string id)
        {
            Button tile = Tile(category, id).itemButton;
            Assert.True(tile.interactable);
            tile.onClick.Invoke();
        }

        /// <summary>
        /// The hard currency's confirmation answered yes.
        /// </summary>
        public void Confirm() => Shop.hcConfirmPopup.transform.Find("btnYes").GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>
    /// The camping that `host client offline` opens, for a player past the tutorial at that level
    /// with the new game's currencies, as its offline save holds them (with the map of that tutorial
    /// checkpoint, when given); data runs once the "city" scene is joined, before its save is processed.
    /// </summary>
    static Camp City(int level = 5, Action<Camp> data = null, string map = null)
    {
        Engine.Quit();
        foreach (string save in Directory.GetFiles(Application.persistentDataPath, "*.xml"))
            File.Delete(save);
        if (map != null)
        {
            XMLManager.SaveXml(Application.persistentDataPath, "CityBuilderGrid", XMLManager.OpenXml<CityBuilderGrid>("City Builder/XML/" + map + "/CityBuilderGrid_1"));
            XMLManager.SaveXml(Application.persistentDataPath, "PlotBuilding0", XMLManager.OpenXml<CityBuilderBuildingInGrid.PlotBuilding>("City Builder/XML/" + map + "/PlotBuilding0_1"));
        }
        XMLManager.SaveXml(Application.persistentDataPath, "Currencies", new Currencies { listOfCurrency = { new LocalCurrency(TypeOfCurrency.Soft, 500), new LocalCurrency(TypeOfCurrency.Hard, 20), new LocalCurrency(TypeOfCurrency.Energy, 0), new LocalCurrency(TypeOfCurrency.Smiley, 0) } });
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
        return c;
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static XMLStructure;
using static XMLStructure.Currencies;

/// <summary>
/// The mini games, offline, entered from the program's camping through their buildings. Physics is a
/// stand-in, so the tests play its part: they move the runner and the balls and call the collision
/// and trigger callbacks the engine would, with the collider a prefab would carry.
/// </summary>
public class MiniGameTests
{
    // The camping that `host client offline` opens, for a player at that level past the camping's and the golf's
    // tutorials, with that much energy and no currency, its mini-game buildings' energy collected a moment ago (their
    // cycles run from now), the one named struck by a storm while the player was away; its energy cap comes from those
    // buildings.
    static CityBuilderManager Camping(int energy, int level = 6, string struck = null)
    {
        Engine.Quit();
        foreach (string save in Directory.GetFiles(Application.persistentDataPath, "*.xml"))
            File.Delete(save);
        ProfileManager.currentPowerUpProfile = null;
        RunnerProfileManager.currentRunnerProfile = null;
        MiniGolfProfileManager.currentMiniGolfProfile = null;
        Currencies c = new Currencies();
        c.listOfCurrency.Add(new LocalCurrency(TypeOfCurrency.Soft, 0));
        c.listOfCurrency.Add(new LocalCurrency(TypeOfCurrency.Hard, 0));
        c.listOfCurrency.Add(new LocalCurrency(TypeOfCurrency.Energy, energy));
        XMLManager.SaveXml(Application.persistentDataPath, "Currencies", c);
        XMLManager.SaveXml(Application.persistentDataPath, "CityBuilderSavePlayer", new CityBuilderPlayerSave { player = new CityBuilderPlayerSave.Player { levelCamping = level, currentStepTuto = 100, heros = new List<HeroSave>() } });
        XMLManager.SaveXml(Application.persistentDataPath, "RunnerProfile", new RunnerProfile());
        XMLManager.SaveXml(Application.persistentDataPath, "MiniGolfProfile", new MiniGolfProfile { MiniGolfRecord = new List<MiniGolfProfile.TrackRecord>(),
            MiniGolfTutorialStep = MiniGolfTutorialManager.TutorialStep.Ended });
        XMLStructure.CityBuilderBuildingInGrid.PlotBuilding plot = XMLManager.OpenXml<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding>("City Builder/XML/BaseMap/PlotBuilding0");
        foreach (var b in plot.ListBuilding.Where(b => b.ID != "relic_reception"))
        {
            b.Cycle.Date = System.DateTime.UtcNow;
            if (b.ID == struck)
                b.CurrentDisaster = DisasterFX.TypeOfDisaster.Storm;
        }
        XMLManager.SaveXml(Application.persistentDataPath, "PlotBuilding0", plot);
        OfflineCamping.Start();
        return OfflineCamping.InCamping();
    }

    // The mini game's scene, entered through its building's menu in the camping; from another mini game, its menu's
    // way back to the camping first.
    static void Load(string scene)
    {
        if (!GameObject.Find("CityManager"))
            Press(Find<MiniGameLoader>("Loader").ObjectToHide[0], "Back");
        CityBuilderManager cm = OfflineCamping.InCamping();
        MiniGameManager building = cm.Plots[0].Buildings.OfType<MiniGameManager>().Single(b => b.BuildingSettings.Name == scene.Replace(" ", "").ToLower());
        building.ClickUp();
        Action(cm, ContextualAction.TypeOfAction.PlayMiniGame);
        // Its wait screen shows a tip while the scene loads.
        Assert.StartsWith("Astuce :", cm.wS.Hint.text);
        Engine.Frame();
        Engine.Frame();
    }

    // The way back from an end screen: the camping again, as its save now holds it.
    static CityBuilderManager Home(GameObject screen, string path)
    {
        Press(screen, path);
        return OfflineCamping.InCamping();
    }

    static int Amount(TypeOfCurrency id) => ProfileManager.GetCurrencyAmount(id).Value;

    static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    // An engine callback, private as Unity lets it be (OnTriggerEnter, OnCollisionEnter).
    static void Callback(MonoBehaviour b, string name, object arg)
    {
        b.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(b, new[] { arg });
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
            Engine.Frame();
    }

    #region Runner

    static (PlayerManager pm, PlayerCollision pc, LoadRunner loader) Runner()
    {
        PlayerManager pm = GameObject.Find("Loader").GetComponent<LoadRunner>().pm;
        return (pm, pm.GetComponent<PlayerCollision>(), pm.loader);
    }

    static Button Track(int world, int n) => Find<RunnerProfileManager>("RunnerProfileManager").TrackSelectionParent[world - 1].transform.Find("tracks/" + n).GetComponent<Button>();

    // A button pressed as its typed word presses it: once it is shown and enabled.
    static void Press(Button b)
    {
        Assert.True(Engine.RunUntil(() => b.gameObject.activeInHierarchy && b.interactable, 1), b.name);
        b.onClick.Invoke();
        Engine.Frame();
    }

    static void Press(GameObject screen, string path) => Press(screen.transform.Find(path).GetComponent<Button>());

    // The shown building menu's button of that action.
    static void Action(CityBuilderManager cm, ContextualAction.TypeOfAction action) => Press(cm.Context.CallBacks[cm.Context.ListOfContext.IndexOf(action)].button);

    static GameObject Level(PlayerManager pm, string name)
    {
        foreach (Transform t in pm.mylevel.GetComponentsInChildren<Transform>(true))
            if (t.name == name)
                return t.gameObject;
        return null;
    }

    // The trigger of a level's piece, as its prefab carries it.
    static Collider Trigger(PlayerManager pm, string name) => Level(pm, name).GetComponent<Collider>();

    // The run from its start screen to the finish line, picking up the first coins of the level.
    static void Run(PlayerManager pm, PlayerCollision pc, int coins)
    {
        (pm.tutoStartScreen.activeSelf ? pm.tutoStartScreen : pm.powerupMenu).transform.Find("Go").GetComponent<Button>().onClick.Invoke();
        Frames(2);
        List<Transform> all = new List<Transform>();
        foreach (Transform t in pm.mylevel.GetComponentsInChildren<Transform>())
            if (t.name.StartsWith("coin_"))
                all.Add(t);
        for (int i = 0; i < coins; i++)
        {
            pm.transform.position = new Vector3(all[i].position.x, 2.5f, 0);
            Callback(pc, "OnTriggerEnter", all[i].GetComponent<Collider>());
        }
        pm.transform.position = new Vector3(pm.endPosition + 1, 2.5f, 0);
        Frames(2);
        pm.GetComponent<RunnerManager>().animator.gameObject.SendMessage("End");
        Frames(2);
        Time.timeScale = 10;
        Engine.RunUntil(() => false, 0.5f);
        Time.timeScale = 1;
    }

    [Fact]
    public void RunnerTrackPaysEnergyAndAWinKeepsTheRecordAndPaysItsTiers()
    {
        Camping(energy: 10);
        Load("Runner");
        var (pm, pc, loader) = Runner();
        Track(1, 1).onClick.Invoke();
        Assert.Equal(6, Amount(TypeOfCurrency.Energy));
        Assert.Equal("level_01", loader.scenes.transform.GetChild(0).name);
        Assert.Equal(3, loader.sections.Length);

        Run(pm, pc, 3);
        Assert.True(loader.screenEnd.activeSelf);
        Assert.Equal(20, Amount(TypeOfCurrency.Soft));
        RunnerProfile.TrackRecord record = RunnerProfileManager.currentRunnerProfile.RunnerRecord.Find(x => x.Course == "0" && x.Index == "0");
        Assert.Equal(3, record.BestScore);
        Assert.Equal(new[] { true, true, true, true, false, false }, record.Rewards.ConvertAll(r => r.validate));
        Assert.True(Track(1, 2).interactable);

        // Back in the camping, with the reward, the energy spent and the cap of its mini-game buildings.
        CityBuilderManager cm = Home(loader.screenEnd, "Home");
        Assert.Equal(20, Amount(TypeOfCurrency.Soft));
        Assert.Equal(6, Amount(TypeOfCurrency.Energy));
        Assert.Equal(30, cm.MaxEnergy);
    }

    [Fact]
    public void RunnerTiersArePaidOnceAndRetryAndNextCostEnergy()
    {
        Camping(energy: 10);
        Load("Runner");
        var (pm, pc, loader) = Runner();
        RunnerManager rm = pm.GetComponent<RunnerManager>();
        Track(1, 1).onClick.Invoke();
        Run(pm, pc, 3);
        Assert.Equal(20, Amount(TypeOfCurrency.Soft));

        // The same score again pays nothing; a better one pays only the tiers it adds (10 + 20).
        Press(loader.screenEnd, "retry/Retry");
        Assert.Equal(5, Amount(TypeOfCurrency.Energy));
        Run(pm, pc, 3);
        Assert.Equal(20, Amount(TypeOfCurrency.Soft));
        Press(loader.screenEnd, "retry/Retry");
        Run(pm, pc, 5);
        Assert.Equal(50, Amount(TypeOfCurrency.Soft));
        Assert.Equal(5, RunnerProfileManager.GetBestShot(0, 0));

        // The dash is locked on the first track and open from the second, which costs 2 to reach.
        rm.DashManager(RunnerManager.STATEDASH.DASH);
        Assert.False(rm.Ondash());
        Press(loader.screenEnd, "buttons/Next/Button");
        Assert.Equal(2, Amount(TypeOfCurrency.Energy));
        Assert.Equal("level_02", pm.mylevel.name);
        Run(pm, pc, 0);
        rm.DashManager(RunnerManager.STATEDASH.DASH);
        Assert.True(rm.Ondash());
    }

    [Fact]
    public void RunnerHeartTakesOneHitTheNextKillsAndRestartCostsEnergy()
    {
        Camping(energy: 10);
        Load("Runner");
        var (pm, pc, loader) = Runner();
        Track(1, 1).onClick.Invoke();
        Press(pm.tutoStartScreen, "Go");

        GameObject heart = Level(pm, "life_0");
        Callback(pc, "OnTriggerEnter", heart.GetComponent<Collider>());
        Assert.Equal(1, pm.life);
        Collider spike = Trigger(pm, "pique_0");
        Callback(pc, "OnTriggerEnter", spike);
        Assert.Equal(0, pm.life);
        Assert.True(pc.invulnerable);
        Engine.RunUntil(() => !pc.invulnerable, 3);
        Assert.False(heart);
        Callback(pc, "OnTriggerEnter", spike);
        Assert.True(pm.dieMenu.activeSelf);
        Assert.Equal("- 1", pm.priceRestartInDead.text);

        Press(pm.dieMenu, "Restart");
        Assert.Equal(5, Amount(TypeOfCurrency.Energy));
        Assert.False(pm.dieMenu.activeSelf);
        Assert.Equal(0, pm.life);
    }

    [Fact]
    public void RunnerPowerUpsSpendTheirCountAndWork()
    {
        Camping(energy: 10);
        Load("Runner");
        var (pm, pc, loader) = Runner();
        Track(2, 1).onClick.Invoke();
        Frames(2);
        Press(pm.powerupMenu, "heart");
        Assert.Equal(3, pm.life);
        Assert.Equal(2, ProfileManager.GetPowerUpNbAvailable("heart"));
        pm.transform.position = new Vector3(5, 2.5f, 0);
        Press(pm.powerupMenu, "attraction");
        Press(pm.powerupMenu, "Go");
        Vector3 coin = Level(pm, "coin_0").transform.position;
        Frames(3);
        Assert.True(Vector3.Distance(Level(pm, "coin_0").transform.position, pm.transform.position) < Vector3.Distance(coin, pm.transform.position));

        Callback(pc, "OnTriggerEnter", Trigger(pm, "pique_0"));
        Assert.Equal(2, pm.life);
        Assert.False(pm.dieMenu.activeSelf);
    }

    [Fact]
    public void RunnerDailyQuestPaysAtTheFinishFailsOnDeathAndIsRefusedShortOfEnergy()
    {
        Camping(energy: 10);
        Load("Runner");
        var (pm, pc, loader) = Runner();
        RunnerDailyManager rdm = pm.RDM;
        GameObject menu = GameObject.Find("Menu");
        Press(menu, "DailyButton");
        Assert.True(rdm.QuestScreen.activeSelf);
        Press(rdm.QuestScreen, "Play");
        Assert.Equal(6, Amount(TypeOfCurrency.Energy));
        Press(pm.tutoStartScreen, "Go");
        pm.transform.position = new Vector3(pm.endPosition + 1, 2.5f, 0);
        Frames(3);
        // Its win screen shows the quest and its reward; its Home goes back to the camping, the reward kept.
        Assert.True(rdm.WinDQ.activeInHierarchy);
        Assert.Equal(rdm.currentDailyQuestPopup.text, rdm.ObjWinDQ.text);
        Assert.Equal("20", rdm.ValWinDQ.text);
        Assert.False(loader.screenEnd.activeSelf);
        Assert.True(RunnerProfileManager.currentRunnerProfile.RunnerDailyStatus.status);
        Home(rdm.WinDQ, "Home");
        Assert.Equal(20, Amount(TypeOfCurrency.Soft));
        Load("Runner");
        Press(GameObject.Find("Menu"), "DailyButton");
        Assert.True(Runner().pm.RDM.QuestDoneScreen.activeSelf);

        Camping(energy: 10);
        Load("Runner");
        (pm, pc, loader) = Runner();
        Press(GameObject.Find("Menu"), "DailyButton");
        Press(pm.RDM.QuestScreen, "Play");
        Press(pm.tutoStartScreen, "Go");
        Callback(pc, "OnTriggerEnter", Trigger(pm, "pique_0"));
        Frames(2);
        Assert.False(pm.RDM.WinDQ.activeSelf);
        Assert.Equal(0, Amount(TypeOfCurrency.Soft));
        RunnerProfile.DailyStatus status = RunnerProfileManager.currentRunnerProfile.RunnerDailyStatus;
        Assert.Equal(1, status.lastDay);
        Assert.False(status.status);

        // Short of the quest's energy, its play is refused.
        Camping(energy: 3);
        Load("Runner");
        (pm, pc, loader) = Runner();
        Press(GameObject.Find("Menu"), "DailyButton");
        Press(pm.RDM.QuestScreen, "Play");
        Assert.Equal(3, Amount(TypeOfCurrency.Energy));
        Assert.Equal(0, loader.scenes.transform.childCount);
    }

    [Fact]
    public void WorldRewardsOpenAtThreeSixAndNineFullTracks()
    {
        Camping(energy: 10);
        for (int i = 0; i < 7; i++)
            CityBuilderProfileManager.runnerProfile.RunnerRecord.Add(new RunnerProfile.TrackRecord { Course = "0", Index = i.ToString(), BestScore = 5,
                Rewards = new List<RunnerProfile.Reward> { new RunnerProfile.Reward { validate = true }, new RunnerProfile.Reward { validate = i < 6 } } });
        Load("Runner");
        Press(GameObject.Find("Menu"), "World_1/Button");
        RewardMiniGameManager rewards = Find<RewardMiniGameManager>("Rewards");
        Assert.False(rewards.lock1.activeSelf);
        Assert.False(rewards.lock2.activeSelf);
        Assert.True(rewards.lock3.activeSelf);
    }

    #endregion

    #region Petanque

    static RaycastHit Hit(Transform t, Vector3 point)
    {
        object hit = new RaycastHit();
        typeof(RaycastHit).GetProperty("point").SetValue(hit, point);
        typeof(RaycastHit).GetProperty("transform").SetValue(hit, t);
        return (RaycastHit)hit;
    }

    static Collision Hits(Collider other)
    {
        Collision c = new Collision();
        typeof(Collision).GetProperty("collider").SetValue(c, other);
        return c;
    }

    // The match as the player who chose the opponent finds it: the tutorial is done.
    static PetanqueManager Petanque(string opponent)
    {
        PetanqueTutorialDone();
        return Match(opponent);
    }

    static void PetanqueTutorialDone()
    {
        PetanqueProfileManager.currentPetanqueProfile = new PetanqueProfile { PetanqueTutorialStep = PetanqueTutorialManager.TutorialStep.Ended,
            Items = new PetanqueProfile.lItem { pItem = new List<PetanqueProfile.PetanqueItem>() } };
        foreach (string item in new[] { "Ball_02", "Ball_11", "Theme_01", "Ball_05" })
            PetanqueProfileManager.currentPetanqueProfile.Items.pItem.Add(new PetanqueProfile.PetanqueItem { Id = item, Purchased = item != "Ball_05" });
        XMLManager.SaveXml(Application.persistentDataPath, "PetanqueProfile", PetanqueProfileManager.currentPetanqueProfile);
    }

    static PetanqueManager Match(string opponent)
    {
        Load("Petanque");
        GameObject menu = GameObject.Find("Menu");
        Press(menu, opponent + "/Button");
        Press(menu, "BallSelection/Play");
        return Find<PetanqueManager>("GameManager");
    }

    // One throw by the player whose turn it is, as the touch handler passes it on: the throw
    // button, the aim held ahead of the ball, the release (the computer chooses its shot and throws
    // by itself); then the ball lands where physics puts it, or goes out over the edge when landing
    // is null.
    static void Throw(PetanqueManager pm, Vector3? landing)
    {
        bool computer = pm.Players[pm.CurrentPlayerID] is PetanqueIAManager ia && ia.isIA;
        Assert.True(Engine.RunUntil(() =>
        {
            if (pm.Interlude.gameObject.activeSelf)
                pm.Interlude.gameObject.SendMessage("End");
            return pm.CurrentGamePhase == (computer ? PetanqueManager.GamePhase.OnMovePhase : PetanqueManager.GamePhase.BallSelection);
        }, 5));
        PetanqueBallPhysic ball = pm.Players[pm.CurrentPlayerID].GetCurrentBall();
        if (!computer)
        {
            Press(pm.transform.parent.gameObject, "UI/Throw");
            RaycastHit aim = Hit(pm.transform.parent.Find("Floor"), ball.transform.position + new Vector3(0, 0, 3));
            pm.HoldWithBall(aim);
            Engine.RunUntil(() => false, 0.03f);
            pm.HoldWithBall(aim);
            pm.ClickUp(aim);
        }
        Assert.Equal(PetanqueManager.GamePhase.OnMovePhase, pm.CurrentGamePhase);
        ball.transform.position = landing ?? new Vector3(9, 0.5f, 20);
        if (landing == null)
            Callback(ball, "OnCollisionEnter", Hits(pm.transform.parent.Find("edge_right").GetComponent<Collider>()));
        Assert.True(Engine.RunUntil(() => pm.CurrentGamePhase != PetanqueManager.GamePhase.OnMovePhase, 3));
    }

    // A round: the starter throws the jack 20 ahead, then each ball lands at the next distance
    // from it given for its player (null: out).
    static void Round(PetanqueManager pm, float?[] player1, float?[] player2)
    {
        Queue<float?>[] left = { new Queue<float?>(player1), new Queue<float?>(player2) };
        Throw(pm, new Vector3(0, 0.5f, 20));
        while (left[0].Count + left[1].Count > 0)
        {
            float? d = left[pm.CurrentPlayerID].Dequeue();
            Throw(pm, d == null ? (Vector3?)null : new Vector3(d.Value, 0.5f, 20));
        }
    }

    [Fact]
    public void PetanqueMatchScoresBallsCloserThanEveryOpponentBallAndEndsAtSix()
    {
        Camping(energy: 10);
        PetanqueManager pm = Petanque("Versus");
        Assert.Equal(10, Amount(TypeOfCurrency.Energy));
        Time.timeScale = 10;

        // Every ball closer than all three of the other side's scores; a ball out is beaten.
        Round(pm, new float?[] { 1, 2, 3 }, new float?[] { 4, 5, null });
        Assert.Equal("Score : 3 - 0", pm.ScoreText.text);
        Round(pm, new float?[] { 5, 2, 6 }, new float?[] { 1, 3, 4 });
        Assert.Equal("Score : 3 - 1", pm.ScoreText.text);
        Assert.False(pm.EndScreen.activeSelf);
        Round(pm, new float?[] { 1, 2, 3 }, new float?[] { 4, 5, 6 });
        Assert.Equal("Score : 6 - 1", pm.ScoreText.text);
        Assert.True(pm.EndScreen.activeSelf);
        Assert.True(pm.Players[0].Win);
        Assert.Equal(0, Amount(TypeOfCurrency.Soft));
    }

    [Fact]
    public void PetanqueMatchAgainstTheDaysTargetCostsItsEnergyAndItsWinnerIsPaidAndCountedBackInTheCamping()
    {
        // From camping level 8 the day's target is one of the computers that cost 1, 2 or 4 energy, marked in the menu.
        Camping(energy: 10, level: 8);
        int target = CityBuilderDailyQuest.Instance.GetMinigolfDailyStatus().petanqueTarget;
        int cost = 1 << (target - 1);
        PetanqueManager pm = Petanque("IA_" + target);
        Transform menu = Find<MiniGameLoader>("Loader").ObjectToHide[0].transform;
        GameObject marker = menu.Find("IA_" + target + "/Button/Target").gameObject;
        Assert.True(marker.activeSelf);
        Assert.Single(Enumerable.Range(0, 4).Where(i => menu.Find("IA_" + i + "/Button/Target").gameObject.activeSelf));
        Assert.Equal(10 - cost, Amount(TypeOfCurrency.Energy));
        PetanqueIAManager ia = (PetanqueIAManager)pm.Players[1];
        Time.timeScale = 10;

        // The computer throws the jack when it starts, then aims at it along its ray (a roll when the
        // ray meets the jack first); the player's balls are closer each round.
        Round(pm, new float?[] { 1, 2, 3 }, new float?[] { 4, 5, 6 });
        Assert.Equal("Score : 3 - 0", pm.ScoreText.text);
        Assert.Equal(0, ia.GetAngleID());
        Round(pm, new float?[] { 1, 2, 3 }, new float?[] { 4, 5, 6 });
        Assert.True(pm.EndScreen.activeSelf);
        Assert.True(pm.Players[0].Win);

        // The win pays its reward, at camping level 8 8 * 8 / 2 for the first computer and twice as much for each
        // next; the beaten target's marker is hidden, the camping's daily task counted, the match ends with its camera.
        Assert.Equal(32 * cost, Amount(TypeOfCurrency.Soft));
        Assert.Equal((32 * cost).ToString(), ia.RewardContestMode.transform.Find("value").GetComponent<Text>().text);
        Assert.False(marker.activeSelf);
        Assert.True(CityBuilderDailyQuest.Instance.GetMinigolfDailyStatus().petanqueSuccess);
        Assert.False(pm.OrthoCam.activeSelf);
        Home(pm.EndScreen, "bot_holder/Home");
        Assert.Equal(32 * cost, Amount(TypeOfCurrency.Soft));
        Assert.Equal(10 - cost, Amount(TypeOfCurrency.Energy));
    }

    [Fact]
    public void PetanqueBallIsBoughtWithItsPriceOnlyAndThenChosen()
    {
        Camping(energy: 10);
        PetanqueProfileManager.currentPetanqueProfile = null;
        Load("Petanque");
        GameObject menu = GameObject.Find("Menu");
        Press(menu, "Versus/Button");
        Press(menu, "BallSelection/BallPack_05");
        Press(menu, "BallSelection/PopUp/Label/Buy");
        Assert.False(PetanqueProfileManager.ItemPurchased("Ball_05"));
        Assert.False(menu.transform.Find("BallSelection/PopUp").gameObject.activeSelf);

        ProfileManager.CreditCurrency(TypeOfCurrency.Hard, 25);
        Press(menu, "BallSelection/BallPack_05");
        Press(menu, "BallSelection/PopUp/Label/Buy");
        Assert.True(PetanqueProfileManager.ItemPurchased("Ball_05"));
        Assert.Equal(15, Amount(TypeOfCurrency.Hard));
        Assert.Equal("ball_05", menu.transform.Find("BallSelection").GetComponent<PetanqueMenuBallSelection>().PlayersBehaviour[0].BallMaterial.name);
    }

    [Fact]
    public void PetanqueTutorialRunsFromTheJackToTheFirstBallsAndUnlocksTheContests()
    {
        // The tutorial's part for the first player needs the first player to start.
        Camping(energy: 10);
        PetanqueManager pm = Match("Versus");
        while (pm.CurrentPlayerID != 0)
        {
            Camping(energy: 10);
            pm = Match("Versus");
        }
        GameObject menu = Find<MiniGameLoader>("Loader").ObjectToHide[0];
        Assert.False(menu.transform.Find("IA_1/Button").GetComponent<Button>().interactable);
        Assert.Equal(PetanqueTutorialManager.TutorialStep.Initialisation, pm.PTM.CurrentStep);
        Throw(pm, new Vector3(0, 0.5f, 20));
        Assert.Equal(PetanqueTutorialManager.TutorialStep.SelectTypeShot, pm.PTM.CurrentStep);
        // In the tutorial a jack that touches a side edge is pushed a unit back inside.
        pm.Jack.transform.position = new Vector3(7.5f, 0.5f, 20);
        Callback(pm.Jack, "OnCollisionEnter", Hits(pm.transform.parent.Find("edge_right").GetComponent<Collider>()));
        Assert.Equal(6.5f, pm.Jack.transform.position.x);
        pm.Jack.transform.position = new Vector3(0, 0.5f, 20);
        for (int d = 1; pm.PTM.IsTutorial; d++)
        {
            Assert.True(Engine.RunUntil(() => pm.CurrentGamePhase == PetanqueManager.GamePhase.BallSelection, 3));
            Press(pm.transform.parent.gameObject, "UI/Angle1");
            Throw(pm, new Vector3(d, 0.5f, 20));
        }
        Assert.Equal(PetanqueTutorialManager.TutorialStep.Ended, PetanqueProfileManager.GetTutorialStep());
        Assert.True(menu.transform.Find("IA_1/Button").GetComponent<Button>().interactable);
    }

    #endregion

    [Fact]
    public void ADisasterOnAMiniGameBuildingIsRepairedByAHeroAndItsGameOpensAgain()
    {
        // Minutes pass in seconds.
        CityBuilderManager cm = Camping(energy: 10, struck: "runner");
        CityBuilderManager.TGodMode = true;
        CityBuilderManager.MTimer = 0.002f;
        MiniGameManager runner = cm.Plots[0].Buildings.OfType<MiniGameManager>().Single(b => b.BuildingSettings.Name == "runner");
        CityBuilderHero hero = cm.BuilderHerosManager.Heros[0];
        Button ok = cm.dial.btnOk.GetComponent<Button>();

        // Its tap tells of the storm; ok opens its menu, whose Fix calls a hero, who repairs it.
        runner.ClickUp();
        Press(ok);
        Action(cm, ContextualAction.TypeOfAction.Fix);
        Action(cm, ContextualAction.TypeOfAction.Hero);
        Assert.True(hero.myHeroSave.busy);
        Assert.True(Engine.RunUntil(() => runner.EvolutionMustBeValidated, 20));

        // The repair done, a tap tells so and ok validates it: the storm is gone, the hero free.
        runner.ClickUp();
        Press(ok);
        Assert.Equal(DisasterFX.TypeOfDisaster.None, runner.BuildingData.CurrentDisaster);
        Assert.False(hero.myHeroSave.busy);
        Load("Runner");
        Assert.NotNull(GameObject.Find("RunnerProfileManager"));
    }

    #region Mini Golf

    // A track from the selection; the loading animation then reaches its end state.
    static MiniGolfManager Golf(int track)
    {
        Load("Mini Golf");
        Find<MiniGolfProfileManager>("MiniGolfProfileManager").TrackSelectionParent[0].transform.Find("tracks/" + track).GetComponent<Button>().onClick.Invoke();
        Find<LoadMiniGolf>("Loader").AnimWhenLoad.Play("end");
        MiniGolfManager gm = Find<MiniGolfManager>("GameManager");
        Assert.True(Engine.RunUntil(() => gm.CurrentGamePhase == MiniGolfManager.GamePhase.BallSelection, 3));
        return gm;
    }

    // A shot as the touch handler passes it on: the tap on the ball's ring, the drag held behind the
    // ball, the release; the ball then stops where physics leaves it, or drops into the hole, past
    // the targets given.
    static void Shot(MiniGolfManager gm, Vector3? stop, params GameObject[] targets)
    {
        Assert.True(Engine.RunUntil(() => gm.CurrentGamePhase == MiniGolfManager.GamePhase.BallSelection, 2));
        gm.mGBS.BallSelection.transform.Find("Button").GetComponent<Button>().onClick.Invoke();
        RaycastHit drag = Hit(gm.loader.Track.transform, gm.Ball.transform.position - new Vector3(0, 0, 3));
        gm.HoldWithBall(drag);
        Assert.True(gm.ClickUp(drag));
        foreach (GameObject target in targets)
            Callback(target.GetComponent<TargetBehaviour>(), "OnTriggerEnter", gm.Ball.GetComponent<Collider>());
        if (stop == null)
            Callback(gm.loader.transform.Find("End").GetComponent<MiniGolfDetectEnd>(), "OnTriggerEnter", gm.Ball.GetComponent<Collider>());
        else
            gm.Ball.transform.position = stop.Value;
        Time.timeScale = 10;
        Assert.True(Engine.RunUntil(() => gm.CurrentGamePhase != MiniGolfManager.GamePhase.OnMovePhase, 2));
        Time.timeScale = 1;
    }

    static void Holed(MiniGolfManager gm, int shots)
    {
        for (int i = 1; i < shots; i++)
            Shot(gm, gm.Ball.transform.position + new Vector3(0, 0, 1));
        Shot(gm, null);
    }

    [Fact]
    public void MiniGolfTrackIsHoledCountedAndPaidByItsStarRows()
    {
        Camping(energy: 10);
        MiniGolfManager gm = Golf(1);
        Assert.Equal(6, Amount(TypeOfCurrency.Energy));
        Assert.Equal("track_01", gm.loader.Track.name);
        Holed(gm, 3);
        Assert.True(gm.WinCanvas.activeSelf);
        Assert.Equal(3u, gm.nbShot);
        MiniGolfProfile.TrackRecord record = MiniGolfProfileManager.currentMiniGolfProfile.MiniGolfRecord[0];
        Assert.Equal(3, record.BestNbShots);
        Assert.Equal(new[] { false, true, true, true, true, true }, record.Rewards.ConvertAll(r => r.validate));
        Assert.Equal(150, Amount(TypeOfCurrency.Soft));
        Assert.True(Track(gm, 2).interactable);

        // The same count again pays nothing; two shots pay the one row left. A retry costs 1.
        Press(gm.WinCanvas, "buttons/Retry");
        Assert.Equal(5, Amount(TypeOfCurrency.Energy));
        gm.loader.AnimWhenLoad.Play("end");
        Holed(gm, 3);
        Assert.Equal(150, Amount(TypeOfCurrency.Soft));
        Press(gm.WinCanvas, "buttons/Retry");
        gm.loader.AnimWhenLoad.Play("end");
        Holed(gm, 2);
        Assert.Equal(210, Amount(TypeOfCurrency.Soft));
        Assert.True(gm.CupFullCompletion.activeSelf);

        // The next track of the first course costs 3.
        Press(gm.WinCanvas, "buttons/Next/Button");
        Assert.Equal(1, Amount(TypeOfCurrency.Energy));
        Assert.Equal("track_02", gm.loader.Track.name);

        // Its win screen's Home goes back to the camping with what was won.
        gm.loader.AnimWhenLoad.Play("end");
        Holed(gm, 3);
        int soft = Amount(TypeOfCurrency.Soft);
        Assert.True(soft > 210);
        Home(gm.WinCanvas, "buttons/Home");
        Assert.Equal(soft, Amount(TypeOfCurrency.Soft));
        Assert.Equal(1, Amount(TypeOfCurrency.Energy));
    }

    [Fact]
    public void MiniGolfDailyQuestPaysItsTargetsHitOnTheWayToTheHoleAndIsRefusedShortOfEnergy()
    {
        // The daily quests run from camping level 8.
        Camping(energy: 10, level: 8);
        Load("Mini Golf");
        MiniGolfDailyManager daily = Find<MiniGolfDailyManager>("MiniGolfDailyManager");
        Press(GameObject.Find("Menu"), "DailyButton");
        Button play = daily.QuestScreen.transform.Find("Play").GetComponent<Button>();
        Press(play);
        Assert.Equal(7, Amount(TypeOfCurrency.Energy));
        MiniGolfManager gm = daily.mGM;
        gm.loader.AnimWhenLoad.Play("end");
        Assert.True(Engine.RunUntil(() => gm.CurrentGamePhase == MiniGolfManager.GamePhase.BallSelection, 3));
        Assert.Equal("Cibles : 1", daily.ObjShortIG.text);

        // One shot through the day's target into the hole: camping level 8, 8 * 8.
        Shot(gm, null, gm.loader.targets.ToArray());
        Frames(2);
        Assert.True(daily.WinDQ.activeInHierarchy);
        Assert.Equal(daily.currentDailyQuestPopup.text, daily.ObjWinDQ.text);
        Assert.Equal("64", daily.ValWinDQ.text);
        Assert.True(MiniGolfProfileManager.currentMiniGolfProfile.MiniGolfDailyStatus.status);
        // Its Home goes back to the camping, the reward kept; the daily button then shows the quest done.
        Home(daily.WinDQ, "Home");
        Assert.Equal(64, Amount(TypeOfCurrency.Soft));
        Load("Mini Golf");
        Press(GameObject.Find("Menu"), "DailyButton");
        Assert.True(Find<MiniGolfDailyManager>("MiniGolfDailyManager").QuestDoneScreen.activeSelf);

        Camping(energy: 2, level: 8);
        Load("Mini Golf");
        daily = Find<MiniGolfDailyManager>("MiniGolfDailyManager");
        Press(GameObject.Find("Menu"), "DailyButton");
        play = daily.QuestScreen.transform.Find("Play").GetComponent<Button>();
        Assert.False(play.interactable);
    }

    [Fact]
    public void MiniGolfShotOutOfTheAreaIsReplayedAndTheRoundIsLostAtTheShotLimit()
    {
        Camping(energy: 10);
        MiniGolfManager gm = Golf(1);
        Shot(gm, gm.Ball.transform.position + new Vector3(0, 0, 2));
        Vector3 from = gm.Ball.transform.position;
        gm.mGBS.BallSelection.transform.Find("Button").GetComponent<Button>().onClick.Invoke();
        RaycastHit drag = Hit(gm.loader.Track.transform, from - new Vector3(0, 0, 3));
        gm.HoldWithBall(drag);
        gm.ClickUp(drag);
        gm.Ball.transform.position = from + new Vector3(8, 0, 0);
        Callback(Find<OutOfArea>("OutOfArea"), "OnCollisionEnter", Hits(gm.Ball.GetComponent<Collider>()));
        Assert.Equal(from, gm.Ball.transform.position);
        Assert.Equal(MiniGolfManager.GamePhase.BallSelection, gm.CurrentGamePhase);
        Assert.Equal(2u, gm.nbShot);

        for (int i = 2; i < 7; i++)
            Shot(gm, gm.Ball.transform.position + new Vector3(0, 0, 1));
        Engine.Frame();
        Assert.True(gm.LooseCanvas.activeSelf);
        Assert.False(gm.WinCanvas.activeSelf);
        Assert.Equal("-1", gm.retryInLoose.transform.Find("Bubble/Price").GetComponent<Text>().text);
        Assert.Empty(MiniGolfProfileManager.currentMiniGolfProfile.MiniGolfRecord);
    }

    [Fact]
    public void MiniGolfPowerUpsAimMagnetAndReShotSpendTheirCount()
    {
        Camping(energy: 10);
        MiniGolfManager gm = Golf(1);
        Transform canvas = gm.loader.PowerUpCanvas.transform;
        PowerUpAim aim = Find<PowerUpAim>("aim");
        Press(canvas.gameObject, "Open");
        Press(canvas.gameObject, "Inventory/aim");
        Press(canvas.gameObject, "Open");
        Assert.True(aim.drawAim);
        Shot(gm, gm.Ball.transform.position + new Vector3(0, 0, 2));
        Assert.Equal(2, ProfileManager.GetPowerUpNbAvailable("aim"));
        Assert.False(aim.drawAim);
        Assert.Null(gm.CurrentPowerUp);

        // The re-shot takes the last shot back: the count and the ball's place.
        Vector3 from = gm.Ball.transform.position;
        Shot(gm, from + new Vector3(0, 0, 2));
        Press(canvas.gameObject, "redo");
        Assert.Equal(1u, gm.nbShot);
        Assert.Equal(from, gm.Ball.transform.position);
        Assert.Equal(2, ProfileManager.GetPowerUpNbAvailable("redo"));

        // The magnet's pull shows over the hole.
        Press(canvas.gameObject, "Open");
        Press(canvas.gameObject, "Inventory/magnet");
        Press(canvas.gameObject, "Open");
        Assert.Equal(gm.cST.EndPoint.position + new Vector3(0, gm.loader.MagnetOffset, 0), Find<PowerUpMagnet>("magnet").FeedBack.transform.position);
        Shot(gm, null);
        Assert.Equal(2, ProfileManager.GetPowerUpNbAvailable("magnet"));
        Assert.True(gm.WinCanvas.activeSelf);
    }

    [Fact]
    public void EnergyOrCurrencyShortRefusesTheTrackTheOpponentAndThePurchase()
    {
        Camping(energy: 3);
        Load("Runner");
        var (pm, pc, loader) = Runner();
        Track(1, 1).onClick.Invoke();
        Assert.Equal(0, loader.scenes.transform.childCount);
        Assert.Equal(3, Amount(TypeOfCurrency.Energy));
        Assert.Equal(Localization.Instance.GetLabel("warning_no_energy"), GameObject.Find("RunnerProfileManager/WarningText").GetComponent<Text>().text);
        EnergyBar bar = GameObject.Find("Menu/Energy").GetComponent<EnergyBar>();
        Engine.RunUntil(() => false, 0.05f);
        Assert.Equal("3", bar.Value.text);
        Assert.Equal(0.1f, bar.Scroll.size, 3);

        PetanqueTutorialDone();
        Load("Petanque");
        Assert.True(GameObject.Find("Menu/IA_2/Button").GetComponent<Button>().interactable);
        Assert.False(GameObject.Find("Menu/IA_3/Button").GetComponent<Button>().interactable);

        Load("Mini Golf");
        GameObject shop = GameObject.Find("Menu/PowerUp_magnet_3");
        Assert.Equal("100", shop.transform.Find("price").GetComponent<Text>().text);
        Press(shop, "Buy");
        Assert.Equal(3, ProfileManager.GetPowerUpNbAvailable("magnet"));
        ProfileManager.CreditCurrency(TypeOfCurrency.Soft, 120);
        Press(shop, "Buy");
        Assert.Equal(6, ProfileManager.GetPowerUpNbAvailable("magnet"));
        Assert.Equal(20, Amount(TypeOfCurrency.Soft));
    }

    static Button Track(MiniGolfManager gm, int n) => gm.refProfileManager.TrackSelectionParent[0].transform.Find("tracks/" + n).GetComponent<Button>();

    #endregion
}

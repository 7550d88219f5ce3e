using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The client's scenes: "Runner", "Mini Golf" and "Petanque". Each opens on its menu (the track,
/// course or opponent selection); a track button pays the energy and loads the game, whose objects
/// wait inactive until then. Typed words press the buttons named here (see Scenes.Client).
/// </summary>
public static partial class Scenes
{
    static void RegisterMiniGames()
    {
        SceneManager.Register("Runner", BuildRunner);
        SceneManager.Register("Petanque", BuildPetanque);
        SceneManager.Register("Mini Golf", BuildMiniGolf);
    }

    /// <summary>
    /// The runner: the track selection of two worlds (the tracks of exportTrack), the daily quest,
    /// the player, the level root, and the screens the game opens (power-ups, defeat, victory).
    /// </summary>
    public static void BuildRunner()
    {
        List<GameObject> scene = new List<GameObject>();
        GameObject cam = Off(scene, "Main Camera", null);
        cam.AddComponent<Camera>();
        RunnerHandler handler = cam.AddComponent<RunnerHandler>();
        RunnerCameraController follow = cam.AddComponent<RunnerCameraController>();

        GameObject menu = Off(scene, "Menu", null);
        RunnerProfileManager rpm = Off(scene, "RunnerProfileManager", null).AddComponent<RunnerProfileManager>();
        rpm.OfflineMode = ProfileManager.offline;
        rpm.MusicManager = Audio(rpm.transform, "Music", "music_menu_runner");
        rpm.SoundManagerPlayer = Audio(rpm.transform, "SoundPlayer", null);
        rpm.SoundManagerFX = Audio(rpm.transform, "SoundFX", null);
        rpm.NotCompleted = new Sprite { name = "cup_empty" };
        rpm.Completed = new Sprite { name = "cup_full" };
        Plain(rpm, rpm.transform);
        EnergyBar energy = Add<EnergyBar>(menu.transform, "Energy");
        energy.minigame = true;
        // The bar and its value under the holder that Hide and Show switch.
        Transform bar = Child(energy.transform, "Bar").transform;
        energy.Scroll = Add<Scrollbar>(bar, "Scroll");
        energy.Value = Add<Text>(bar, "Value");
        Plain(energy, energy.transform);

        LoadRunner loader = Off(scene, "Loader", null).AddComponent<LoadRunner>();
        loader.scenes = Off(scene, "Scenes", null);
        loader.MC = cam;
        loader.Rpf = rpm;
        loader.aM = rpm.MusicManager;
        loader.AudioName = "ingame";

        GameObject player = new GameObject("Player");
        player.SetActive(false);
        player.tag = "Player";
        player.AddComponent<Rigidbody>();
        player.AddComponent<BoxCollider>();
        PlayerManager pm = player.AddComponent<PlayerManager>();
        RunnerManager rm = player.AddComponent<RunnerManager>();
        PlayerCollision pc = player.AddComponent<PlayerCollision>();
        Child(Child(player.transform, "super_tom_04").transform, "tom_rigged_ref:skeleton");
        Child(player.transform, "target heart");
        Child(player.transform, "target Magnet");
        rm.animator = Child(player.transform, "tom").AddComponent<Animator>();
        rm.animator.gameObject.AddComponent<AnimIsEnded>();
        Plain(rm, rm.transform);
        handler.RM = rm;
        follow.target = player.transform;

        GameObject inGame = new GameObject("InGame");
        inGame.SetActive(false);
        GameObject shortObjective = Child(inGame.transform, "ShortObjective");
        loader.pm = pm;
        loader.ObjectToShow = new List<GameObject> { player, inGame };
        loader.ObjectToHide = new List<GameObject> { menu };
        pm.ingameMenu = pc.inGame = inGame;
        pm.refProfileManager = pc.refProfileManager = rpm;
        pm.loader = loader;
        pm.AManager = rpm.SoundManagerPlayer;
        pc.FXCoins = Prefab("FXCoins", go => { });
        pc.FXHit = Prefab("FXHit", go => { });
        // The level's pieces that LoadRunner loads by path, as PlayerCollision meets them: each its tag and
        // its trigger; the heart also its RunnerHeart, which follows the player's "target heart", and the
        // part under its "parts" that breaks at a hit.
        Dress(Resources.Load<GameObject>("Runner/Prefabs/coin"), go => Piece(go, "coin"));
        Dress(Resources.Load<GameObject>("Runner/Prefabs/Spikes"), go => Piece(go, "pique"));
        Dress(Resources.Load<GameObject>("Runner/Prefabs/heart"), go =>
        {
            Piece(go, "life");
            go.AddComponent<RunnerHeart>().nameTarget = "target heart";
            Child(Child(go.transform, "parts").transform, "part").AddComponent<Animator>();
        });

        RunnerTutorialManagerV2 tuto = Add<RunnerTutorialManagerV2>(inGame.transform, "Tutorial");
        tuto.PM = pm;
        Plain(tuto, tuto.transform);
        loader.tutoManager = pm.tutov2 = tuto;

        // The screens the run opens: the tutorial or power-up choice at the start, defeat, victory.
        pm.tutoStartScreen = Child(inGame.transform, "TutoStart");
        pm.tutoStartScreen.AddComponent<Animator>();
        Btn(pm.tutoStartScreen.transform, "Go", "go", pm.desactiveMenuPowerUp);
        pm.powerupMenu = Child(inGame.transform, "PowerUps");
        Btn(pm.powerupMenu.transform, "Go", "start", pm.desactiveMenuPowerUp);
        Transform powerUps = Off(scene, "PowerUps", null).transform;
        PowerUpGoldHeart heart = PowerUp<PowerUpGoldHeart>(powerUps, pm.powerupMenu.transform, "heart");
        heart.pm = pm;
        heart.gHeart = Prefab("gheart", go =>
        {
            Transform parts = Child(go.transform, "parts").transform;
            for (int i = 0; i < 3; i++)
                Child(parts, "part" + i).AddComponent<Animator>();
        });
        PowerUp<PowerUpBoxingGlove>(powerUps, pm.powerupMenu.transform, "punch").pm = pm;
        PowerUpAttraction magnet = PowerUp<PowerUpAttraction>(powerUps, pm.powerupMenu.transform, "attraction");
        magnet.pm = pm;
        magnet.magnetObj = Prefab("magnet", go => { });
        PowerUpBlackOut blackOut = PowerUp<PowerUpBlackOut>(powerUps, pm.powerupMenu.transform, "blackout");
        blackOut.pm = pm;
        blackOut.shock = Prefab("shock", go => { });
        blackOut.BackPack = Child(player.transform, "BackPack");

        loader.defeat = pm.dieMenu = new GameObject("Defeat");
        pm.dieMenu.SetActive(false);
        pm.restartInDie = Btn(pm.dieMenu.transform, "Restart", "restart", loader.RestartLevel);
        pm.priceRestartInDead = Add<Text>(pm.restartInDie.transform, "Price");

        GameObject win = new GameObject("Victory");
        win.SetActive(false);
        runnerWinScreen ws = win.AddComponent<runnerWinScreen>();
        loader.screenEnd = pc.screenEnd = win;
        ws.refProfileManager = rpm;
        ws.loader = loader;
        ws.scoreCoin = Child(win.transform, "ScoreCoin");
        ws.scoreCoin.AddComponent<RectTransform>();
        Add<Text>(ws.scoreCoin.transform, "Text");
        ws.nextCap = Child(win.transform, "NextCap");
        ws.nextCap.AddComponent<RectTransform>();
        Add<Text>(ws.nextCap.transform, "value");
        ws.currentGauge2 = new Image[6];
        ws.BestGauge2 = new Image[6];
        Transform labels = Child(Child(win.transform, "tab").transform, "rewards").transform;
        for (int i = 0; i < 6; i++)
        {
            ws.currentGauge2[i] = Add<Image>(win.transform, "gauge" + i);
            ws.BestGauge2[i] = Add<Image>(win.transform, "best" + i);
            Add<Text>(Child(labels, i.ToString()).transform, "value");
        }
        RunnerNextTrack nextTrack = Child(Child(win.transform, "buttons").transform, "Next").AddComponent<RunnerNextTrack>();
        nextTrack.PM = pm;
        nextTrack.WinScreen = win;
        nextTrack.ShowTrackSelection = new List<GameObject> { menu };
        ws.retry = Btn(Child(win.transform, "retry").transform, "Retry", "retry", loader.RestartLevel);
        Add<Text>(Child(ws.retry.transform.parent, "bubble_next").transform, "Text");
        ws.next = Btn(nextTrack.transform, "Button", "next", nextTrack.Click);
        Add<Text>(Child(ws.next.transform.parent, "bubble_retry").transform, "Text");
        Plain(ws, ws.transform);
        Back(scene, menu.transform, win.transform);

        // The track selection: per world, its button and its tracks' buttons, named by number; the
        // world's button shows its rewards.
        RewardMiniGameManager rewards = Add<RewardMiniGameManager>(menu.transform, "Rewards");
        rewards.myProfile = rpm.gameObject;
        Plain(rewards, rewards.transform);
        for (int w = 0; w < 2; w++)
        {
            int world = w;
            GameObject worldButton = Child(menu.transform, "World_" + (w + 1));
            Button course = Btn(worldButton.transform, "Button", "world" + (w + 1), () => rewards.updateReward(world + 1));
            course.interactable = w == 0;
            course.gameObject.AddComponent<Image>();
            Add<Image>(course.transform, "Image");
            Child(Child(course.transform, "Text").transform, "Cup").SetActive(false);
            rpm.CourseThemeLock.Add(worldButton);
            rpm.TrackSelectionParent.Add(Child(menu.transform, "Tracks_" + (w + 1)));
            Transform tracks = Child(rpm.TrackSelectionParent[w].transform, "tracks").transform;
            for (int i = 0; i < 9; i++)
            {
                int track = w * 9 + i;
                RunnerLockEnergy lockEnergy = Add<RunnerLockEnergy>(tracks, (i + 1).ToString());
                lockEnergy.Loader = loader;
                Button b = lockEnergy.gameObject.AddComponent<Button>();
                b.interactable = i == 0;
                b.onClick.AddListener(() => lockEnergy.Click(track));
                presses["track" + (track + 1)] = b;
                Transform cup = Child(lockEnergy.transform, "cup").transform;
                Add<Image>(cup, "status");
                Add<Image>(cup, "Image");
            }
        }

        // The daily quest: its screen shows the day's track, which its button plays.
        RunnerDailyManager rdm = Off(scene, "RunnerDailyManager", null).AddComponent<RunnerDailyManager>();
        rdm.RM = pm;
        rdm.ObjShortIG = Add<Text>(shortObjective.transform, "Text");
        rdm.QuestScreen = Child(menu.transform, "QuestScreen");
        rdm.QuestDoneScreen = Child(menu.transform, "QuestDoneScreen");
        WinDQ(scene, rdm, null);
        rdm.QuestScreen.SetActive(false);
        rdm.QuestDoneScreen.SetActive(false);
        Plain(rdm, rdm.transform);
        pm.RDM = rdm;
        Btn(menu.transform, "DailyButton", "daily", rdm.LoadDQ);
        // Its play button's lock pays the day's track (world and level set by LoadDQ) and loads it, or refuses.
        Button play = presses["play"] = Add<Button>(rdm.QuestScreen.transform, "Play");
        RunnerLockEnergy daily = play.gameObject.AddComponent<RunnerLockEnergy>();
        daily.Loader = loader;
        play.onClick.AddListener(() => daily.Click(pm.world * 9 + pm.level));

        Plain(pm, pm.transform);
        Activate(scene);
    }

    /// <summary>
    /// Pétanque: the opponent choice (the computer at one of four levels, or a second player), the
    /// ball choice with its shop, then the match on a floor: two players, three balls each and the
    /// jack they share.
    /// </summary>
    public static void BuildPetanque()
    {
        List<GameObject> scene = new List<GameObject>();
        Off(scene, "Main Camera", null).AddComponent<Camera>();
        GameObject menu = Off(scene, "Menu", null);
        GameObject balls = Child(menu.transform, "BallSelection");
        balls.SetActive(false);
        GameObject game = new GameObject("Game");
        game.SetActive(false);
        // The manager wakes before its players (the computer waits for its first shot) and updates
        // after them (a last ball gone out is counted as thrown before the manager hides it).
        GameObject manager = Child(game.transform, "GameManager");
        PetanquePlayerBehaviour p1 = Add<PetanquePlayerBehaviour>(game.transform, "Player1");
        PetanqueIAManager p2 = Add<PetanqueIAManager>(game.transform, "Player2");
        PetanqueManager pm = manager.AddComponent<PetanqueManager>();

        PetanqueProfileManager ppm = Off(scene, "PetanqueProfileManager", null).AddComponent<PetanqueProfileManager>();
        ppm.OfflineMode = ProfileManager.offline;
        ppm.MusicManager = Audio(ppm.transform, "Music", "music_menu_petanque");
        ppm.SoundManager = Audio(ppm.transform, "Sound", null);
        ppm.IATweak = p2;
        Plain(ppm, ppm.transform);
        MiniGameLoader loader = Off(scene, "Loader", null).AddComponent<MiniGameLoader>();
        loader.ObjectToShow = new List<GameObject> { game };
        loader.ObjectToHide = new List<GameObject> { menu };
        loader.aM = ppm.MusicManager;
        loader.AudioName = "ingame";

        // The opponents: each computer's button shows its cost and gain; the choice opens the balls.
        // Each button sits under a holder of the opponent's name, by which the day's target is found,
        // and its seventh child marks that target.
        for (int id = 0; id < 5; id++)
        {
            int ia = id;
            GameObject opponent = Child(Child(menu.transform, id < 4 ? "IA_" + id : "Versus").transform, "Button");
            RunnerLockEnergy lockEnergy = opponent.AddComponent<RunnerLockEnergy>();
            lockEnergy.petanque = true;
            lockEnergy.costEnergy = id == 3 ? 4 : id < 3 ? id : 0;
            Button b = opponent.AddComponent<Button>();
            b.onClick.AddListener(() =>
            {
                p2.isIA = ia < 4;
                if (p2.isIA)
                    p2.SetIA(ia);
                balls.SetActive(true);
            });
            presses[opponent.transform.parent.name] = b;
            if (id > 0 && id < 4)
            {
                GameObject gain = Child(opponent.transform, "gain");
                Add<Text>(gain.transform, "price");
                Add<Image>(gain.transform, "icon_coin");
                ppm.IAGain.Add(gain);
                ppm.ButtonToDisableUntilTuto.Add(b);
            }
            At(opponent.transform, 5);
            Child(opponent.transform, "Target").SetActive(false);
        }

        // The balls: one pack per ball of the shop, bought through its label's popup.
        PetanqueMenuBallSelection pmbs = balls.AddComponent<PetanqueMenuBallSelection>();
        pmbs.PlayersBehaviour = new PetanquePlayerBehaviour[] { p1, p2 };
        pmbs.PlayersSelector = new RectTransform[] { Add<RectTransform>(balls.transform, "Selector1"), Add<RectTransform>(balls.transform, "Selector2") };
        pmbs.BallMats = new Material[11];
        for (int i = 0; i < 11; i++)
            pmbs.BallMats[i] = new Material { name = string.Format("ball_{0:00}", i + 1) };
        GameObject popUpParent = Child(balls.transform, "PopUp");
        PetanqueLabelShop popUp = Add<PetanqueLabelShop>(popUpParent.transform, "Label");
        popUp.PMBS = pmbs;
        popUp.PopUpParent = popUpParent;
        Btn(popUp.transform, "Buy", "buy", popUp.baseClick);
        Btn(popUp.transform, "Cancel", "cancel", popUp.CancelPurchase);
        popUpParent.SetActive(false);
        foreach (string ball in new[] { "02", "05", "11" })
        {
            GameObject pack = Child(balls.transform, "BallPack_" + ball);
            pack.AddComponent<RectTransform>();
            pmbs.BallPacks.Add(pack);
            PetanqueLabelShop label = pack.AddComponent<PetanqueLabelShop>();
            label.GameType = XMLStructure.TypeOfGame.Petanque;
            label.Id = "Unique_Ball_" + ball;
            label.PMBS = pmbs;
            label.PM = pm;
            label.PopUp = popUp;
            label.PopUpParent = popUpParent;
            Button b = pack.AddComponent<Button>();
            b.onClick.AddListener(label.Click);
            presses["ball" + ball] = b;
            ppm.BallSelection.Add(pack);
        }
        Btn(balls.transform, "Play", "play", () => loader.Load(0));

        // The match.
        Transform ui = Child(game.transform, "UI").transform;
        Child(game.transform, "Floor").AddComponent<BoxCollider>();
        // The terrain's edges, left, right and beyond the floor: a ball that meets one is out.
        PhysicMaterial edgeMaterial = new PhysicMaterial { name = "edge" };
        foreach (var (edge, at, size) in new[] { ("edge_left", new Vector3(-8, 0, 15), new Vector3(1, 1, 40)),
            ("edge_right", new Vector3(8, 0, 15), new Vector3(1, 1, 40)), ("edge_back", new Vector3(0, 0, 35), new Vector3(17, 1, 1)) })
        {
            BoxCollider collider = Add<BoxCollider>(game.transform, edge);
            collider.transform.position = at;
            collider.transform.localScale = size;
            collider.material = edgeMaterial;
        }
        pm.Players = new PetanquePlayerBehaviour[] { p1, p2 };
        pm.PH = Add<PetanqueHandler>(game.transform, "Handler");
        pm.PH.PM = pm;
        pm.MaxPower = 30;
        pm.PowerPerUnitOfSquareDistance = 5;
        pm.PrecisionCircle = Child(game.transform, "PrecisionCircle");
        pm.PrecisionCircle.AddComponent<Animator>();
        pm.BallWinCircle = Add<SpriteRenderer>(game.transform, "BallWinCircle");
        pm.JackArrow = Child(game.transform, "JackArrow");
        pm.JackArrow.AddComponent<BasicAnim>();
        pm.JackArrow.AddComponent<SetupAnim>().obj.img = pm.JackArrow;
        pm.Interlude = Add<Animator>(ui, "Interlude");
        pm.Interlude.gameObject.AddComponent<AnimIsEnded>();
        Add<Text>(Child(pm.Interlude.transform, "track").transform, "Text");
        Add<Text>(Add<Text>(pm.Interlude.transform, "go").transform, "anim");
        pm.Interlude.gameObject.SetActive(false);
        pm.InterludeAnim = new RuntimeAnimatorController[] { new RuntimeAnimatorController(), new RuntimeAnimatorController() };
        pm.IndicationText = Add<Text>(Child(ui, "Indication").transform, "Text");
        GameObject score = Child(ui, "Score");
        score.AddComponent<Animator>();
        pm.ScoreText = Add<Text>(score.transform, "Text");
        pm.EndScreen = Child(ui, "EndScreen");
        Transform bottom = Child(pm.EndScreen.transform, "bot_holder").transform;
        Add<Text>(Child(bottom, "bubble_retry").transform, "Text");
        Btn(bottom, "btn_retry", "retry", () => pm.ResetGame(false));
        Back(scene, menu.transform, bottom);
        pm.EndScreen.SetActive(false);
        pm.btnResetPause = Child(ui, "Reset");
        pm.btnResetPause.AddComponent<Button>();
        Add<Text>(Child(Child(pm.btnResetPause.transform, "bubble").transform, "bubble").transform, "Text");
        pm.PTM = Add<PetanqueTutorialManager>(game.transform, "Tutorial");
        pm.PTM.PM = pm;
        pm.PTM.handler = pm.PH;
        for (int i = 0; i < 8; i++)
        {
            PetanqueTutorial step = Add<PetanqueTutorial>(pm.PTM.transform, "Step" + i);
            step.PM = pm;
            step.Cartridge = Add<Text>(Child(step.transform, "Box").transform, "Text").gameObject;
            pm.PTM.currentTutorial.Add(step);
        }
        Plain(pm, pm.transform);

        MiniGolfBallSelection selection = Add<MiniGolfBallSelection>(ui, "BallSelection");
        selection.BallSelection = Child(selection.transform, "Ring");
        selection.BallSelection.AddComponent<Image>();
        GameObject trail = Child(game.transform, "Trail");
        trail.AddComponent<TrailRenderer>();
        GameObject[] angles = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            int angle = i;
            angles[i] = Btn(ui, "Angle" + i, "angle" + i, () => pm.ChangeAngle(angle)).gameObject;
            angles[i].AddComponent<Animator>();
        }
        Btn(ui, "Throw", "throw", pm.ClickBallSelection);
        pm.Jack = Ball(game.transform, "Jack", pm);
        p2.PMBS = pmbs;
        p2.RewardContestMode = Child(ui, "Reward");
        Add<Text>(p2.RewardContestMode.transform, "value");
        Add<Image>(p2.RewardContestMode.transform, "icon_coin");
        foreach (PetanquePlayerBehaviour p in pm.Players)
        {
            for (int i = 0; i < 3; i++)
                p.Balls.Add(Ball(p.transform, "Ball" + i, pm));
            p.Balls.Add((PetanqueBallPhysic)pm.Jack);
            p.MGBS = selection;
            p.BallTrail = trail;
            p.AngleAnim = angles;
            p.GradientColor = new Gradient();
            p.CoatingBall = new PhysicMaterial { name = "coating_ball" };
            p.CoatingShot = new PhysicMaterial { name = "coating_shot" };
            p.BallUI = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                p.BallUI[i] = Child(p.transform, "BallUI" + i);
                Child(p.BallUI[i].transform, "Image");
                Child(p.BallUI[i].transform, "out");
            }
            Plain(p, p.transform);
        }
        Activate(scene);
    }

    /// <summary>
    /// Mini golf: the course and track selection, the loader that builds a track of exportTrack
    /// with its hole ("End"), and the game (the manager, the ball, the camera's handler, the
    /// power-ups and the screens of a round).
    /// </summary>
    public static void BuildMiniGolf()
    {
        List<GameObject> scene = new List<GameObject>();
        GameObject cam = Off(scene, "Main Camera", null);
        cam.AddComponent<Camera>();
        MiniGolfCamera camera = cam.AddComponent<MiniGolfCamera>();
        MiniGolfHandler handler = cam.AddComponent<MiniGolfHandler>();
        camera.refHandler = handler;
        camera.PinchSpeed = 2;
        camera.CoeffSpeed = 20;
        handler.CameraHolder = camera;
        GameObject menu = Off(scene, "Menu", null);
        MiniGolfProfileManager mpm = Off(scene, "MiniGolfProfileManager", null).AddComponent<MiniGolfProfileManager>();
        mpm.OfflineMode = ProfileManager.offline;
        mpm.NotCompleted = new Sprite { name = "cup_empty" };
        mpm.Completed = new Sprite { name = "cup_full" };
        Plain(mpm, mpm.transform);
        LoadMiniGolf loader = Off(scene, "Loader", null).AddComponent<LoadMiniGolf>();
        loader.AManager = loader.aM = Audio(loader.transform, "Music", "music_menu_minigolf");
        loader.AudioName = "ingame";
        loader.ObjectToHide = new List<GameObject> { menu };
        Add<MiniGolfDetectEnd>(loader.transform, "End");
        // A press that loads a track: the round waits under its holder until the modules are dressed.
        GameObject round = new GameObject("Round");
        UnityAction Round(UnityAction click) => () =>
        {
            round.SetActive(false);
            click();
            Modules(loader);
            round.SetActive(true);
        };
        GameObject core = Child(round.transform, "Core");
        core.SetActive(false);
        loader.Core = core;
        GameObject inGame = Child(core.transform, "UI");
        loader.TabInGame = Child(inGame.transform, "Tab");
        loader.AnimWhenLoad = Add<Animator>(inGame.transform, "Loading");
        loader.BestScore = Add<Image>(inGame.transform, "BestScore");
        loader.NewBestScore = Add<Image>(inGame.transform, "NewBestScore");
        for (int k = 0; k < 6; k++)
        {
            GameObject row = Child(loader.TabInGame.transform, "row" + k);
            Add<Text>(row.transform, "text");
            Child(row.transform, "done");
            loader.RowTabInGame.Add(row);
        }

        MiniGolfManager gm = Add<MiniGolfManager>(core.transform, "GameManager");
        gm.loader = loader;
        handler.refMiniGolfManager = gm;
        gm.refProfileManager = mpm;
        gm.CurrentCameraHolder = camera;
        gm.mGH = handler;
        gm.TrackParent = loader.transform;
        gm.MaxPower = 20;
        gm.AManager = Audio(gm.transform, "Sound", null);
        gm.Ball = Child(core.transform, "Ball");
        gm.Ball.AddComponent<Rigidbody>();
        gm.Ball.AddComponent<SphereCollider>();
        gm.Ball.AddComponent<MeshRenderer>();
        BallPhysic ball = gm.Ball.AddComponent<BallPhysic>();
        ball.mGM = gm;
        ball.EndPoint = loader.transform.Find("End");
        ball.Drawer = Child(gm.Ball.transform, "Drawer");
        handler.ObjectToFollow = gm.Ball;
        gm.mGA = Add<MiniGolfArrow>(inGame.transform, "Arrow");
        gm.mGA.ArrowImage = Child(gm.mGA.transform, "ArrowImage");
        gm.mGA.ArrowImage.AddComponent<Image>().material = new Material();
        gm.mGA.grad = new Gradient();
        gm.mGBS = Add<MiniGolfBallSelection>(inGame.transform, "BallSelection");
        gm.mGBS.BallSelection = Child(gm.mGBS.transform, "Ring");
        gm.mGBS.BallSelection.AddComponent<Image>();
        Btn(gm.mGBS.BallSelection.transform, "Button", "ball", gm.ClickBallSelection);
        gm.mGTM = Add<MiniGolfTutorialManager>(core.transform, "Tutorial");
        gm.mGTM.mGM = gm;
        gm.mGTM.handler = handler;
        for (int i = 0; i < 11; i++)
        {
            MiniGolfTutorial step = i < 2 ? (MiniGolfTutorial)Add<MiniGolfTutorialCamera>(gm.mGTM.transform, "Step" + i) : Add<MiniGolfTutorial>(gm.mGTM.transform, "Step" + i);
            step.mGM = gm;
            step.index = i < (int)MiniGolfTutorialManager.TutorialStep.BallPlacementSecondPart ? 0 : 1;
            step.Cartridge = Add<Text>(Child(step.transform, "Box").transform, "Text").gameObject;
            gm.mGTM.currentTutorial.Add(step);
        }
        Add<OutOfArea>(core.transform, "OutOfArea").gameObject.AddComponent<BoxCollider>();

        // The screens of a round: pause, victory (its rows of stars), defeat.
        gm.PauseGameObject = Btn(Child(inGame.transform, "Pause").transform, "Button", "pause", gm.Pause);
        Transform pause = Child(Child(inGame.transform, "PauseMenu").transform, "Panel").transform;
        gm.resetInPauseMenu = Btn(pause, "Reset", "reset", gm.Reset).gameObject;
        Add<Text>(Child(gm.resetInPauseMenu.transform, "Bubble").transform, "Price");
        Btn(pause, "Resume", "resume", gm.Resume);
        gm.WinCanvas = Child(core.transform, "Victory");
        gm.WinCanvasBtns = Child(gm.WinCanvas.transform, "buttons").transform;
        Add<Text>(Child(gm.WinCanvasBtns, "bubble_next").transform, "Text");
        Add<Text>(Child(gm.WinCanvasBtns, "bubble_retry").transform, "Text");
        Btn(gm.WinCanvasBtns, "Retry", "retry", gm.Reset);
        Back(scene, menu.transform, gm.WinCanvasBtns);
        MiniGolfNextTrack next = Add<MiniGolfNextTrack>(gm.WinCanvasBtns, "Next");
        next.mGM = gm;
        next.WinScreen = gm.WinCanvas;
        next.ShowTrackSelection = new List<GameObject> { menu };
        Btn(next.transform, "Button", "next", Round(next.Click));
        for (int k = 0; k < 6; k++)
        {
            GameObject row = Child(gm.WinCanvas.transform, "row" + k);
            Add<Text>(row.transform, "text");
            Child(row.transform, "done");
            Child(Child(row.transform, "best").transform, "fx_rays");
            loader.RowWinScreen.Add(row);
        }
        gm.WinCanvas.SetActive(false);
        gm.LooseCanvas = Child(core.transform, "Defeat");
        gm.retryInLoose = Btn(gm.LooseCanvas.transform, "Retry", null, gm.Reset);
        Add<Text>(Child(gm.retryInLoose.transform, "Bubble").transform, "Price");
        gm.LooseCanvas.SetActive(false);

        // The power-ups: the inventory button opens the choice, a choice sets the round's power-up.
        loader.PowerUpCanvas = Child(inGame.transform, "PowerUps");
        Transform powerUps = Off(scene, "PowerUps", null).transform;
        Transform inventory = Child(loader.PowerUpCanvas.transform, "Inventory").transform;
        ButtonPowerUp open = Add<ButtonPowerUp>(loader.PowerUpCanvas.transform, "Open");
        open.refHandler = handler;
        open.mGM = gm;
        open.Current = open.gameObject.AddComponent<Button>();
        open.Current.onClick.AddListener(open.ChangeStatusPowerUpMenu);
        presses["powerups"] = open.Current;
        open.CanvasToShow = new List<GameObject> { inventory.gameObject };
        open.aManager = gm.AManager;
        inventory.gameObject.SetActive(false);
        gm.InventoryPowerUp = inventory.gameObject;
        PowerUpAim aim = PowerUp<PowerUpAim>(powerUps, inventory, "aim");
        aim.AimImage = Child(aim.transform, "AimImage");
        PowerUpMagnet magnet = PowerUp<PowerUpMagnet>(powerUps, inventory, "magnet");
        magnet.mGM = gm;
        magnet.FeedBack = Child(magnet.transform, "FeedBack");
        magnet.DeltaPull = 2;
        PowerUpReShot redo = PowerUp<PowerUpReShot>(powerUps, loader.PowerUpCanvas.transform, "redo");
        redo.mGM = gm;
        redo.PowerUpButton.onClick.RemoveAllListeners();
        redo.PowerUpButton.onClick.AddListener(redo.ButtonClick);
        foreach (PowerUpManager pu in new PowerUpManager[] { aim, magnet })
        {
            pu.AManager = gm.AManager;
            MiniGolfSetPowerUp set = pu.PowerUpButton.gameObject.AddComponent<MiniGolfSetPowerUp>();
            set.mGM = gm;
            set.pUM = pu;
            set.CanvasToShow = loader.PowerUpCanvas;
            set.PowerSelected = Add<ImageSetSprite>(inventory, "Selected" + pu.name).GetComponent<Image>();
            pu.PowerUpButton.onClick.RemoveAllListeners();
            pu.PowerUpButton.onClick.AddListener(set.SetPU);
        }
        redo.AManager = gm.AManager;

        // The daily quest, whose screen holds the lock that pays its energy.
        MiniGolfDailyManager daily = Off(scene, "MiniGolfDailyManager", null).AddComponent<MiniGolfDailyManager>();
        daily.mGM = gm;
        daily.QuestScreen = Child(menu.transform, "QuestScreen");
        daily.QuestDoneScreen = Child(menu.transform, "QuestDoneScreen");
        daily.QuestDoneScreen.SetActive(false);
        WinDQ(scene, daily, core.transform);
        // Its play button: the lock shows the day's energy cost (its second child), is refreshed
        // when the quest is shown (its OnEnable), and pays the quest's track (set by LoadDQ) and
        // loads it, to be checked from then on.
        GameObject play = Child(daily.QuestScreen.transform, "Play");
        Button playButton = play.AddComponent<Button>();
        RunnerLockEnergy playLock = play.AddComponent<RunnerLockEnergy>();
        playLock.Loader = loader;
        Child(play.transform, "Text");
        Add<Text>(Child(play.transform, "Cost").transform, "Text");
        playButton.onClick.AddListener(Round(() => playLock.Click(loader.course * LoadMiniGolf.MaxTrackPerCourse + loader.index)));
        playButton.onClick.AddListener(() => daily.checkDQ = true);
        presses["golfplay"] = playButton;
        daily.ObjShortIG = Add<Text>(Child(inGame.transform, "ShortObjective").transform, "Text");
        daily.questButton = Btn(menu.transform, "DailyButton", "golfdaily", daily.LoadDQ);
        Plain(daily, daily.transform);
        gm.mGDM = loader.mGDM = daily;
        Plain(gm, gm.transform);

        // The course and track selection: each track's button pays its energy and loads it.
        for (int c = 0; c < loader.MaxCourse; c++)
        {
            GameObject courseButton = Child(menu.transform, "Course_" + (c + 1));
            Button course = Add<Button>(courseButton.transform, "Button");
            course.interactable = c == 0;
            course.gameObject.AddComponent<Image>();
            Add<Image>(course.transform, "Image");
            Child(Child(course.transform, "Text").transform, "Cup").SetActive(false);
            mpm.CourseThemeLock.Add(courseButton);
            mpm.TrackSelectionParent.Add(Child(menu.transform, "Tracks_" + (c + 1)));
            Transform tracks = Child(mpm.TrackSelectionParent[c].transform, "tracks").transform;
            for (int i = 0; i < LoadMiniGolf.MaxTrackPerCourse; i++)
            {
                int track = c * LoadMiniGolf.MaxTrackPerCourse + i;
                RunnerLockEnergy lockEnergy = Add<RunnerLockEnergy>(tracks, (i + 1).ToString());
                lockEnergy.Loader = loader;
                Button b = lockEnergy.gameObject.AddComponent<Button>();
                b.interactable = i == 0;
                b.onClick.AddListener(Round(() => lockEnergy.Click(track)));
                presses["golf" + (track + 1)] = b;
                Transform cup = Child(lockEnergy.transform, "cup").transform;
                Add<Image>(cup, "status");
                Add<Image>(cup, "Image");
            }
        }
        // The shop: a pack of power-ups for soft currency.
        SetLabelShop shop = Add<SetLabelShop>(menu.transform, "PowerUp_magnet_3");
        shop.GameType = XMLStructure.TypeOfGame.MiniGolf;
        shop.Id = shop.name;
        Add<Text>(shop.transform, "price");
        Btn(shop.transform, "Buy", "buymagnet", shop.Click);
        Plain(loader, loader.transform);
        Activate(scene);
        // The quest screen, open while the daily manager wakes and finds its lock there, waits
        // closed for the daily button.
        daily.QuestScreen.SetActive(false);
    }

    /// <summary>
    /// The stand-in's Resources gives blank objects for the module prefabs that LoadMiniGolf loads;
    /// each loaded one is given the floor its prefab holds: the start module's "floor_start", where
    /// the ball is placed, and the others' "floor", whose renderers bound the end module.
    /// </summary>
    static void Modules(LoadMiniGolf loader)
    {
        foreach (GameObject m in loader.module)
            if (m.transform.childCount == 0)
                new GameObject(m == loader.module[0] ? "floor_start" : "floor", typeof(BoxCollider), typeof(MeshRenderer)).transform.SetParent(m.transform, false);
        // A daily quest's targets: their prefab's renderer, trigger and behaviour.
        foreach (GameObject t in loader.targets)
            if (!t.GetComponent<TargetBehaviour>())
            {
                t.AddComponent<MeshRenderer>();
                t.AddComponent<SphereCollider>();
                t.AddComponent<TargetBehaviour>();
            }
    }

    /// <summary>
    /// The way back to the camping, from the menu and from the end screen: LoadScene loads the
    /// menu that preloads the camping's assets again (the mini-game building destroyed them).
    /// </summary>
    static void Back(List<GameObject> scene, Transform menu, Transform end)
    {
        LoadScene load = Off(scene, "LoadScene", null).AddComponent<LoadScene>();
        Btn(menu, "Back", "camping", () => load.Load("fakeMenu"));
        Btn(end, "Home", "home", () => load.Load("fakeMenu"));
    }

    /// <summary>
    /// A won daily quest's screen, closed: the quest's text and reward, and its own way back to the
    /// camping.
    /// </summary>
    static void WinDQ(List<GameObject> scene, DailyManager daily, Transform parent)
    {
        daily.WinDQ = Child(parent, "WinDQ");
        daily.ObjWinDQ = Add<Text>(daily.WinDQ.transform, "Objective");
        daily.ValWinDQ = Add<Text>(daily.WinDQ.transform, "Reward");
        LoadScene load = Off(scene, "LoadScene", null).AddComponent<LoadScene>();
        Btn(daily.WinDQ.transform, "Home", "dailyhome", () => load.Load("fakeMenu"));
        daily.WinDQ.SetActive(false);
    }

    /// <summary>
    /// A runner level's piece: its tag, read by PlayerCollision, and its trigger.
    /// </summary>
    static void Piece(GameObject go, string tag)
    {
        go.tag = tag;
        go.AddComponent<BoxCollider>();
    }

    /// <summary>
    /// A pétanque ball, named Jack for the jack, with the drawer that previews its throw.
    /// </summary>
    static PetanqueBallPhysic Ball(Transform parent, string name, PetanqueManager pm)
    {
        GameObject go = Child(parent, name);
        go.tag = "CanBeHit";
        go.transform.position = new Vector3(0, 5, 0);
        go.AddComponent<Rigidbody>();
        go.AddComponent<SphereCollider>();
        go.AddComponent<MeshRenderer>();
        PetanqueBallPhysic ball = go.AddComponent<PetanqueBallPhysic>();
        ball.mGM = pm;
        ball.Drawer = Child(go.transform, "Drawer");
        ball.Drawer.AddComponent<MeshRenderer>();
        return ball;
    }

    /// <summary>
    /// A child of parent carrying a component of type T.
    /// </summary>
    static T Add<T>(Transform parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

    /// <summary>
    /// A button whose click calls click; pressed by the typed word press (none when null).
    /// </summary>
    static Button Btn(Transform parent, string name, string press, UnityAction click)
    {
        Button b = Add<Button>(parent, name);
        b.onClick.AddListener(click);
        if (press != null)
            presses[press] = b;
        return b;
    }

    /// <summary>
    /// An AudioManager on its own source, starting on a clip of that name when one is given.
    /// </summary>
    static AudioManager Audio(Transform parent, string name, string clip)
    {
        AudioManager am = Add<AudioManager>(parent, name);
        am.ASource = am.GetComponent<AudioSource>();
        if (clip != null)
            am.ASource.clip = new AudioClip { name = clip };
        return am;
    }

    /// <summary>
    /// A power-up, counted in the profile under its object's name, and its button in the menu.
    /// </summary>
    static T PowerUp<T>(Transform parent, Transform menu, string name) where T : PowerUpManager
    {
        T pu = Add<T>(parent, name);
        pu.PowerUpButton = Add<Button>(menu, name);
        pu.PowerUpButton.onClick.AddListener(pu.PlayPowerUp);
        presses[name] = pu.PowerUpButton;
        return pu;
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IXSARIA.Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Windows;

/// <summary>
/// The client's scenes: the start scene, "fakeMenu" and "city". `host client offline` builds them
/// with the profile managers' OfflineMode on, as the offline build's scenes have it. Typed lines
/// stand for the player's presses: each word presses its button while that button is shown.
/// </summary>
public static partial class Scenes
{
    /// <summary>
    /// The build the player runs: `host client offline` is the offline one.
    /// </summary>
    public static bool Offline = Environment.GetCommandLineArgs().Skip(2).Contains("offline");
    static readonly Dictionary<string, Button> presses = new Dictionary<string, Button>(StringComparer.OrdinalIgnoreCase);
    static readonly ConsoleInput typed = Typing();

    static ConsoleInput Typing()
    {
        ConsoleInput input = new ConsoleInput();
        input.OnInputText += line => Press(line);
        return input;
    }

    /// <summary>
    /// A typed word: its button pressed while it is shown and enabled. False when none was pressed.
    /// </summary>
    public static bool Press(string word)
    {
        Button b;
        if (!presses.TryGetValue(word, out b) || !b || !b.gameObject.activeInHierarchy || !b.interactable)
            return false;
        b.onClick.Invoke();
        return true;
    }

    static void RegisterClient()
    {
        // DisconnectedScreen.TryToReconnect loads the start scene by this name.
        SceneManager.Register("initialScene", BuildStart);
        SceneManager.Register("start", BuildStart);
        SceneManager.Register("fakeMenu", BuildFakeMenu);
        SceneManager.Register("city", BuildCity);
    }

    /// <summary>
    /// The licence screen, then the logo. ClientMasterServer asks the master server for a game
    /// server here and, kept across the load when online, hands its answer over in "fakeMenu".
    /// </summary>
    public static void BuildStart()
    {
        List<GameObject> scene = new List<GameObject>();
        ProfileManager pm = Off(scene, "ProfileManager", null).AddComponent<ProfileManager>();
        pm.OfflineMode = Offline;
        ClientMasterServer cms = Off(scene, "ClientMasterServer", null).AddComponent<ClientMasterServer>();
        cms.DisconnectedCanvasPrefab = Prefab("DisconnectedCanvas", DisconnectedCanvas);
        InitialSceneManager ism = Off(scene, "InitialSceneManager", null).AddComponent<InitialSceneManager>();
        ism.CLUFHolder = Off(scene, "CLUFHolder", null);
        ism.TF1Holder = Off(scene, "TF1Holder", null);
        ism.LoadingBar = Off(scene, "LoadingBar", null);
        Button accept = Off(scene, "Accept", ism.CLUFHolder.transform).AddComponent<Button>();
        accept.onClick.AddListener(ism.ValidCluf);
        presses["accept"] = accept;
        Activate(scene);
        ism.StartCoroutine(Typed());
    }

    /// <summary>
    /// The menu that preloads the assets, then loads "city".
    /// </summary>
    public static void BuildFakeMenu()
    {
        List<GameObject> scene = new List<GameObject>();
        Localization localization = Off(scene, "Localization", null).AddComponent<Localization>();
        PreloadAssets preload = Off(scene, "PreloadAssets", null).AddComponent<PreloadAssets>();
        preload.path = "City Builder/Prefabs";
        preload.ToLoad = AssetNames().Select(name => preload.path + "/" + name).ToList();
        Activate(scene);
        // The kept Localization outlives the scenes: it reads the typed lines from now on.
        if (Localization.Instance == localization)
            localization.StartCoroutine(Typed());
    }

    /// <summary>
    /// The camping: its controller and managers on "CityManager", the six plots (each with its
    /// "A*" pathfinding and its "Build", "fog" and "Character" children), the loading screen with
    /// its "play" button (Client.Load), the client and the game center under its parent.
    /// </summary>
    public static void BuildCity()
    {
        DressAssets();
        Peons();
        List<GameObject> scene = new List<GameObject>();
        foreach (string audio in new[] { "AudioInput", "AudioSFX", "AudioMusic" })
        {
            CityBuilderAudioManager am = Off(scene, audio, null).AddComponent<CityBuilderAudioManager>();
            am.ASource = am.GetComponent<AudioSource>();
        }
        Off(scene, "SavingIcon", null).AddComponent<SavingIconManager>();
        Off(scene, "AdjustManager", null).AddComponent<AdjustManager>();
        Off(scene, "DailyQuest", null).AddComponent<CityBuilderDailyQuest>();
        Off(scene, "FacebookManager", null).AddComponent<FacebookManager>();

        GameObject root = Off(scene, "CityBuilder", null);
        GameObject city = Off(scene, "CityManager", root.transform);
        CityBuilderManager cbm = city.AddComponent<CityBuilderManager>();
        CityBuilderMissionManager missions = city.AddComponent<CityBuilderMissionManager>();
        CityBuilderHerosManager heroes = city.AddComponent<CityBuilderHerosManager>();
        GameObject loading = Off(scene, "CanvasLoading", null);
        Button play = Off(scene, "Button", loading.transform).AddComponent<Button>();
        presses["play"] = play;
        cbm.loadingToFill = Off(scene, "Scrollbar", Off(scene, "LoadingBar", loading.transform).transform).AddComponent<Scrollbar>();

        CityBuilderProfileManager profile = Off(scene, "ProfileManager", root.transform).AddComponent<CityBuilderProfileManager>();
        // The mode the game runs in, as the start scene's profile manager set it.
        profile.OfflineMode = ProfileManager.offline;
        profile.TextPressToContinue = Off(scene, "TextPressToContinue", loading.transform);
        CityBuilderTutoManager tuto = Off(scene, "TutoManager", null).AddComponent<CityBuilderTutoManager>();
        // The tutorial's mask (its raycaster turned off where a step lets clicks through), under the holder shown with it.
        tuto.tutoMask = Ui(tuto.transform, "Mask/tutoMask", typeof(RectTransform), typeof(GraphicRaycaster)).GetComponent<RectTransform>();
        // The tutorial's skip button.
        Button skipTuto = Child(tuto.transform, "btn_skip").AddComponent<Button>();
        skipTuto.onClick.AddListener(tuto.SkipTutorial);
        presses["skiptuto"] = skipTuto;
        CityBuilderMissionInterface missionInterface = city.AddComponent<CityBuilderMissionInterface>();
        missionInterface.PrefabMission = Prefab("Mission", go =>
        {
            Ui(go.transform, "button/image/icon", typeof(Image));
            Ui(go.transform, "daily");
            CityBuilderButtonQuest quest = go.AddComponent<CityBuilderButtonQuest>();
            quest.clock = Ui(go.transform, "button/image/clock", typeof(Image), typeof(Animator)).GetComponent<Image>();
            // Its button, a tap on the quest.
            Ui(go.transform, "button").AddComponent<Button>().onClick.AddListener(quest.BehaviorOnClicked);
        });
        Emergency emergency = Off(scene, "Emergency", null).AddComponent<Emergency>();
        emergency.Timers = emergency.gameObject.AddComponent<CityBuilderTimer>();
        CityBuilderDial dial = Off(scene, "Dial", null).AddComponent<CityBuilderDial>();
        // The panel, its OK button and star popup, its mask (closed), and the texts whose holders the
        // dialogue shows and hides.
        Dialogue(dial, "dialGo");
        dial.Mask = Child(dial.transform, "Mask");
        dial.Mask.SetActive(false);
        // The panel is the dialogue's button: a press goes on to what follows the line.
        dial.dialGo.GetComponent<Button>().onClick.AddListener(dial.NextAction);
        presses["next"] = dial.dialGo.GetComponent<Button>();
        dial.priceReward = Ui(dial.transform, "reward/price/text", typeof(Text)).GetComponent<Text>();
        dial.objectifCounter = Ui(dial.transform, "counter/text", typeof(Text)).GetComponent<Text>();
        // Its collect button (NextAction); a mission's go-to button and skip button (its label, then
        // its closed hard-currency confirmation); the gambling tutorial's quest panel.
        dial.collectBtn = Ui(dial.dialGo.transform, "collectBtn", typeof(Button));
        dial.goToButton = Ui(dial.dialGo.transform, "goToButton", typeof(Button));
        dial.skipMissionButton = Ui(dial.dialGo.transform, "skipMissionButton", typeof(Button));
        Ui(dial.skipMissionButton.transform, "Text", typeof(SetLabel));
        dial.skipMissionConfirmPopup = Child(dial.transform, "skipMissionConfirmPopup");
        dial.skipMissionConfirmPopup.SetActive(false);
        Plain(dial.skipMissionConfirmPopup.AddComponent<SetTextAndIcon>(), dial.skipMissionConfirmPopup.transform);
        Button confirmSkip = Ui(dial.skipMissionConfirmPopup.transform, "btnYes", typeof(Button)).GetComponent<Button>();
        dial.questGo = Ui(dial.transform, "questGo", typeof(Button));
        dial.collectBtn.GetComponent<Button>().onClick.AddListener(dial.NextAction);
        dial.skipMissionButton.GetComponent<Button>().onClick.AddListener(dial.ConfirmSkipMission);
        confirmSkip.onClick.AddListener(dial.skipMission);
        confirmSkip.onClick.AddListener(() => dial.skipMissionConfirmPopup.SetActive(false));
        presses["collect"] = dial.collectBtn.GetComponent<Button>();
        presses["skip"] = dial.skipMissionButton.GetComponent<Button>();
        presses["confirm"] = confirmSkip;
        // The star popup is the quest list's star popup too; the HUD's stars.
        missionInterface.popupStar = dial.missionEtoile.gameObject;
        missionInterface.starsInterface = Off(scene, "Stars", null).AddComponent<CityBuilderStarsInterface>();
        missionInterface.starsInterface.stars = Enumerable.Range(0, 5).Select(i => Ui(missionInterface.starsInterface.transform, "star" + i, typeof(Image))).ToList();
        // The level-up popup, its level and medal, its two unlocks (each picture in its frame, in
        // the holder it shows or hides), and its button, which opens the level's dialogue; the
        // dialogue closes the popup with itself. Closed until a level is reached.
        GameObject levelUpGo = Child(root.transform, "PopupLvlUp");
        levelUpGo.SetActive(false);
        CityBuilderPopupLvlUp levelUp = levelUpGo.AddComponent<CityBuilderPopupLvlUp>();
        levelUp.UILevel = Ui(levelUp.transform, "level", typeof(Text)).GetComponent<Text>();
        levelUp.picMedal = Ui(levelUp.transform, "medal", typeof(Image)).GetComponent<Image>();
        levelUp.picElement1 = Ui(levelUp.transform, "unlock1/frame/pic", typeof(Image)).GetComponent<Image>();
        levelUp.picElement2 = Ui(levelUp.transform, "unlock2/frame/pic", typeof(Image)).GetComponent<Image>();
        // Its button goes on to the level's dialogue, whose lines follow, or closes it.
        (presses["levelok"] = Ui(levelUp.transform, "btn_ok", typeof(Button)).GetComponent<Button>()).onClick.AddListener(dial.NextAction);
        levelUp.dial = dial;
        Plain(levelUp, levelUp.transform);
        dial.levelupGo = levelUp.gameObject;
        profile.popupLevelUp = levelUp;
        CityBuilderCalendar calendar = Off(scene, "Calendar", null).AddComponent<CityBuilderCalendar>();
        ContextualAction context = Off(scene, "Context", null).AddComponent<ContextualAction>();
        // The buildings' and heroes' menu: its title, its help button and its five action buttons.
        context.Label = Child(context.transform, "Title").AddComponent<MiniGolfSetLabel>();
        context.sLD = Child(context.transform, "ShopLoadData").AddComponent<ShopLoadData>();
        // Its panel of a building's next level, found by name: the preview, the build time, the
        // cycle's cost and time, the two gains (each a text with its icon) and the cooldown.
        foreach (string path in new[] { "previewHolder/Text", "BuildHelpView/content/Text", "MaxHelpView/content/Text" })
            Ui(context.sLD.transform, path, typeof(Text));
        foreach (string path in new[] { "previewHolder", "CycleHelpView/costContent/cost", "CycleHelpView/costContent/time", "CycleHelpView/gainContent/gain01", "CycleHelpView/gainContent/gain02" })
            Ui(Ui(context.sLD.transform, path, typeof(Text)).transform, "Image", typeof(Image));
        context.sLD.BuildHelpView = context.sLD.transform.Find("BuildHelpView").gameObject;
        context.sLD.CycleHelpView = context.sLD.transform.Find("CycleHelpView").gameObject;
        context.sLD.MaxHelpView = context.sLD.transform.Find("MaxHelpView").gameObject;
        Plain(context.sLD, context.sLD.transform);
        Ui(context.transform, "holder/title/btn_help/on");
        Ui(context.transform, "holder/title/btn_help/off");
        // The timer's fill, under the holder that the menu shows and hides with it.
        context.cooldownImg = Ui(context.transform, "holder/cooldown/fill", typeof(Image)).GetComponent<Image>();
        Plain(context, context.transform);
        for (int i = 0; i < 5; i++)
        {
            ContextualAction.CA_CallBacks cb = new ContextualAction.CA_CallBacks();
            Plain(cb, Child(context.transform, "Action" + i).transform);
            Child(cb.button.transform, "Image").AddComponent<Image>();
            Child(cb.button.transform, "Action").AddComponent<Text>();
            cb.price.AddComponent<Text>();
            context.CallBacks.Add(cb);
            // Each button tells the menu its place: the centre, then right and left of it, then further
            // out; hidden until the menu is filled for the object tapped.
            cb.button.gameObject.SetActive(false);
            int idx = new[] { 0, 1, -1, 2, -2 }[i];
            cb.button.onClick.AddListener(() => context.OnClick(idx));
            presses["action" + i] = cb.button;
        }
        // Each shop, the live one and the architect's, builds its pools, then hides itself.
        GameObject shopPanel = Off(scene, "Shop", null);
        shopPanel.AddComponent<RectTransform>();
        ShopManagerV2 shop = shopPanel.AddComponent<ShopManagerV2>();
        GameObject content = Off(scene, "Content", shopPanel.transform);
        content.AddComponent<RectTransform>().sizeDelta = new Vector2(1000, 1000);
        shop.contentHolder = content.AddComponent<GridLayoutGroup>().transform;
        shop.discountCountDown = Off(scene, "DiscountCounter", shopPanel.transform).AddComponent<DiscountCounter>();
        // Its population icon (blank), which a leisure's menu and staff bubble show.
        shop.Pop = Resources.Load<Sprite>("pop");
        shop.dailyRoll = Off(scene, "DailyRoll", shopPanel.transform).AddComponent<DailyRoll>();
        shop.dailyRoll.dealText = Off(scene, "DealText", shop.dailyRoll.transform).AddComponent<SetLabel>();
        GameObject archiPanel = Off(scene, "Architect", null);
        archiPanel.AddComponent<RectTransform>();
        ShopManager archi = archiPanel.AddComponent<ShopManager>();
        // The inventory: its category, filter and item lists, the items' list scrolled and fitted.
        archi.IsArchitect = true;
        archi.CategoryHolder = Ui(archiPanel.transform, "CategoryHolder", typeof(RectTransform)).GetComponent<RectTransform>();
        archi.FilterHolder = Ui(archiPanel.transform, "FilterHolder", typeof(RectTransform)).GetComponent<RectTransform>();
        archi.ItemHolder = Ui(archiPanel.transform, "ItemHolder", typeof(RectTransform), typeof(ContentSizeFitter)).GetComponent<RectTransform>();
        archiPanel.AddComponent<ScrollRect>();
        // Closed until shown: the hard currency's confirmation (its title and icon, its yes button), the missing currency's popup.
        shop.hcConfirmPopup = Child(shopPanel.transform, "hcConfirmPopup");
        shop.hcConfirmPopup.SetActive(false);
        Plain(shop.hcConfirmPopup.AddComponent<SetTextAndIcon>(), shop.hcConfirmPopup.transform);
        Ui(shop.hcConfirmPopup.transform, "btnYes", typeof(Button)).GetComponent<Button>().onClick.AddListener(() => shop.FinishTransaction(true));
        profile.buyMoreCurrencyPopup = Child(profile.transform, "buyMoreCurrencyPopup");
        profile.buyMoreCurrencyPopup.SetActive(false);
        BuildingManager buildings = Off(scene, "BuildManager", null).AddComponent<BuildingManager>();
        // The placement preview holds its mesh under its first child, over its ground footprint.
        Plain(buildings, buildings.transform);
        Ui(buildings.Preview.transform, "0/mesh");
        buildings.PreviewGround.gameObject.AddComponent<Image>();
        // Hidden until a placement shows them.
        buildings.Preview3D.SetActive(false);
        buildings.CanvasImage.SetActive(false);
        buildings.StockObject.SetActive(false);
        // Shown with the preview, its confirm: the plot under the preview takes the building bought or
        // taken from the inventory, or the one picked up in the architect's mode from its plot; its
        // cancel: that plot drops the placement and the camping leaves it. Shown while one is picked
        // up, its store button sends it back to the inventory.
        Button valid = Ui(buildings.CanvasImage.transform, "Valid", typeof(Button)).GetComponent<Button>();
        valid.onClick.AddListener(() =>
        {
            PlotManager to = buildings.Preview.transform.parent.GetComponent<PlotManager>(), from = cbm.Plots.Find(p => p.CurrentBuildingToMove != null);
            if (from != null)
                to.MoveBuild(from);
            else
                to.Build();
        });
        presses["valid"] = valid;
        Button cancel = Ui(buildings.CanvasImage.transform, "Cancel", typeof(Button)).GetComponent<Button>();
        cancel.onClick.AddListener(() => buildings.Preview.transform.parent?.GetComponent<PlotManager>()?.Cancel());
        cancel.onClick.AddListener(cbm.CancelPlacement);
        presses["cancel"] = cancel;
        Button store = Ui(buildings.StockObject.transform, "btn", typeof(Button)).GetComponent<Button>();
        store.onClick.AddListener(() => cbm.Plots.Find(p => p.CurrentBuildingToMove != null)?.StockObject());
        presses["store"] = store;

        profile.tutoManager = tuto;
        profile.CBMI = missionInterface;
        profile.EmergencyBehaviour = emergency;
        tuto.CM = missionInterface.cm = emergency.CBManager = dial.CM = calendar.CBM = context.CM = shop.CBM = archi.CBM = buildings.CBM = heroes.CBM = cbm;
        tuto.dial = missionInterface.dialogue = cbm.dial = dial;
        shop.CBPM = shop.dailyRoll.CBPM = archi.CBPM = heroes.profiler = missions.profile = profile;
        shop.BM = buildings;
        missions.missionInterface = missionInterface;
        heroes.Context = cbm.Context = context;
        cbm.AM = city.AddComponent<AchievementManager>();
        cbm.ClassicShop = shop;
        cbm.Archi = archi;
        cbm.BuilderHerosManager = heroes;
        cbm.CBC = calendar;
        cbm.TutoManager = tuto;
        cbm.SetEnergy = Off(scene, "Energy", null).AddComponent<SetCurrencyScrollBar>();
        cbm.SetEnergy.CBM = cbm;
        cbm.SetEnergy.typeCurrency = XMLStructure.Currencies.TypeOfCurrency.Energy;
        cbm.SetXp = Off(scene, "XP", null).AddComponent<SetExpLabel>();
        // Each bar under the holder that the hero menu hides and shows.
        cbm.SetEnergy.Scroll = Ui(cbm.SetEnergy.transform, "bar/Scroll", typeof(Scrollbar)).GetComponent<Scrollbar>();
        cbm.SetXp.myScrollbar = Ui(cbm.SetXp.transform, "bar/Scroll", typeof(Scrollbar)).GetComponent<Scrollbar>();
        // The population's counter: its text three levels below the HUD element that the tutorial reveals.
        tuto.Pop = Off(scene, "Pop", null);
        cbm.PopText = Ui(tuto.Pop.transform, "holder/counter/Text", typeof(Text)).GetComponent<Text>();
        // The wait screen shown while a mini game's or the friends' scene loads: one closed screen
        // per scene, and the hint whose holder it opens.
        cbm.wS = Off(scene, "WaitScreen", null).AddComponent<WaitScreen>();
        cbm.wS.Screens = new[] { "Runner", "Mini Golf", "Petanque", "friends" }.Select(name => { GameObject go = Child(cbm.wS.transform, name); go.SetActive(false); return go; }).ToList();
        cbm.wS.Hint = Ui(cbm.wS.transform, "Tip/Hint", typeof(Text)).GetComponent<Text>();
        // Its hints' labels: loading_tip_1 to loading_tip_3, one drawn below MaxTips.
        cbm.wS.BaseLabel = "loading_tip";
        cbm.wS.MaxTips = 4;
        // The energy popup, closed until the energy bar's button opens it: its ad button and the
        // button that buys the energy missing below 30 with hard currency, at the price its text shows.
        GameObject energyPopup = new GameObject("EnergyPopup");
        energyPopup.SetActive(false);
        AdsSystem ads = energyPopup.AddComponent<AdsSystem>();
        ads.energyCount = cbm.SetEnergy;
        ads.MG_HC = Add<Text>(Btn(energyPopup.transform, "BuyEnergy", "buyenergy", ads.BuyErnergy).transform, "Text");
        ads.Ads_Btn_MG = Btn(energyPopup.transform, "AdEnergy", "adenergy", () => ads.ShowAd("rewardedVideo"));
        Plain(ads, energyPopup.transform);
        Btn(cbm.SetEnergy.transform, "AddEnergy", "energy", () =>
        {
            energyPopup.SetActive(true);
            ads.Init_MG_Popup();
        });
        // The daily calendar's five rows of five days (each day's collect button), and the store's listener for the shop's packs.
        Plain(calendar, calendar.transform);
        typeof(CityBuilderCalendar).GetField("Row", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(calendar,
            Enumerable.Range(0, 5).Select(i => Child(calendar.transform, "Row" + i).AddComponent<Image>()).ToArray());
        for (int i = 0; i < 25; i++)
        {
            CalendarDay day = Child(calendar.transform, "Day" + i).AddComponent<CalendarDay>();
            // Its gain's animation, under the holder that a paid collect shows.
            day.AnimationGainImage = Ui(day.transform, "Gain/Image", typeof(Image)).GetComponent<Image>();
            Plain(day, day.transform);
            day.CollectBtn.onClick.AddListener(day.Collect);
            day.HintText = Child(day.transform, "Hint").AddComponent<SetLabel>();
            calendar.lCalendarDay.Add(day);
        }
        shop.InAppPurchasesManager = Off(scene, "IAP", null).AddComponent<IAPManager>();
        shop.InAppPurchasesManager.CBManager = cbm;
        // The gambling wheel's screen, closed until CityBuilderManager.OpenAnimGamble opens it.
        GameObject wheel = new GameObject("Gambling", typeof(Animator));
        wheel.SetActive(false);
        // The state its controller's entry animation ends in, where a new player's tutorial starts.
        wheel.GetComponent<Animator>().Play("GachaScreen");
        GamblingManager gambling = cbm.Gambling = dial.gamblingManager = wheel.AddComponent<GamblingManager>();
        Plain(gambling, wheel.transform);
        // Its lever launches the wheel; its bets choose one draw or ten, a switch's warning (closed
        // until shown) confirms or cancels it; its quit button leaves the wheel.
        gambling.lever.onClick.AddListener(gambling.LaunchGambling);
        presses["lever"] = gambling.lever;
        (presses["one"] = gambling.leftBet).onClick.AddListener(() => gambling.ShowGachaPopUp(1));
        (presses["ten"] = gambling.rightBet).onClick.AddListener(() => gambling.ShowGachaPopUp(10));
        Btn(gambling.popupGacha.transform, "btn_confirm", "confirmbet", gambling.ConfirmSwitch);
        Btn(gambling.popupGacha.transform, "btn_cancel", "cancelbet", gambling.CancelSwitch);
        gambling.popupGacha.SetActive(false);
        Btn(wheel.transform, "btn_quit", "quitwheel", gambling.QuitGambling);
        gambling.rewardOnWheel = Child(wheel.transform, "RewardOnWheel").AddComponent<GamblingRewards>();
        gambling.gambleRewards = Enumerable.Range(0, 10).Select(i => Child(gambling.winnerPanel.transform, "Reward" + i).AddComponent<GamblingRewards>()).ToList();
        foreach (GamblingRewards r in gambling.gambleRewards.Append(gambling.rewardOnWheel))
        {
            Plain(r, r.transform);
            r.starsImage = Enumerable.Range(0, 5).Select(i => Child(r.transform, "star" + i).AddComponent<Image>()).ToArray();
            r.medalModels = Enumerable.Range(1, 5).Select(i => Resources.Load<Sprite>("medal_" + i)).ToArray();
        }
        Child(gambling.winnerPanel.transform, "Layout").AddComponent<HorizontalLayoutGroup>().gameObject.AddComponent<RectTransform>();
        gambling.launchAfterAnimIn = Child(wheel.transform, "AnimIn").AddComponent<LaunchFunctionAfterAnim>();
        gambling.launchAfterAnimOut = Child(wheel.transform, "AnimOut").AddComponent<LaunchFunctionAfterAnim>();
        gambling.animatorPrice.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip(), new AnimationClip(), new AnimationClip() } };
        foreach (GameObject b in new[] { gambling.leftButton, gambling.rightButton })
            for (int i = 0; i < 3; i++)
                Child(b.transform, "state" + i);
        // The emergency's micro game, closed until a building's emergency launches it.
        GameObject micro = new GameObject("MicroGame");
        micro.SetActive(false);
        cbm.MicroGame = micro.AddComponent<CityBuilderMicroGame>();
        cbm.MicroGame.CBM = cbm;
        Plain(cbm.MicroGame, micro.transform);
        cbm.CurrentCameraHolder = Off(scene, "Main Camera", null).AddComponent<CityBuilderCamera>();
        // The camera that Camera.main finds (the micro game's enemies face it).
        cbm.CurrentCameraHolder.gameObject.AddComponent<Camera>();
        cbm.Handler = cbm.CurrentCameraHolder.gameObject.AddComponent<CityBuilderHandler>();
        cbm.CurrentCameraHolder.refHandler = cbm.Handler;
        cbm.Handler.CameraHolder = cbm.CurrentCameraHolder;
        cbm.Handler.refCityBuilderManager = cbm;

        GameObject map = Off(scene, "Map", null);
        for (int i = 1; i <= 6; i++)
            // A plot's scale is its size in cells, which PlotManager.GetPositionInGrid reads.
            Plot<PlotManager>(scene, map.transform, i, buildings, cbm).transform.localScale = new Vector3(CityBuilderProfileManager.GridSize, 1, CityBuilderProfileManager.GridSize);
        // The A* links between neighbouring plots: a cell each side of their border, mid-way along
        // it; a link's exit is the neighbour's link's enter.
        for (int i = 0; i < 5; i++)
        {
            GameObject a = Off(scene, "Link" + (i + 1) + "-" + (i + 2), map.transform), b = Off(scene, "Link" + (i + 2) + "-" + (i + 1), map.transform);
            a.transform.position = new Vector3(-CityBuilderProfileManager.GridSize * (i + 1) + 0.5f, 0, CityBuilderProfileManager.GridSize / 2 + 0.5f);
            b.transform.position = a.transform.position + Vector3.left;
            cbm.Plots[i].linkAstars.Add(new PlotManager.LinkAstars { direction = PlotManager.Direction.left, plot = cbm.Plots[i + 1], enter = a, exit = b, nextRequest = cbm.Plots[i + 1].myPathRequest });
            cbm.Plots[i + 1].linkAstars.Add(new PlotManager.LinkAstars { direction = PlotManager.Direction.right, plot = cbm.Plots[i], enter = b, exit = a, nextRequest = cbm.Plots[i].myPathRequest });
        }

        // The daily quests' HUD button and popup (its panel's fifth child is the gain's animation),
        // laid out as CityBuilderDailyQuest reads them, by child index.
        profile.dailyQuestPrefab = Off(scene, "DailyQuestButton", null);
        At(profile.dailyQuestPrefab.transform, 0, 0, 0, 0).AddComponent<Image>();
        GameObject questPanel = Off(scene, "DailyQuestPanel", null);
        At(questPanel.transform, 4);
        profile.dailyQuestPopup = At(questPanel.transform, 0);
        At(profile.dailyQuestPopup.transform, 1, 0, 5).AddComponent<Text>();
        for (int i = 0; i < 3; i++)
        {
            At(profile.dailyQuestPopup.transform, 1, 1, i, 0).AddComponent<SetLabel>();
            At(profile.dailyQuestPopup.transform, 1, 1, i, 1).AddComponent<Scrollbar>();
        }
        At(profile.dailyQuestPopup.transform, 1, 1, 2, 4);
        At(At(profile.dailyQuestPopup.transform, 1, 2, 0).AddComponent<Button>().transform, 1).AddComponent<Text>();
        heroes.CBIH = Off(scene, "InterfaceHeros", null).AddComponent<CityBuilderInterfaceHeros>();
        heroes.CBIH.herosManager = heroes;
        // The HUD's staff button: it selects the next hero, and tells the tutorial of its press
        // under the "Staff" element that the tutorial reveals.
        tuto.Staff = Off(scene, "Staff", null);
        Button staff = Child(tuto.Staff.transform, "btn_staff").AddComponent<Button>();
        CityBuilderCustumBtn staffTuto = staff.gameObject.AddComponent<CityBuilderCustumBtn>();
        staffTuto.tuto = tuto;
        staff.onClick.AddListener(heroes.CBIH.ClickHero);
        staff.onClick.AddListener(staffTuto.NextStepTuto);
        presses["staff"] = staff;
        // The HUD's shop button, and the menu's architect and friends buttons (the friends' camping
        // is left to as the reception's social action does), under the elements the tutorial
        // reveals; the shop's back button (to its categories, then out) and the architect's close.
        tuto.Shop = Off(scene, "HUDShop", null);
        // The shop button is the HUD's shop: its holder is hidden while a shop or the architect is open.
        cbm.Shop = Btn(tuto.Shop.transform, "btn_shop", "shop", cbm.OpenShop).gameObject;
        tuto.Menu = Off(scene, "Menu", null);
        Btn(tuto.Menu.transform, "btn_architect", "architect", cbm.OpenArchitectMode);
        Btn(tuto.Menu.transform, "btn_friends", "friends", () =>
        {
            cbm.wS.ShowScreen("friends");
            cbm.LoadSocialHub();
        });
        Btn(shopPanel.transform, "btn_back", "back", shop.Back);
        Btn(archiPanel.transform, "btn_close", "closearchitect", cbm.ExitShop);
        // The task list: its sections and their dividers beside the list's reference point, in the
        // scrolled content; each task's row, whose button starts the task.
        Transform taskScroll = Ui(heroes.CBIH.transform, "HUDListInterface/Scroll", typeof(ScrollRect)).transform;
        heroes.CBIH.HUDListInterface = taskScroll.parent.gameObject;
        heroes.CBIH.positionRef = Ui(taskScroll, "Content/List/positionRef").transform;
        foreach (string section in new[] { "primary", "division0", "secondary", "division1", "tertiary", "division2", "disabled" })
            Ui(taskScroll, "Content/" + section);
        heroes.CBIH.TaskInterface = Prefab("TaskInterface", TaskRow);
        // The hero menu: the hint of the hero's effect (its icon and text), and the stats' gauge on their sixth row.
        heroes.CBIH.MenuHero = Child(heroes.CBIH.transform, "MenuHero");
        Ui(heroes.CBIH.MenuHero.transform, "HeroPreview/Hint/bg/effect", typeof(Image));
        Ui(heroes.CBIH.MenuHero.transform, "HeroPreview/Hint/bg/effect/text", typeof(Text));
        heroes.CBIH.statHero = Child(heroes.CBIH.transform, "statHero");
        Ui(At(heroes.CBIH.statHero.transform, 5).transform, "gauge", typeof(Image));
        // Its dressing room: the worn hat, chest and tool, and the inventory's accessories and sets,
        // each a button that puts it on.
        Accessory(heroes.CBIH.equippedHat = Child(heroes.CBIH.transform, "equippedHat"), h => h.ClickButtonHead);
        Accessory(heroes.CBIH.equippedChest = Child(heroes.CBIH.transform, "equippedChest"), h => h.ClickButtonChest);
        Accessory(heroes.CBIH.equippedTool = Child(heroes.CBIH.transform, "equippedTool"), h => h.ClickButtonTool);
        heroes.CBIH.HeadInterface = Prefab("HeadInterface", go => Accessory(go, h => h.ClickButtonHead));
        heroes.CBIH.ChestInterface = Prefab("ChestInterface", go => Accessory(go, h => h.ClickButtonChest));
        heroes.CBIH.ToolInterface = Prefab("ToolInterface", go => Accessory(go, h => h.ClickButtonTool));
        heroes.CBIH.SetInterface = Prefab("SetInterface", go => Accessory(go, null));
        // The hints of the set and of the hat, chest and tool (third child of the panel's fourth to seventh), each a text with its icon.
        heroes.CBIH.dressingPanel = Child(heroes.CBIH.transform, "dressingPanel");
        for (int i = 3; i < 7; i++)
            Ui(At(heroes.CBIH.dressingPanel.transform, i, 2).transform, "text/icon", typeof(Image)).transform.parent.gameObject.AddComponent<Text>();
        // The quest list and its fold buttons, which the plots and the tutorial open and close.
        tuto.Mission = cbm.QuestObject = Off(scene, "Quest", null);
        Off(scene, "quest_list", tuto.Mission.transform);
        GameObject questButton = Off(scene, "btn_quest", tuto.Mission.transform);
        Off(scene, "btn_unfold", questButton.transform).AddComponent<Button>();
        Off(scene, "btn_fold", questButton.transform).AddComponent<Button>();
        heroes.Spawn = Off(scene, "Spawn", cbm.Plots[0].transform.Find("Character"));
        // Plot1's middle cell: the relic fills the 2x2 cells of its corner, which A* can't leave.
        heroes.Spawn.transform.position = new Vector3(-CityBuilderProfileManager.GridSize / 2 - 0.5f, 0, CityBuilderProfileManager.GridSize / 2 + 0.5f);
        heroes.heroPrefab = Prefab("Hero", Hero);
        foreach (XMLStructure.HerosModel.HeroModel model in XMLManager.OpenXml<XMLStructure.HerosModel>("City Builder/XML/Heros").listHero)
        {
            // The model the hero menu also loads by path for its preview, dressed by Peons.
            heroes.Models.Add(Resources.Load<GameObject>("City Builder/Prefabs/Characters/Models/" + model.model));
            heroes.Textures.Add(new Texture2D { name = model.texture.ToLower() });
        }

        // The popups PopupManager shows once the save is processed, closed until due: the reward
        // info (whose RewardInfoPopup opens the dialogue) and the rate-us prompt with its answers.
        PopupManager popups = Off(scene, "Popups", null).AddComponent<PopupManager>();
        GameObject rewardInfo = Child(popups.transform, "RewardInfo"), rateUs = Child(popups.transform, "RateUs");
        rewardInfo.AddComponent<SimplePopup>().playerPrefKey = "POPUP_REWARD";
        RewardInfoPopup info = rewardInfo.AddComponent<RewardInfoPopup>();
        info.popUpDial = dial;
        // What its dialogue shows: the text's label, the icon and the character's portrait.
        info.popUpText = "popup_reward_info";
        info.popUpIcon = "Icons/gift";
        info.popUpCharacter = "hero_1_happy";
        PopupRateUs rate = rateUs.AddComponent<PopupRateUs>();
        popups.popupList = new List<GameObject> { rewardInfo, rateUs };
        foreach (KeyValuePair<string, UnityEngine.Events.UnityAction> answer in new Dictionary<string, UnityEngine.Events.UnityAction>
            { { "rate", rate.RedirectToTheStore }, { "later", rate.RemindMeLater }, { "never", rate.DoNotRemindMeLater } })
            (presses[answer.Key] = Child(rateUs.transform, answer.Key).AddComponent<Button>()).onClick.AddListener(answer.Value);
        rewardInfo.SetActive(false);
        rateUs.SetActive(false);
        // The options, closed until their HUD button sets the music and sound toggles from their
        // preferences and opens them; the offline build's reward import button is there too.
        cbm.Options = Child(root.transform, "Options");
        cbm.Options.SetActive(false);
        Button options = Off(scene, "OptionsButton", null).AddComponent<Button>();
        presses["options"] = options;
        foreach (string audio in new[] { "Music", "SFX" })
        {
            GameObject t = Child(cbm.Options.transform, audio);
            t.AddComponent<Toggle>();
            CityVolumeManager volume = t.AddComponent<CityVolumeManager>();
            volume.IsMusic = audio == "Music";
            volume.IsSFX = audio == "SFX";
            options.onClick.AddListener(volume.InitToggle);
        }
        options.onClick.AddListener(cbm.OpenOptions);
        Btn(cbm.Options.transform, "btn_close", "closeoptions", () => cbm.Options.SetActive(false));
        // The bug report, its button on the loading screen, shown when the loading is stuck.
        EmailManager email = Off(scene, "EmailManager", null).AddComponent<EmailManager>();
        email.bugReportButtonOnLoad = Child(loading.transform, "BugReport");
        email.bugReportButtonOnLoad.SetActive(false);
        (presses["report"] = email.bugReportButtonOnLoad.AddComponent<Button>()).onClick.AddListener(email.CallSendBugReport);
        if (Offline)
        {
            // The reward import: its client wakes when the button is pressed; the piñata shown at
            // the dialogue's end credits the reward when tapped.
            ImportRewardManager import = Off(scene, "ImportReward", null).AddComponent<ImportRewardManager>();
            import.popUpDial = dial;
            // What its dialogue shows on success (before the piñata) and on failure.
            import.successText = "import_reward_success";
            import.successIcon = import.failIcon = "Icons/gift";
            import.successCharacter = "hero_1_happy";
            import.failText = "import_reward_fail";
            import.failCharacter = "hero_1_neutral";
            (presses["import"] = import.importButton = Child(cbm.Options.transform, "Import").AddComponent<Button>()).onClick.AddListener(import.ImportPlayerReward);
            GameObject importClient = Child(import.transform, "ImportRewardClient");
            importClient.SetActive(false);
            import.importClient = importClient.AddComponent<ImportRewardClient>();
            import.importClient.importManager = import;
            import.Pinata = Child(import.transform, "Pinata");
            import.Pinata.SetActive(false);
            Button pinata = presses["pinata"] = import.Pinata.AddComponent<Button>();
            pinata.onClick.AddListener(import.CreditReward);
            pinata.onClick.AddListener(() => import.Pinata.SetActive(false));
        }

        DisconnectedCanvas(Off(scene, "DisconnectedCanvas", null));
        Client client = Off(scene, "Client", null).AddComponent<Client>();
        play.onClick.AddListener(() => client.Load());
        GameObject gpgs = Off(scene, "GPGS", null);
        Off(scene, "GPGSCenter", gpgs.transform).AddComponent<GPGSCenter>();

        foreach (GameObject go in scene)
            foreach (MonoBehaviour b in go.transform.GetComponents<MonoBehaviour>())
                Plain(b, b.transform);
        // The object a dialogue acts on once read is set at run time: none in the scene.
        dial.objAfterDial = null;
        Activate(scene);
    }

    /// <summary>
    /// The dialogue of a camping's scene: its panel (that name, closed until there is something to
    /// say), its icon under the holder it hides, its OK button (NextAction) and the star missions'
    /// popup, whose goals panel is closed until shown and which a dialogue's end closes.
    /// </summary>
    static void Dialogue(CityBuilderDial dial, string panel)
    {
        dial.dialGo = Ui(dial.transform, panel, typeof(RectTransform), typeof(Button));
        dial.dialGo.SetActive(false);
        dial.icon = Ui(dial.transform, "iconHolder/icon", typeof(Image)).GetComponent<Image>();
        dial.btnOk = Btn(dial.dialGo.transform, "btnOk", "ok", dial.NextAction).gameObject;
        dial.missionEtoile = Child(dial.transform, "missionEtoile").AddComponent<CityBuilderStarPopup>();
        Plain(dial.missionEtoile, dial.missionEtoile.transform);
        dial.missionEtoile.questPopup.SetActive(false);
    }

    /// <summary>
    /// The i-th plot of a camping's map, side by side along -x: its plot manager and townspeople,
    /// its "Build", "fog" and "Character" (where the townspeople walk) children and its "A*"
    /// pathfinding.
    /// </summary>
    static T Plot<T>(List<GameObject> scene, Transform map, int i, BuildingManager buildings, CityBuilderManager cm) where T : PlotManager
    {
        GameObject go = Off(scene, "Plot" + i, map);
        go.transform.position = new Vector3(-CityBuilderProfileManager.GridSize * (i - 1), 0, 0);
        T plot = go.AddComponent<T>();
        plot.CBPManager = go.AddComponent<CityBuilderPeonManager>();
        Off(scene, "Build", go.transform);
        Off(scene, "fog", go.transform);
        Off(scene, "Character", go.transform);
        GameObject astar = Off(scene, "A*", go.transform);
        plot.MyGrid = astar.AddComponent<Grid>();
        Pathfinding pathfinding = astar.AddComponent<Pathfinding>();
        pathfinding.grid = plot.MyGrid;
        plot.myPathRequest = plot.CBPManager.AStar = astar.AddComponent<PathRequestManager>();
        plot.myPathRequest.myPlot = plot;
        plot.myPathRequest.pathfinding = pathfinding;
        plot.BManager = buildings;
        plot.CBManager = cm;
        cm.Plots.Add(plot);
        return plot;
    }

    /// <summary>
    /// The buildings that are built on the map (the plots, also sold as buildings, are not).
    /// </summary>
    static IEnumerable<XMLStructure.CityBuilderBuildingsSettings.Settings> BuildingsSettings()
    {
        return XMLManager.OpenXml<XMLStructure.CityBuilderBuildingsSettings>("City Builder/XML/buildings").BuildingsSettings.Where(b => buildingTypes.ContainsKey(b.CurrentType));
    }

    /// <summary>
    /// The Building component that the prefab of each type of building holds.
    /// </summary>
    static readonly Dictionary<XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding, Func<GameObject, Building>> buildingTypes =
        new Dictionary<XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding, Func<GameObject, Building>>
    {
        { XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles, go => go.AddComponent<CityBuilderObstacle>() },
        { XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path, go => go.AddComponent<CityBuilderPathManager>() },
        { XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco, go => go.AddComponent<DecoManager>() },
        { XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Relic, go => go.AddComponent<GambleManager>() },
        { XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Special, go => go.AddComponent<SpecialManager>() },
        { XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.MiniGame, go => go.AddComponent<MiniGameManager>() },
        { XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Essential, go => go.AddComponent<EssentialManager>() },
        { XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Business, go => go.AddComponent<BusinessManager>() },
        { XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure, go => go.AddComponent<LeisureManager>() },
        { XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House, go => go.AddComponent<HousingManager>() },
    };

    /// <summary>
    /// The prefab assets that the code takes from PreloadAssets by name, other than the buildings,
    /// and what each holds.
    /// </summary>
    static readonly Dictionary<string, Action<GameObject>> assets = new Dictionary<string, Action<GameObject>>
    {
        // The shop's category button: a tap opens its category.
        { "CategoryV2", go => go.AddComponent<Button>().onClick.AddListener(go.AddComponent<ShopCategoryButton>().Select) },
        { "ItemV3", go =>
            {
                go.AddComponent<Animator>();
                ShopItemV2 item = go.AddComponent<ShopItemV2>();
                // Its three rows of cycle gains and of accessory effects, and its banner's text.
                for (int i = 0; i < 3; i++)
                {
                    item.cycleGainList.Add(new ShopItemV2.UIData());
                    item.AccessoryEffectList.Add(new ShopItemV2.UIData());
                    Plain(item.cycleGainList[i], go.transform);
                    Plain(item.AccessoryEffectList[i], go.transform);
                }
                Plain(item, go.transform);
                Child(item.banner.transform, "Text").AddComponent<Text>();
                // Its button buys the item.
                item.itemButton.onClick.AddListener(item.Buy);
            } },
        { "Scaffold", go => Mesh(go) },
        // The architect's category buttons, with their header's label, and its inventory's items.
        { "Category_arch", go =>
            {
                ShopButton category = go.AddComponent<ShopButton>();
                go.AddComponent<Button>().onClick.AddListener(() => category.Select());
                Ui(go.transform, "Header", typeof(Image));
                Ui(go.transform, "Header/Text", typeof(Text));
            } },
        // An item of the inventory: a tap takes it to placement.
        { "item_arch", go =>
            {
                ShopItem item = go.AddComponent<ShopItem>();
                // Its level and quantity, each under the holder that the item shows or hides; its
                // gains' texts two levels below each gain's panel, three below the gains' holder.
                item.Title = Ui(go.transform, "TitleHolder/Title", typeof(Text)).GetComponent<Text>();
                item.Price = Ui(go.transform, "PriceHolder/Price", typeof(Text)).GetComponent<Text>();
                item.MoneyGain = new ShopItem.UIData { Text = Ui(go.transform, "Gains/Money/content/Text", typeof(Text)).GetComponent<Text>() };
                item.XPGain = new ShopItem.UIData { Text = Ui(go.transform, "Gains/XP/content/Text", typeof(Text)).GetComponent<Text>() };
                Plain(item, go.transform);
                item.ItemButton.onClick.AddListener(item.Build);
            } },
    };

    static List<string> AssetNames()
    {
        return BuildingsSettings().Select(b => b.Name).Concat(assets.Keys).Concat(FriendsAssets.Keys).ToList();
    }

    /// <summary>
    /// The stand-in's Resources gives blank objects for the prefabs that PreloadAssets loads; each
    /// is given what its asset holds (a building: its type's Building, with its timer, its "mesh"
    /// and its GUI), kept out of the scenes under the prefabs' holder.
    /// </summary>
    static void DressAssets()
    {
        foreach (XMLStructure.CityBuilderBuildingsSettings.Settings settings in BuildingsSettings())
            Dress(settings.Name, go =>
            {
                // A deco's or a road's model is a plain mesh; the others' show their levels by blend shape.
                if (settings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco || settings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path)
                    new GameObject("mesh", typeof(MeshFilter), typeof(MeshRenderer)).transform.SetParent(go.transform);
                else
                    Mesh(go);
                Building b = buildingTypes[settings.CurrentType](go);
                // A mini-game building's prefab carries its game, the one the building is named after.
                if (b is MiniGameManager game)
                    game.TypeOfGame = (XMLStructure.TypeOfGame)Enum.Parse(typeof(XMLStructure.TypeOfGame), settings.Name, true);
                b.CBTimer = go.AddComponent<CityBuilderTimer>();
                b.HolderGUI = new GameObject("HolderGUI", typeof(RectTransform), typeof(Canvas)).GetComponent<RectTransform>();
                b.HolderGUI.SetParent(go.transform);
                // The gain's text, under the bubble that plays its animation.
                b.GainGUICurrency1Text = Ui(go.transform, "GainGUI/Text", typeof(Text)).GetComponent<Text>();
                b.GainGUICurrency1Parent.AddComponent<Animator>();
                // A second currency's, under its own (a leisure's collect plays it).
                b.GainGUICurrency2Text = Ui(go.transform, "GainGUI2/Text", typeof(Text)).GetComponent<Text>();
                b.GainGUICurrency2Text.transform.parent.gameObject.AddComponent<Animator>();
                Plain(b, go.transform);
                // The staff bubble's icon (blank), until a hero's face takes its place.
                b.StaffGUIImage.sprite = Resources.Load<Sprite>("staff");
                new GameObject("Image", typeof(Image)).transform.SetParent(b.GroundGUI);
            });
        foreach (KeyValuePair<string, Action<GameObject>> asset in assets)
            Dress(asset.Key, asset.Value);
        // The emergency's enemies, which CityBuilderMicroGame loads by name: each its unit, with the
        // "holder" that its model is scaled under.
        foreach (XMLStructure.MicroGame.Enemy enemy in XMLManager.OpenXml<XMLStructure.MicroGame>("City Builder/XML/MicroGame").listEnemy)
            Dress(Resources.Load<GameObject>("City Builder/Prefabs/MicroGame/" + enemy.name), go =>
            {
                CityBuilderMicroUnit unit = go.AddComponent<CityBuilderMicroUnit>();
                Child(go.transform, "holder");
                // Its button, a tap on the enemy.
                unit.myBtn = Child(go.transform, "myBtn");
                unit.myBtn.AddComponent<Button>().onClick.AddListener(unit.DestroyUnit);
            });
    }

    static void Dress(string name, Action<GameObject> fill)
    {
        Dress(PreloadAssets.Instance.GetAssets(name), fill);
    }

    static void Dress(GameObject asset, Action<GameObject> fill)
    {
        if (asset == null || asset.transform.parent != null)
            return;
        asset.transform.SetParent(Prefabs().transform);
        fill(asset);
        foreach (MonoBehaviour b in asset.transform.GetComponents<MonoBehaviour>())
            Plain(b, asset.transform);
    }

    /// <summary>
    /// A model's "mesh" child, whose blend shapes show a building's levels.
    /// </summary>
    static void Mesh(GameObject go)
    {
        GameObject mesh = new GameObject("mesh", typeof(SkinnedMeshRenderer), typeof(ComplexBuildingAnim));
        mesh.transform.SetParent(go.transform);
        mesh.GetComponent<ComplexBuildingAnim>().sMR = mesh.GetComponent<SkinnedMeshRenderer>();
        mesh.GetComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh();
    }

    static void Hero(GameObject go)
    {
        go.AddComponent<UnitV2>();
        CityBuilderTaskInGame task = go.AddComponent<CityBuilderTaskInGame>();
        // The gain's bubble, whose animation plays when a task's reward is collected.
        task.CurrencyGUI = Child(go.transform, "CurrencyGUI");
        task.CurrencyText = Ui(task.CurrencyGUI.transform, "bubble/Text", typeof(Text)).GetComponent<Text>();
        task.CurrencyText.transform.parent.gameObject.AddComponent<Animator>();
        go.AddComponent<CityBuilderHero>().timer = go.AddComponent<CityBuilderTimer>();
    }

    /// <summary>
    /// A hero's body: its skinned mesh "Skin_ref:Mesh", and the bones that its accessories hang on.
    /// </summary>
    static void HeroModel(GameObject go)
    {
        go.AddComponent<SkinnedMeshRenderer>();
        Child(go.transform, "Skin_ref:Mesh").AddComponent<SkinnedMeshRenderer>();
        go.AddComponent<Animator>();
        go.AddComponent<CityBuilderRefHead>();
    }

    /// <summary>
    /// The townspeople that CityBuilderPeonManager loads by path: the walker (its UnitV2 and
    /// CityBuilderPeon, with the body, head and texture it picks among) and the bodies it wears, the
    /// heroes' models too (the heroes' own prefabs), which a friend's camping shows.
    /// </summary>
    static void Peons()
    {
        const string path = "City Builder/Prefabs/";
        foreach (string model in XMLManager.OpenXml<XMLStructure.HerosModel>("City Builder/XML/Heros").listHero.Select(h => h.model).Append("male_1"))
            Dress(Resources.Load<GameObject>(path + "Characters/Models/" + model), HeroModel);
        Dress(Resources.Load<GameObject>(path + "Characters/Male_1"), go =>
        {
            go.AddComponent<UnitV2>();
            CityBuilderPeon peon = go.AddComponent<CityBuilderPeon>();
            peon.bodys.Add(Resources.Load<GameObject>(path + "Characters/Models/male_1"));
            peon.heads_m.Add(Resources.Load<GameObject>(path + "HeadSets/head_1"));
            peon.textures_m.Add(new Texture2D { name = "male_1" });
        });
    }

    /// <summary>
    /// A row of the heroes' task list: the task's name and icon, its time and reward (each with its
    /// bonus), its background and the quest bubble.
    /// </summary>
    static void TaskRow(GameObject go)
    {
        GameObject task = Child(go.transform, "task(Clone)");
        CityBuilderButtonTask start = task.AddComponent<CityBuilderButtonTask>();
        task.AddComponent<Button>().onClick.AddListener(start.StartQuest);
        foreach (string field in new[] { "Task", "Timer", "Reward" })
        {
            Ui(task.transform, field, typeof(Text));
            Ui(task.transform, field + "/icon/image", typeof(Image));
            Ui(task.transform, field + "/Bonus/Text", typeof(Text)).transform.parent.gameObject.SetActive(false);
        }
        Ui(task.transform, "bg", typeof(Image));
        Child(go.transform, "Quest_bubble").SetActive(false);
    }

    /// <summary>
    /// An accessory's button in the dressing room: its thumb and label, its selection mark, and
    /// (fifth child) the thumb of the hero who wears it.
    /// </summary>
    static void Accessory(GameObject go, Func<CityBuilderButtonHead, UnityEngine.Events.UnityAction> click)
    {
        CityBuilderButtonHead head = go.AddComponent<CityBuilderButtonHead>();
        Button button = Ui(go.transform, "btn", typeof(Image), typeof(Button)).GetComponent<Button>();
        if (click != null)
            button.onClick.AddListener(click(head));
        Ui(button.transform, "icon");
        Ui(button.transform, "Text", typeof(Text));
        Child(go.transform, "selected").SetActive(false);
        At(go.transform, 4).SetActive(false);
        At(go.transform, 4, 0).AddComponent<Image>();
    }

    static void DisconnectedCanvas(GameObject go)
    {
        DisconnectedScreen ds = go.AddComponent<DisconnectedScreen>();
        ds.DisconnectScreen = Child(go.transform, "DisconnectScreen");
        ds.DisconnectTxt = new GameObject("DisconnectTxt", typeof(Text));
        ds.DisconnectTxt.transform.SetParent(go.transform);
    }

    /// <summary>
    /// A GameObject of the scene being built, left inactive so that no component wakes before the
    /// scene is wired; Activate then wakes the scene's objects in order, as Unity does on load.
    /// </summary>
    static GameObject Off(List<GameObject> scene, string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (parent != null)
            go.transform.SetParent(parent);
        scene.Add(go);
        return go;
    }

    /// <summary>
    /// The UI objects along a path below parent, the last one holding those components.
    /// </summary>
    static GameObject Ui(Transform parent, string path, params Type[] components)
    {
        string[] names = path.Split('/');
        for (int i = 0; i < names.Length; i++)
        {
            Transform found = parent.Find(names[i]);
            if (found == null)
            {
                found = new GameObject(names[i], i == names.Length - 1 ? components : new Type[0]).transform;
                found.SetParent(parent);
            }
            parent = found;
        }
        return parent.gameObject;
    }

    /// <summary>
    /// The object at that path of child indexes below root, making the missing ones.
    /// </summary>
    static GameObject At(Transform root, params int[] path)
    {
        foreach (int i in path)
        {
            while (root.childCount <= i)
                Child(root, "child" + root.childCount);
            root = root.GetChild(i);
        }
        return root.gameObject;
    }

    static GameObject Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }

    /// <summary>
    /// What the designer wired and no job reads beyond holding it: each GameObject, Transform or UI
    /// field left empty, also in the component's serialized objects, gets a plain object of its
    /// type, a child named after the field.
    /// </summary>
    public static void Plain(object o, Transform parent)
    {
        foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            object value = f.GetValue(o);
            if (value != null && f.FieldType.IsDefined(typeof(SerializableAttribute), false) && f.FieldType.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)
                && !f.FieldType.IsGenericType && f.FieldType.Namespace == null)
                Plain(value, parent);
            if (value != null || !(f.FieldType == typeof(GameObject) || f.FieldType == typeof(Transform) || f.FieldType == typeof(RectTransform)
                || f.FieldType == typeof(Animator) || typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType.Namespace == "UnityEngine.UI"))
                continue;
            GameObject go = f.FieldType == typeof(GameObject) || f.FieldType == typeof(Transform) ? new GameObject(f.Name) : new GameObject(f.Name, f.FieldType);
            go.transform.SetParent(parent);
            f.SetValue(o, f.FieldType == typeof(GameObject) ? go : go.transform.GetComponents<Component>().First(f.FieldType.IsInstanceOfType));
        }
    }

    static void Activate(List<GameObject> scene)
    {
        foreach (GameObject go in scene)
            go.SetActive(true);
    }

    /// <summary>
    /// What a prefab asset holds: kept out of the scenes' lifecycle under an inactive holder, so
    /// that only its instances wake.
    /// </summary>
    static GameObject Prefab(string name, Action<GameObject> fill)
    {
        Transform found = Prefabs().transform.Find(name);
        if (found != null)
            return found.gameObject;
        GameObject go = Child(prefabs.transform, name);
        fill(go);
        foreach (MonoBehaviour b in go.transform.GetComponents<MonoBehaviour>())
            Plain(b, b.transform);
        return go;
    }

    static GameObject Prefabs()
    {
        if (prefabs == null)
        {
            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(prefabs);
        }
        return prefabs;
    }
    static GameObject prefabs;

    static IEnumerator Typed()
    {
        while (true)
        {
            typed.Update();
            yield return null;
        }
    }
}

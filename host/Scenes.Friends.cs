using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The client's scenes: the friends' camping, which CityBuilderManager.LoadSocialHub loads: the
/// hub of the rival, the neighbours and the friends, and the six plots showing the camping visited.
/// </summary>
public static partial class Scenes
{
    static void RegisterFriends()
    {
        SceneManager.Register("friends", BuildFriends);
    }

    /// <summary>
    /// The prefab assets the friends' camping takes from PreloadAssets by name, and what each holds.
    /// </summary>
    static readonly Dictionary<string, Action<GameObject>> FriendsAssets = new Dictionary<string, Action<GameObject>>
    {
        { "gift", go => { Ui(go.transform, "fx"); Ui(go.transform, "mesh/gift", typeof(Animator)); go.AddComponent<GiftBehaviour>().aIE = go.AddComponent<AnimIsEnded>(); } },
        { "reward", go => { Ui(go.transform, "Holder/pack", typeof(Image)); Ui(go.transform, "Holder/title/Text", typeof(Text)); go.AddComponent<SocialReward>(); } },
        { "friend", go => FriendTile(go) },
    };

    /// <summary>
    /// The hub (its rival's and neighbours' tiles, the friends' scroll and the social rewards'
    /// gallery), the FriendsManager on "CityManager" with its six FriendsPlotManager plots, the
    /// friends' profile manager and the Facebook sign-in panel. What outlives the city (client,
    /// game center, audio, localisation, preloaded assets) is kept from it.
    /// </summary>
    public static void BuildFriends()
    {
        foreach (KeyValuePair<string, Action<GameObject>> asset in FriendsAssets)
            Dress(asset.Key, asset.Value);
        Peons();
        List<GameObject> scene = new List<GameObject>();
        // The loading screen wakes first: FriendsManager hides it until a camping is visited.
        GameObject loading = Off(scene, "CanvasLoading", null);
        Scrollbar loadingBar = Off(scene, "Scrollbar", Off(scene, "LoadingBar", loading.transform).transform).AddComponent<Scrollbar>();
        GameObject root = Off(scene, "CityBuilder", null);
        GameObject city = Off(scene, "CityManager", root.transform);
        FriendsManager fm = city.AddComponent<FriendsManager>();
        fm.AM = city.AddComponent<AchievementManager>();
        fm.loadingToFill = loadingBar;

        FriendsProfileManager profile = Off(scene, "ProfileManager", root.transform).AddComponent<FriendsProfileManager>();
        // The mode the game runs in, as the start scene's profile manager set it.
        profile.OfflineMode = ProfileManager.offline;
        CityBuilderTutoManager tuto = Off(scene, "TutoManager", null).AddComponent<CityBuilderTutoManager>();
        FriendsHubManager hub = Off(scene, "Hub", null).AddComponent<FriendsHubManager>();
        hub.RivalUI = FriendTile(Off(scene, "Rival", hub.transform));
        presses["rival"] = hub.RivalUI.FriendsButton;
        hub.Neighbour1 = FriendTile(Off(scene, "Neighbour1", hub.transform));
        hub.Neighbour2 = FriendTile(Off(scene, "Neighbour2", hub.transform));
        hub.GalleryParent = Off(scene, "Gallery", hub.transform).AddComponent<RectTransform>();
        hub.FriendsParent = Off(scene, "Friends", hub.transform).AddComponent<RectTransform>();
        // The collect-all buttons show once friends are listed.
        GameObject collectAll = Child(hub.transform, "CollectAll");
        collectAll.SetActive(false);
        hub.CollectSoftButton = Off(scene, "CollectSoft", collectAll.transform).AddComponent<Button>();
        hub.CollectHardButton = Off(scene, "CollectHard", collectAll.transform).AddComponent<Button>();
        hub.CollectSoftButton.onClick.AddListener(fm.CollectAllSoft);
        hub.CollectHardButton.onClick.AddListener(fm.CollectAllHard);
        CityBuilderDial dial = Off(scene, "Dial", null).AddComponent<CityBuilderDial>();
        ContextualAction context = Off(scene, "Context", null).AddComponent<ContextualAction>();
        FriendsBuildingManager buildings = Off(scene, "BuildingManager", null).AddComponent<FriendsBuildingManager>();
        FacebookSignUI sign = Off(scene, "FacebookSign", null).AddComponent<FacebookSignUI>();
        // The sign-in panel's button; the visited camping's next and home buttons.
        sign.SignIn = Child(sign.transform, "SignIn");
        Btn(sign.SignIn.transform, "btn_sign", "sign", sign.Sign);
        Btn(root.transform, "btn_next", "nextfriend", fm.LoadNext);
        Btn(root.transform, "btn_home", "home", fm.BackToCity);

        profile.tutoManager = tuto;
        profile.FHManager = fm.FHM = hub;
        hub.FManager = fm;
        tuto.CM = dial.CM = context.CM = buildings.CBM = fm;
        tuto.dial = fm.dial = fm.dialFriend = dial;
        fm.TutoManager = tuto;
        fm.Context = context;
        fm.SignIn = sign;
        sign.FHM = hub;
        fm.xPUI = Off(scene, "SocialXP", null).AddComponent<FriendsXPUI>();
        fm.xPUI.myScrollbar = Ui(fm.xPUI.transform, "bar/Scroll", typeof(Scrollbar)).GetComponent<Scrollbar>();
        fm.CurrentCameraHolder = Off(scene, "Main Camera", null).AddComponent<CityBuilderCamera>();
        fm.Handler = fm.CurrentCameraHolder.gameObject.AddComponent<CityBuilderHandler>();
        fm.CurrentCameraHolder.refHandler = fm.Handler;
        fm.Handler.CameraHolder = fm.CurrentCameraHolder;
        fm.Handler.refCityBuilderManager = fm;
        Dialogue(dial, "Dial");

        GameObject map = Off(scene, "Map", null);
        for (int i = 1; i <= 6; i++)
            Plot<FriendsPlotManager>(scene, map.transform, i, buildings, fm).gameObject.tag = "Plot";

        foreach (GameObject go in scene)
            foreach (MonoBehaviour b in go.transform.GetComponents<MonoBehaviour>())
                Plain(b, b.transform);
        // The object a dialogue acts on once read is set at run time: none in the scene.
        dial.objAfterDial = null;
        Activate(scene);
    }

    /// <summary>
    /// A tile of the hub: the camping's name, level, stars and thumbnail, its three gifts and the
    /// timer until they are back.
    /// </summary>
    static FriendsUIManager FriendTile(GameObject go)
    {
        FriendsUIManager tile = go.AddComponent<FriendsUIManager>();
        tile.FriendsGift = Child(go.transform, "Gifts");
        for (int i = 1; i <= 3; i++)
            Ui(tile.FriendsGift.transform, "gift" + i, typeof(Image));
        tile.FriendsTimer = Ui(go.transform, "Timer/Text", typeof(Text)).GetComponent<Text>();
        tile.FriendsCBTimer = go.AddComponent<CityBuilderTimer>();
        Plain(tile, go.transform);
        // A tap on the tile visits the camping.
        tile.FriendsButton.onClick.AddListener(tile.Load);
        return tile;
    }
}

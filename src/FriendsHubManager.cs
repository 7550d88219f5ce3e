/*
 * Drives the social hub screen by building UI rows for the social profile's players, three fixed
 * entries (a rival and two neighbours) and a gallery of up to five social-level rewards. Init
 * clamps level and XP and sets up the fixed entries and rewards, while InitFriends creates rows
 * for up to 50 profile players and prices the soft and hard collect buttons from that count. Rows
 * live in the friends list, which AcceptFriend, RemoveFromScroll, UpdateFriends and GetThumb
 * search by Facebook id. Each new row asks FacebookManager for its Facebook data, and GetThumb
 * later puts the downloaded picture both into that data and onto the matching row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using static XMLStructure.Currencies;
using static XMLStructure.Social;
using static NetworkLowAPI;

public class FriendsHubManager : MonoBehaviour 
{
    /// <summary>
    /// Friends logic
    /// </summary>
    public FriendsManager FManager;
    public FriendsUIManager RivalUI;

    public FriendsUIManager Neighbour1;
    public FriendsUIManager Neighbour2;

    public RectTransform GalleryParent;
    public RectTransform FriendsParent;

    public Scrollbar SocialScrollbar;
    public Text SocialScrolltext;

    public Text SocialCapText;
    public Image SocialCapThumbFold;
    public Image SocialCapThumbUnFold;

    public Button CollectSoftButton;
    public Text CollectSoftText;
    public Image CollectSoftImage;

    public Button CollectHardButton;
    public Text CollectHardText;
    public Image CollectHardImage;

    public GameObject NextButton;
    public ScrollRect ScrollView;

    /// <summary>
    /// Rows for real players, matched by FBId; the rival and neighbours are not kept here.
    /// </summary>
    [HideInInspector]
    public List<FriendsUIManager> friends;

    /// <summary>
    /// SocialReward components created by InitRewards, one per shown social level.
    /// </summary>
    List<SocialReward> gallery = new List<SocialReward>();

    List<Sprite> FriendsThumb = new List<Sprite>();

    bool initialised;
    bool getThumb;
    bool friendsCreated;
    bool friendsInitialised;

    /// <summary>
    /// PlayerPrefs key written by Init the first time social XP reaches the 5000 cap.
    /// </summary>
    private string above5000Key = "PlayerGotMoreThan5000SocialXP";

    public void GetFriends()
    {
        FacebookManager.Instance.GetFriends();
    }

    public void AcceptFriend(string fId)
    {
        // Rows are capped at 50, so a friend accepted past that gets no row.
        if(friends.Count < 50)
        {
            InitFriend(fId);
            getThumb = false;
        }
    }

    public void RemoveFromScroll(string fId)
    {
        // Stays -1 when no row has the id, so the remove step is skipped.
        int q = -1;
        for (int f = 0; f < friends.Count; f++)
        {
            if (friends[f].FBId == fId)
            {
                q = f;
                break;
            }
        }

        if (q != -1)
        {
            FriendsUIManager temp = friends[q];
            friends.RemoveAt(q);
            Destroy(temp.gameObject, 0.0f);
        }

        if (FriendsProfileManager.socialProfile.players.Count >= 0)
        {
            // Picks the first profile player that has no row yet, so the list is refilled after a
            // removal.
            SocialPlayer p = FriendsProfileManager.socialProfile.players.Find(x => friends.Find(y => y.FBId == x.facebookId) == null);

            if (p != null)
            {
                InitFriend(p.facebookId);
            }
        }
    }

    public void UpdateFriends(int currentId)
    {
        // Ids -1, -2 and -3 are the fixed rival and neighbour entries set up in Init; each is
        // refreshed with its own fixed level string.
        if(currentId == -1)
        {
            RivalUI.UpdateUI(FManager.IsAvailable("-1"), "50");
        }
        else if (currentId == -2)
        {
            Neighbour1.UpdateUI(FManager.IsAvailable("-2"), "27");
        }
        else if (currentId == -3)
        {
            Neighbour2.UpdateUI(FManager.IsAvailable("-3"), "43");
        }
        else
        {
            // For any other id the player is looked up by playerId and its row by that player's
            // facebookId.
            SocialPlayer sP = FriendsProfileManager.socialProfile.players.Find(x => x.playerId == currentId);

            friends.Find(x=> x.FBId == sP.facebookId).UpdateUI(FManager.IsAvailable(sP.facebookId), sP.friendLvl.ToString());
        }
    }

    public void UpdateSocialCapThumbFold()
    {
        // socialLvl is 1-based, so level 1 reads xPStep[0]; it must be at least 1 and at most the
        // step count.
        SocialCapThumbFold.sprite = Resources.Load<Sprite>(string.Format("City Builder/Thumb/Deco/{0}", FriendsProfileManager.SocialXPCap.xPStep[FriendsProfileManager.socialProfile.socialLvl - 1].labelDeco));
        SocialCapThumbUnFold.sprite = SocialCapThumbFold.sprite;
    }

    public void InitFriends()
    {
        GameObject friend = PreloadAssets.Instance.GetAssets("friend");
        // The row count is capped at 50; it also sets the collect prices below.
        int f = FriendsProfileManager.socialProfile.players.Count > 50 ? 50 : FriendsProfileManager.socialProfile.players.Count;
        // Starts at index 1, so the player at index 0 gets no row.
        for (int i = 1; i < f; i++)
        {
            GameObject f1 = (GameObject)Instantiate(friend);
            f1.name = friend.name;
            f1.transform.SetParent(FriendsParent, false);

            FriendsUIManager r1 = f1.GetComponent<FriendsUIManager>();
            SocialPlayer sP = FriendsProfileManager.socialProfile.players[i];
            r1.Init(FManager, sP.facebookId, string.Empty, FManager.IsAvailable(sP.facebookId), null, sP.friendLvl.ToString(), sP.nbStars);

            FacebookManager.Instance.GetFacebookData(FriendsProfileManager.socialProfile.players[i].facebookId);
            friends.Add(r1);

            // The collect and next buttons are shown only once at least one row exists.
            if(!CollectSoftButton.transform.parent.gameObject.activeSelf)
            {
                CollectSoftButton.transform.parent.gameObject.SetActive(true);
            }

            if (!CollectHardButton.transform.parent.gameObject.activeSelf)
            {
                CollectHardButton.transform.parent.gameObject.SetActive(true);
            }

            if (!NextButton.activeSelf)
            {
                NextButton.SetActive(true);
            }
        }

        FManager.SignIn.signTry = false;
        FManager.SignIn.Connected.SetActive(false);

        // Prices grow by one step per started block of ten: with f = 23, CeilToInt(2.3) = 3, so
        // soft costs 150 and hard costs 3. Both buttons start non-interactable.
        FManager.CostButtonSC.Amount = Mathf.CeilToInt(f * 0.1f) * 50;
        FManager.CostButtonSC.Id = TypeOfCurrency.Soft;
        CollectSoftText.text = FManager.CostButtonSC.Amount.ToString();
        CollectSoftImage.sprite = ProfileManager.GetCoinSprite((int)FManager.CostButtonSC.Id);
        CollectSoftButton.interactable = false;

        FManager.CostButtonHC.Amount = Mathf.CeilToInt(f * 0.1f);
        FManager.CostButtonHC.Id = TypeOfCurrency.Hard;
        CollectHardText.text = FManager.CostButtonHC.Amount.ToString();
        CollectHardImage.sprite = ProfileManager.GetCoinSprite((int)FManager.CostButtonHC.Id);
        CollectHardButton.interactable = false;
    }

    void InitFriend(string fId)
    {
        Debug.LogWarning("InitFriend " + fId);
        GameObject friend = PreloadAssets.Instance.GetAssets("friend");
        GameObject f1 = (GameObject)Instantiate(friend);
        f1.name = friend.name;
        f1.transform.SetParent(FriendsParent, false);

        FriendsUIManager r1 = f1.GetComponent<FriendsUIManager>();
        // Unlike InitFriends, only the level is set here; the row's other data depends on the
        // Facebook data request below.
        r1.SetLvl(FriendsProfileManager.socialProfile.players.Find(x => x.facebookId == fId).friendLvl);

        FacebookManager.Instance.GetFacebookData(fId);
        friends.Add(r1);

        if (!CollectSoftButton.transform.parent.gameObject.activeSelf)
        {
            CollectSoftButton.transform.parent.gameObject.SetActive(true);
        }

        if (!CollectHardButton.transform.parent.gameObject.activeSelf)
        {
            CollectHardButton.transform.parent.gameObject.SetActive(true);
        }

        if (!NextButton.activeSelf)
        {
            NextButton.SetActive(true);
        }
    }

    void InitRewards()
    {
        GameObject reward = PreloadAssets.Instance.GetAssets("reward");
        // At most five rewards, and never more than there are XP steps.
        for (int i = 0; i < FriendsProfileManager.SocialXPCap.xPStep.Count && i < 5; i++)
        {
            GameObject r1 = (GameObject)Instantiate(reward);
            r1.name = reward.name;
            r1.transform.SetParent(GalleryParent, false);
            Transform holder = r1.transform.FindChild("Holder");

            holder.FindChild("pack").GetComponent<Image>().sprite = Resources.Load<Sprite>(string.Format("City Builder/Thumb/Deco/{0}", FriendsProfileManager.SocialXPCap.xPStep[i].labelDeco));
            holder.Find("title").FindChild("Text").GetComponent<Text>().text = Localization.Instance.GetLabel(FriendsProfileManager.SocialXPCap.xPStep[i].labelDeco);
            SocialReward sr1 = r1.GetComponent<SocialReward>();
            // Passes i + 1 so each reward gets a 1-based level that matches socialLvl.
            sr1.Init(i + 1);
            gallery.Add(sr1);
        }
    }

    public void Init()
    {
        // Level is clamped to at most 5, matching the five rewards in the gallery.
        if (FriendsProfileManager.socialProfile.socialLvl >= 5)
        {
            FriendsProfileManager.socialProfile.socialLvl = 5;
        }

        // XP is clamped to 5000; the PlayerPrefs key is set only once, holding the clamped value.
        if (FriendsProfileManager.socialProfile.socialXP >= 5000)
        {
            FriendsProfileManager.socialProfile.socialXP = 5000;

            if (!PlayerPrefs.HasKey(above5000Key))
            {
                PlayerPrefs.SetInt(above5000Key, FriendsProfileManager.socialProfile.socialXP);
            }
        }

        // Must run after the level clamp, since socialLvl - 1 indexes xPStep.
        SocialCapThumbFold.sprite = Resources.Load<Sprite>(string.Format("City Builder/Thumb/Deco/{0}", FriendsProfileManager.SocialXPCap.xPStep[FriendsProfileManager.socialProfile.socialLvl - 1].labelDeco));
        SocialCapThumbUnFold.sprite = SocialCapThumbFold.sprite;
        InitRewards();
        // The fixed entries use ids "-1" to "-3", which UpdateFriends checks before looking up
        // real players.
        RivalUI.Init(FManager, "-1", "Francky", FManager.IsAvailable("-1"), null, "50", 5);
        Neighbour1.Init(FManager, "-2", Localization.Instance.GetLabel("neighbor_2"), FManager.IsAvailable("-2"), null, "35", 3);
        Neighbour2.Init(FManager, "-3", Localization.Instance.GetLabel("neighbor_3"), FManager.IsAvailable("-3"), null, "20", 1);
    }

    void SetupNewFriend()
    {
        // Sends an AcceptFriend request for each Facebook friend not yet in the profile, without
        // going past 50 players.
        if (FriendsProfileManager.socialProfile.players.Count < 50)
        {
            //Try adding some facebook friends
            List<FacebookManager.Friend> friends2 = FacebookManager.Instance.FriendsToggleData.FindAll(x => FriendsProfileManager.socialProfile.players.Find(y => y.facebookId == x.Id) == null);

            // The bound counts existing players: with 47 players and 10 candidates, i runs 0 to 2,
            // so 3 requests are sent.
            for (int i = 0; i < friends2.Count && i + FriendsProfileManager.socialProfile.players.Count < 50; i++)
            {
                NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.AcceptFriend, friends2[i].Id);
            }
        }
    }

    IEnumerator GetThumb(string url, string k)
    {
        var www = new WWW(url);

        // Waits for the download to finish before reading the texture.
        yield return www;

        // The pivot is the sprite's centre and the rect covers the whole downloaded texture.
        Sprite sP = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
        FacebookManager.Instance.FBData[k].picture = sP;

        // Uses the row whose FBId equals k, the same key used for FBData.
        friends.Find(x => x.FBId == k).SetThumb(sP);
    }
}

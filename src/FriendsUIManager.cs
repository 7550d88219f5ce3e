/*
 * Drives one friend entry in the friends list. Init must run first: it stores the FriendsManager,
 * name, id and stars, then shows either the gift icons or a countdown ending 24 hours after the
 * friend's last visit. FixedUpdate copies the countdown text each tick and restores the friend's
 * gifts when it runs out. Load clears the hero list and hands the stored friend data to
 * FriendsManager to open that friend.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class FriendsUIManager : MonoBehaviour
{
    public Text FriendsName;
    public Text FriendsTimer;
    public GameObject FriendsGift;
    public Image FriendsThumb;
    public Text FriendsLvl;
    public CityBuilderTimer FriendsCBTimer;
    public Button FriendsButton;
    public List<Image> FriendsStars;

    private FriendsManager friendsManager;

    private bool onTimer;
    private TimeSpan timer;
    private string fName;
    private int fStar;
    private string fId;

    public string FBId
    {
        get
        {
            return fId;
        }
    }

    public int FStar
    {
        get
        {
            return fStar;
        }
    }

    /// <summary>
    /// fLvl is not used here; only availability and the countdown are refreshed.
    /// </summary>
    public void UpdateUI(bool isAvailable, string fLvl)
    {
        if (isAvailable)
        {
            InitAvailable();
        }
        else
        {
            FriendsGift.SetActive(false);
            FriendsTimer.transform.parent.gameObject.SetActive(true);
            // Remaining wait is 24 hours minus the time since the last visit: a visit 20 hours ago
            // leaves 4 hours, one 30 hours ago gives minus 6 hours and the gifts are restored at
            // once.
            System.DateTime end = friendsManager.GetLastVisit(fId);
            TimeSpan elapse = System.DateTime.UtcNow - end;
            timer = new TimeSpan(24, 0, 0) - elapse;

            if (timer.TotalDays < 0)
            {
                ResetAvailable();
            }
            else
            {
                FriendsCBTimer.LaunchTimer(timer);

                onTimer = true;
            }
        }
    }

    void FixedUpdate()
    {
        if (onTimer)
        {
            // Once the countdown finishes, polling stops and the gifts are restored.
            if (FriendsCBTimer.TimerIsInProgress())
            {
                FriendsTimer.text = FriendsCBTimer.GetTimer();
            }
            else
            {
                onTimer = false;
                ResetAvailable();
            }
        }
    }

    public void Load()
    {
        if (CityBuilderProfileManager.listHeros != null)
        {
            CityBuilderProfileManager.listHeros.Clear();
        }

        // Friend data is handed over before Load is called with the id; the hub object is hidden
        // afterwards.
        friendsManager.SetFriendData(FriendsThumb.sprite, fName, FriendsLvl.text, fStar);
        friendsManager.Load(fId);
        friendsManager.FHM.gameObject.SetActive(false);
    }

    public void SetLvl(int friendLvl)
    {
        FriendsLvl.text = friendLvl.ToString();
    }

    public void SetThumb(Sprite fThumb)
    {
        FriendsThumb.sprite = fThumb;
    }

    public void Init(FriendsManager fManager, string fId, string fName, bool isAvailable, Sprite fThumb, string fLvl, int nbStar)
    {
        friendsManager = fManager;
        this.fName = fName;
        this.fId = fId;
        fStar = nbStar;

        FriendsName.text = fName;

        if (isAvailable)
        {
            InitAvailable();
        }
        else
        {
            FriendsGift.SetActive(false);
            FriendsTimer.transform.parent.gameObject.SetActive(true);
            System.DateTime end = friendsManager.GetLastVisit(fId);
            TimeSpan elapse = System.DateTime.UtcNow - end;
            timer = new TimeSpan(24, 0, 0) - elapse;

            if (timer.TotalDays < 0)
            {
                ResetAvailable();
            }
            else
            {
                FriendsCBTimer.LaunchTimer(timer);

                onTimer = true;
            }
        }

        if (fThumb != null)
        {
            FriendsThumb.sprite = fThumb;
        }

        FriendsButton.interactable = true;
        // A level of "0" leaves the current level text unchanged.
        if (fLvl != "0")
        {
            FriendsLvl.text = fLvl;
        }

        // The first fStar star images are white and the rest translucent black; with 3 stars out
        // of 5, the last two are dimmed.
        for (int i = 0; i < FriendsStars.Count; ++i)
        {
            if (i < fStar)
            {
                FriendsStars[i].color = Color.white;
            }
            else
            {
                FriendsStars[i].color = new Color(0, 0, 0, 0.5f);
            }
        }
    }

    private void InitAvailable()
    {
        // Gift images are found by child name gift1, gift2 and so on; with 3 gifts and 1
        // remaining, gift1 is opaque while gift2 and gift3 are at half alpha.
        int gift = friendsManager.GetNbGiftRemaining(fId);

        FriendsGift.SetActive(true);
        FriendsTimer.transform.parent.gameObject.SetActive(false);

        for (int i = 0; i < friendsManager.NbGift; ++i)
        {
            Image g = FriendsGift.transform.FindChild(string.Format("gift{0}", i + 1)).GetComponent<Image>();
            Color c = g.color;
            if (i < gift)
            {
                c.a = 1.0f;
            }
            else
            {
                c.a = 0.5f;
            }
            g.color = c;
        }

        // Both hub collect buttons are enabled whenever an entry shows as available.
        friendsManager.FHM.CollectSoftButton.interactable = true;
        friendsManager.FHM.CollectHardButton.interactable = true;
    }

    private void ResetAvailable()
    {
        FriendsTimer.transform.parent.gameObject.SetActive(false);
        FriendsGift.SetActive(true);

        // The friend's gifts are restored in FriendsManager and every gift icon is set to full
        // alpha.
        friendsManager.RestoreGift(fId);

        for (int i = 0; i < friendsManager.NbGift; ++i)
        {
            Image g = FriendsGift.transform.FindChild(string.Format("gift{0}", i + 1)).GetComponent<Image>();
            Color c = g.color;
            c.a = 1.0f;
            g.color = c;
        }
    }
}

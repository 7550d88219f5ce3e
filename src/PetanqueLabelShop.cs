/*
 * Shop entry for a petanque theme or ball, whose kind and number are read from split[1] and
 * split[2]. Clicking an owned item applies it, and any other click opens a purchase pop-up.
 * Enabling the entry hides the 3D ball selection. When DelayBall3D is set, the preview ball
 * appears after the entry's animation ends. Cancelling or buying hides the preview and restores
 * the selection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class PetanqueLabelShop : SetLabelShop
{
    public GameObject BallSelectionMenu, ThemeSelectionMenu;
    public PetanqueMenuBallSelection PMBS;
    public PetanqueManager PM;
    public GameObject PopUpParent;
    public List<GameObject> BallSelection3D;
    public GameObject Ball3D;
    public bool DelayBall3D;
    public ScrollRect ScrollView;
    Animator currentAnimator;
    bool delayBall3D;

    public override void Click()
    {
        string name = string.Format("{0}_{1}", split[1], split[2]);
        if (PetanqueProfileManager.ItemPurchased(name))
        {
            if (split[1] == "Theme")
            {
                BallSelectionMenu.SetActive(true);
                ThemeSelectionMenu.SetActive(false);
                if (PM != null)
                    PM.UseTheme(int.Parse(split[2]));
            }
            else
            {
                int id;
                if (int.TryParse(split[2], out id))
                {
                    // Ball numbers are 1-based, so Ball_3 selects index 2.
                    PMBS.SetBall(id - 1);
                }
            }
        }
        else if (PopUp != null)
        {
            InitPopUp();
            if (PopUpParent != null)
                PopUpParent.SetActive(true);
        }
        else if (PopUpHC != null)
        {
            // Falls back to PopUpHC when PopUp is null.
            InitPopUp(true);
            if (PopUpParent != null)
                PopUpParent.SetActive(true);
        }
    }

    /// <summary>
    /// Exposes the base Click, which this override otherwise hides.
    /// </summary>
    public void baseClick()
    {
        base.Click();
    }

    public override void InitPopUp()
    {
        ((PetanqueLabelShop)PopUp).ScrollView = ScrollView;
        base.InitPopUp();
    }

    public override void CancelPurchase()
    {
        PopUpParent.SetActive(false);
        ChangeBall3D(true);
        HideBallSelection(false);
        Debug.Log("Cancel Item");
    }

    void Update()
    {
        // Waits for AnimIsEnded on this object, then shows the preview ball once.
        if (delayBall3D && GetComponent<AnimIsEnded>().IsEnded)
        {
            ChangeBall3D(false);
            delayBall3D = false;
        }
    }

    void ChangeBall3D(bool showSelection)
    {
        int id;
        // Does nothing unless this entry is a ball with a numeric id and a preview object. The
        // material index uses the same 1-based to 0-based shift.
        if (split[1] == "Ball" && Ball3D != null && int.TryParse(split[2], out id))
        {
            Ball3D.GetComponent<Renderer>().material = PMBS.BallMats[id - 1];
            Ball3D.SetActive(!showSelection);
        }
    }

    void HideBallSelection(bool hide)
    {
        foreach (GameObject go in BallSelection3D)
        {
            Debug.Log("h " + hide);
            go.SetActive(!hide);
        }
    }

    protected override void AddItemToProfile()
    {
        Debug.Log("Add Item");
        if (split[1] == "Theme" && PM != null)
        {
            PM.UseTheme(int.Parse(split[2]));
        }
        ChangeBall3D(true);
        HideBallSelection(false);

        base.AddItemToProfile();
        if (split[1] == "Ball")
        {
            // The view scrolls back to its start and the packs are re-sorted before the bought
            // ball is selected. With several selectors, SetBall(true) is also called.
            if (ScrollView != null)
            {
                ScrollView.horizontalScrollbar.value = 0;
                ScrollView.content.anchoredPosition = Vector2.zero;
            }
            PMBS.SortBallPacks();
            PMBS.SetBall(int.Parse(split[2]) - 1);
            if (!PMBS.OnlyOneSelector)
                PMBS.SetBall(true);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        delayBall3D = DelayBall3D;
        currentAnimator = GetComponent<Animator>();
        HideBallSelection(true);
    }

    protected override void SetTitle()
    {
        // Builds a lowercase key, such as <gametype>_ball_3 for a Ball_3 entry.
        Title.text = Localization.Instance.GetLabel(string.Format("{0}_{1}_{2}", GameType.ToString().ToLower(), split[1].ToLower(), split[2].ToLower()));
    }
}

/*
 * Arrow button that either scrolls a shop field or loads the next hero preview. Start finds the
 * hero interface through a fixed child path, and Update locks the button while the shop tutorial
 * runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ArrowNavigation : MonoBehaviour
{
    public ShopManager Shop;
    public ShopManager.ShopField Field;

    public Nav Sign;

    public ScrollNavigation sN;
    public Button Btn;

    /// <summary>
    /// Left is 1 and Right is -1, passed as an int to ArrowScroll.
    /// </summary>
    public enum Nav
    {
        None = 0,
        Left = 1,
        Right = -1
    }
    // CALLER
    public void Click()
    {
        if (Shop != null) // SHOP
        {
            
            sN.Scroll(Shop.ArrowScroll(Field, (int)Sign),Shop.ScrollTime);
        }
        else if (linkToInterfaceHero != null) // HEROS SELECTION
        {
            linkToInterfaceHero.ClearPreviewAndLoadNextHero();
            
        }
    }
    void Update()
    {
        if (Shop != null)
        {
            if (Shop.CBM.TutoManager.startTuto)
            {
                Btn.interactable = false;
            }
            else
            {
                Btn.interactable = true;
            }
        }

    }
    /// <summary>
    /// Stays null when the scroll's parent is named ball_selection, so Click then does nothing
    /// unless a Shop is set.
    /// </summary>
    CityBuilderInterfaceHeros linkToInterfaceHero;
    void Start()
    {
        if (!string.Equals(sN.transform.parent.name, "ball_selection"))
        {
            linkToInterfaceHero = transform.parent.parent.GetChild(0).GetChild(1).GetChild(0).GetComponent<CityBuilderButtonHead>().interfacehero;
        }
    }
}

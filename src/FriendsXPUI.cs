/*
 * Shows social XP, capped at 5000, against the current level cap as text and as a scrollbar fill,
 * and toggles the bar's parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendsXPUI : MonoBehaviour
{

    public Scrollbar myScrollbar;
    public Text Cap;
    public Text XP;

    public void RefreshUI()
    {
        if (FriendsProfileManager.SocialProfile == null)
        {
            return;
        }

        int xp = FriendsProfileManager.SocialProfile.socialXP;

        if (xp >= 5000)
        {
            xp = 5000;
        }

        int xpCap = FriendsProfileManager.GetSocialXPCap();
        Cap.text = xpCap.ToString();
        XP.text = xp.ToString();

        if (xp > 0)
        {
            float value = ((float)(xp) / xpCap);
            // The ratio is divided by 10 until it drops below 1: 300 XP on a 200 cap gives 1.5,
            // shown as 0.15, while 100 of 200 stays 0.5.
            for (; (int)value > 0; value /= 10.0f) { }

            myScrollbar.size = value;

            if (xp >= 5000)
            {
                myScrollbar.size = 1;
            }
        }
        else
        {
            myScrollbar.size = 0;
        }
    }

    public void Show()
    {
        myScrollbar.transform.parent.gameObject.SetActive(true);
    }

    public void Hide()
    {
        myScrollbar.transform.parent.gameObject.SetActive(false);
    }
}

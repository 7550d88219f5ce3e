/*
 * Decides when to show a rate-the-game popup from the RATEUS PlayerPrefs value. An absent key
 * means the player has never answered, 0 means never show it again, and a positive number is the
 * level at which to remind them. The button handlers update that value and hide the popup.
 */
using UnityEngine;

public class PopupRateUs : MonoBehaviour, IPopUp
{
    public int levelFilter = 8;

    public PopupRateUs()
    {
    }

    /// <summary>
    /// True only when the player has chosen never to be asked again.
    /// </summary>
    public bool HasBeenPopupBeenShown()
    {
        bool shown = false;
        if (PlayerPrefs.HasKey("RATEUS") && PlayerPrefs.GetInt("RATEUS") == 0) {
            shown = true;
        }
        return shown;
    }

    /// <summary>
    /// For example, with no key and levelFilter at 8, the popup appears from level 8. After
    /// RemindMeLater at level 8, it waits until level 9.
    /// </summary>
    public bool ShouldItBeShown()
    {
        bool shouldShow = false;
        if(!PlayerPrefs.HasKey("RATEUS"))
        {
            if(CityBuilderProfileManager.GetLevelCamping() >= this.levelFilter)
            {
                shouldShow = true;
            }
        }
        else
        {
            int reminderLevel = PlayerPrefs.GetInt("RATEUS");
            if(reminderLevel != 0 && CityBuilderProfileManager.GetLevelCamping() >= reminderLevel)
            {
                shouldShow = true;
            }
        }
        return shouldShow;
    }

    public void ShowPopup()
    {
        base.gameObject.SetActive(true);
    }

    public void HidePopup()
    {
        base.gameObject.SetActive(false);
    }

    public void RedirectToTheStore()
    {
        this.NeverShowDialogAgain();
        Application.OpenURL("market://details?id=com.ZalteTro.CampingParadise");
        base.gameObject.SetActive(false);
    }

    public void RemindMeLater()
    {
        int nextLevel = CityBuilderProfileManager.GetLevelCamping() + 1;
        PlayerPrefs.SetInt("RATEUS", nextLevel);
        PlayerPrefs.Save();
        base.gameObject.SetActive(false);
    }

    public void DoNotRemindMeLater()
    {
        this.NeverShowDialogAgain();
        base.gameObject.SetActive(false);
    }

    private void NeverShowDialogAgain()
    {
        PlayerPrefs.SetInt("RATEUS", 0);
        PlayerPrefs.Save();
    }
}

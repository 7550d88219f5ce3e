using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static XMLStructure;

public class PopupTests
{
    // The camping scene's popup holder after the save is processed, at this camping level.
    static (GameObject simple, GameObject rateUs) Scene(int level)
    {
        Engine.Quit();
        CityBuilderProfileManager.playerSave = new CityBuilderPlayerSave { player = new CityBuilderPlayerSave.Player { levelCamping = level } };
        typeof(CityBuilderProfileManager).GetField("saveHasBeenProcessed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        GameObject simple = new GameObject("rewardInfo", typeof(SimplePopup));
        simple.GetComponent<SimplePopup>().playerPrefKey = "POPUP_REWARD";
        GameObject rateUs = new GameObject("rateUs", typeof(PopupRateUs));
        PopupManager manager = new GameObject("popups", typeof(PopupManager)).GetComponent<PopupManager>();
        manager.popupList = new List<GameObject> { simple, rateUs };
        Engine.RunUntil(() => false, 0.3f);
        return (simple, rateUs);
    }

    [Fact]
    public void PopupDueShowsOnceAndNotAgain()
    {
        PlayerPrefs.DeleteAll();
        var (simple, rateUs) = Scene(3);
        Assert.False(simple.activeSelf);
        Assert.False(rateUs.activeSelf);

        (simple, rateUs) = Scene(8);
        Assert.True(simple.activeSelf);
        Assert.False(rateUs.activeSelf);

        // Next time the reward popup is spent and the rate-us one is due.
        (simple, rateUs) = Scene(8);
        Assert.False(simple.activeSelf);
        Assert.True(rateUs.activeSelf);
        Engine.Quit();
    }
}

using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static XMLStructure.Currencies;

/// <summary>
/// The camping's controller in the offline "city" scene that `host client offline` builds.
/// </summary>
public class CityBuilderManagerTests
{
    internal static RaycastHit HitAt(Vector3 point)
    {
        object hit = new RaycastHit();
        typeof(RaycastHit).GetProperty("point").SetValue(hit, point);
        return (RaycastHit)hit;
    }

    /// <summary>
    /// The shop's tile showing that item: the shop left by its back button if open, opened by the
    /// HUD's button, then the category's button (the one titled with its label) pressed.
    /// </summary>
    internal static ShopItemV2 Tile(CityBuilderManager cm, string category, string id)
    {
        while (cm.ClassicShop.gameObject.activeSelf)
            Press(cm.ClassicShop.gameObject, "btn_back");
        Press(cm.TutoManager.Shop, "btn_shop");
        cm.ClassicShop.contentHolder.GetComponentsInChildren<ShopCategoryButton>()
            .First(b => b.gameObject.activeSelf && b.categoryTitle.text == Localization.Instance.GetLabel(category)).GetComponent<Button>().onClick.Invoke();
        return cm.ClassicShop.Items.Select(x => x.GetComponent<ShopItemV2>()).First(x => x.gameObject.activeSelf && x.CurrentItem.Id == id);
    }

    [Fact]
    public void MapLoadsThenCurrenciesXpAndClicksGoThroughTheController()
    {
        CityBuilderManager cm = OfflineCamping.Loaded();
        Assert.False(cm.loadingMapInProgress);
        Assert.Equal(6, cm.Plots.Count);
        Assert.Contains(cm.Plots[0].Buildings, b => b.BuildingSettings.Name == "relic_reception");
        // Its energy cap is what its three mini-game buildings yield.
        Assert.Equal(30, cm.MaxEnergy);

        // A debit beyond what the player has is refused; one within it is taken.
        int soft = ProfileManager.GetCurrencyAmount(TypeOfCurrency.Soft).Value;
        Assert.False(cm.DebitCurrencyCB(TypeOfCurrency.Soft, soft + 1));
        Assert.Equal(soft, ProfileManager.GetCurrencyAmount(TypeOfCurrency.Soft));
        Assert.True(cm.DebitCurrencyCB(TypeOfCurrency.Soft, 10));
        Assert.Equal(soft - 10, ProfileManager.GetCurrencyAmount(TypeOfCurrency.Soft));

        int level = CityBuilderProfileManager.GetLevelCamping();
        cm.SetXPCampingCB(100000);
        Assert.True(CityBuilderProfileManager.GetLevelCamping() > level);

        // A click on the relic selects it while playing, and only places while building.
        Building relic = cm.Plots[0].Buildings.First(b => b.BuildingSettings.Name == "relic_reception");
        Vector3 onRelic = relic.transform.position + new Vector3(-0.5f, 0, 0.5f);
        GameObject focus;
        cm.ClickUp(HitAt(onRelic), out focus);
        Assert.Equal(relic.gameObject, focus);
        cm.CurrentGamePhase = CityBuilderManager.GamePhase.Build;
        Assert.False(cm.ClickUp(HitAt(onRelic), out focus));
        Assert.Null(focus);
    }

    internal static void Press(GameObject holder, string button) => Tap(holder.transform.Find(button).GetComponent<Button>());

    [Fact]
    public void ADecoAndARoadArePlacedMovedInTheArchitectAndStoredBack()
    {
        // A new player who skips the tutorial.
        CityBuilderManager cm = OfflineCamping.Loaded();
        Assert.True(Engine.RunUntil(() => cm.TutoManager.start, 5));
        Assert.True(Scenes.Press("skiptuto"));
        Engine.Frame();
        BuildingManager bm = cm.Plots[0].BManager;
        cm.CreditCurrencyCB(TypeOfCurrency.Soft, 1000);
        foreach (string id in new[] { "deco_1", "road_1" })
        {
            Tile(cm, id == "road_1" ? "cat_roads" : "cat_decos", id).itemButton.onClick.Invoke();
            Press(bm.CanvasImage, "Valid");
            Building b = cm.Plots[0].Buildings.Single(x => x.BuildingSettings.Name == id);
            Press(bm.CanvasImage, "Cancel");
            int stored = CityBuilderProfileManager.GetQuantityItem(id);

            // Picked up in the architect's mode, dragged three cells away and put down there.
            Press(cm.TutoManager.Menu, "btn_architect");
            Vector3 to = b.transform.position + new Vector3(-3, 0, 3);
            GameObject focus;
            cm.ClickUp(HitAt(b.transform.position + new Vector3(-0.5f, 0, 0.5f)), out focus);
            cm.Move(HitAt(to + new Vector3(-0.5f, 0, 0.5f)));
            Press(bm.CanvasImage, "Valid");
            Assert.Equal(to, b.transform.position);

            cm.ClickUp(HitAt(to + new Vector3(-0.5f, 0, 0.5f)), out focus);
            Press(bm.StockObject, "btn");
            Assert.True(b == null);
            Assert.Equal(stored + 1, CityBuilderProfileManager.GetQuantityItem(id));
            Press(cm.Archi.gameObject, "btn_close");
        }
    }

    [Fact]
    public void ANewPlayerPlaysTheTutorialToItsEndAndKeepsTheCampingOnReload()
    {
        // A new player: the licence accepted by its button, the logo's time waited out.
        Scenes.Register("client");
        Scenes.Offline = true;
        SceneManager.LoadScene("start");
        Engine.Frame();
        Assert.True(Scenes.Press("accept"));
        CityBuilderManager cm = OfflineCamping.InCamping();
        CityBuilderTutoManager tuto = cm.TutoManager;
        Assert.True(Engine.RunUntil(() => tuto.start, 5));
        while (tuto.startTuto)
        {
            // The press or tap that the shown step waits for, made as the player makes it.
            int step = tuto.currentStep;
            string target = CityBuilderProfileManager.CityTuto.stepTuto[step - 1].targetClick;
            GameObject focus;
            if (target == "hero_1")
                cm.ClickUp(HitAt(cm.BuilderHerosManager.Heros[0].transform.position), out focus);
            else if (target == "Item_4")
            {
                // The shop's tent, then the placement's confirm button.
                Assert.True(Scenes.Press("shop"));
                Tap(cm.ClassicShop.contentHolder.GetComponentsInChildren<ShopCategoryButton>().First(b => b.gameObject.activeSelf && b.categoryTitle.text == Localization.Instance.GetLabel("cat_houses")).GetComponent<Button>());
                Tap(cm.ClassicShop.Items.First(x => x.name == target).GetComponent<ShopItemV2>().itemButton);
                Assert.True(Scenes.Press("valid"));
            }
            else
                Assert.True(Scenes.Press(target == "Dial" ? "next" : target), "step " + step + " (" + target + ") has no shown button");
            // The player's pace: a tenth of a second to the next press.
            Engine.RunUntil(() => false, 0.1f);
            Assert.True(step + 1 == tuto.currentStep, "step " + step + " (" + target + ") left at " + tuto.currentStep);
        }
        Assert.True(CityBuilderProfileManager.CityTuto.stepTuto.Count >= 70);
        // Its last line read, the camping with its HUD.
        Assert.True(Scenes.Press("next"));
        Engine.Frame();
        Assert.True(tuto.Menu.activeInHierarchy && tuto.Shop.activeInHierarchy && tuto.Staff.activeInHierarchy && !cm.dial.dialGo.activeInHierarchy);

        // The next start keeps the tent, shows the calendar and neither the dialogue nor the level-up popup.
        Engine.Quit();
        OfflineCamping.Start();
        cm = OfflineCamping.InCamping();
        Engine.Frame();
        Assert.False(cm.TutoManager.startTuto);
        Assert.Contains(cm.Plots[0].Buildings, b => b.BuildingSettings.Name == "house_1");
        Assert.True(cm.CBC.gameObject.activeSelf);
        Assert.False(cm.dial.dialGo.activeInHierarchy);
        Assert.False(cm.dial.levelupGo.activeInHierarchy);
    }

    /// <summary>
    /// A tap on a button of the screen: only a shown and enabled one takes it.
    /// </summary>
    internal static void Tap(Button button)
    {
        Assert.True(button.gameObject.activeInHierarchy && button.interactable, button.name + " is not shown");
        button.onClick.Invoke();
    }

    [Fact]
    public void TheTutorialIsSkippedToItsLastStep()
    {
        CityBuilderManager cm = OfflineCamping.Loaded();
        Assert.True(Engine.RunUntil(() => cm.TutoManager.start, 5));
        Assert.True(Scenes.Press("skiptuto"));
        Engine.Frame();
        Assert.False(cm.TutoManager.startTuto);
        Assert.Equal(CityBuilderProfileManager.CityTuto.stepTuto.Count, CityBuilderProfileManager.PlayerSave.player.currentStepTuto);
        Assert.True(cm.TutoManager.Menu.activeSelf);
    }
}

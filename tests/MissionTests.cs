using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static XMLStructure;

/// <summary>
/// The first missions, counted, paid and followed by the next (the star mission last); a mission's
/// progress shown and skipped for hard currency; the star mission's popup; the area-purchase quest: its locked
/// area's level, read from the shipped missions and buildings, and its click once the player reaches
/// it, in the camping that `host client` builds offline.
/// </summary>
public class MissionTests
{
    static int Plot2UnlockLevel() =>
        XMLManager.OpenXml<CityBuilderBuildingsSettings>("City Builder/XML/buildings").BuildingsSettings.Single(b => b.Name == "plot_2").BuildingsEvolutionSettings[0].UnlockLvl;

    [Fact]
    public void TheAreaMissionAsksForItsPlotsUnlockLevelAndAMissionBuyingNoPlotForNone()
    {
        // What CityBuilderProfileManager.OnEnable loads.
        typeof(CityBuilderProfileManager).GetField("mission", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, XMLManager.OpenXml<CityBuilderMission>("City Builder/XML/mission"));
        typeof(CityBuilderProfileManager).GetField("buildings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, XMLManager.OpenXml<CityBuilderBuildingsSettings>("City Builder/XML/buildings"));
        Assert.Equal(new[] { Plot2UnlockLevel() }, LockedAreaPlayMakerHelper.GetLockedAreaRequirementsFromMission("mission_1_3"));
        Assert.Null(LockedAreaPlayMakerHelper.GetLockedAreaRequirementsFromMission("mission_1_1"));
    }

    /// <summary>
    /// The quest list of a player past the tutorial at that level, those missions done, once it is shown.
    /// </summary>
    static CityBuilderMissionInterface Quests(int level, params string[] done)
    {
        Engine.Quit();
        XMLManager.SaveXml(Application.persistentDataPath, "CityBuilderSavePlayer", new CityBuilderPlayerSave { player = new CityBuilderPlayerSave.Player {
            levelCamping = level, currentStepTuto = 100, heros = new List<HeroSave>(), MissionComplete = done.ToList() } });
        OfflineCamping.Start();

        CityBuilderMissionInterface quests = null;
        Assert.True(Engine.RunUntil(() => (quests = GameObject.Find("CityManager")?.GetComponent<CityBuilderMissionInterface>()) != null
            && quests.listButtonQuest.Count > 0, 20));
        // Its buttons start.
        Engine.Frame();
        return quests;
    }

    /// <summary>
    /// That button pressed, as shown.
    /// </summary>
    static void Press(GameObject button)
    {
        Assert.True(button.activeInHierarchy);
        button.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
    }

    static int Amount(Currencies.TypeOfCurrency id) => ProfileManager.GetCurrencyAmount(id) ?? -1;

    [Fact]
    public void TheFirstMissionsAreCountedPaidAndEachGivesTheNext()
    {
        // A new player past the tutorial, at the level of the area that the third mission buys.
        CityBuilderMissionInterface quests = Quests(Plot2UnlockLevel());
        CityBuilderManager cm = quests.cm;
        int Soft() => ProfileManager.GetCurrencyAmount(Currencies.TypeOfCurrency.Soft).Value;
        // The quest's button once its list shows it (and the mission is started).
        CityBuilderButtonQuest Given(string id)
        {
            Assert.True(Engine.RunUntil(() => quests.listButtonQuest.Exists(b => b.GetComponent<CityBuilderButtonQuest>().mission.ID == id), 3));
            Engine.Frame();
            return quests.listButtonQuest.Single(b => b.GetComponent<CityBuilderButtonQuest>().mission.ID == id).GetComponent<CityBuilderButtonQuest>();
        }
        // The finished quest tapped, then its end dialogue's button.
        void Collect(CityBuilderButtonQuest quest)
        {
            Assert.True(CityBuilderProfileManager.PlayerSave.player.MissionsStock.Single(m => m.ID == quest.mission.ID).Finish);
            Press(quest.transform.Find("button").gameObject);
            Assert.Equal(quest.mission.ID + "_end", quests.dialogue.texte.text);
            Press(quests.dialogue.collectBtn);
            Assert.Contains(quest.mission.ID, CityBuilderProfileManager.PlayerSave.player.MissionComplete);
        }

        // The new game's house, in the inventory, counts for the first.
        int soft = Soft();
        Collect(Given("mission_1_1"));
        Assert.Equal(soft + 100, Soft());

        // The second asks for a hero's task, which reports itself done.
        CityBuilderButtonQuest second = Given("mission_1_2");
        cm.GetComponent<CityBuilderMissionManager>().FinshTask("task_04");
        Collect(second);

        // The third, the area bought in the shop.
        CityBuilderButtonQuest third = Given("mission_1_3");
        CityBuilderManagerTests.Tile(cm, "cat_plots", "plot_2").itemButton.onClick.Invoke();
        soft = Soft();
        Collect(third);
        Assert.Equal(soft + 200, Soft());
        // The star mission comes next.
        Assert.Equal("mission_star_1", CityBuilderProfileManager.PlayerSave.player.MissionsStock.Single().ID);
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(-1, false)]
    public void TheAreaQuestIsClickedOnlyOnceThePlayersLevelMeetsItsPlot(int levelAbovePlot, bool clicked)
    {
        // The quests before it are done, so the area quest comes next.
        CityBuilderMissionInterface quests = Quests(Plot2UnlockLevel() + levelAbovePlot, "mission_1_1", "mission_1_2");

        GameObject button = quests.listButtonQuest.Single();
        Assert.Equal("mission_1_3", button.GetComponent<CityBuilderButtonQuest>().mission.ID);
        Assert.Equal(clicked, quests.dialogue.objAfterDial == button);
        Assert.Equal(clicked, quests.dialogue.actionAfterDial == CityBuilderDial.AfterDial.quest);
    }

    [Fact]
    public void AMissionShowsItsProgressAndIsSkippedForHardCurrency()
    {
        // The area quest, below its plot's level (so not clicked at once).
        CityBuilderMissionInterface quests = Quests(Plot2UnlockLevel() - 1, "mission_1_1", "mission_1_2");
        CityBuilderDial dial = quests.dialogue;
        int hard = Amount(Currencies.TypeOfCurrency.Hard), soft = Amount(Currencies.TypeOfCurrency.Soft);
        Press(quests.listButtonQuest.Single().transform.Find("button").gameObject);
        Press(dial.btnOk);

        Assert.Equal("0/1", dial.objectifCounter.text);
        Assert.True(dial.goToButton.activeSelf);
        Assert.True(dial.skipMissionButton.activeSelf);
        Assert.Equal("5", dial.skipMissionButton.GetComponentInChildren<SetLabel>().suffix);

        Press(dial.skipMissionButton);
        Assert.True(dial.skipMissionConfirmPopup.activeSelf);
        Press(dial.skipMissionConfirmPopup.transform.Find("btnYes").gameObject);
        Assert.Equal(hard - 5, Amount(Currencies.TypeOfCurrency.Hard));
        Assert.Equal(soft + 200, Amount(Currencies.TypeOfCurrency.Soft));
        Assert.Contains("mission_1_3", CityBuilderProfileManager.PlayerSave.player.MissionComplete);
        Assert.Equal("mission_star_1", CityBuilderProfileManager.PlayerSave.player.MissionsStock.Single().ID);
    }

    [Fact]
    public void AStarMissionsDialogueEndsOnItsPopupOfThreeGoals()
    {
        CityBuilderMissionInterface quests = Quests(2, "mission_1_1", "mission_1_2", "mission_1_3");
        CityBuilderDial dial = quests.dialogue;
        CityBuilderButtonQuest star = quests.listButtonQuest.Single().GetComponent<CityBuilderButtonQuest>();
        Assert.Equal(3, star.mission.goals.Count);

        Press(star.transform.Find("button").gameObject);
        CityBuilderStarPopup popup = quests.popupStar.GetComponent<CityBuilderStarPopup>();
        Assert.Equal(star.mission.goals.Select(g => g.count.ToString()), new[] { popup.currentObjectif1.text, popup.currentObjectif2.text, popup.currentObjectif3.text });
        // Its dialogue's second line, then the popup.
        Press(dial.btnOk);
        Assert.False(popup.questPopup.activeSelf);
        Press(dial.btnOk);
        Assert.True(popup.questPopup.activeSelf);
        Assert.False(dial.dialGo.activeSelf);
    }
}

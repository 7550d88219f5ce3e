using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static XMLStructure;

/// <summary>
/// The first missions, counted, paid and followed by the next; the area-purchase quest: its locked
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

    [Fact]
    public void TheFirstMissionsAreCountedPaidAndEachGivesTheNext()
    {
        Engine.Quit();
        // A new player past the tutorial, at the level of the area that the third mission buys.
        XMLManager.SaveXml(Application.persistentDataPath, "CityBuilderSavePlayer", new CityBuilderPlayerSave { player = new CityBuilderPlayerSave.Player {
            levelCamping = Plot2UnlockLevel(), currentStepTuto = 100, heros = new List<HeroSave>() } });
        OfflineCamping.Start();
        CityBuilderMissionInterface quests = null;
        Assert.True(Engine.RunUntil(() => (quests = GameObject.Find("CityManager")?.GetComponent<CityBuilderMissionInterface>()) != null
            && quests.listButtonQuest.Count > 0, 20));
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
            quest.BehaviorOnClicked();
            Assert.Equal(quest.mission.ID + "_end", quests.dialogue.texte.text);
            quests.dialogue.NextAction();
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
        cm.OpenShop();
        cm.ClassicShop.SetCategory("cat_plots");
        cm.ClassicShop.Items.Select(x => x.GetComponent<ShopItemV2>()).First(x => x.gameObject.activeSelf && x.CurrentItem.Id == "plot_2").Buy();
        soft = Soft();
        Collect(third);
        Assert.Equal(soft + 200, Soft());
        Assert.Empty(CityBuilderProfileManager.PlayerSave.player.MissionsStock);
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(-1, false)]
    public void TheAreaQuestIsClickedOnlyOnceThePlayersLevelMeetsItsPlot(int levelAbovePlot, bool clicked)
    {
        Engine.Quit();
        // The quests before it are done, so the area quest comes next.
        XMLManager.SaveXml(Application.persistentDataPath, "CityBuilderSavePlayer", new CityBuilderPlayerSave { player = new CityBuilderPlayerSave.Player {
            levelCamping = Plot2UnlockLevel() + levelAbovePlot, currentStepTuto = 100, heros = new List<HeroSave>(), MissionComplete = new List<string> { "mission_1_1", "mission_1_2" } } });
        OfflineCamping.Start();

        CityBuilderMissionInterface quests = null;
        Assert.True(Engine.RunUntil(() => (quests = GameObject.Find("CityManager")?.GetComponent<CityBuilderMissionInterface>()) != null
            && quests.listButtonQuest.Count > 0, 20));

        GameObject button = quests.listButtonQuest.Single();
        Assert.Equal("mission_1_3", button.GetComponent<CityBuilderButtonQuest>().mission.ID);
        Assert.Equal(clicked, quests.dialogue.objAfterDial == button);
        Assert.Equal(clicked, quests.dialogue.actionAfterDial == CityBuilderDial.AfterDial.quest);
    }
}

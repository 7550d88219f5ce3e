using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static XMLStructure;

/// <summary>
/// The area-purchase quest: its locked area's level, read from the shipped missions and buildings,
/// and its click once the player reaches it, in the camping that `host client` builds offline.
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

/*
 * Checks the game's shipped XML data files. The first test walks ShippedFiles, a lazy iterator of
 * (type, path) pairs, and opens each pair through XMLManager.OpenXml with that type, collecting
 * every path for which it returns null. The second test builds a new player's starting inventory
 * one id at a time through Server.AddInventoryItem. It then checks that inventory against the
 * shop, and checks the shop's items against the building, hero and accessory lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static XMLStructure;

public class DataTests
{
    /// <summary>
    /// Each of these folders under City Builder/XML holds a fakeGrid and six PlotBuilding files, so
    /// the four maps add 4 × 7 = 28 pairs.
    /// </summary>
    static readonly string[] Maps = { "BaseMap", "Social/RivalMap", "Social/Neighbour2", "Social/Neighbour3" };

    /// <summary>
    /// Yields the dictionary's files first, then each map's grid and plots, then the checkpoint
    /// saves: 29 + 28 + 14 = 71 pairs in all.
    /// </summary>
    static IEnumerable<(Type, string)> ShippedFiles()
    {
        // Keyed by the type a file is read as, so a type with several files lists them in one
        // array, as CityBuilderMission does for its two.
        var files = new Dictionary<Type, string[]>
        {
            { typeof(CityBuilderMission), new[] { "City Builder/XML/mission", "City Builder/XML/DailyMission" } },
            { typeof(CityBuilderBuildingsSettings), new[] { "City Builder/XML/buildings" } },
            { typeof(CityBuilderTasks), new[] { "City Builder/XML/task" } },
            { typeof(NewGameData), new[] { "City Builder/XML/NewGameData" } },
            { typeof(XpCap), new[] { "City Builder/XML/XpCap" } },
            { typeof(XpCapCompetence), new[] { "City Builder/XML/XpCapCompetence" } },
            { typeof(HerosModel), new[] { "City Builder/XML/Heros" } },
            { typeof(List<DailyCombo.Set>), new[] { "City Builder/XML/DailyCombo" } },
            { typeof(SocialXPCap), new[] { "City Builder/XML/SocialCap" } },
            { typeof(ShopItems), new[] { "Base/XML/shop" } },
            { typeof(MiniGolf), new[] { "Mini Golf/XML/exportTrack" } },
            { typeof(Runner), new[] { "Runner/XML/exportTrack" } },
            { typeof(Petanque), new[] { "Petanque/XML/settings" } },
            { typeof(TutoCityData), new[] { "City Builder/XML/TutorielCity" } },
            { typeof(CityBuilderShopInterface), new[] { "City Builder/XML/shopInterface" } },
            { typeof(HeroAccessories), new[] { "City Builder/XML/HeroAccessories" } },
            { typeof(DisasterFX), new[] { "City Builder/XML/DisasterFX" } },
            { typeof(MicroGame), new[] { "City Builder/XML/MicroGame" } },
            { typeof(ElementsCity), new[] { "City Builder/XML/Obstacle" } },
            { typeof(DialogueEditor), new[] { "City Builder/XML/Dial" } },
            { typeof(Achievements), new[] { "City Builder/XML/achievements" } },
            { typeof(SDTweak), new[] { "City Builder/XML/sdTweak" } },
            { typeof(MonthlySales), new[] { "City Builder/XML/monthlySales" } },
            { typeof(GamblingSettings), new[] { "Gambling/XML/Gamble" } },
            { typeof(Labels), new[] { "Base/XML/Loca/french" } },
            { typeof(MiniGolfDailyQuest), new[] { "Mini Golf/XML/dailyQuest" } },
            { typeof(RunnerDailyQuest), new[] { "Runner/XML/dailyQuest" } },
            { typeof(RunnerTutoData), new[] { "Runner/XML/Tutoriel" } },
        };
        // Flattens each entry into one pair per path, so the 28 entries give 29 pairs.
        foreach (var f in files)
            foreach (string path in f.Value)
                yield return (f.Key, path);
        foreach (string map in Maps)
        {
            yield return (typeof(CityBuilderGrid), "City Builder/XML/" + map + "/fakeGrid");
            // Plot files are numbered 0 to 5, one per plot of the map.
            for (int i = 0; i < 6; i++)
                yield return (typeof(CityBuilderBuildingInGrid.PlotBuilding), "City Builder/XML/" + map + "/PlotBuilding" + i);
        }
        // Checkpoints 0 to 2; every save file in them carries the _1 suffix.
        for (int c = 0; c < 3; c++)
        {
            string cp = "City Builder/XML/CheckPoint" + c + "/";
            yield return (typeof(CityBuilderPlayerSave), cp + "CityBuilderSavePlayer_1");
            yield return (typeof(Currencies), cp + "Currencies_1");
            yield return (typeof(CityBuilderInventory), cp + "CityBuilderInventory_1");
            yield return (typeof(CityBuilderBuildingInGrid.PlotBuilding), cp + "PlotBuilding0_1");
            // CheckPoint0 has no grid file, so it adds four pairs and the other two add five each.
            if (c > 0)
                yield return (typeof(CityBuilderGrid), cp + "CityBuilderGrid_1");
        }
    }

    [Fact]
    public void EveryShippedFileLoadsIntoTheTypeItsLoaderAsks()
    {
        // Looked up by name alone, which works only while XMLManager has a single public method of
        // that name; otherwise reflection throws.
        var open = typeof(XMLManager).GetMethod("OpenXml");
        // OpenXml is generic, so it is closed over each pair's type at run time and invoked with a
        // null target, as a static method. A file that fails to load gives null, and only its path
        // is kept.
        var failed = ShippedFiles().Where(f => open.MakeGenericMethod(f.Item1).Invoke(null, new object[] { f.Item2 }) == null).Select(f => f.Item2).ToList();
        // Checking the whole list reports every failing path at once, not only the first.
        Assert.Empty(failed);
    }

    [Fact]
    public void NewPlayersInventoryComesFromTheShopAndTheBuildings()
    {
        NewGameData data = XMLManager.OpenXml<NewGameData>("City Builder/XML/NewGameData");
        ShopItems shop = XMLManager.OpenXml<ShopItems>("Base/XML/shop");
        CityBuilderBuildingsSettings buildings = XMLManager.OpenXml<CityBuilderBuildingsSettings>("City Builder/XML/buildings");
        // Created only so that AddInventoryItem can be called on it.
        Server server = new GameObject("server", typeof(Server)).GetComponent<Server>();

        CityBuilderInventory inventory = new CityBuilderInventory { InventoryItem = new List<CityBuilderInventory.Item>() };
        // One unit per listed id, so a repeated id has to merge into an existing item.
        foreach (string id in data.IdObjInventory)
            server.AddInventoryItem(id, inventory, 1);

        // With ids a, a, b this expects two items, and the next line expects their quantities to
        // sum to 3.
        Assert.Equal(data.IdObjInventory.Distinct().Count(), inventory.InventoryItem.Count);
        Assert.Equal(data.IdObjInventory.Count, inventory.InventoryItem.Sum(i => i.Quantity));
        // Every starting item must be sold in the shop under the same id.
        Assert.All(inventory.InventoryItem, i => Assert.Contains(shop.CityBuilderShopItem.Items, s => s.Id == i.Name));
        HerosModel heroes = XMLManager.OpenXml<HerosModel>("City Builder/XML/Heros");
        HeroAccessories accessories = XMLManager.OpenXml<HeroAccessories>("City Builder/XML/HeroAccessories");
        // Currency and pack offers are skipped. Every other shop id must name a building, a hero
        // or a hero accessory, and a failure reports that id.
        Assert.All(shop.CityBuilderShopItem.Items.Where(s => s.Type != ShopItems.TypeOfItem.Currency && s.Type != ShopItems.TypeOfItem.Pack), s => Assert.True(buildings.BuildingsSettings.Any(b => b.Name == s.Id)
            || heroes.listHero.Any(h => h.name == s.Id) || accessories.AccessoriesList.Any(a => a.Id == s.Id), s.Id));
        Engine.Quit();
    }
}

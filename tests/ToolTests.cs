/*
 * Tests that the editor's export tools write data the game's loaders read back unchanged, and that
 * a walked mini golf track is rebuilt by its loader. Before any test runs, the Assets folder is
 * copied into a project folder beside the binaries, and CAMPING_RESOURCES is pointed at the copy's
 * Resources. Each test then runs with that project folder as its working directory. Dispose copies
 * the shipped files over the copy again and restores the currencies, so a test's writes don't
 * reach the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static XMLStructure;

/// <summary>
/// The editor tools, run as the editor runs them: in a project folder holding Assets/Resources. That
/// folder is a copy of the shipped one beside the test binaries, which CAMPING_RESOURCES points the
/// game's loaders at for the whole test run (the stand-in reads the setting once), so no test writes
/// into the repo.
/// </summary>
public class ToolTests : IDisposable
{
    /// <summary>
    /// shipped is set by the module initializer, and project is the root of the copy. Both are
    /// static so that initializer and every test share them.
    /// </summary>
    static string shipped, project = Path.Combine(AppContext.BaseDirectory, "project");
    readonly string cwd = Directory.GetCurrentDirectory();
    /// <summary>
    /// Captured when each test is constructed so that Dispose can put back whatever a test assigns
    /// to ProfileManager.currentCurrencies.
    /// </summary>
    readonly Currencies wallet = ProfileManager.currentCurrencies;

    /// <summary>
    /// Runs once, when the test assembly loads and before any test, so the variable already names
    /// the copy when the game's loaders first read it.
    /// </summary>
    [ModuleInitializer]
    internal static void PointResourcesAtCopy()
    {
        shipped = Environment.GetEnvironmentVariable("CAMPING_RESOURCES");
        // Used only if the variable is unset. It walks up from the binaries' folder to the first
        // ancestor holding Assets/Resources. If none is found, shipped stays null.
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); shipped == null && d != null; d = d.Parent)
            if (Directory.Exists(Path.Combine(d.FullName, "Assets", "Resources"))) shipped = Path.Combine(d.FullName, "Assets", "Resources");
        // Clears a copy left by an earlier run, so files from that run don't persist.
        if (Directory.Exists(project)) Directory.Delete(project, true);
        CopyShipped();
        Environment.SetEnvironmentVariable("CAMPING_RESOURCES", Path.Combine(project, "Assets", "Resources"));
    }

    /// <summary>
    /// Used both at startup and after each test. It only overwrites; a file that only a test
    /// created stays in the copy.
    /// </summary>
    static void CopyShipped()
    {
        // The whole Assets folder: the sounds' tool also lists the editor's Assets/Sounds.
        string assets = Path.GetFullPath(Path.Combine(shipped, ".."));
        // assets is the parent of Resources: ".../Assets/Resources" gives ".../Assets".
        foreach (string file in Directory.GetFiles(assets, "*", SearchOption.AllDirectories))
        {
            // Keeps the layout, so ".../Assets/Resources/Base/XML/shop.xml" lands at
            // "project/Assets/Resources/Base/XML/shop.xml".
            string copy = Path.Combine(project, "Assets", Path.GetRelativePath(assets, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy, true);
        }
    }

    public ToolTests() => Directory.SetCurrentDirectory(project);

    public void Dispose()
    {
        // The working directory is process-wide, so it goes back before the files are restored.
        Directory.SetCurrentDirectory(cwd);
        CopyShipped();
        ProfileManager.currentCurrencies = wallet;
    }

    /// <summary>
    /// Compares objects by serialized content. Assert.Equal on two separately loaded objects would
    /// otherwise fail on reference equality unless their type overrides Equals.
    /// </summary>
    static string Xml(object o)
    {
        var writer = new StringWriter();
        new XmlSerializer(o.GetType()).Serialize(writer, o);
        return writer.ToString();
    }

    // The inspector's buttons: the import / export flag its Update reads, else its Import() / Export().
    static void Press(MonoBehaviour tool, string button)
    {
        // GetField(string) finds only public fields. "import" uses a public import flag if there
        // is one, then runs a frame so Update can act on it.
        FieldInfo flag = tool.GetType().GetField(button);
        if (flag != null)
        {
            flag.SetValue(tool, true);
            Engine.Frame();
        }
        else
            tool.GetType().GetMethod(char.ToUpper(button[0]) + button.Substring(1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(tool, null);
    }

    /// <summary>
    /// Each row gives a tool type, the field holding what it imported, and the resource path,
    /// without ".xml", that the game loads. Rows can share a path: both shop tools use
    /// Base/XML/shop.
    /// </summary>
    [Theory]
    [InlineData(typeof(ExportAchievements), "achievements", "City Builder/XML/achievements")]
    [InlineData(typeof(ExportBuildings), "Buildings", "City Builder/XML/buildings")]
    [InlineData(typeof(ExportDaily), "Daily", "City Builder/XML/DailyCity")]
    [InlineData(typeof(ExportDataNewGame), "newGameData", "City Builder/XML/NewGameData")]
    [InlineData(typeof(ExportDial), "dial", "City Builder/XML/Dial")]
    [InlineData(typeof(ExportDisasterFX), "Disasters", "City Builder/XML/DisasterFX")]
    [InlineData(typeof(ExportHero), "heros", "City Builder/XML/Heros")]
    [InlineData(typeof(ExportMicroGame), "MicroGame", "City Builder/XML/MicroGame")]
    [InlineData(typeof(ExportMission), "Task", "City Builder/XML/mission")]
    [InlineData(typeof(ExportObstacle), "Obstacle", "City Builder/XML/Obstacle")]
    [InlineData(typeof(ExportSDTweak), "tweak", "City Builder/XML/sdTweak")]
    [InlineData(typeof(ExportShopInterface), "ShopInterface", "City Builder/XML/shopInterface")]
    [InlineData(typeof(ExportSocialCap), "cap", "City Builder/XML/SocialCap")]
    [InlineData(typeof(ExportTask), "Task", "City Builder/XML/task")]
    [InlineData(typeof(ExportTuto), "tuto", "City Builder/XML/TutorielCity")]
    [InlineData(typeof(ExportXpCap), "xpCap", "City Builder/XML/XpCap")]
    [InlineData(typeof(ExportXpCapCompetence), "xpCap", "City Builder/XML/XpCapCompetence")]
    [InlineData(typeof(ExportShopItem), "shop", "Base/XML/shop")]
    [InlineData(typeof(ExportShopMiniGolf), "shop", "Base/XML/shop")]
    [InlineData(typeof(ExportTutoRunner), "tuto", "Runner/XML/Tutoriel")]
    [InlineData(typeof(ExportSettings), "settings", "Petanque/XML/settings")]
    public void ExportToolWritesWhatItImportedWhereTheGameLoadsIt(Type type, string field, string loaded)
    {
        // Passing the type to the GameObject constructor adds the tool as a component.
        var tool = new GameObject(type.Name, type).GetComponent<MonoBehaviour>();
        Press(tool, "import");
        // Looked up as public or private, since some tools keep their data in non-public fields.
        object data = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(tool);
        Assert.NotNull(data);

        // Deleting the copied file first means the read below can only find what the export wrote.
        File.Delete(Path.Combine(project, "Assets", "Resources", loaded + ".xml"));
        Press(tool, "export");
        // OpenXml is generic and the data type is only known at run time, so it is built with
        // MakeGenericMethod. It is invoked with a null target as a static method.
        object read = typeof(XMLManager).GetMethod("OpenXml").MakeGenericMethod(data.GetType()).Invoke(null, new object[] { loaded });
        Assert.Equal(Xml(data), Xml(read));
    }

    [Fact]
    public void WalkedMiniGolfTrackIsBuiltBackByItsLoader()
    {
        // Builds a track under a root: a mirrored module turned 90 degrees with a floor child, a
        // prop, an end point, and a minimum shot of 3.
        var tracks = new GameObject("tracks");
        var track = new GameObject("track_01_0", typeof(MiniGolfReward));
        track.transform.parent = tracks.transform;
        track.GetComponent<MiniGolfReward>().currentRewards.minShot = 3;
        var module = new GameObject("module_bend");
        module.transform.parent = track.transform;
        module.transform.localPosition = new Vector3(2, 0, 3);
        module.transform.localScale = new Vector3(-1, 1, 1);
        module.transform.localEulerAngles = new Vector3(0, 90, 0);
        new GameObject("floor_1").transform.parent = module.transform;
        var props = new GameObject("props");
        props.transform.parent = track.transform;
        var tree = new GameObject("tree");
        tree.transform.parent = props.transform;
        tree.transform.localPosition = new Vector3(4, 0, 5);
        var endPoint = new GameObject("endPoint");
        endPoint.transform.parent = track.transform;
        endPoint.transform.localPosition = new Vector3(1, 0.5f, 7);
        // The exporter walks tracks once Go is set and a frame runs.
        new GameObject("exporter", typeof(ExportMiniGolf)).GetComponent<ExportMiniGolf>().Go = tracks;
        Engine.Frame();

        // The Mini Golf scene's loader, with what LoadLvl and its screens reach.
        new GameObject("Localization", typeof(Localization));
        // Gives the loader every object its load path touches; a missing one would leave a field
        // null there.
        var loader = new GameObject("loader", typeof(LoadMiniGolf)).GetComponent<LoadMiniGolf>();
        var end = new GameObject("End");
        end.transform.parent = loader.transform;
        loader.TabInGame = new GameObject("tab");
        loader.BestScore = new GameObject("best", typeof(Image)).GetComponent<Image>();
        loader.AManager = new GameObject("audio", typeof(AudioManager)).GetComponent<AudioManager>();
        loader.AManager.ASource = loader.AManager.GetComponent<AudioSource>();
        loader.AManager.ASource.clip = new AudioClip { name = "ingame" };
        // The flag is acted on during the next frame.
        loader.load = true;
        Engine.Frame();

        Assert.Equal("track_01_0", loader.Track.name);
        Transform built = loader.Track.transform.Find("module_bend");
        Assert.Equal(module.transform.localPosition, built.localPosition);
        Assert.Equal(module.transform.localScale, built.localScale);
        // Euler angles are read back from a rotation, so y is compared rounded to 3 decimals
        // rather than exactly.
        Assert.Equal(90, built.localEulerAngles.y, 3);
        Assert.Equal(tree.transform.localPosition, loader.Track.transform.Find("props/tree").localPosition);
        // The saved end point is placed on the loader's "End" child rather than recreated.
        Assert.Equal(endPoint.transform.localPosition, end.transform.localPosition);
        Assert.Equal(3, loader.currentReward.minShot);
    }
}

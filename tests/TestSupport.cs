using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using IXSARIA.Server;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Sdk;

// The engine stand-in, the transport and the game's singletons are process-wide, as in Unity.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// Each test leaves the process as a new one finds it (xunit runs the classes in a random order).
[assembly: FreshProcess]

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class FreshProcess : BeforeAfterTestAttribute
{
    // After the test (its class's Dispose follows): a constructor's setup must stay for the test.
    public override void After(MethodInfo test)
    {
        Engine.Quit();
        typeof(SceneManager).GetField("pending", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        NetworkTransport.Shutdown();
        foreach (string save in Directory.GetFiles(Application.persistentDataPath, "*.xml"))
            File.Delete(save);
        PlayerPrefs.DeleteAll();
        Time.timeScale = 1;
        CityBuilderManager.TGodMode = false;
        CityBuilderManager.MTimer = 1;
        ProfileManager.offline = true;
        Scenes.Offline = false;
        typeof(NetManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        foreach (string flag in new[] { "saveIsReadyToProcess", "saveHasBeenProcessed" })
            typeof(CityBuilderProfileManager).GetField(flag, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        UnityEngine.Purchasing.UnityPurchasing.StoreAnswersPaidForTests = false;
    }
}

/// <summary>
/// The game server and the master server of one process, their Update off: the test's Pump hands
/// them the transport's events (one queue for the whole process).
/// </summary>
static class Pumped
{
    // Free ports, off the programs' ones, so that no running server or master meets the tests.
    public static readonly int MasterPort = FreePort();

    public class Server : global::Server
    {
        protected override void Awake()
        {
            _PortMasterServer = MasterPort;
            UseDB = true;
            base.Awake();
        }

        protected override void Update()
        {
            bool started = _isStarted;
            _isStarted = false;
            base.Update();
            _isStarted = started;
        }

        public bool Owns(int host)
        {
            return host == m_GenericHostId || host == m_MasterServerHostId;
        }
    }

    public class Master : MasterServer
    {
        protected override void Awake()
        {
            _PortMasterServer = MasterPort;
            base.Awake();
        }

        protected override void Update()
        {
            _isStarted = false;
            base.Update();
            _isStarted = true;
        }

        // Its listening host is the first of its own process, where the generic host it answers on
        // (never set) is the same one.
        public override void StartServer()
        {
            base.StartServer();
            m_GenericHostId = m_MasterServerHostId;
        }

        public bool Owns(int host)
        {
            return host == m_MasterServerHostId;
        }
    }

    public static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>
/// The offline camping as `host client offline` opens it, the licence already accepted and the
/// logo's time up.
/// </summary>
static class OfflineCamping
{
    public static void Start()
    {
        Scenes.Register("client");
        PlayerPrefs.SetInt("CLUF", 1);
        Scenes.Offline = true;
        SceneManager.LoadScene("start");
        Engine.Frame();
        GameObject.Find("InitialSceneManager").GetComponent<InitialSceneManager>().TF1Holder.SetActive(false);
    }

    /// <summary>
    /// A new player's camping, once its map is loaded and played.
    /// </summary>
    public static CityBuilderManager Loaded()
    {
        Engine.Quit();
        foreach (string save in Directory.GetFiles(Application.persistentDataPath, "*.xml"))
            File.Delete(save);
        Start();
        return InCamping();
    }

    /// <summary>
    /// The camping of the scene being loaded, once its map is loaded and played.
    /// </summary>
    public static CityBuilderManager InCamping()
    {
        CityBuilderManager cm = null;
        Assert.True(Engine.RunUntil(() => (cm = GameObject.Find("CityManager")?.GetComponent<CityBuilderManager>()) != null
            && cm.CurrentGamePhase == CityBuilderManager.GamePhase.Play, 30));
        return cm;
    }
}

/*
 * xUnit tests that run a MasterServer, raw game-server hosts and ClientMasterServer components
 * over the low-level transport inside one process. The constructor starts the master and registers
 * its host in roles. Pump drains transport events and records each data message's request per host
 * in received. It forwards every event to the role registered for that host. GameServer and Client
 * build the other ends, and each test waits through Pump on a condition over received or master
 * state before asserting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using IXSARIA.Common;
using IXSARIA.Server;
using UnityEngine;
using UnityEngine.Networking;
using Windows;
using Xunit;
using static NetworkLowAPI.Request;

public class MasterServerTests
{
    /// <summary>
    /// The port is set before base.Awake runs, so whatever the base Awake does with
    /// _PortMasterServer sees the test master's port.
    /// </summary>
    class PortedClient : ClientMasterServer
    {
        protected override void Awake()
        {
            _PortMasterServer = Pumped.MasterPort;
            base.Awake();
        }
    }

    /// <summary>
    /// Reads the private host id of any NetworkLowAPI, so transport events can be matched to the
    /// component that owns that host.
    /// </summary>
    static readonly FieldInfo HostId = typeof(NetworkLowAPI).GetField("m_MasterServerHostId", BindingFlags.NonPublic | BindingFlags.Instance);
    /// <summary>
    /// Hosts without an entry, such as raw game servers, only get their messages recorded, never
    /// handled.
    /// </summary>
    readonly Dictionary<int, NetworkLowAPI> roles = new Dictionary<int, NetworkLowAPI>();
    /// <summary>
    /// Per host, every data message in arrival order; a host's list is created on its first
    /// message.
    /// </summary>
    readonly Dictionary<int, List<NetworkLowAPI.Request>> received = new Dictionary<int, List<NetworkLowAPI.Request>>();
    readonly MasterServer master;

    public MasterServerTests()
    {
        // The master's frames still send placed players their server (its Update), but the
        // transport's events are handed out by Pump to the role whose host they reach.
        master = new GameObject("MasterServer", typeof(Pumped.Master)).GetComponent<MasterServer>();
        // The clients of this process must not meet the master as NetManager's instance.
        ProfileManager.offline = true;
        master.StartServer();
        // The key is read after StartServer, so it is the host id the field holds once the master
        // is listening.
        roles[(int)HostId.GetValue(master)] = master;
    }

    List<string> Received(int host, TypeOfRequest id)
    {
        // A host that got nothing yields an empty list rather than throwing, so wait conditions
        // can count from zero.
        return received.TryGetValue(host, out var list) ? list.Where(r => r.Id == id).Select(r => r.Data).ToList() : new List<string>();
    }

    void Pump(Func<bool> done)
    {
        byte[] buffer = new byte[65536];
        // The assertion fails the test if the condition never turns true within RunUntil's limit.
        Assert.True(Engine.RunUntil(() =>
        {
            NetworkEventType e;
            // All queued events are drained before done is checked, so the condition sees every
            // message that had arrived.
            while ((e = NetworkTransport.Receive(out int host, out int conn, out int channel, buffer, buffer.Length, out int size, out byte error)) != NetworkEventType.Nothing)
            {
                // Connect and disconnect map to MsgType codes; anything else gets -1 and is parsed
                // as a request.
                short type = e == NetworkEventType.ConnectEvent ? MsgType.Connect : e == NetworkEventType.DisconnectEvent ? MsgType.Disconnect : (short)-1;
                if (type == -1)
                {
                    NetworkReader reader = new NetworkReader(buffer);
                    // These two reads skip the length and message type that
                    // NetworkWriter.StartMessage and FinishMessage put before the body.
                    reader.ReadInt16();
                    reader.ReadInt16();
                    NetworkLowAPI.Request r = new NetworkLowAPI.Request();
                    r.Deserialize(reader);
                    if (!received.ContainsKey(host))
                        received[host] = new List<NetworkLowAPI.Request>();
                    received[host].Add(r);
                }
                // Recording happens first and for every host; forwarding only for registered
                // roles.
                if (roles.TryGetValue(host, out NetworkLowAPI role))
                    role.Receive(conn, channel, host, buffer, type);
            }
            return done();
        }, 10));
    }

    static void Send(int host, TypeOfRequest id, string data)
    {
        NetworkWriter writer = new NetworkWriter();
        // Framed with the same message type game servers use, whichever host sends it.
        writer.StartMessage(NetworkLowAPI.CampingMsgType.FromServer);
        new NetworkLowAPI.Request(id, data).Serialize(writer);
        writer.FinishMessage();
        byte[] buffer = writer.ToArray();
        // Connection id 1 is the first connection a host opens, and each test host opens exactly
        // one; the error code is ignored.
        NetworkTransport.Send(host, 1, 0, buffer, buffer.Length, out byte error);
    }

    // A game server's side of the link, in raw requests: it answers the master's Connection with its ServerData.
    int GameServer(uint port, uint capacity)
    {
        // Port 0 lets the transport pick a free local port.
        int host = NetworkTransport.AddHost(new HostTopology(new ConnectionConfig(), 10), 0);
        NetworkTransport.Connect(host, "127.0.0.1", Pumped.MasterPort, 0, out byte error);
        Pump(() => Received(host, TypeOfRequest.Connection).Count == 1);
        Send(host, TypeOfRequest.ServerData, "127.0.0.1@" + port + "@" + capacity);
        // Registration counts as done once the master lists 200 node instances for this address.
        Pump(() => master.FindInstance("127.0.0.1", port).Count == 200);
        return host;
    }

    int Client()
    {
        ClientMasterServer client = new GameObject("ClientMasterServer", typeof(PortedClient)).GetComponent<ClientMasterServer>();
        // A disabled component gets no Update from Unity, but Awake has already opened its host,
        // and Pump still hands it its events through roles.
        client.enabled = false;
        int host = (int)HostId.GetValue(client);
        roles[host] = client;
        return host;
    }

    [Fact]
    public void GameServerRegistersAndIsListed()
    {
        GameServer(7081, 10000);
        List<string> logs = new List<string>();
        Application.LogCallback log = (text, stack, type) => logs.Add(text);
        Application.logMessageReceived += log;
        // Log lines are captured only while the handler is subscribed around the console call.
        ConsoleInput.Call(master, "GetListServer");
        Application.logMessageReceived -= log;
        Assert.Equal(200, logs.Count(l => l.StartsWith("127.0.0.1:7081:")));
        // 10000 capacity spread over 200 nodes gives each node capa=50; node 199 is the last one.
        Assert.Contains("127.0.0.1:7081:199 capa=50 nbPlayer=0 -> Load=0", logs);
    }

    [Fact]
    public void ClientIsSentToTheLeastLoadedServer()
    {
        // 7081 already holds a player on each of its 200 nodes.
        for (uint node = 0; node < 200; node++)
        {
            // Capacity 1 per node, so one added player puts each 7081 node at load 1.0.
            InstanceData busy = new InstanceData(-1, "127.0.0.1", 7081, 1, node);
            busy.UpdateNode(SortedSetKeyAction.AddPlayer);
            master.TryAddServer(busy);
        }
        // Capacity 200 over 200 nodes is one slot per node; the placed client makes the address
        // load 1 over 200.
        GameServer(7082, 200);
        int client = Client();
        Pump(() => Received(client, TypeOfRequest.ServerData).Count == 1);
        Assert.Equal("127.0.0.1@7082", Received(client, TypeOfRequest.ServerData)[0]);
        Assert.Equal(1.0 / 200, master.GetLoad("127.0.0.1", 7082));
        Assert.Equal(1.0, master.GetLoad(master.FindInstance("127.0.0.1", 7081)[0]));
    }

    [Fact]
    public void AClientThatCameBeforeAnyServerIsSentToTheFirstThatRegisters()
    {
        int client = Client();
        // The client reaches the master before any server exists, and is only answered once one
        // registers.
        Pump(() => Received(client, TypeOfRequest.Connection).Count == 1);
        GameServer(7081, 10000);
        Pump(() => Received(client, TypeOfRequest.ServerData).Count == 1);
        Assert.Equal("127.0.0.1@7081", Received(client, TypeOfRequest.ServerData)[0]);
    }

    [Fact]
    public void PlayerLoadsOnlyOnceItsLastExportIsDoneAndLeavingLowersTheLoad()
    {
        int server = GameServer(7081, 10000);
        Client();
        Pump(() => master.GetLoad("127.0.0.1", 7081) > 0);
        // Reporting client 42 gone brings the address load back to zero.
        Send(server, TypeOfRequest.ClientDisconnected, "127.0.0.1@7081@42");
        Pump(() => master.GetLoad("127.0.0.1", 7081) == 0);
        // Before client 42's export has ended, the reply starts with 0; after PlayerExportEnded it
        // starts with 1.
        Send(server, TypeOfRequest.PlayerCanLoad, "5@42");
        Pump(() => Received(server, TypeOfRequest.PlayerCanLoad).Count == 1);
        Send(server, TypeOfRequest.PlayerExportEnded, "42");
        Send(server, TypeOfRequest.PlayerCanLoad, "5@42");
        Pump(() => Received(server, TypeOfRequest.PlayerCanLoad).Count == 2);
        Assert.Equal(new[] { "0@5@42", "1@5@42" }, Received(server, TypeOfRequest.PlayerCanLoad));
    }

    [Fact]
    public void BroadcastReachesEveryServerAndDisconnectServerRemovesOne()
    {
        int a = GameServer(7081, 10000);
        int b = GameServer(7082, 10000);
        ConsoleInput.Call(master, "SendBroadcast true Back in five minutes");
        ConsoleInput.Call(master, "DisconnectServer 127.0.0.1 7081 time=5");
        // Server a also gets the shutdown notice with the time given to DisconnectServer, and b
        // does not.
        Pump(() => Received(a, TypeOfRequest.BroadCast).Count == 2 && Received(b, TypeOfRequest.BroadCast).Count == 1);
        Assert.Equal(new[] { "Back in five minutes", "ShutDown@5" }, Received(a, TypeOfRequest.BroadCast));
        Assert.Equal(new[] { "Back in five minutes" }, Received(b, TypeOfRequest.BroadCast));
        Assert.Empty(master.FindInstance("127.0.0.1", 7081));
        Assert.Equal(200, master.FindInstance("127.0.0.1", 7082).Count);
    }

    [Fact]
    public void ReporterRecordsEachServersLoadOnItsTimer()
    {
        MasterServerReporter reporter = master.gameObject.AddComponent<MasterServerReporter>();
        reporter.Timer = master.gameObject.AddComponent<CityBuilderTimer>();
        master.TryAddServer(-1, "127.0.0.1", 7089, 10000);
        // Counts stored load rows for this address; the count before the first frame is the
        // baseline.
        Func<int> rows = () => int.Parse(DatabaseManager.SelectRequest(DatabaseManager.DataBase.MasterServer, "COUNT(*)", "ServerData d JOIN Server s ON s.Id = d.Server_Id", false, "s.IP = '127.0.0.1' AND s.Port = 7089")[0]);
        int before = rows();
        Engine.Frame();
        Assert.InRange(reporter.TimeRemaining, 590, 600);
        reporter.StopTimer();
        // Shortening and relaunching the timer makes it fire within the wait below.
        reporter.SetTime(1);
        reporter.LaunchTimer();
        // Polls the database for up to 10000 milliseconds.
        bool reported = SpinWait.SpinUntil(() => rows() > before, 10000);
        reporter.StopTimer();
        Assert.True(reported);
    }

    [Fact]
    public void SetServesTheLeastLoadedNodeAndTakesItBackWhenAPlayerLeaves()
    {
        ConcurrentSortedSet<InstanceData> set = new ConcurrentSortedSet<InstanceData>(new InstanceData.InstanceDataComparer());
        set.AddIfNotPresent(new InstanceData(1, "127.0.0.1", 7081, 2, 0));
        set.AddIfNotPresent(new InstanceData(2, "127.0.0.1", 7082, 4, 0));
        bool added;
        // The load is players over capacity: one player on 7081 weighs as much as two on 7082.
        Assert.Equal(new uint[] { 7081, 7082, 7082, 7081, 7082, 7082 }, Enumerable.Range(0, 6).Select(i => set.pollRoot(out added).Port));
        // Removing a player from the last snapshot entry leaves 7082 at 3 of 4 and 7081 at 2 of 2.
        Assert.True(set.RemoveFromItem(set.SnapShot().Last()));
        Assert.Equal(new uint[] { 3, 2 }, set.SnapShot().Select(iD => iD.NbClient));
        Assert.Equal(7082u, set.pollRoot(out added).Port);
        Assert.True(added);
        // Every node is full: the least loaded one is handed back, but no slot is taken on it.
        set.pollRoot(out added);
        Assert.False(added);
    }
}

/*
 * Drives a running game server with raw transport requests, as a client would send them, and
 * checks its answers, its in-memory profile and the database rows it writes. The constructor
 * starts a master server and the game server, then pumps until the master lists the server at its
 * address and port. Pump is the one receive loop: events for the test's own client host become
 * answers, and every other event goes to the server or the master, whichever owns that host. Send
 * and Ask use the client host and connection that Connect, or a test itself, sets up. Leave
 * disconnects and waits for the server to log its profile export.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using IXSARIA.Server;
using UnityEngine;
using UnityEngine.Networking;
using Windows;
using Xunit;
using Q = NetworkLowAPI.Request.TypeOfRequest;

/// <summary>
/// xUnit makes a new instance for each test, so each test runs the constructor and starts its own
/// server and master; Dispose only unhooks the log handler.
/// </summary>
public class ServerTests : IDisposable
{
    /// <summary>
    /// Static, so every test's server and client use this one port, fetched once for the type.
    /// </summary>
    static readonly int ServerPort = Pumped.FreePort();

    /// <summary>
    /// The server's private map of connected players; Profile casts it to a dictionary of
    /// PlayerProfile and takes Single, so those tests expect exactly one player connected.
    /// </summary>
    static readonly FieldInfo NetworkMap = typeof(Server).GetField("networkMap", BindingFlags.NonPublic | BindingFlags.Instance);
    // The server scene's Server, on the database, started as typed; its frames run its tasks and
    // coroutines while Pump hands it the transport's events.
    readonly Pumped.Server server;
    readonly MasterServer master;
    /// <summary>
    /// Lets tests wait on server output such as the export message; Leave clears it so a later wait
    /// can't match an older line.
    /// </summary>
    readonly List<string> logs = new List<string>();
    /// <summary>
    /// Every FromServer request that reached the client host, in arrival order; Ask notes the count
    /// before sending so it reads only newer ones.
    /// </summary>
    readonly List<NetworkLowAPI.Request> answers = new List<NetworkLowAPI.Request>();
    /// <summary>
    /// client is the test's transport host id, -1 until a host is added; connection is its
    /// connection to the server; connected turns true when Pump sees a Connect event on that host.
    /// </summary>
    int client = -1, connection;
    bool connected;

    public ServerTests()
    {
        // Hooked before anything starts, so startup output is caught too.
        Application.logMessageReceived += OnLog;
        // The server first: the master, NetManager's instance in its own program, must not meet it as one.
        server = new GameObject("Server", typeof(Pumped.Server)).GetComponent<Pumped.Server>();
        master = new GameObject("MasterServer", typeof(Pumped.Master)).GetComponent<MasterServer>();
        master.StartServer();
        ConsoleInput.Call(server, "StartClientOnPort " + ServerPort);
        Pump(() => master.FindInstance("127.0.0.1", (uint)ServerPort).Count == 200);
    }

    public void Dispose()
    {
        // Unhooking keeps this test's list from collecting the logs of later tests.
        Application.logMessageReceived -= OnLog;
    }

    void OnLog(string text, string stack, LogType type)
    {
        lock (logs)
            logs.Add(text);
    }

    bool Logged(string text)
    {
        lock (logs)
            return logs.Any(l => l.Contains(text));
    }

    void Pump(Func<bool> done)
    {
        // Each frame drains every pending transport event before asking done; the test fails if
        // done stays false within the limit of 20 given to RunUntil.
        Assert.True(Engine.RunUntil(() =>
        {
            NetworkEventType e;
            byte[] buffer = new byte[65536];
            while ((e = NetworkTransport.Receive(out int host, out int conn, out int channel, buffer, buffer.Length, out int size, out byte error)) != NetworkEventType.Nothing)
            {
                // Connect and Disconnect events map to their MsgType values and data events to -1,
                // so receivers can tell them apart.
                short type = e == NetworkEventType.ConnectEvent ? MsgType.Connect : e == NetworkEventType.DisconnectEvent ? MsgType.Disconnect : (short)-1;
                if (host == client)
                {
                    NetworkReader reader = new NetworkReader(buffer);
                    // Skips the length that StartMessage writes ahead of the message type.
                    reader.ReadInt16();
                    connected |= type == MsgType.Connect;
                    // Only data messages of the FromServer type become answers; connect events on
                    // the client host just set connected.
                    if (type == -1 && reader.ReadInt16() == NetworkLowAPI.CampingMsgType.FromServer)
                    {
                        NetworkLowAPI.Request r = new NetworkLowAPI.Request();
                        r.Deserialize(reader);
                        answers.Add(r);
                    }
                }
                else
                    (server.Owns(host) ? server : (NetworkLowAPI)master).Receive(conn, channel, host, buffer, type);
                // A fresh buffer for each event, so a buffer already handed to a receiver is not
                // overwritten by the next Receive.
                buffer = new byte[65536];
            }
            // Checked only after the queue is empty, so the condition sees every event received so
            // far.
            return done();
        }, 20));
    }

    void Send(Q id, string data)
    {
        NetworkWriter writer = new NetworkWriter();
        // Framed the way Pump reads server messages: type FromClient, the serialized request, then
        // FinishMessage fills in the length; sent on channel 0.
        writer.StartMessage(NetworkLowAPI.CampingMsgType.FromClient);
        new NetworkLowAPI.Request(id, data).Serialize(writer);
        writer.FinishMessage();
        byte[] buffer = writer.ToArray();
        NetworkTransport.Send(client, connection, 0, buffer, buffer.Length, out byte error);
    }

    // A client's connection in raw requests: it sends its id and waits for its profile.
    void Connect(string hardwareId)
    {
        // A new host on each call, with room for 10 connections and any free local port.
        client = NetworkTransport.AddHost(new HostTopology(new ConnectionConfig(), 10), 0);
        connection = NetworkTransport.Connect(client, "127.0.0.1", ServerPort, 0, out byte error);
        connected = false;
        Pump(() => connected);
        // Cleared once the transport connects, so the ProfilIsReady wait and later Ask offsets see
        // only this session's answers.
        answers.Clear();
        // The hardware id comes first and NULL fills the second field; the concurrent test sends
        // the fields the other way round.
        Send(Q.Connection, hardwareId + "@NULL");
        Pump(() => answers.Any(r => r.Id == Q.ProfilIsReady));
    }

    string Ask(Q id, string data = "")
    {
        // For example, with 3 answers already held, Skip(3) ignores earlier replies to the same
        // request id and returns the first new one.
        int count = answers.Count;
        Send(id, data);
        Pump(() => answers.Skip(count).Any(r => r.Id == id));
        return answers.Skip(count).First(r => r.Id == id).Data;
    }

    // The client's loading queue, in its order, each request sent once the previous is answered.
    List<string> LoadingQueue()
    {
        // List indexes: 0 DailyCombo, 1 Currency, 2 PlayerSave, 3 Inventory, 4 PlayerTimers, 5
        // Disaster, 6 MiniGameCup, 7 Camping, 8 InitBuildingInGrid and 9 Ping; the tests check
        // these positions.
        return new[] { Q.DailyCombo, Q.Currency, Q.PlayerSave, Q.Inventory, Q.PlayerTimers, Q.Disaster, Q.MiniGameCup, Q.Camping }.Select(id => Ask(id))
            .Concat(new[] { Ask(Q.InitBuildingInGrid, "0@0"), Ask(Q.Ping) }).ToList();
    }

    void Leave()
    {
        NetworkTransport.Disconnect(client, connection, out byte error);
        // Waiting for the export log means the database rows hold the session's changes before the
        // test reads them.
        Pump(() => Logged("PlayerExportEnded True"));
        lock (logs)
            logs.Clear();
    }

    Server.PlayerProfile Profile()
    {
        return ((Dictionary<int, Server.PlayerProfile>)NetworkMap.GetValue(server)).Values.Single();
    }

    static string Column(string column, string table, string hardwareId)
    {
        // Takes the first row of the column, for the player with that hardware id, from a table
        // joined to Player on Player_Id.
        return DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, column, "Player p JOIN " + table + " t ON t.Player_Id = p.Id", false, "p.Hardware_Id = '" + hardwareId + "'")[0];
    }

    static string NewId()
    {
        // A new hardware id for each test, so each starts as a new player in the shared database;
        // "N" gives 32 hex digits and no dashes.
        return "srv" + Guid.NewGuid().ToString("N");
    }

    [Fact]
    public void NewPlayerGetsTheDefaultProfileAndItsLoadingQueueIsAnswered()
    {
        string id = NewId();
        Connect(id);
        List<string> queue = LoadingQueue();
        // A new player's DailyCombo answer is "-1", and their Camping answer (index 7) equals the
        // map matrix saved in the database.
        Assert.Equal("-1", queue[0]);
        Assert.Equal(4, NetManager.DeserializeJSON<XMLStructure.Currencies>(queue[1]).listOfCurrency.Count);
        Assert.Equal("hero_1", NetManager.DeserializeJSON<XMLStructure.CityBuilderPlayerSave>(queue[2]).player.heros.Single().name);
        Assert.StartsWith("0@0@", queue[8]);
        Assert.NotEqual(default(DateTime), DateTime.Parse(queue[9]));
        Assert.Equal(queue[7], Column("Matrix", "PlayerMap", id));
        Assert.Equal("1", Column("Lvl", "PlayerXP", id));
    }

    [Fact]
    public void KnownPlayerGetsBackTheProfileItLeft()
    {
        string id = NewId();
        Connect(id);
        List<string> first = LoadingQueue();
        Leave();
        Connect(id);
        List<string> again = LoadingQueue();
        // All but the timers (the session's start) and the server's date; the save's ads day as a day.
        Func<string, string> day = json => Regex.Replace(json, "\"dateAdsBinary\":(-?\\d+)", m => DateTime.FromBinary(long.Parse(m.Groups[1].Value)).ToString("s"));
        // Where drops index 4, the timers, leaving nine entries; Take(8) then keeps indexes 0 to 3
        // and 5 to 8, dropping the Ping date.
        Assert.Equal(first.Where((a, i) => i != 4).Take(8).Select(day), again.Where((a, i) => i != 4).Take(8).Select(day));
        Leave();
        // Two connect-and-leave sessions leave the session count at 2 in the analytics database.
        Assert.Equal("2", DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Number", "Player p JOIN PlayerSession t ON t.Player_Id = p.Id", false, "p.Hardware_Id = '" + id + "'")[0]);
    }

    [Fact]
    public void PlayersChangesAreKeptAndLeavingExportsThem()
    {
        string id = NewId();
        Connect(id);
        LoadingQueue();
        // Currency id 0 is then read back as Soft: 500 credited minus 200 debited gives the 300
        // checked both live and after Leave.
        Assert.Equal("1", Ask(Q.CreditCurrency, "0@500"));
        Assert.Equal("1", Ask(Q.DebitCurrency, "0@200"));
        Assert.Equal("1", Ask(Q.TutoStep, "12"));
        Assert.Equal("1", Ask(Q.SetXp, "30"));
        Ask(Q.AddInInventory, "house_1@1");
        Ask(Q.EquipeHat, "hero_1@hat_2");
        Assert.Equal("1", Ask(Q.UpdatePowerUp, "{\"PowerUpName\":\"magnet\",\"nbAvailable\":7}"));
        string house = "{\"ID\":\"house_1\",\"Position\":{\"x\":5,\"y\":0,\"z\":5},\"PlotID\":0,\"EvolutionLvl\":1,\"CurrentDisaster\":-1,\"Cycle\":{\"type\":0}}";
        Assert.Equal("1", Ask(Q.Construct, "7001@2@2@0@5@5@5@5@" + house));
        Assert.Equal(300, NetManager.DeserializeJSON<XMLStructure.Currencies>(Ask(Q.Currency)).listOfCurrency.Find(c => c.Id == XMLStructure.Currencies.TypeOfCurrency.Soft).Amount);
        // The construct's first field, 7001, lands in plot 0's grid at index 5 * GridSize + 5.
        Assert.Equal(7001, NetManager.DeserializeJSON<XMLStructure.CityBuilderGrid>(Ask(Q.Camping)).globalGrid[0].grid[5 * CityBuilderProfileManager.GridSize + 5]);
        Leave();
        Assert.Equal("300", Column("Value", "PlayerCurrency", id));
        Assert.Equal("12", Column("City", "PlayerTutorial", id));
        Assert.Equal("30", Column("XP", "PlayerXP", id));
        Assert.Equal("hat_2", Column("Head_Set", "PlayerHero", id));
        Assert.Equal("7", DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Quantity", "Player p JOIN PlayerPowerUp t ON t.Player_Id = p.Id JOIN PowerUp u ON u.Id = t.PowerUp_Id", false, "u.Name = 'magnet' AND p.Hardware_Id = '" + id + "'")[0]);
        Assert.Contains("\"Name\":\"house_1\",\"Quantity\":2", Column("Inventory", "PlayerInventory", id));
        Assert.Equal(7001, NetManager.DeserializeJSON<XMLStructure.CityBuilderGrid>(Column("Matrix", "PlayerMap", id)).globalGrid[0].grid[5 * CityBuilderProfileManager.GridSize + 5]);
        Assert.Contains("house_1", Column("PlotBuilding_1", "PlayerMap", id));
    }

    [Fact]
    public void TypedCommandsWorkOnTheRunningServer()
    {
        string id = NewId();
        Connect(id);
        // The one connected player's key, which PrintMap takes and whose "k : " line the log must
        // show.
        int key = ((IDictionary)NetworkMap.GetValue(server)).Keys.Cast<int>().Single();
        // Counted before the commands so the SqlTable command can be shown to add one row.
        int ads = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "t.Id", "Player p JOIN PlayerDailyAds t ON t.Player_Id = p.Id", false, "p.Hardware_Id = '" + id + "'").Count;
        foreach (string line in new[] { "getversion", "PrintSizeMap", "PrintKey", "PrintMap " + key, "SetLog true", "SqlTable generate playerdailyads" })
            Assert.True(ConsoleInput.Call(server, line));
        Assert.True(Logged("GetVersion : 1.2.0.0") && Logged("1 / 10000") && Logged("k : " + key) && Logged(id + "\n\tdate : "));
        Assert.True(Server.SaveLog);
        Assert.Equal(ads + 1, DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "t.Id", "Player p JOIN PlayerDailyAds t ON t.Player_Id = p.Id", false, "p.Hardware_Id = '" + id + "'").Count);
        ConsoleInput.Call(server, "SetLog false");
        ConsoleInput.Call(server, "DisconnectFromMasterServer");
        // Once detached, the master's count for the server's address and port drops to 0.
        Pump(() => master.FindInstance("127.0.0.1", (uint)ServerPort).Count == 0);
        ConsoleInput.Call(server, "ShutDown");
        Pump(() => Logged("profil is exported"));
        Assert.False(server.IsStarted);
    }

    [Fact]
    public void DebitIsRefusedWithoutEnoughCurrency()
    {
        Connect(NewId());
        // With no soft currency, a debit of 1 is refused; after a credit of 100, 101 is refused
        // and exactly 100 is accepted, leaving 0.
        Assert.Equal("0", Ask(Q.DebitCurrency, "0@1"));
        Ask(Q.CreditCurrency, "0@100");
        Assert.Equal("0", Ask(Q.DebitCurrency, "0@101"));
        Assert.Equal("1", Ask(Q.DebitCurrency, "0@100"));
        Assert.Equal(0, Profile().currencies.listOfCurrency.Find(c => c.Id == XMLStructure.Currencies.TypeOfCurrency.Soft).Amount);
        // goldTotal still reads 100 after the debit.
        Assert.Equal(100, Profile().PlayerSave.player.goldTotal);
    }

    [Fact]
    public void ConstructOnAnOccupiedCellIsRefused()
    {
        Connect(NewId());
        string house = "{\"ID\":\"house_1\",\"Position\":{\"x\":0,\"y\":0,\"z\":0},\"PlotID\":0,\"EvolutionLvl\":1,\"CurrentDisaster\":-1,\"Cycle\":{\"type\":0}}";
        // Cell 0 is already taken in a new player's map, so this construct answers "0" and adds no
        // house.
        Assert.Equal("0", Ask(Q.Construct, "7001@1@1@0@0@0@0@0@" + house));
        Assert.DoesNotContain(Profile().buildings.ListPlotBuilding[0].ListBuilding, b => b.ID == "house_1");
        Assert.Equal("1", Ask(Q.Construct, "7001@1@1@0@0@3@0@3@" + house.Replace("\"z\":0", "\"z\":3")));
        // The same cell, now holding the first house, refuses a second one.
        Assert.Equal("0", Ask(Q.Construct, "7001@1@1@0@0@3@0@3@" + house.Replace("\"z\":0", "\"z\":3")));
        Assert.Equal(7001, Profile().map.globalGrid[0].grid[3]);
    }

    [Fact]
    public void GiftsCollectedInANeighboursCampingAreCountedAndCreditSocialXp()
    {
        Connect(NewId());
        // Reports 3 gifts from player -2, which the profile records for that player, with social
        // XP reaching 15.
        Assert.Equal("1", Ask(Q.SocialCollect, "-2@3"));
        Assert.Equal(3, Profile().social.players.Single(p => p.playerId == -2).giftCollected);
        Assert.Equal(15, Profile().social.socialXP);
    }

    [Fact]
    public void NewPlayersWhoArriveTogetherAreEachServed()
    {
        // Both connections share one host and connect before either sends, so the two Connection
        // requests reach the server close together.
        client = NetworkTransport.AddHost(new HostTopology(new ConnectionConfig(), 10), 0);
        int[] connections = new int[2];
        for (int i = 0; i < 2; i++)
        {
            connected = false;
            connections[i] = NetworkTransport.Connect(client, "127.0.0.1", ServerPort, 0, out byte error);
            Pump(() => connected);
        }
        // A game-center login reaches the server while the first player's new profile is still being made.
        connection = connections[0];
        Send(Q.Connection, NewId() + "@NULL");
        connection = connections[1];
        Send(Q.Connection, "NULL@" + NewId());
        System.Threading.Thread.Sleep(200);
        // Both players must get ProfilIsReady.
        Pump(() => answers.Count(r => r.Id == Q.ProfilIsReady) == 2);
    }

    [Fact]
    public void EachPetanqueThemeChosenIsCountedOnItsOwn()
    {
        string id = NewId();
        Connect(id);
        foreach (string theme in new[] { "theme_00", "theme_01", "theme_00" })
            Assert.Equal("1", Ask(Q.Analytics, "PetanqueTheme@" + theme));
        Func<string, string> count = theme => DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "t.Nb", "Player p JOIN PlayerPetanqueTheme t ON t.Player_Id = p.Id JOIN PetanqueTheme h ON h.Id = t.Theme_Id", false,
            "p.Hardware_Id = '" + id + "' AND h.Name = '" + theme + "'")[0];
        Assert.Equal("2", count("theme_00"));
        Assert.Equal("1", count("theme_01"));
    }

    [Fact]
    public void DailyComboGoesOnTheNextDayAndRestartsWhenTheChainIsBroken()
    {
        Connect(NewId());
        // With this tutorial step saved, the combo is offered; the new player in the loading-queue
        // test got "-1".
        Ask(Q.TutoStep, "69");
        Server.PlayerProfile profile = Profile();
        Action<int, bool> left = (daysAgo, collected) =>
        {
            // Sets the live profile as if the player left at 1 am the given number of days before
            // today, on a 2-day streak, with today's reward collected or not.
            profile.timers.DisconnectionDate = DateTime.Today.AddDays(-daysAgo).AddHours(1);
            profile.dailyCombo.consecutiveDays = 2;
            profile.dailyCombo.status = collected;
        };
        // Left yesterday with the reward collected: the streak goes on ("@3") and status resets
        // for the new day.
        left(1, true);
        Assert.EndsWith("@3", Ask(Q.DailyCombo));
        Assert.False(profile.dailyCombo.status);
        left(1, false);
        Assert.EndsWith("@0", Ask(Q.DailyCombo));
        // Three days away breaks the chain: the answer restarts at zeros and consecutiveDays goes
        // back to 0.
        left(3, true);
        Assert.StartsWith("0@0@0@", Ask(Q.DailyCombo));
        Assert.Equal(0, profile.dailyCombo.consecutiveDays);
        // Back the same day, its reward collected: nothing more today.
        left(0, true);
        Assert.Equal("-1", Ask(Q.DailyCombo));
        Assert.Equal(2, profile.dailyCombo.consecutiveDays);
        // Without the database no combo is offered, but the client's loading queue still gets its answer.
        server.UseDB = false;
        left(1, true);
        Assert.Equal("-1", Ask(Q.DailyCombo));
    }
}

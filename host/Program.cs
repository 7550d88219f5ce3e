using System;
using IXSARIA.Server;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Plays the engine's part for one program: registers the scenes it loads, each holding the
/// GameObjects and components of the program's Unity scene, loads the first, and runs the frame
/// loop until the process is stopped. Usage: host server|master|client|servertest|loadtest, or
/// host tool (see Tools)
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string program = args.Length > 0 ? args[0].ToLower() : string.Empty;
        if (program == "tool") return Tools.Run(args);
        if (!Scenes.Register(program))
        {
            Console.Error.WriteLine("usage: host server|master|client|servertest|loadtest|tool");
            return 2;
        }
        bool quit = false;
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit = true; };
        SceneManager.LoadScene(program == "client" ? "initialScene" : program);
        Engine.RunUntil(() => quit, float.MaxValue);
        Engine.Quit();
        return 0;
    }
}

/// <summary>
/// What each scene holds.
/// </summary>
public static partial class Scenes
{
    public static bool Register(string program)
    {
        switch (program)
        {
            case "server":
                // The scene's Server keeps its players in the database.
                SceneManager.Register("server", () => New("Server", typeof(Server), typeof(ServerConsole)).GetComponent<Server>().UseDB = true);
                return true;
            case "master":
                SceneManager.Register("master", () =>
                {
                    GameObject go = New("MasterServer", typeof(MasterServer), typeof(MasterServerConsole), typeof(CityBuilderTimer), typeof(MasterServerReporter));
                    go.GetComponent<MasterServerReporter>().Timer = go.GetComponent<CityBuilderTimer>();
                });
                return true;
            case "servertest":
                SceneManager.Register("servertest", () => New("ServerTest", typeof(ServerTest), typeof(ConsolerServerTest)));
                return true;
            case "loadtest":
                SceneManager.Register("loadtest", () => New("ClientCreation", typeof(ClientCreation)));
                return true;
            case "client":
                RegisterClient();
                RegisterMiniGames();
                RegisterFriends();
                return true;
        }
        return false;
    }

    /// <summary>
    /// A GameObject with these components, added in order as the scene lists them.
    /// </summary>
    public static GameObject New(string name, params Type[] components)
    {
        return new GameObject(name, components);
    }
}

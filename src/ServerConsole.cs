using UnityEngine;
using Windows;

/// <summary>
/// The game server's console: each typed line goes to the Server method it names (see
/// ConsoleInput.Call), and the server's errors are shown with their stack trace.
/// </summary>
public class ServerConsole : MonoBehaviour
{
    private ConsoleWindow console = new ConsoleWindow();
    private ConsoleInput input = new ConsoleInput();
    private Server server;

    void Awake()
    {
        console.Initialize();
        console.SetTitle("Server");
        server = GetComponent<Server>();
        input.OnInputText += OnInputText;
        Application.logMessageReceived += HandleLog;
    }

    void Update()
    {
        input.Update();
    }

    void OnInputText(string line)
    {
        ConsoleInput.Call(server, line);
    }

    void HandleLog(string message, string stackTrace, LogType type)
    {
        if ((type == LogType.Error || type == LogType.Exception) && !string.IsNullOrEmpty(stackTrace))
        {
            System.Console.WriteLine(stackTrace);
        }
    }

    void OnDestroy()
    {
        Application.logMessageReceived -= HandleLog;
        console.Shutdown();
    }
}

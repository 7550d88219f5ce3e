using UnityEngine;
using Windows;

/// <summary>
/// The test server's console: each typed line goes to the ServerTest method it names (see
/// ConsoleInput.Call): "StartServer" starts the test server, "ShutDown" stops it.
/// </summary>
public class ConsolerServerTest : MonoBehaviour {
    private ConsoleWindow console = new ConsoleWindow();
    private ConsoleInput input = new ConsoleInput();
    private ServerTest server;

    void Awake()
    {
        console.Initialize();
        console.SetTitle("Server Test");
        server = GetComponent<ServerTest>();
        input.OnInputText += OnInputText;
    }

    void Update()
    {
        input.Update();
    }

    void OnInputText(string line)
    {
        ConsoleInput.Call(server, line);
    }

    void OnDestroy()
    {
        console.Shutdown();
    }
}

using UnityEngine;
using System.Net.Sockets;
using Windows;
namespace IXSARIA.Server
{
    /// <summary>
    /// The master server's console: each typed line goes to the MasterServer method it names (see
    /// ConsoleInput.Call), e.g. "GetListServer" or "DisconnectServer 127.0.0.1 7080 time=5".
    /// </summary>
    public class MasterServerConsole : MonoBehaviour
    {
        private ConsoleWindow console = new ConsoleWindow();
        private ConsoleInput input = new ConsoleInput();
        private MasterServer master;

        void Awake()
        {
            console.Initialize();
            console.SetTitle("Master Server");
            // MasterServer must be on the same GameObject, or master is null when typed lines are
            // dispatched.
            master = GetComponent<MasterServer>();
            input.OnInputText += line => ConsoleInput.Call(master, line);
        }

        void Update()
        {
            input.Update();
        }

        void OnDestroy()
        {
            console.Shutdown();
        }
    }
}

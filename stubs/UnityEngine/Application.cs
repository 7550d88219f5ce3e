// Stands in for UnityEngine.Application, SystemInfo, Screen and the platform enums, plus the Android bridge (no Java runs here:
// only the storage-path plugin answers, with this machine's data folder, where the app's storage is).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum NetworkConnectionError
    {
        ConnectionFailed = 15, AlreadyConnectedToServer = 16, TooManyConnectedPlayers = 18, AlreadyConnectedToAnotherServer = -1, ConnectionBanned = 22
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, Func<string> stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace(), type);

        // The folder of saved data: $CAMPING_DATA, else ./data.
        public static string persistentDataPath { get; } =
            Directory.CreateDirectory(Environment.GetEnvironmentVariable("CAMPING_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "data")).FullName;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform => false;
        public static bool isShowingSplashScreen => false;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string version => "1.0";
        // No browser or mail app here: the link opened (a store page, a bug report's mail) goes to the console.
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
        public static void Quit() => Engine.Quit();
    }

    public static class SystemInfo
    {
        // A GUID kept in the data folder, so the same data folder is the same device.
        public static string deviceUniqueIdentifier { get; } = DeviceId();
        public static string deviceModel => "PC";
        public static string deviceName => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;

        static string DeviceId()
        {
            var file = Path.Combine(Application.persistentDataPath, "device-id");
            if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
            return File.ReadAllText(file).Trim();
        }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public class AndroidJavaObject : IDisposable
    {
        protected string className;
        public T GetStatic<T>(string fieldName) => default;
        public T CallStatic<T>(string methodName, params object[] args) =>
            className != null && className.EndsWith(".Storage") && methodName.EndsWith("StoragePath") ? (T)(object)Application.persistentDataPath : default;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { this.className = className; }
    }
}

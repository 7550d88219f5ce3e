using System;

/// <summary>
/// The setting that points the fixed addresses of the code (the game server's, the master
/// server's) at this machine: the environment variable CAMPING_HOST, else the loopback address.
/// </summary>
public static class HostSettings
{
    public static string Address(string fixedAddress)
    {
        string host = Environment.GetEnvironmentVariable("CAMPING_HOST");
        return string.IsNullOrEmpty(host) ? "127.0.0.1" : host;
    }
}

/*
 * Plain holder for a server's IP, port and load as a single value; ToString prints it as "ip:port
 * -> load".
 */
using UnityEngine;
namespace IXSARIA.Server
{
    public class ServerData
    {
        public string IP;
        public uint Port;
        public double Load;
        public ServerData()
        {
            IP = string.Empty;
            Port = 0;
            Load = 0;
        }
        public ServerData(string ip, uint p, double l)
        {
            IP = ip;
            Port = p;
            Load = l;
        }
        public override string ToString()
        {
            return IP + ":" + Port + " -> " + Load;
        }

    }
}

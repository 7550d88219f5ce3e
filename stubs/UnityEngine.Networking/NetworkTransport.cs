// Stands in for UnityEngine.Networking's low-level transport (UNET LLAPI): NetworkTransport, HostTopology,
// ConnectionConfig and their enums. Real, over TCP on the loopback: a host with a port listens on
// 127.0.0.1, a host with port 0 only connects out, and every connection goes to 127.0.0.1 whatever
// address is given. Each message is one frame [int32 size][byte channel][bytes]. Accept and read run
// on background threads that feed one event queue; Receive takes the events out in order.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public enum QosType { Reliable = 3, ReliableFragmented = 4, ReliableSequenced = 5 }

    public enum NetworkEventType { DataEvent = 0, ConnectEvent = 1, DisconnectEvent = 2, Nothing = 3 }

    public enum NetworkError { Ok = 0, WrongHost = 1, WrongConnection = 2, Timeout = 6, MessageToLong = 7 }

    public class ConnectionConfig
    {
        // UNET's defaults, in milliseconds. TCP on the loopback needs none of them.
        public uint ConnectTimeout = 2000, DisconnectTimeout = 2000, MinUpdateTimeout = 10, PingTimeout = 500, ReducedPingTimeout = 100, ResendTimeout = 1200;
        /// <summary>
        /// The QosType is stored and never read: every channel rides the one TCP stream, reliable
        /// and in order, while UNET keeps each channel's own delivery rules.
        /// </summary>
        private readonly List<QosType> channels = new List<QosType>();

        public byte AddChannel(QosType value)
        {
            channels.Add(value);
            return (byte)(channels.Count - 1);
        }
    }

    public class HostTopology
    {
        internal readonly int maxConnections;
        internal readonly ConnectionConfig config;

        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            maxConnections = maxDefaultConnections;
            config = defaultConfig;
        }
    }

    public static class NetworkTransport
    {
        private class Host
        {
            public int id, nextConnectionId = 1, maxConnections, connectTimeout;
            public TcpListener listener;
            public readonly Dictionary<int, Connection> connections = new Dictionary<int, Connection>();
        }

        private class Connection
        {
            public Host host;
            public int id;
            public TcpClient tcp;
            public NetworkStream stream;
            public bool closed;
        }

        private struct Event
        {
            public NetworkEventType type;
            public int hostId, connectionId, channelId;
            public byte[] data;
            public NetworkError error;
        }

        private static readonly object sync = new object();
        private static readonly List<Host> hosts = new List<Host>();
        private static readonly Queue<Event> events = new Queue<Event>();

        /// <summary>
        /// Nothing is set up here, so hosts can be added without Init; UNET needs Init before any
        /// other call.
        /// </summary>
        public static void Init()
        {
        }

        public static int AddHost(HostTopology topology, int port)
        {
            return AddHost(topology, port, null);
        }

        /// <summary>
        /// The ip argument is ignored and the listener binds only to the loopback; UNET binds the
        /// host to the address given.
        /// </summary>
        public static int AddHost(HostTopology topology, int port, string ip)
        {
            Host host = new Host { maxConnections = topology.maxConnections, connectTimeout = (int)(topology.config == null ? 2000 : topology.config.ConnectTimeout) };
            if (port != 0)
            {
                try
                {
                    host.listener = new TcpListener(IPAddress.Loopback, port);
                    host.listener.Start();
                }
                catch (SocketException)
                {
                    return -1;
                }
            }
            lock (sync)
            {
                host.id = hosts.Count;
                hosts.Add(host);
            }
            if (host.listener != null)
                Run(() => AcceptLoop(host));
            return host.id;
        }

        public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
        {
            Connection c;
            lock (sync)
            {
                Host host = FindHost(hostId);
                if (host == null)
                {
                    error = (byte)NetworkError.WrongHost;
                    return 0;
                }
                c = new Connection { host = host, id = host.nextConnectionId++, tcp = new TcpClient { NoDelay = true } };
                host.connections.Add(c.id, c);
            }
            error = (byte)NetworkError.Ok;
            Run(() =>
            {
                try
                {
                    c.tcp.Connect(IPAddress.Loopback, port);
                    c.stream = c.tcp.GetStream();
                }
                catch (Exception)
                {
                    // A refused connection ends as UNET ends it: a DisconnectEvent with Timeout,
                    // once the config's connect timeout has passed.
                    Thread.Sleep(c.host.connectTimeout);
                    Close(c, NetworkError.Timeout);
                    return;
                }
                Enqueue(c, NetworkEventType.ConnectEvent, 0, null, NetworkError.Ok);
                ReadLoop(c);
            });
            return c.id;
        }

        /// <summary>
        /// channelId is not checked against the config, and a message of any size goes out as one
        /// frame; UNET answers an unknown channel with WrongChannel and a message over its
        /// channel's limit with MessageToLong.
        /// </summary>
        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            Connection c;
            lock (sync)
                c = FindConnection(hostId, connectionId);
            if (c == null || c.stream == null)
            {
                error = (byte)NetworkError.WrongConnection;
                return false;
            }
            byte[] frame = new byte[5 + size];
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), size);
            frame[4] = (byte)channelId;
            Array.Copy(buffer, 0, frame, 5, size);
            try
            {
                lock (c)
                    c.stream.Write(frame, 0, frame.Length);
            }
            catch (Exception)
            {
                error = (byte)NetworkError.WrongConnection;
                return false;
            }
            error = (byte)NetworkError.Ok;
            return true;
        }

        public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            lock (sync)
            {
                hostId = connectionId = channelId = receivedSize = 0;
                error = (byte)NetworkError.Ok;
                if (events.Count == 0)
                    return NetworkEventType.Nothing;
                Event e = events.Peek();
                hostId = e.hostId;
                connectionId = e.connectionId;
                channelId = e.channelId;
                error = (byte)e.error;
                if (e.data != null)
                {
                    receivedSize = e.data.Length;
                    // Too big for the buffer: the size is reported and the message stays queued
                    // for a read with a big enough buffer.
                    if (e.data.Length > bufferSize)
                    {
                        error = (byte)NetworkError.MessageToLong;
                        return e.type;
                    }
                    Array.Copy(e.data, buffer, e.data.Length);
                }
                events.Dequeue();
                return e.type;
            }
        }

        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            Connection c;
            lock (sync)
            {
                c = FindConnection(hostId, connectionId);
                if (c == null)
                {
                    error = (byte)NetworkError.WrongConnection;
                    return false;
                }
                c.closed = true;
                c.host.connections.Remove(c.id);
            }
            c.tcp.Close();
            error = (byte)NetworkError.Ok;
            return true;
        }

        public static void Shutdown()
        {
            List<Connection> all = new List<Connection>();
            lock (sync)
            {
                foreach (Host host in hosts)
                {
                    host.listener?.Stop();
                    foreach (Connection c in host.connections.Values)
                    {
                        c.closed = true;
                        all.Add(c);
                    }
                }
                hosts.Clear();
                events.Clear();
            }
            foreach (Connection c in all)
                c.tcp.Close();
        }

        private static void AcceptLoop(Host host)
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = host.listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                tcp.NoDelay = true;
                Connection c = new Connection { host = host, tcp = tcp, stream = tcp.GetStream() };
                lock (sync)
                {
                    if (!hosts.Contains(host) || host.connections.Count >= host.maxConnections)
                        c.closed = true;
                    else
                    {
                        c.id = host.nextConnectionId++;
                        host.connections.Add(c.id, c);
                    }
                }
                if (c.closed)
                {
                    tcp.Close();
                    continue;
                }
                Enqueue(c, NetworkEventType.ConnectEvent, 0, null, NetworkError.Ok);
                Run(() => ReadLoop(c));
            }
        }

        private static void ReadLoop(Connection c)
        {
            byte[] header = new byte[5];
            try
            {
                while (ReadFull(c.stream, header))
                {
                    byte[] data = new byte[BitConverter.ToInt32(header, 0)];
                    if (!ReadFull(c.stream, data))
                        break;
                    Enqueue(c, NetworkEventType.DataEvent, header[4], data, NetworkError.Ok);
                }
            }
            catch (Exception)
            {
                Close(c, NetworkError.Timeout);
                return;
            }
            Close(c, NetworkError.Ok);
        }

        private static bool ReadFull(NetworkStream stream, byte[] data)
        {
            for (int read = 0, n; read < data.Length; read += n)
            {
                n = stream.Read(data, read, data.Length - read);
                if (n == 0)
                    return false;
            }
            return true;
        }

        // The peer has gone: one DisconnectEvent, unless this side closed the connection itself.
        private static void Close(Connection c, NetworkError error)
        {
            lock (sync)
            {
                if (c.closed)
                    return;
                Enqueue(c, NetworkEventType.DisconnectEvent, 0, null, error);
                c.closed = true;
                c.host.connections.Remove(c.id);
            }
            c.tcp.Close();
        }

        private static void Enqueue(Connection c, NetworkEventType type, int channelId, byte[] data, NetworkError error)
        {
            lock (sync)
            {
                if (!c.closed)
                    events.Enqueue(new Event { type = type, hostId = c.host.id, connectionId = c.id, channelId = channelId, data = data, error = error });
            }
        }

        private static Host FindHost(int hostId)
        {
            return hostId >= 0 && hostId < hosts.Count ? hosts[hostId] : null;
        }

        private static Connection FindConnection(int hostId, int connectionId)
        {
            Connection c = null;
            FindHost(hostId)?.connections.TryGetValue(connectionId, out c);
            return c;
        }

        private static void Run(ThreadStart job)
        {
            new Thread(job) { IsBackground = true }.Start();
        }
    }
}

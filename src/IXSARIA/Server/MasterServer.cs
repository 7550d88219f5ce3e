/*
 * Keeps track of game-server capacity and assigns each connecting client to a game server. A game
 * server registers by sending ServerData and is split into 200 nodes, which are held in a
 * concurrent set sorted by InstanceDataComparer. When a client sends Connection, its id is stored
 * in _Players with a null value, and a thread-pool job asks the set for a node through pollRoot.
 * Update, on the main thread, then sends that node's "ip@port" to the client and drops the entry.
 * _PlayersLock guards _Players between pool threads and Update, and ClientDisconnected releases
 * load on the most loaded node of a server.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using static NetworkLowAPI;
using System.Threading;
using System.Collections.Concurrent;
using System.Net.Sockets;

namespace IXSARIA.Server
{
    public class MasterServer : NetManager
    {
        #region Static
        /// <summary>
        /// Number of nodes each registered server is split into. TryAddServer divides the announced
        /// capacity by it, and GetLoad divides a server's summed load by it.
        /// </summary>
        const uint NbNodePerServer = 200;
        #endregion

        #region Private attributs
        /// <summary>
        /// Holds every node of every server, ordered by the comparer. Awake creates it through
        /// FactoryMasterServer before any callback is registered.
        /// </summary>
        ConcurrentSortedSet<InstanceData> _Servers;
        /// <summary>
        /// Maps a client connection id to its assigned node. The value stays null until
        /// TryAddPlayer fills it. AddPlayer creates the dictionary lazily, and every access goes
        /// through _PlayersLock.
        /// </summary>
        Dictionary<int, InstanceData> _Players;
        /// <summary>
        /// Reused buffer of keys to remove after Update's loop, because a Dictionary cannot be
        /// modified while it is being enumerated.
        /// </summary>
        List<int> ToDelete;
        double _UncertaintyValue = 0.1;
        /// <summary>
        /// Client identifiers from ClientDisconnected that must not load until PlayerExportEnded
        /// removes them. Only the receive handlers touch this list, and they do so without a lock.
        /// </summary>
        List<string> ClientCannotLoad = new List<string>();
        readonly object _PlayersLock = new object();
        #endregion

        #region Public Methods     

        public MasterServer()
        {

        }

        /// <summary>
        /// Check if the master server is on running
        /// </summary>
        public bool IsStarted
        {
            get
            {
                return _isStarted;
            }
        }

        /// <summary>
        /// Instantiate the set
        /// </summary>
        public void FactoryMasterServer()
        {
            _Servers = new ConcurrentSortedSet<InstanceData>(new InstanceData.InstanceDataComparer());
        }

        public void FactoryMasterServer(InstanceData cS)
        {
            _Servers = new ConcurrentSortedSet<InstanceData>(new InstanceData.InstanceDataComparer());
            _Servers.AddIfNotPresent(cS);
        }

        /// <summary>
        /// Returns the same SnapShot view of the set that the other methods iterate.
        /// </summary>
        public LinkedList<InstanceData> GetServerData()
        {
            return _Servers.SnapShot();
        }

        public void FactoryMasterServer(List<InstanceData> lInstanceData)
        {
            _Servers = new ConcurrentSortedSet<InstanceData>(new InstanceData.InstanceDataComparer());
            foreach (InstanceData iD in lInstanceData)
            {
                _Servers.AddIfNotPresent(iD);
            }
        }

        /// <summary>
        /// Splits capacity evenly using integer division. For example, capa 1000 gives nodeCapa 5
        /// for node ids 0 to 199, and any capa below 200 gives 0. The loop stops at the first
        /// rejected node, and nodes already added remain in the set.
        /// </summary>
        public bool TryAddServer(int connId, string ip, uint port, uint capa)
        {
            // capacity for a node
            uint nodeCapa = capa / NbNodePerServer;
            bool ret = false;

            for (uint i = 0; i != NbNodePerServer; ++i)
            {
                InstanceData iD = new InstanceData(connId, ip, port, nodeCapa, i);
                ret = TryAddServer(iD);
                if (!ret)
                {
                    UnityEngine.Debug.LogError("can't add node for this server " + iD);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns false when the comparer finds an equal item already in the set.
        /// </summary>
        public bool TryAddServer(InstanceData iD)
        {
            if (_Servers.AddIfNotPresent(iD))
                return true;

            return false;
        }

        /// <summary>
        /// time must have the form "key=value", and the part after the first '=' is forwarded as
        /// "ShutDown@value". A string without '=' makes t[1] throw. The broadcast goes out before
        /// removal because SendBroadcast finds the connection through FindInstance.
        /// </summary>
        public bool DisconnectServer(string ip, uint port, string time)
        {
            if (_Servers == null || _Servers.Count() == 0)
                return false;
            string[] t = time.Split('=');
            SendBroadcast(ip, port, "ShutDown@" + t[1]);

            return TryRemoveServer(FindInstance(ip, port));
        }


        /// <summary>
        /// Send a unreliable broadcast msg
        /// </summary>
        public void SendBroadcast(bool all, string msg)
        {
            // When all is false, nothing is sent.
            if (all)
            {
                // Each server appears as 200 nodes sharing one connection id, so ids are
                // de-duplicated to send once per server; -1 marks a node with no connection.
                List<int> connIds = new List<int>();
                foreach (InstanceData iD in _Servers.SnapShot())
                {
                    if (!connIds.Contains(iD.ConnectionID) && iD.ConnectionID != -1)
                        connIds.Add(iD.ConnectionID);
                }

                foreach (int connId in connIds)
                {
                    Send(connId, CampingMsgType.FromMasterServer,
                         Request.TypeOfRequest.BroadCast, msg, false);
                }
            }
        }

        /// <summary>
        /// Send a unreliable broadcast msg to all server connected to ip + port
        /// </summary>
        public void SendBroadcast(string ip, uint port, string msg)
        {
            List<InstanceData> lIncData = FindInstance(ip, port);
            // All nodes of one server share a connection, so the first match is enough.
            if (lIncData.Count == 0 || lIncData[0].ConnectionID == -1)
            { 
                return;
            }
            Send(lIncData[0].ConnectionID, CampingMsgType.FromMasterServer,
                        Request.TypeOfRequest.BroadCast, msg, false);

        }

        /// <summary>
        /// Stops at the first removal that fails, and nodes removed before it stay removed. An
        /// empty list returns false.
        /// </summary>
        public bool TryRemoveServer(List<InstanceData> liD)
        {
            if (liD.Count == 0)
                return false;
            bool ret = false;
            foreach (InstanceData iD in liD)
            {
                ret = _Servers.Remove(iD);
                if (!ret)
                {
                    return false;
                }
            }
            return true;
        }

        public uint ConvertIPStringToUint(string ip)
        {
            string[] ipv = ip.Split('.');
            if (ipv.Length != 4)
                return 0;
            return ((uint.Parse(ipv[0]) << 24) |
                      (uint.Parse(ipv[1]) << 16) |
                      (uint.Parse(ipv[2]) << 8) |
                      uint.Parse(ipv[3]));
        }

        public string ConvertIPUintToString(uint ip)
        {
            uint ip1 = (ip >> 24);
            ip &= 0xFFFFFF;
            uint ip2 = (ip >> 16);
            ip &= 0xFFFF;
            uint ip3 = (ip >> 8);
            ip &= 0xFF;
            uint ip4 = ip;
            return string.Format("{0}.{1}.{2}.{3}", ip1, ip2, ip3, ip4);
        }
        /// <summary>
        /// A connection id already waiting is ignored. The lookup for a server is queued outside
        /// the lock so the caller does not block on it.
        /// </summary>
        public void AddPlayer(int connId = 0)
        {
            lock (_PlayersLock)
            {
                if (null == _Players)
                {
                    _Players = new Dictionary<int, InstanceData>();
                }
                else if (_Players.ContainsKey(connId) == true)
                {
                    return;
                }

                _Players.Add(connId, null);
            }
            ThreadPool.QueueUserWorkItem(TryAddPlayer, connId);
        }

        /// <summary>
        /// An empty list is ignored, and the node choice and release run on the thread pool.
        /// </summary>
        public void RemovePlayer(List<InstanceData> lID)
        {
            if (lID.Count == 0)
                return;
            ThreadPool.QueueUserWorkItem(TryRemovePlayer, lID);
        }

        /// <summary>
        /// Average load per node. An empty set gives 0/0, which is NaN for a double.
        /// </summary>
        public double GetTotalLoad()
        {
            int nbServer = _Servers.Count();
            double load = 0;
            foreach (InstanceData iD in _Servers.SnapShot())
            {
                load += iD.Load;
            }
            return (load / nbServer);
        }


        /// <summary>
        /// Sums the load of every node of one server and divides by 200. For example, 200 nodes at
        /// 0.5 sum to 100, which gives 0.5. No match, or a non-positive sum, returns that sum
        /// undivided.
        /// </summary>
        public double GetLoad(string ip, uint port)
        {
            double ret = 0;
            foreach (InstanceData iD in _Servers.SnapShot())
            {
                if (iD.IP == ip && iD.Port == port)
                    ret += iD.Load;
            }
            if (ret > 0)
                ret = ret / NbNodePerServer;

            return ret;
        }

        public double GetLoad(InstanceData iD)
        {
            return GetLoad(iD.IP, iD.Port);
        }

        public void GetListServer()
        {
            foreach (InstanceData iD in _Servers.SnapShot())
            {
                Debug.Log(iD);
            }
        }


        /// <summary>
        /// Collects every node whose IP and port both match, normally the 200 nodes of one server.
        /// </summary>
        public List<InstanceData> FindInstance(string ip, uint port)
        {
            List<InstanceData> ret = new List<InstanceData>();

            foreach (InstanceData iD in _Servers.SnapShot(x =>
            {
                return (x.IP == ip && x.Port == port);
            }))
            {
                ret.Add(iD);
            }

            return ret;
        }

        /// <summary>
        /// Initialises the transport and opens a host on _PortMasterServer that accepts up to 10000
        /// connections, keeping its id in m_MasterServerHostId.
        /// </summary>
        public override void StartServer()
        {
            _isStarted = true;
            _isServer = true;

            NetworkTransport.Init();

            // We also raise the amounts of players
            HostTopology topologyUdp = new HostTopology(m_Config, 10000);

            // Sets the masterserver connection based on the HostTopology
            m_MasterServerHostId = NetworkTransport.AddHost(topologyUdp, _PortMasterServer, null);
        }

        public override void ShutDown()
        {
            base.ShutDown();
        }

        #endregion
        #region Server Reception
        /// <summary>
        /// Connect and Disconnect messages carry no Request payload, so only the other message
        /// types are deserialized.
        /// </summary>
        void ReceiveServer(NetworkMessage nMsg)
        {

            if (nMsg.msgType != MsgType.Connect && nMsg.msgType != MsgType.Disconnect)
            {

                Request r = new Request();
                r.Deserialize(nMsg.reader);
                ManageReceptionServer(r, nMsg.conn.connectionId);
            }
        }
        #endregion
        #region Delegates Methods

        void OnRequestFromServer(NetworkMessage nMsg)
        {
            ReceiveServer(nMsg);
        }

        void OnRequestFromClient(NetworkMessage nMsg)
        {
            Receive(nMsg);
        }

        void OnError(NetworkMessage nMsg)
        {
            AddColorTextInLog("Error " + nMsg.msgType + " -> " + nMsg.conn.connectionId + " | " + nMsg.conn.address, LogType.Error);
        }

        void OnDisconnectClient(NetworkMessage nMsg)
        {
            Debug.Log(nMsg.conn.address + " disconnected");
        }

        void OnConnectClient(NetworkMessage nMsg)
        {
            Debug.Log(nMsg.conn.address);
            // Greets every new connection with an empty Connection request.
            Send(nMsg.conn.connectionId, NetworkLowAPI.CampingMsgType.FromMasterServer, NetworkLowAPI.Request.TypeOfRequest.Connection, string.Empty, false);
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Runs on a pool thread. A null node means no server is registered yet, so the job sleeps
        /// 500 ms and requeues itself, and it repeats until a server appears. When ret is false,
        /// the error is logged and the entry stays null, so Update sends nothing for that client.
        /// </summary>
        void TryAddPlayer(object state)
        {
            bool ret;
            InstanceData iD = _Servers.pollRoot(out ret);

            if (iD == null)
            {
                // No game server registered yet: wait before trying again instead of spinning.
                Thread.Sleep(500);
                ThreadPool.QueueUserWorkItem(TryAddPlayer, state);
            }
            else if (!ret)
            {

                Debug.LogError("Error add new player on " + iD.IP + ":" + iD.Port);
            }

            else
            {
                int index = (int)state;
                lock (_PlayersLock)
                {
                    _Players[index] = iD;
                }
            }
        }


        /// <summary>
        /// Picks the node with the highest Load in the list, keeping the earliest node on ties.
        /// RemovePlayer guarantees the list is not empty. Success is logged only when
        /// RemoveFromItem reports true.
        /// </summary>
        void TryRemovePlayer(object state)
        {
            List<InstanceData> lID = state as List<InstanceData>;
            //search the server with the more load
            InstanceData iDWithLoad = lID[0];
            foreach (InstanceData iD in lID)
            {
                if (iDWithLoad.Load < iD.Load)
                    iDWithLoad = iD;
            }
            if (_Servers.RemoveFromItem(iDWithLoad))
            {
                Debug.Log("Remove Player sucess on " + iDWithLoad.IP + ":" + iDWithLoad.Port
                    + ":" + iDWithLoad.NodeID);
            }
        }
        #endregion

        #region Debug Log


        #endregion
        #region Unity Methods

        /// <summary>
        /// The set must exist before the callbacks are registered, because the server handlers use
        /// it as soon as messages arrive.
        /// </summary>
        protected override void Awake()
        {
            ProfileManager.offline = false;
            base.Awake();
            FactoryMasterServer();
            RegisterCallback(MsgType.Connect, OnConnectClient);
            RegisterCallback(MsgType.Disconnect, OnDisconnectClient);
            RegisterCallback(MsgType.Error, OnError);
            RegisterCallback(CampingMsgType.FromClient, OnRequestFromClient);
            RegisterCallback(CampingMsgType.FromServer, OnRequestFromServer);
        }

        /// <summary>
        /// For each client whose node has been assigned, sends "ip@port" once and then removes the
        /// entry, so clients still waiting stay in the dictionary.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (_Players == null)
                return;
            if (ToDelete == null)
                ToDelete = new List<int>();
            else if (ToDelete.Count > 0)
                ToDelete.Clear();
            lock (_PlayersLock)
            {
                foreach (var item in _Players)
                {
                    if (item.Value != null)
                    {
                        Send(item.Key, CampingMsgType.FromMasterServer, Request.TypeOfRequest.ServerData,
                            item.Value.IP + "@" + item.Value.Port, false);
                        ToDelete.Add(item.Key);
                    }
                }

                foreach (int key in ToDelete)
                {
                    _Players.Remove(key);
                }
            }
        }
        #endregion
        #region Receptions

        /// <summary>
        /// Expected data formats: ServerData is "ip@port@capacity", Disconnection is "ip@port" and
        /// is acknowledged, ClientDisconnected is "ip@port@client" and is acted on only the first
        /// time a client appears, PlayerCanLoad is "x@client" and is answered "1" if the client is
        /// not blocked or "0" if it is, followed by both fields, and PlayerExportEnded carries the
        /// client to unblock.
        /// </summary>
        protected void ManageReceptionServer(Request r, int connectionId)
        {
            string[] args;
            string msg = string.Format("Manage {0}...", r.Id);
            if (!string.IsNullOrEmpty(r.Data))
                msg += string.Format(" with Data :\n{0}", r.Data);
            AddColorTextInLog(msg, LogType.Log);
            switch (r.Id)
            {
                case Request.TypeOfRequest.ServerData:
                    args = r.Data.Split('@');
                    this.TryAddServer(connectionId, args[0], uint.Parse(args[1]), uint.Parse(args[2]));
                    break;
                case Request.TypeOfRequest.Disconnection:
                    args = r.Data.Split('@');
                    this.TryRemoveServer(this.FindInstance(args[0], uint.Parse(args[1])));
                    this.Send(connectionId, CampingMsgType.FromMasterServer, Request.TypeOfRequest.Disconnection, string.Empty, false);
                    break;
                case Request.TypeOfRequest.ClientDisconnected:
                    args = r.Data.Split('@');
                    if (!ClientCannotLoad.Contains(args[2]))
                    {
                        ClientCannotLoad.Add(args[2]);
                        this.RemovePlayer(this.FindInstance(args[0], uint.Parse(args[1])));
                    }
                    break;
                case Request.TypeOfRequest.PlayerCanLoad:
                    args = r.Data.Split('@');
                    this.Send(connectionId, CampingMsgType.FromMasterServer, Request.TypeOfRequest.PlayerCanLoad, 
                        (ClientCannotLoad.Find(x => { return x == args[1]; }) == null ? "1" : "0") + '@' + args[0] + "@" + args[1], false);
                    break;
                case Request.TypeOfRequest.PlayerExportEnded:
                    Debug.Log("PlayerExportEnded " + ClientCannotLoad.Remove(r.Data));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handles requests from clients, where only Connection has an effect and starts the server
        /// assignment through AddPlayer.
        /// </summary>
        protected override void ManageReception(Request r, int connectionId)
        {
            string msg = string.Empty;

            msg += string.Format("Manage {0}...", r.Id);
            if (!string.IsNullOrEmpty(r.Data))
                msg += string.Format(" with Data :\n{0}", r.Data);
            AddColorTextInLog(msg, LogType.Log);

            switch (r.Id)
            {
                case NetworkLowAPI.Request.TypeOfRequest.Connection:
                    AddPlayer(connectionId);
                    break;
                default:
                    break;
            }
        }

        #endregion
    }
}

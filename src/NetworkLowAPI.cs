/*
 * Low-level transport layer over Unity's NetworkTransport, used by the server, client and
 * master-server code. Awake builds a connection config with a reliable sequenced channel for small
 * messages and a reliable fragmented one for large ones. It also creates an empty table mapping
 * message types to handlers. Send frames a message type and a Request (an int request id and a
 * string) and picks the channel by size. Update polls one transport event per frame, rebuilds it
 * as a NetworkMessage and dispatches it through the handler table, where subclasses register
 * callbacks and override ManageReception to act on decoded requests.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class NetworkLowAPI : MonoBehaviour
{
    [HideInInspector]
    public byte m_ShortChannel, m_BigChannel;
    /// <summary>
    /// Handlers keyed by message type; filled by RegisterCallback and read by ManageMsgType.
    /// </summary>
    private Dictionary<short, Action<NetworkMessage>> m_ActionCallback;

    protected ConnectionConfig m_Config;
    protected bool _isStarted, _isServer;

    /// <summary>
    /// Send targets m_MasterServerHostId instead of m_GenericHostId when its masterServer flag is
    /// set.
    /// </summary>
    protected int m_ConnectionId, m_GenericHostId, m_MasterServerHostId;
    protected string ip = HostSettings.Address("203.0.113.10");
    protected int port = 7080;

    protected string _IPMasterServer = HostSettings.Address("203.0.113.11");
    protected int _PortMasterServer = 7075;

    /// <summary>
    /// Connection limit of the server host topology; StartClient uses 10 instead.
    /// </summary>
    protected int maxDefaultConnection = 10000;

    public int Port
    {
        get { return port; }
    }

    public string IP
    {
        get { return ip; }
    }

    /// <summary>
    /// Opens a listening host on port with room for maxDefaultConnection peers; m_Config must
    /// already exist, so this has to run after Awake.
    /// </summary>
    public virtual void StartServer()
    {
        _isStarted = true;
        _isServer = true;
        HostTopology topology = new HostTopology(m_Config, maxDefaultConnection);
        m_GenericHostId = NetworkTransport.AddHost(topology, port, null);
    }

    /// <summary>
    /// Returns the first IPv4 address of the local host name, an empty string when there is none,
    /// or null if the DNS lookup throws a SocketException.
    /// </summary>
    public string LocalIPAddress()
    {
        IPHostEntry host;
        string localIP = string.Empty;
        try
        {
            host = Dns.GetHostEntry(Dns.GetHostName());
        }
        catch (SocketException e)
        {
            return null;
        }
        foreach (IPAddress ip in host.AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                localIP = ip.ToString();
                break;
            }
        }
        return localIP;
    }

    public virtual void StartClient()
    {
        _isServer = false;
        NetworkTransport.Init();
        HostTopology topology = new HostTopology(m_Config, 10);
        // Port 0 lets the transport pick a free local port for the client host.
        m_GenericHostId = NetworkTransport.AddHost(topology, 0);
        // A null ip falls back to the default address and port before connecting.
        if (ip == null)
        {
            Debug.LogError("Wrong Ip: server returned null");
            ip = HostSettings.Address("203.0.113.10");
            port = 7080;
        }
        byte error;
        // Connect only starts the handshake; the outcome arrives later as a ConnectEvent in
        // Update. Errors here are just logged, and _isStarted is set either way.
        m_ConnectionId = NetworkTransport.Connect(m_GenericHostId, ip, port, 0, out error);
        switch ((NetworkConnectionError)error)
        {
            case NetworkConnectionError.ConnectionFailed:
                Debug.Log("Connection Failed");
                break;
            case NetworkConnectionError.ConnectionBanned:
                Debug.Log("Connection Banned");
                break;
            case NetworkConnectionError.AlreadyConnectedToServer:
                Debug.Log("Already Connected To Server");
                break;
            case NetworkConnectionError.AlreadyConnectedToAnotherServer:
                Debug.Log("Already Connected To Another Server");
                break;
            case NetworkConnectionError.TooManyConnectedPlayers:
                Debug.Log("Too Many Connected Players");
                break;
            default:
                break;
        }
        _isStarted = true;
    }

    public virtual void ShutDown()
    {
        NetworkTransport.Shutdown();
        _isStarted = false;
    }

    /// <summary>
    /// Custom message type ids added beside the ones inherited from MsgType.
    /// </summary>
    public class CampingMsgType : MsgType
    {
        public static short FromServer = 100;
        public static short FromClient = 101;
        public static short FromMasterServer = 102;
    }

    [Serializable]
    [XmlRoot]
    public class Request : MessageBase
    {
        [XmlAttribute("id")]
        public TypeOfRequest Id;
        [XmlElement("data")]
        public string Data;
        public Request()
        {
            this.Id = TypeOfRequest.Ping;
            Data = string.Empty;

        }
        public Request(TypeOfRequest id, string data)
        {
            this.Id = id;
            Data = data;
        }
        /// <summary>
        /// The wire layout is a 32-bit request id followed by a string; Deserialize must read the
        /// same fields in the same order.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write((int)Id);
            writer.Write(Data.ToString());
        }
        public override void Deserialize(NetworkReader reader)
        {
            Id = (TypeOfRequest)reader.ReadInt32();
            Data = reader.ReadString();
        }

        /// <summary>
        /// Members are numbered from 0 in declaration order, and that number is what goes on the
        /// wire, so inserting or reordering members changes the ids both ends must agree on.
        /// </summary>
        public enum TypeOfRequest
        {
            Ping = 0,
            Connection,
            Disconnection,
            Camping,
            Currency,
            StartTask,
            FinishTask,
            CollectHero,
            StartMission,
            FinishMission,
            PlayerTimers,
            Collect,
            Construct,
            Buy,
            Hat,
            Destroy,
            BuildingInGrid,
            InitBuildingInGrid,
            PlayerSave,
            SetXp,
            UpdateSaveMission,
            Inventory,
            AddInInventory,
            RemoveFromInventory,
            SetPathPos,
            AddChildren,
            RemoveChildren,
            AddParent,
            RemoveParent,
            CreditCurrency,
            DebitCurrency,
            Disaster,
            Emergency,
            TimerEmergency,
            TutoStep,
            Social,
            SocialCollect,
            MiniGolf,
            UpdateMiniGolf,
            Runner,
            UpdateRunner,
            Petanque,
            UpdatePetanque,
            UpdateMission,
            ValidateMission,
            UpdateXpHero,
            UpdateStarsPlayerSave,
            PowerUp,
            UpdatePowerUp,
            MaxPopulation,
            UpdatePopulation,
            Analytics,
            Invitation,
            AcceptFriend,
            CancelInvite,
            RemoveFriend,
            FacebookSign,
            GetFriendMap,
            GetFriendBuildingInGrid,
            LocalCampingLvl,
            AssociateCamping,
            GameCenterCampingLvl,
            DailyCombo,
            EquipeHat,
            MiniGameCup,
            ProfilIsReady,
            StepAds,
            NewPositionTask,
            XpAfterConstruct,
            SetDisaster,
            RemoveFriends,
            AddFriends,
            ServerData,
            ClientDisconnected,
            ResetGift,
            BroadCast,
            GetFriendHero,
            PlayerCanLoad,
            PlayerExportEnded,
            PetanqueResult,
            Version,
            ResetCurrencies,

        }
    }

    public void Send(int connectionId, short msgType, Request.TypeOfRequest id, string data, bool masterServer = false)
    {
        Request msgBase = new Request(id, data);
        Send(connectionId, msgType, msgBase, masterServer);
    }
    public void Send(int connectionId, short msgType, MessageBase msgBase, bool masterServer = false)
    {
        NetworkWriter writer = new NetworkWriter();
        // StartMessage reserves a two-byte length and writes msgType, and FinishMessage fills in
        // the length; a null msgBase sends the header alone.
        writer.StartMessage(msgType);
        if (msgBase != null)
            msgBase.Serialize(writer);
        writer.FinishMessage();
        byte[] buffer = writer.ToArray();

        byte error = 0;
        int id = masterServer ? m_MasterServerHostId : m_GenericHostId;
        // Payloads over 1024 bytes go on the fragmented channel and the rest on the sequenced one;
        // 1024 also matches the receive buffer size in Update.
        if (buffer.Length > 1024)
        {
            NetworkTransport.Send(id, connectionId, m_BigChannel, buffer, buffer.Length, out error);
        }
        else
        {
            NetworkTransport.Send(id, connectionId, m_ShortChannel, buffer, buffer.Length, out error);
        }
        // MessageToLong is only logged; any other nonzero error is passed to ErrorConnection.
        if ((NetworkError)error == NetworkError.MessageToLong)
        {
            Debug.Log("MessageToLong");
        }
        else if (error != 0)
        {
            Debug.Log("Send with error");
            ErrorConnection((NetworkError)error);
        }

    }
    public void Receive(NetworkMessage nMsg)
    {
        // Connect and Disconnect carry no Request body, so only other types are decoded and handed
        // to ManageReception with the sender's connection id.
        if (nMsg.msgType != MsgType.Disconnect && nMsg.msgType != MsgType.Connect)
        {
            Request r = new Request();
            r.Deserialize(nMsg.reader);
            ManageReception(r, nMsg.conn.connectionId);
        }
    }
    /// <summary>
    /// Rebuilds a NetworkMessage from a raw transport buffer; defaultType overrides the type for
    /// events that carry no message header.
    /// </summary>
    public void Receive(int connectionId, int channelId, int hostId, byte[] buffer, short defaultType = -1)
    {
        NetworkMessage nMsg = new NetworkMessage();
        nMsg.conn = new NetworkConnection();
        nMsg.conn.connectionId = connectionId;
        // The address recorded is this machine's own IPv4, not the peer's.
        nMsg.conn.address = LocalIPAddress();
        nMsg.conn.hostId = hostId;
        nMsg.channelId = channelId;
        nMsg.reader = new NetworkReader(buffer);
        // Skips the two-byte length written by StartMessage so the reader sits on the type field
        // and then the body.
        nMsg.reader.ReadInt16();
        if (defaultType == -1)
        {
            nMsg.msgType = nMsg.reader.ReadInt16();
        }
        else
        {
            nMsg.msgType = defaultType;
        }

        ManageMsgType(nMsg);
    }

    /// <summary>
    /// Types with no registered handler, or a null one, are dropped silently.
    /// </summary>
    private void ManageMsgType(NetworkMessage nMsg)
    {
        Action<NetworkMessage> act;
        if (m_ActionCallback.TryGetValue(nMsg.msgType, out act) && act != null)
        {
            act(nMsg);
        }
    }
    protected virtual void ErrorConnection(NetworkError nE)
    {
        Debug.Log("ErrorConnection : " + nE);
    }

    protected virtual void Awake()
    {
        m_Config = new ConnectionConfig();
        // Channel ids come from the order of the AddChannel calls, with the short channel first
        // and the big one second.
        m_ShortChannel = m_Config.AddChannel(QosType.ReliableSequenced);
        m_BigChannel = m_Config.AddChannel(QosType.ReliableFragmented);
        m_ActionCallback = new Dictionary<short, Action<NetworkMessage>>();
        // The ping timeout is set to 10 ms before the values are logged.
        m_Config.PingTimeout = 10;
        Debug.Log("TimeOut Time in ms :");
        Debug.Log("ConnectTimeout :" + m_Config.ConnectTimeout);
        Debug.Log("DisconnectTimeout :" + m_Config.DisconnectTimeout);
        Debug.Log("MinUpdateTimeout :" + m_Config.MinUpdateTimeout);
        Debug.Log("PingTimeout :" + m_Config.PingTimeout);
        Debug.Log("ReducedPingTimeout :" + m_Config.ReducedPingTimeout);
        Debug.Log("ResendTimeout :" + m_Config.ResendTimeout);

    }

    protected void ResetCallback()
    {
        m_ActionCallback.Clear();
    }

    protected void RegisterCallback(short msgType, Action<NetworkMessage> action)
    {

        // Dictionary.Add throws ArgumentException if the type already has a handler, so call
        // RemoveCallback or ResetCallback first to replace one.
        m_ActionCallback.Add(msgType, action);

    }
    protected void RemoveCallback(short msgType, Action<NetworkMessage> action)
    {
        // Removes by type only; the action argument is not consulted.
        m_ActionCallback.Remove(msgType);
    }

    /// <summary>
    /// Empty here; subclasses override it to act on decoded requests.
    /// </summary>
    protected virtual void ManageReception(Request r, int connectionId)
    {

    }

    protected virtual void Update()
    {
        // Nothing is polled until StartServer or StartClient sets _isStarted.
        if (!_isStarted)
            return;
        int recHostId;
        int connectionId;
        int Channel;

        byte[] recBuffer = new byte[1024];

        int bufferSize = 1024;
        int dataSize;

        byte error;
        // Only one transport event is taken per frame, so a backlog drains at one message per
        // Update.
        NetworkEventType recNetworkEvent = NetworkTransport.Receive(out recHostId, out connectionId, out Channel, recBuffer, bufferSize, out dataSize, out error);
        // When a message exceeds the 1024-byte buffer, the receive is retried with a buffer sized
        // to the reported dataSize.
        if ((NetworkError)error == NetworkError.MessageToLong)
        {
            recBuffer = new byte[dataSize];
            recNetworkEvent = NetworkTransport.Receive(out recHostId, out connectionId, out Channel, recBuffer, dataSize, out dataSize, out error);

        }
        else if ((NetworkError)error == NetworkError.Timeout && _isServer)
        {
            // On a server, a timeout is dispatched as MsgType.Error and the frame ends without
            // reaching the event switch.
            Receive(connectionId, Channel, recHostId, recBuffer, MsgType.Error);
            return;
        }
        // Connect and disconnect events are forced to MsgType values because their buffers hold no
        // type header; data events read the type from the buffer.
        switch (recNetworkEvent)
        {
            case NetworkEventType.Nothing:
                break;
            case NetworkEventType.ConnectEvent:
                Receive(connectionId, Channel, recHostId, recBuffer, MsgType.Connect);
                break;
            case NetworkEventType.DataEvent:
                Receive(connectionId, Channel, recHostId, recBuffer);
                break;
            case NetworkEventType.DisconnectEvent:
                Receive(connectionId, Channel, recHostId, recBuffer, MsgType.Disconnect);
                break;
            default:
                break;
        }

    }
}

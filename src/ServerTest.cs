/*
 * Acts as a test server on NetManager. Awake registers the callbacks, and StartServer sets port
 * 7778 and initializes the transport before handing off to the base start. On each client connect
 * and on each FromClient request, it sends an empty Ping back on FromServer, which ClientTest only
 * logs. IsStarted exposes the base started flag.
 */
using UnityEngine;
using System;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

public class ServerTest : NetManager
{
    #region Accessor
    public bool IsStarted
    {
        get
        {
            return _isStarted;
        }
    }
    #endregion
    #region Job
    /// <summary>
    /// Start a Server
    /// </summary>
    public override void StartServer()
    {
        ip = HostSettings.Address("203.0.113.10");
        // Listens on 7778, where ClientCreation points its clients.
        port = 7778;
        NetworkTransport.Init();
        base.StartServer();
    }

    #region Unity Method
    protected override void Awake()
    {
        base.Awake();
        RegisterCallback(MsgType.Connect, OnConnectClient);
        RegisterCallback(MsgType.Disconnect, OnDisconnectClient);
        RegisterCallback(MsgType.Error, OnError);
        RegisterCallback(CampingMsgType.FromClient, OnRequestFromClient);
    }

    public void OnApplicationQuit()
    {
        NetworkTransport.Shutdown();
    }
    private void OnRequestFromClient(NetworkMessage obj)
    {
        Receive(obj);

    }

    /// <summary>
    /// The request content is ignored; every request, of any type, gets the same empty Ping reply
    /// on its own connection.
    /// </summary>
    protected override void ManageReception(Request r, int connectionId)
    {
        //Just Send simple request
        Send(connectionId, CampingMsgType.FromServer, Request.TypeOfRequest.Ping, string.Empty, false);

    }
    private void OnError(NetworkMessage obj)
    {
        Debug.Log("Error");
    }
    private void OnDisconnectClient(NetworkMessage obj)
    {
        Debug.Log("Client DisConnected");
    }
    /// <summary>
    /// Test Connection
    /// </summary>
    /// <param name="obj"></param>
    private void OnConnectClient(NetworkMessage obj)
    {
        Debug.Log("Client Connected");
        // This greeting lets a client see a server answer before it sends anything.
        Send(obj.conn.connectionId, CampingMsgType.FromServer, Request.TypeOfRequest.Ping, string.Empty, false);
    }
    #endregion
    #endregion
}

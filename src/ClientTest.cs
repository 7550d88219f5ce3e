/*
 * Runs one test client on NetworkLowAPI. SetTopo injects the host, channels and port and calls
 * StartClient at once, which connects and logs known error codes. Callbacks registered in Awake
 * track the connection state. Update retries StartClient right away when not started, or every 45
 * seconds while started but unconnected. Once connected, Update sends a Ping carrying a
 * 500-character payload every TLimit seconds, and the server's Ping answer is only logged.
 */
using UnityEngine;
using UnityEngine.Networking;
public class ClientTest : NetworkLowAPI
{
    #region Variable
    public float TLimit;
    string req = string.Empty;
    float t;
    float timeToReco;
    public bool isConnected;
    #endregion
    #region Job

    public int idxClient;
    public HostTopology hTRef;
    public override void StartClient()
    {
        ip = HostSettings.Address("203.0.113.10");
        _isServer = false;
        Debug.Log("Start Client...");
        byte error;

        // Uses the host id and port set by SetTopo; error codes other than the five cases below
        // are not logged.
        m_ConnectionId = NetworkTransport.Connect(m_GenericHostId, ip, port, 0, out error);

        var c =(NetworkConnectionError)error;
        switch (c)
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
        }

        // This is set whatever the error, so a failed connect waits on the 45-second timer in
        // Update instead of retrying on the next frame.
        _isStarted = true;
    }

    public void SetTopo(HostTopology hostTopology, byte mSC, byte mBC, int mGId,int p)
    {
        hTRef = hostTopology;
        m_ShortChannel = mSC;
        m_BigChannel = mBC;
        m_GenericHostId = mGId;
        port = p;
        StartClient();
    }
    #region Unity Method
    /// <summary>
    /// Unity runs Awake inside AddComponent, so these callbacks are registered before SetTopo
    /// triggers the first connect.
    /// </summary>
    protected override void Awake()
    {
        
        base.Awake();
        RegisterCallback(MsgType.Connect, OnConnected);
        RegisterCallback(MsgType.Disconnect, OnDisconnected);
        RegisterCallback(MsgType.Error, OnError);
        RegisterCallback(CampingMsgType.FromServer, OnAnswerFromServer);

        // The payload is built once per instance as 500 copies of "a".
        if (req.Length==0)
        {
            for (int i = 0; i < 500; i++)
            {
                req += "a";
            }
        }
    }
    //Message received from Server
    private void OnAnswerFromServer(NetworkMessage obj)
    {
        Receive(obj);
    }

    //Callback Method defined in NLA for different action
    protected override void ManageReception(Request r, int connectionId)
    {
        if (r.Id == Request.TypeOfRequest.Ping)
        {
            Debug.Log("Server Answered me");
        }
    }

    private void OnError(NetworkMessage obj)
    {
        Debug.Log("Error");
    }
    //the server i'm connected to is stop
    private void OnDisconnected(NetworkMessage obj)
    {
        Debug.LogError("I'm Disconnected");
        isConnected = false;
        _isStarted = false;
    }
    //the server is confirmating the connection beetween us
    private void OnConnected(NetworkMessage obj)
    {
        // A repeated Connect event is only warned about and leaves the state unchanged.
        if (isConnected)
        {
            Debug.LogWarning("DOUBLON");
        }
        else
        {
            Debug.Log("I'm Connected");
            isConnected = true;
        }
    }
    /// <summary>
    /// Clearing _isStarted makes the next Update call StartClient immediately.
    /// </summary>
    protected override void ErrorConnection(NetworkError nE)
    {
        base.ErrorConnection(nE);
        _isStarted = false;
        isConnected = false;
    }

    public void OnApplicationQuit()
    {
        NetworkTransport.Shutdown();
    }

    //TEST
    void FakeRequest()
    {
        Send(m_ConnectionId, CampingMsgType.FromClient, Request.TypeOfRequest.Ping, req, false);
    }
    protected override void Update()
    {

        base.Update();

        if (!isConnected)
        {
            if (!_isStarted) StartClient();
            else
            {
                // The timer accumulates frame time and, once it passes 45 seconds, resets and
                // reconnects.
                if (timeToReco < 45f)
                {
                    timeToReco += Time.deltaTime;
                }
                else
                {
                    timeToReco = 0;
                    StartClient();
                }
            }
            // Returning here keeps the request timer frozen while disconnected.
            return;
        }

        //TEST
        if (t < TLimit)
        {
            t += Time.deltaTime;
            
        }
        else
        {
            // The timer resets before sending, so with TLimit 3 a request goes out about every 3
            // seconds plus one frame.
            t = 0;
            FakeRequest();
        }
    }
    #endregion
    #endregion
}

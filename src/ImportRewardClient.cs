/*
 * Connects to a fixed host and port to fetch a currency import for this player and reports the
 * outcome to importManager. On enabling it runs the base initialisation, registers connection
 * callbacks and starts the client; the first connect sends the player's ID. When the server
 * signals ProfilIsReady the client asks for Currency, and the reply is deserialized and handed to
 * ImportComplete. Any error, disconnect or connection error before that reply calls ImportFailed
 * instead; a ResetCurrencies answer destroys the component, whose OnDestroy closes the transport.
 */
using UnityEngine;
using UnityEngine.Networking;
using static NetworkLowAPI;

public class ImportRewardClient : NetManager {

    /// <summary>
    /// Set on the first connect so a later Connect event does not resend the ID.
    /// </summary>
    bool _isServerAvailable = false;
    /// <summary>
    /// Once true, later errors and disconnects no longer report ImportFailed.
    /// </summary>
    bool _isImportSuccessfull = false;
    public ImportRewardManager importManager;

    public override void StartClient()
    {
        ip = HostSettings.Address("203.0.113.10");
        port = 7080;
        base.StartClient();
    }

	#region Receptions


	public void ReceiptRequestOfType(Request r)
	{
		switch (r.Id) {
		case Request.TypeOfRequest.Connection:
			break;
		case Request.TypeOfRequest.Disconnection:
			break;
		case Request.TypeOfRequest.ProfilIsReady:
			Request r2 = new Request (Request.TypeOfRequest.Currency, string.Empty);
			Send (m_ConnectionId, NetworkLowAPI.CampingMsgType.FromClient, r2.Id, r2.Data, false);
			break;
		case Request.TypeOfRequest.Currency:
			XMLStructure.Currencies c = DeserializeJSON<XMLStructure.Currencies> (r.Data);
			importManager.ImportComplete (c);
                _isImportSuccessfull = true;
			break;
		case Request.TypeOfRequest.ResetCurrencies:
			// Destroying the component triggers OnDestroy, which disconnects and shuts the
			// transport down.
			Destroy (this);
			break;
		default:
			break;
		}
	}

	#endregion

	#region Send Methods

	public void SendID()
	{
        string gcID = string.Empty;
        gcID = GPGSCenter.Instance.GetGameCenterID();

        string msg = string.Empty;
        // A game center ID takes priority and gives "NULL@id"; otherwise the message is
        // "deviceId@NULL", so the server always gets one identifier and one NULL.
        if (gcID != string.Empty) {
			msg = "NULL@" + gcID; 
		}
		else
			msg = SystemInfo.deviceUniqueIdentifier + "@NULL";
		Send (m_ConnectionId, NetworkLowAPI.CampingMsgType.FromClient, NetworkLowAPI.Request.TypeOfRequest.Connection, msg, false);
	}

	public void SendResetCurrency()
	{
		Request r = new Request (Request.TypeOfRequest.ResetCurrencies, string.Empty);
		Send (m_ConnectionId, NetworkLowAPI.CampingMsgType.FromClient, r.Id, r.Data, false);
	}

	#endregion

	#region Real Method
	void OnReceive(NetworkMessage netMsg)
	{
		Request r = new Request();
		r.Deserialize(netMsg.reader);
		AddTextInLog("On Receive " + r.Data.ToString(), "#FFFFFFFF", LogType.Log);
		ReceiptRequestOfType(r);
	}

    void OnAnswerFromServer(NetworkMessage obj)
    {
        Receive(obj);
    }

    void OnError(NetworkMessage obj)
    {
        if (!_isImportSuccessfull)
            importManager.ImportFailed();
    }

    void OnDisconnected(NetworkMessage obj)
    {
        if (!_isImportSuccessfull)
            importManager.ImportFailed();
    }

    void OnConnected(NetworkMessage obj)
    {
        if (_isServerAvailable == false)
        {
            _isServerAvailable = true;
            SendID();
        }
    }

    void OnEnable()
	{
        base.Awake();
		RegisterCallback(MsgType.Connect, OnConnected);
		RegisterCallback(MsgType.Disconnect, OnDisconnected);
		RegisterCallback(MsgType.Error, OnError);
		RegisterCallback(CampingMsgType.FromServer, OnAnswerFromServer);
        StartClient();
    }

    /// The base initialisation runs from OnEnable instead
    protected override void Awake()
    {
         
    }

    protected override void ErrorConnection(NetworkError nE)
    {
        if (!_isImportSuccessfull)
            importManager.ImportFailed();
    }
    protected override void ManageReception(Request r, int connectionId)
    {
        // Requests arriving here go through the base handling first, then the type switch above.
        base.ManageReception(r, connectionId);
        ReceiptRequestOfType(r);
    }

    protected override void Update()
    {
        base.Update();
    }

    void OnDestroy()
    {
        byte e;
		NetworkTransport.Disconnect (m_MasterServerHostId, m_ConnectionId, out e);
		NetworkTransport.Shutdown ();
    }

	#endregion
}

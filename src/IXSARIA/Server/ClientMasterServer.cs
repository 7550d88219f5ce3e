/*
 * Connects to a master server over Unity's low-level NetworkTransport as soon as the component
 * awakes. It stores the address and port that a ServerData request carries, and once the
 * "fakeMenu" scene is active it hands them to PreloadAssets, then closes the transport and
 * destroys itself. Awake registers handlers for connect, disconnect, error and master-server
 * messages before calling StartClient, and master-server messages go through Receive to
 * ManageReception. An error or a disconnect shows a disconnected screen, which is instantiated
 * under this object if none exists yet.
 */
using UnityEngine;
using UnityEngine.Networking;
using IXSARIA.Common;

namespace IXSARIA.Server
{
	public class ClientMasterServer : NetManager
	{
		public GameObject DisconnectedCanvasPrefab;
		bool _isConnected;
		string _IP;
		int _Port;

		public bool IsConnected { get { return _isConnected; } }

		public ClientMasterServer() : base()
		{
		}

		/// <summary>
		/// The connect error is only logged, and _isStarted is set true whatever that error was.
		/// </summary>
		override public void StartClient()
		{
            _isServer = false;
			NetworkTransport.Init();
            // 10 is the maximum number of connections this host accepts.
            HostTopology topology = new HostTopology(m_Config, 10);
            // Port 0 lets the transport pick any free local port.
            m_MasterServerHostId = NetworkTransport.AddHost(topology, 0);
            byte error;
            m_ConnectionId = NetworkTransport.Connect(m_MasterServerHostId, _IPMasterServer, _PortMasterServer, 0, out error);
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
            }
            _isStarted = true;
		}

		private void OnAnswerFromMasterServer(NetworkMessage obj)
		{
			Receive(obj);
        }

		private void OnError(NetworkMessage obj)
		{
			if (DisconnectedScreen.Instance == null)
			{
				// The next line reads Instance straight after this, so the prefab must set it when
				// instantiated.
				GameObject a = Instantiate(DisconnectedCanvasPrefab) as GameObject;
				a.transform.SetParent(transform);
			}
			DisconnectedScreen.Instance.Disconnect();
			DisconnectedScreen.Instance.DisconnectTxt.GetComponent<UnityEngine.UI.Text>().text = Localization.Instance.GetLabel("loading_notconnected");
			ErrorConnection(NetworkError.WrongConnection);
		}
        
		private void OnDisconnected(NetworkMessage obj)
		{
            _isConnected = false;
			if (DisconnectedScreen.Instance == null)
			{
				GameObject a = Instantiate(DisconnectedCanvasPrefab) as GameObject;
				a.transform.SetParent(transform);
			}
            DisconnectedScreen.Instance.Disconnect();
        }

		private void OnConnected(NetworkMessage obj)
		{
			_isConnected = true;
        }

        protected override void Update()
        {
            base.Update();
            // Checked every frame; the transport is disconnected and shut down before the object
            // is destroyed, so no host outlives this component.
            if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "fakeMenu" && PreloadAssets.Instance != null)
            {
                // If no ServerData request has arrived yet, _IP is null and _Port is 0 here.
                PreloadAssets.Instance.SIP = _IP;
                PreloadAssets.Instance.SPort = _Port;


                byte error;
                NetworkTransport.Disconnect(m_MasterServerHostId, m_ConnectionId, out error);
                NetworkTransport.Shutdown();
                _isStarted = false;
                Destroy(this.gameObject);
                Destroy(this);
            }

        }

        protected override void ManageReception(NetworkLowAPI.Request r, int connectionId)
        {
            switch (r.Id)
            {
                case NetworkLowAPI.Request.TypeOfRequest.Connection:
                    // A Connection request is answered with the same request type, marked
                    // FromClient and with no payload.
                    Send(connectionId, NetworkLowAPI.CampingMsgType.FromClient, NetworkLowAPI.Request.TypeOfRequest.Connection, string.Empty, true);
                    break;
                case NetworkLowAPI.Request.TypeOfRequest.ServerData:
                    Debug.LogError("RData= " + r.Data);
                    // Data is split on '@': "host@7777" gives _IP "host" and _Port 7777; text
                    // without '@' makes tab[1] throw, as does a non-numeric port in int.Parse.
                    string[] tab = r.Data.Split('@');
                    _IP = tab[0];
                    _Port = int.Parse(tab[1]);
                    break;
            }
        }

        protected override void Awake()
		{
			base.Awake();
			// Registration comes before StartClient, so the connection is opened only once its
			// Connect, Disconnect and Error handlers exist.
			RegisterCallback(MsgType.Connect, OnConnected);
			RegisterCallback(MsgType.Disconnect, OnDisconnected);
			RegisterCallback(MsgType.Error, OnError);
			RegisterCallback(NetworkLowAPI.CampingMsgType.FromMasterServer, OnAnswerFromMasterServer);
			StartClient();
		}
	}
}

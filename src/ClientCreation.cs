/*
 * Spawns a fleet of test clients. Start builds one connection config with a reliable channel and a
 * reliable-fragmented channel, then opens seven transport hosts. It then creates NbClient child
 * objects, each with a ClientTest bound round-robin to a host and pointed at port 7778.
 * GetConnected logs how many clients report a connection.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

public class ClientCreation : MonoBehaviour
{
    public List<ClientTest> clients;
    HostTopology[] hT = new HostTopology[7];

    int[] gHId = new int[7];
    byte m_ShortChannel, m_BigChannel;

    bool createClient;
    float t;
    public int NbClient = 50;

    #region Job
    void Start()
    {
        
        //Create Connection config
        //With 2 channels
        ConnectionConfig config = new ConnectionConfig();
        m_ShortChannel = config.AddChannel(QosType.Reliable);
        m_BigChannel = config.AddChannel(QosType.ReliableFragmented);
        config.PingTimeout = 10;
        //Initiate Transport
        NetworkTransport.Init();

        //Create each Host
        for (int i = 0; i < hT.Length; i++)
        {
            hT[i] = new HostTopology(config, 1000);
            gHId[i] = NetworkTransport.AddHost(hT[i], 0);
        }

        // Hosts must exist before this loop, because SetTopo connects at once.
        for (int i = 0; i < NbClient; i++)
        {
            
            GameObject c = new GameObject();
            c.transform.parent = transform;
            ClientTest cT = c.AddComponent<ClientTest>();
            // For example, client 9 uses host 9 % 7 = 2, and TLimit becomes 9 % 4 + 2 = 3, so
            // request intervals range from 2 to 5 seconds.
            cT.SetTopo(hT[i % hT.Length], m_ShortChannel, m_BigChannel, gHId[i % hT.Length],7778);
            cT.TLimit = i%4+2;
            clients.Add(cT);
        }
    }
    #endregion
    #region Public Method
    public void GetConnected()
    {
        Debug.Log(clients.FindAll((ClientTest x) => { return x.isConnected; }).Count);
    }
    #endregion
    
}

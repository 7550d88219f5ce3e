/*
 * Scene-persistent networking singleton built on NetworkLowAPI, with an on-screen log and JSON
 * helpers. Awake keeps the first instance across scene loads and discards later copies before
 * their transport setup runs. Request forwarding goes through a cast to the Client subclass.
 * AddColorTextInLog picks a rich-text color per log type, and AddTextInLog both appends a capped
 * line to the LogGUI panel and echoes the text to the Unity console.
 */
using UnityEngine;
using System;
using UnityEngine.Networking;

using System.Collections.Generic;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Security.Cryptography;
using UnityEngine.UI;

public class NetManager : NetworkLowAPI
{
    public RectTransform LogGUI;
    public Text TextPrefab;

    public List<Text> lText = new List<Text>();

    private static NetManager instance;
    /// <summary>
    /// Set only by the first Awake while online; in offline mode this Awake leaves it unset.
    /// </summary>
    public static NetManager Instance
    {
        get
        {

            return instance;
        }
    }

    // The client's requests are written on Client; callers reach them through the instance.
    public void SendRequestOfType(Request.TypeOfRequest id, string data = "") { ((Client)this).SendRequestOfType(id, data); }
    /// <summary>
    /// Like the line above, these forwarders cast this to Client and throw InvalidCastException on
    /// any other subclass.
    /// </summary>
    public void Disconnect() { ((Client)this).Disconnect(); }
    public void InitMinigameLoadingRequest(Request.TypeOfRequest rMinigame) { ((Client)this).InitMinigameLoadingRequest(rMinigame); }
    public DateTime ServerDate { get { return ((Client)this).ServerDate; } }

    protected override void Awake()
    {
        if (!ProfileManager.offline)
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                // A duplicate can revive an existing client that lost its connection before the
                // duplicate destroys itself.
                if (instance is Client && !((Client)instance).IsConnected)
                {
                    ((Client)instance).StartClient();
                }

                Destroy(gameObject, 0.0f);
                // Returning here skips base.Awake, so the discarded copy never builds a connection
                // config or callback table.
                return;
            }

        }
        base.Awake();
    }
    /// <summary>
    /// Empty hook for subclasses to override.
    /// </summary>
    protected virtual void FixedUpdate()
    {


    }
    public virtual void AddColorTextInLog(string s, LogType lT)
    {
        string colorText = string.Empty;
        switch (lT)
        {
            case LogType.Log:
                colorText = "#FFFFFFFF";
                break;
            case LogType.Error:
                colorText = "#B9121BFF";
                break;
            case LogType.Warning:
                colorText = "#FFF168FF";
                break;
            case LogType.Assert:
                colorText = "#8FCF3CFF";
                break;
            case LogType.Exception:
                colorText = "#4CC3FFFF";
                break;
        }
        AddTextInLog(s, colorText, lT);
    }
    public void AddTextInLog(string s, string color = "#FFFFFFFF", LogType lT = LogType.Log)
    {
        if (LogGUI != null)
        {

            // The oldest line is dropped once more than 30 exist, before the new one is added, so
            // the panel holds at most 31 lines: at 31 one is removed and the new line brings the
            // count back to 31.
            if (lText.Count > 30)
            {
                Text destroyText = lText[0];
                lText.RemoveAt(0);
                Destroy(destroyText.gameObject, 0.0f);
            }
            Text txt = Instantiate(TextPrefab);
            (txt as UnityEngine.Object).name = "log";

            txt.transform.SetParent(LogGUI);
            txt.transform.localScale = new Vector3(0.5f, 0.5f, 1);
            txt.text = string.Format("<color={0}>{1}</color>", color, s);

            lText.Add(txt);


        }
        // Console output happens even without a LogGUI panel; Assert entries reach only the panel.
        switch (lT)
        {
            case LogType.Log:
                Debug.Log(s);
                break;
            case LogType.Error:
                Debug.LogError(s);
                break;
            case LogType.Warning:
                Debug.LogWarning(s);
                break;
            case LogType.Assert:
                break;
            case LogType.Exception:
                Exception ex = new Exception(s);
                Debug.LogException(ex);
                break;

        }
    }

    public string ReturnJSONToString<T>(T data)
    {
        return SerializeJSON<T>(data);
    }
    public static string SerializeJSON<T>(T obj)
    {
        return JsonUtility.ToJson(obj);
    }
    public static T DeserializeJSON<T>(string s)
    {
        return JsonUtility.FromJson<T>(s);
    }
    /// <summary>
    /// Fills the fields of an existing object instead of creating a new one.
    /// </summary>
    public static void DeserializeJSONOVERWRITE<T>(string s, T data)
    {
        JsonUtility.FromJsonOverwrite(s, data);
    }
}

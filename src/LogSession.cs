/*
 * Keeps a log of play sessions in an XML file named LOG in the app's persistent data folder. On
 * enable, the object survives scene loads and loads the earlier sessions, starting empty if none
 * load. On quit, it appends the time elapsed since enable as a new session and saves the list.
 * FOURCONNECTION reports whether the latest session's ID is a multiple of four.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Xml.Serialization;


public class LogSession : MonoBehaviour
{

    [System.Serializable]
    public class Session
    {
        [XmlAttribute("ID")]
        public int iD;

        [XmlAttribute("Duration")]
        public string duration;

        [XmlAttribute("Lvl")]
        public int lvl;
    }

    private System.DateTime dLaunching;

    /// <summary>
    /// Static, so it is shared by every instance. AddSession needs OnEnable to have run first.
    /// </summary>
    static List<Session> session;
    public static void AddSession(System.TimeSpan d)
    {
        // IDs follow the list length. For example, with three logged sessions the next ID is 4.
        int iD = session.Count+1;
        Session s = new Session();
        s.iD = iD;
        // Stored as TimeSpan text, for example "00:12:34.5678901".
        s.duration = d.ToString();
        s.lvl = CityBuilderProfileManager.PlayerSave.player.levelCamping;
        session.Add(s);
    }

    void OnEnable()
    {
        DontDestroyOnLoad(gameObject);
        session = XMLManager.OpenXml<List<Session>>(Application.persistentDataPath + "/LOG");

        if (session == null)
            session = new List<Session>();
        // UtcNow keeps the measured duration free of time-zone offsets.
        dLaunching = System.DateTime.UtcNow;
    }

    void OnApplicationQuit()
    {
        System.TimeSpan s = System.DateTime.UtcNow - dLaunching;
        AddSession(s);
        XMLManager.SaveXml<List<Session>>(Application.persistentDataPath, "LOG", session);
    }

    public static bool FOURCONNECTION()
    {
        if (session == null || session.Count==0) 
            return false;
        // For example, a last ID of 8 gives true and a last ID of 9 gives false.
        return session[session.Count-1].iD % 4 == 0;
    }
}

using System;
using System.Collections.Generic;

public partial class Server
{
    /// <summary>
    /// Makes this player and the player of the Facebook id in data friends of each other: one
    /// PlayerVisit row each way, with the start values of AcceptFriends, unless it is already
    /// there. The client only checks for "1".
    /// </summary>
    private string AddFriends(string data, int connectionId)
    {
        if (!UseDB) return "1";
        List<string> p0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connectionId].pID)));
        List<string> r0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, "Facebook_Id = " + EncapsulateForDB(data));
        if (p0.Count == 0 || r0.Count == 0 || p0[0] == r0[0])
        {
            return "0";
        }

        string time = EncapsulateForDB(new DateTime(1753, 1, 1, 0, 0, 0).ToString("s"));
        foreach (string[] pair in new string[][] { new string[] { p0[0], r0[0] }, new string[] { r0[0], p0[0] } })
        {
            if (DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Visit_Id", "PlayerVisit", false, "Player_Id=" + pair[0] + " AND Visit_Id=" + pair[1]).Count == 0)
            {
                DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerVisit", pair[0], pair[1], 3.ToString(), time);
            }
        }
        return "1";
    }
}

using System.Collections.Generic;

public class DatabaseManager
{
    private static string connectionString = "User Id=<DB_USER>;PWD=<DB_PASSWORD>;database=camping paradis;Server=203.0.113.10;Max Pool Size=30000";
    private static string analyticsString = "User Id=<DB_USER>;PWD=<DB_PASSWORD>;database=camping analytics;Server=203.0.113.10;Max Pool Size=30000";
    private static string masterServerString = "User Id=<DB_USER>;PWD=<DB_PASSWORD>;database=master server data;Server=203.0.113.10;Max Pool Size=30000";

    private static int sqlTimeOut = 30;

    /// <summary>
    /// One column/value pair for UpdateRequest. The default constructor sets both to empty strings,
    /// never null.
    /// </summary>
    public class UpdateCol
    {
        public string column;
        public string data;

        public UpdateCol()
        {
            column = string.Empty;
            data = string.Empty;
        }

        public UpdateCol(string c, string d)
        {
            column = c;
            data = d;
        }
    }

    public enum DataBase
    {
        /// <summary>
        /// None is -1, so the real databases are numbered from 0.
        /// </summary>
        None = -1,
        GameBase,
        Analytics,
        MasterServer
    }

    public DatabaseManager() { }

    public static List<string> SelectRequest(DataBase dB, string select, string tables, bool isDistinct = false, string where = "", string groupBy = "", string orderBy = "", string having = "")
    {
        List<string> ret = new List<string>();
        return ret;
    }

    public static void InsertRequest(DataBase dB, string table, string[] data)
    {
    }

    public static void UpdateRequest(DataBase dB, string table, UpdateCol[] update, string where = "")
    {
    }

    public static void DeleteRequest(DataBase dB, string table, string where = "")
    {
    }

    /// <summary>
    /// Maps each DataBase value to its connection string. None, and any value not listed, give an
    /// empty string.
    /// </summary>
    private static string GetConnectionString(DataBase DB)
    {
        string ret = string.Empty;

        switch (DB)
        {
            case DataBase.GameBase:
                ret = connectionString;
                break;
            case DataBase.Analytics:
                ret = analyticsString;
                break;
            case DataBase.MasterServer:
                ret = masterServerString;
                break;
        }

        return ret;
    }
}

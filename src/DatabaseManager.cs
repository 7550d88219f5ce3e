/*
 * Builds MySQL statements from text fragments supplied by callers and runs each one through a
 * single private Execute. Execute picks a connection string by DataBase, overrides the host and
 * the credentials from environment variables, and flattens any result into a list of strings.
 * SelectRequest returns that list. InsertRequest first reads the table's column names from
 * information_schema, so callers pass only values. UpdateRequest and DeleteRequest pass a null
 * list, so nothing is read back. Each call opens and disposes its own connection, and a
 * MySqlException is logged rather than thrown, so a failed call just returns an empty or partial
 * result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MySqlConnector;

public class DatabaseManager
{
    /// <summary>
    /// Only the database name and pool size in these strings take effect as written: Execute always
    /// replaces Server, and replaces the user and password whenever the matching environment
    /// variables are set.
    /// </summary>
    private static string connectionString = "User Id=<DB_USER>;PWD=<DB_PASSWORD>;database=camping paradis;Server=203.0.113.10;Max Pool Size=30000";
    private static string analyticsString = "User Id=<DB_USER>;PWD=<DB_PASSWORD>;database=camping analytics;Server=203.0.113.10;Max Pool Size=30000";
    private static string masterServerString = "User Id=<DB_USER>;PWD=<DB_PASSWORD>;database=master server data;Server=203.0.113.10;Max Pool Size=30000";

    /// <summary>
    /// Command timeout in seconds, applied to every statement Execute runs.
    /// </summary>
    private static int sqlTimeOut = 30;

    /// <summary>
    /// One SET assignment pasted as raw SQL, so data must already be a quoted literal: ("Score",
    /// "12") becomes Score = 12, and ("Name", "'Bo'") becomes Name = 'Bo'.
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
        /// None, or any value outside the three named ones, maps to an empty string in
        /// GetConnectionString, so the connection then carries no database name or pool size from
        /// here.
        /// </summary>
        None = -1,
        GameBase,
        Analytics,
        MasterServer
    }

    public DatabaseManager() { }

    /// <summary>
    /// Every value of every row, row after row, as text: NULL as "", dates in the sortable "s"
    /// format the callers write them in.
    /// </summary>
    public static List<string> SelectRequest(DataBase dB, string select, string tables, bool isDistinct = false, string where = "", string groupBy = "", string orderBy = "", string having = "")
    {
        List<string> ret = new List<string>();
        // Clauses are appended in SQL order whatever the parameter order: select "Name", tables
        // "Player", where "Id = 3" and orderBy "Name" give SELECT Name FROM Player WHERE Id = 3
        // ORDER BY Name.
        string sql = "SELECT " + (isDistinct ? "DISTINCT " : string.Empty) + select + " FROM " + tables + Clause(" WHERE ", where) + Clause(" GROUP BY ", groupBy) + Clause(" HAVING ", having) + Clause(" ORDER BY ", orderBy);
        // A query of two columns over three rows fills ret with six strings, so callers regroup
        // them by their own column count.
        Execute(dB, sql, ret);
        return ret;
    }

    /// <summary>
    /// data holds SQL literals, already quoted, for the columns that follow Id in the table's
    /// order; a null one is NULL.
    /// </summary>
    public static void InsertRequest(DataBase dB, string table, params string[] data)
    {
        List<string> columns = new List<string>();
        // Names come back in table order, skipping Id and cut to data.Length, so the i-th value
        // fills the i-th such column; with more values than columns the INSERT fails and the error
        // is only logged.
        Execute(dB, "SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @table AND COLUMN_NAME <> 'Id' ORDER BY ORDINAL_POSITION LIMIT @count", columns, new MySqlParameter("@table", table), new MySqlParameter("@count", data.Length));
        Execute(dB, string.Format("INSERT INTO `{0}` (`{1}`) VALUES ({2})", table, string.Join("`, `", columns), string.Join(", ", Array.ConvertAll(data, d => d ?? "NULL"))), null);
    }

    public static void UpdateRequest(DataBase dB, string table, UpdateCol[] update, string where = "")
    {
        // With an empty where the WHERE clause is left out, so the SET applies to every row of the
        // table.
        Execute(dB, string.Format("UPDATE `{0}` SET {1}", table, string.Join(", ", Array.ConvertAll(update, u => u.column + " = " + u.data))) + Clause(" WHERE ", where), null);
    }

    public static void DeleteRequest(DataBase dB, string table, string where = "")
    {
        // As in UpdateRequest, an empty where deletes every row of the table.
        Execute(dB, string.Format("DELETE FROM `{0}`", table) + Clause(" WHERE ", where), null);
    }

    private static string Clause(string keyword, string text)
    {
        // Null and empty text both drop the whole clause, keyword included.
        return string.IsNullOrEmpty(text) ? string.Empty : keyword + text;
    }

    /// <summary>
    /// Runs sql on the database dB of this machine (CAMPING_DB_HOST, CAMPING_DB_USER,
    /// CAMPING_DB_PASSWORD) and adds the values it reads to rows. The callers quote literals as SQL
    /// Server does, doubling quotes only, so the session takes backslashes as plain characters.
    /// </summary>
    private static void Execute(DataBase dB, string sql, List<string> rows, params MySqlParameter[] parameters)
    {
        MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(GetConnectionString(dB));
        // The host never comes from the connection string: the environment variable wins,
        // otherwise the local default.
        builder.Server = Environment.GetEnvironmentVariable("CAMPING_DB_HOST") ?? "127.0.0.1";
        builder.UserID = Environment.GetEnvironmentVariable("CAMPING_DB_USER") ?? builder.UserID;
        builder.Password = Environment.GetEnvironmentVariable("CAMPING_DB_PASSWORD") ?? builder.Password;
        // Makes the connector escape parameter values without backslashes, which matches the
        // session mode set just after opening; both sides must agree for quoted text to be read
        // the same way.
        builder.NoBackslashEscapes = true;
        try
        {
            using (MySqlConnection connection = new MySqlConnection(builder.ConnectionString))
            {
                connection.Open();
                // Runs on the fresh connection before the caller's statement, so that statement is
                // parsed under the appended mode.
                new MySqlCommand("SET SESSION sql_mode = CONCAT(@@sql_mode, ',NO_BACKSLASH_ESCAPES')", connection).ExecuteNonQuery();
                MySqlCommand command = new MySqlCommand(sql, connection);
                command.CommandTimeout = sqlTimeOut;
                command.Parameters.AddRange(parameters);
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    // With a null rows nothing is read, but ExecuteReader has already run the
                    // statement; this is how the three write methods execute.
                    while (rows != null && reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            object value = reader.GetValue(i);
                            // InvariantCulture keeps numbers the same on every machine locale: 3.5
                            // stays "3.5" rather than "3,5".
                            rows.Add(value is DateTime ? ((DateTime)value).ToString("s") : Convert.ToString(value, CultureInfo.InvariantCulture));
                        }
                    }
                }
            }
        }
        catch (MySqlException e)
        {
            // Only MySqlException is caught here, and the failing SQL is logged with it; the
            // caller gets no signal except missing rows.
            UnityEngine.Debug.LogError(string.Format("DatabaseManager : {0} ({1})", e.Message, sql));
        }
    }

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

/*
 * Periodically writes load figures for game server processes to the master-server database. Start
 * hooks the timer's completion event and arms a 600-second countdown. Each expiry re-arms the
 * timer, then pulls instance data from the running MasterServer. Instances sharing an IP and port
 * are merged, and one timestamped load row is inserted per merged server, creating that server's
 * row first if needed.
 */
using UnityEngine;
using IXSARIA.Server;
using System.Collections.Generic;
using System;

namespace IXSARIA.Server
{
    public class MasterServerReporter : MonoBehaviour
    {
        public CityBuilderTimer Timer;

        private int _time;

        public int TimeToReport
        {
            get { return _time; }
        }

        public int TimeRemaining
        {
            get { return TimeRemainingBeforeReport(); }
        }

        /// <summary>
        /// Only stores the duration; it takes effect at the next LaunchTimer call.
        /// </summary>
        public void SetTime(int t)
        {
            _time = t;
        }

        public void LaunchTimer()
        {
            Timer.LaunchTimer(_time);
        }
        public void StopTimer()
        {
            Timer.SkipTimer();

        }
        void Start()
        {
            Timer.OnTimeOver += Timer_OnTimeOver;
            SetTime(600);// 10 mn
            LaunchTimer();
        }
        /// <summary>
        /// Merges instances by IP and port with a linear search, summing Load: host A port 7000
        /// with loads 3 and 4, plus host B port 7000 with load 2, gives two entries, A with 7 and B
        /// with 2. The in-place += on a list element compiles only because ServerData is a
        /// reference type.
        /// </summary>
        void Report(LinkedList<InstanceData> lID)
        {
            List<ServerData> lIDScaledDown = new List<ServerData>();

            foreach (var _Server in lID)
            {
                int index = lIDScaledDown.FindIndex(x => x.IP == _Server.IP && x.Port == _Server.Port);
                if (index != -1)
                {
                    lIDScaledDown[index].Load += _Server.Load;

                }
                else
                {
                    lIDScaledDown.Add(new ServerData(_Server.IP, _Server.Port, _Server.Load));

                }
            }
            ReportServers(lIDScaledDown);
        }
        void ReportServers(List<ServerData> lIDScaledDown)
        {
            // One UTC timestamp in the sortable "s" format is shared by every row of this batch.
            string date = System.DateTime.UtcNow.ToString("s");
            foreach (var Res in lIDScaledDown)
            {
                Debug.Log(Res);
                Export(Res, date);
            }
        }
        void Export(ServerData _Server, string date)
        {
            // Looks up the Server row id for this IP and port; when none exists the row is
            // inserted and the lookup repeated, so idS[0] then holds the new id.
            List<string> idS = DatabaseManager.SelectRequest(DatabaseManager.DataBase.MasterServer, "Id", "Server", false, string.Format("IP = '{0}' and Port = {1}", EscapeSql(_Server.IP), _Server.Port));
            if (idS.Count == 0)
            {
                DatabaseManager.InsertRequest(DatabaseManager.DataBase.MasterServer, "Server", "'" + EscapeSql(_Server.IP) + "'", _Server.Port.ToString());
                idS = DatabaseManager.SelectRequest(DatabaseManager.DataBase.MasterServer, "Id", "Server", false, string.Format("IP = '{0}' and Port = {1}", EscapeSql(_Server.IP), _Server.Port));
            }

            DatabaseManager.InsertRequest(DatabaseManager.DataBase.MasterServer, "ServerData", idS[0], "'" + date + "'", _Server.Load.ToString());
        }
        private static string EscapeSql(string value)
        {
            // Doubles single quotes so the value can sit inside a quoted SQL literal; null passes
            // through as null.
            return value == null ? null : value.Replace("'", "''");
        }
        private void Timer_OnTimeOver()
        {
            // Re-arms the countdown before the database work, so the next period starts even if
            // reporting throws.
            LaunchTimer();
            Report(((MasterServer)NetManager.Instance).GetServerData());
        }

        private int TimeRemainingBeforeReport()
        {
            return Timer.GetTimerSecond();
        }



    }
}

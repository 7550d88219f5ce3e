/*
 * Tracks one game-server instance's address, capacity and connected-client count, and derives its
 * load as clients divided by capacity. UpdateNode is the entry point for player changes: it
 * applies an add or remove and, only when that succeeds, recomputes Load and raises OnLoadChange.
 * InstanceDataComparer orders instances by load first, so a sorted collection keeps the
 * least-loaded instance first; capacity, port and node ID break ties. Copies made through Clone or
 * the copy constructor carry the counts and load but subscribe only their own logging handler to
 * OnLoadChange.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using IXSARIA.Common;
namespace IXSARIA.Server
{
    public class InstanceData : System.ICloneable, ISortedSetKey<InstanceData>
    {

        #region Public Methods
        public class InstanceDataComparer : IComparer<InstanceData>
        {
            /// <summary>
            /// Nulls sort before any instance; otherwise Load decides, then Capacity, then Port,
            /// then NodeID. IP is not compared, so two instances equal in those four fields compare
            /// as 0.
            /// </summary>
            public int Compare(InstanceData obj1, InstanceData obj2)
            {
                if (obj1 == null)
                {
                    if (obj2 == null)
                        return 0;

                    return -1;
                }
                if (obj2 == null)
                    return 1;

                int desc = obj1._Load.CompareTo(obj2._Load);
                if (desc == 0)
                {
                    int capa = obj1._Capacity.CompareTo(obj2._Capacity);
                    if (capa == 0)
                    {
                        int port = obj1._Port.CompareTo(obj2._Port);
                        if (port == 0)
                            return obj1._NodeID.CompareTo(obj2._NodeID);

                        return port;
                    }
                    else
                        return capa;


                }
                else
                    return desc;
            }
        }
        public delegate void Notify();  // delegate

        public event Notify OnLoadChange;  // event

        #region functions local

        void NotifyLoadChange()
        {
            if (OnLoadChange != null)
                OnLoadChange();
        }
        /// <summary>
        /// Subscribed by every constructor, so each raised load change is logged.
        /// </summary>
        void InstanceData_OnLoadChange()
        {
            Debug.Log("New Load " + _Load);
        }
        #endregion

        public InstanceData()
        {
            _IP = string.Empty;
            _Port = 0;
            _Capacity = 0;
            _NbClient = 0;
            _Load = 0;
            // -1 marks an instance not tied to a connection; _NodeID keeps its default of 0.
            _ConnectionID = -1;
            OnLoadChange += InstanceData_OnLoadChange;

        }

        public InstanceData(int connId, string ip, uint port, uint capacity, uint nodeId)
        {
            _ConnectionID = connId;
            _IP = ip;
            _Port = port;
            _Capacity = capacity;
            _NbClient = 0;
            _Load = 0;
            _NodeID = nodeId;
            OnLoadChange += InstanceData_OnLoadChange;
        }


        /// <summary>
        /// Chains to the field constructor, then copies the two counters it leaves at zero;
        /// handlers subscribed to the source's OnLoadChange are not carried over.
        /// </summary>
        public InstanceData(InstanceData copy)
            : this(copy.ConnectionID, copy.IP, copy.Port, copy.Capacity, copy.NodeID)
        {

            _NbClient = copy.NbClient;
            _Load = copy.Load;
        }
        public object Clone()
        {
            return new InstanceData(this);
        }
        /// <summary>
        /// Raises OnLoadChange without recomputing _Load, so Load keeps its old value until the
        /// next successful UpdateNode.
        /// </summary>
        public void SetCapacity(uint capa)
        {
            _Capacity = capa;
            NotifyLoadChange();
        }
        public bool TryAddPlayer()
        {
            Debug.Log("TryAddPlayer");
            // A full instance refuses the player; with capacity 0 every add is refused.
            if (_NbClient == _Capacity)
                return false;
            _NbClient++;
            return true;
        }
        public bool RemovePlayer()
        {
            if (_NbClient == 0)
            {
                return false;
            }
            _NbClient--;
            return true;
        }
        /// <summary>
        /// Actions other than AddPlayer and RemovePlayer leave ret false, so no counter, load or
        /// event changes.
        /// </summary>
        public bool UpdateNode(SortedSetKeyAction iA)
        {
            bool ret = false;
            if (iA == SortedSetKeyAction.AddPlayer)
                ret = TryAddPlayer();
            else if (iA == SortedSetKeyAction.RemovePlayer)
                ret = RemovePlayer();

            if (true == ret)
            {
                // Example: capacity 4 with a third player added gives Load 3 / 4 = 0.75.
                _Load = GetLoad();
                NotifyLoadChange();
            }
            return ret;
        }
        public override string ToString()
        {
            return string.Format("{0}:{1}:{2} capa={3} nbPlayer={4} -> Load={5}", _IP, _Port, _NodeID, _Capacity, _NbClient, _Load);
        }

        #endregion

        #region Private Methods



        /// <summary>
        /// Both operands are cast to double, so 1 client of 3 yields about 0.333 rather than
        /// integer 0.
        /// </summary>
        double GetLoad()
        {
            return ((double)_NbClient) / ((double)_Capacity);
        }

        #endregion

        #region Accessors

        public uint Capacity
        {
            get { return _Capacity; }
        }
        public uint NbClient
        {
            get { return _NbClient; }
        }
        public string IP
        {
            get { return _IP; }
        }
        public uint Port
        {
            get { return _Port; }
        }
        public double Load
        {
            get { return _Load; }
        }
        public uint NodeID
        {
            get { return _NodeID; }
        }
        public int ConnectionID
        {
            get { return _ConnectionID; }
        }
        #endregion

        #region Private attributs
        string _IP;
        uint _Port;
        double _Load;
        uint _Capacity;
        uint _NbClient;
        uint _NodeID;
        int _ConnectionID;

        #endregion
    }
}

/*
 * Shares a SortedSet between threads behind one lock and keeps it ordered while item keys change.
 * To change an item, the code removes it, updates it through UpdateNode and adds it back, because
 * a SortedSet cannot reorder an item whose key changed in place. pollRoot does this to the
 * smallest item with AddPlayer, and RemoveFromItem does it to a matching item with RemovePlayer.
 * Snapshots copy clones under the lock, so readers iterate without holding it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics.Contracts;
using IXSARIA.Common;

namespace IXSARIA.Server
{
    public class ConcurrentSortedSet<T>
      where T : ISortedSetKey<T>, ICloneable
    {
        /// <summary>
        /// Also serves as the lock object; every member touches it only inside lock(_Set).
        /// </summary>
        readonly SortedSet<T> _Set;

        public ConcurrentSortedSet() 
        {
            _Set = new SortedSet<T>();
        }

        public ConcurrentSortedSet(IComparer<T> comparer)
        {
            _Set = new SortedSet<T>(comparer);
        }

        /// <summary>
        /// Takes the smallest item, applies AddPlayer and reinserts it at its new position. On an
        /// empty set it returns default(T) with res false; res is false too when the item is full.
        /// </summary>
        public T pollRoot(out bool res)
        {
            res = false;
            T First;
            lock (_Set)
            {
                First = _Set.Min;
                // Min returns default(T) on an empty set, so for a reference T this null check is
                // the empty case.
                if (First == null)
                {
                    return default(T);
                }

                res = _Set.Remove(First);
                if (!res)
                {
                    return First;
                }

                // res now holds UpdateNode's result, but the item is added back either way.
                res = First.UpdateNode(SortedSetKeyAction.AddPlayer);
                _Set.Add(First);
            }
            return First;
        }

        public bool RemoveFromItem(T item)
        {
            T treeNode;
            bool res = false;
            lock (_Set)
            {
                // TryGetValue yields the stored instance, so the update below acts on the set's
                // own item; the caller's item only needs to compare equal to it.
                if (_Set.TryGetValue(item, out treeNode))
                {
                    res = _Set.Remove(treeNode);
                }
                else
                {
                    Debug.LogError("RemoveFromItem node null");
                    return false;
                }
                if (!res)
                {
                    return res;
                }
                // UpdateNode's result is ignored here; the method returns the removal result.
                treeNode.UpdateNode(SortedSetKeyAction.RemovePlayer);
                // Add fails if, after the update, the item compares equal to another stored one,
                // and the item is then no longer in the set.
                if (_Set.Add(treeNode))
                {
                    Debug.Log("Add item");
                }
                else
                {
                    Debug.Log("Fail to add Item on RemoveFromItem");
                }
            }
            return res;
        }

        public T Clone(T item)
        {
            return (T)item.Clone();
        }

        public bool AddIfNotPresent(T item)
        {
            lock (_Set)
            {
                return _Set.Add(item);
            }
        }

        public bool Remove(T item)
        {
            lock (_Set)
            {
                return _Set.Remove(item);
            }
        }

        public int Count()
        {
            lock(_Set)
            {
                return _Set.Count;
            }
        }

        /// <summary>
        /// ONLY READ
        /// </summary>
        public LinkedList<T> SnapShot()
        {
            LinkedList<T> ret = new LinkedList<T>();

            lock (_Set)
            {
                foreach (T tuple in _Set)
                {
                    // Clones let callers read the items without the lock while other threads keep
                    // updating the originals.
                    ret.AddLast((T)tuple.Clone());
                }
            }
            return ret;
        }

        /// <summary>
        /// ONLY READ
        /// </summary>
        public LinkedList<T> SnapShot(Predicate<T> match)
        {
            LinkedList<T> ret = new LinkedList<T>();

            lock (_Set)
            {
                foreach (T tuple in _Set)
                {
                    // match runs while the lock is held, so other threads wait for every call of
                    // it.
                    if (match(tuple))
                    {
                        ret.AddLast((T)tuple.Clone());
                    }
                }
            }
            return ret;
        }
    }
}

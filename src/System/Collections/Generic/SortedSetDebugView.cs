/*
 * Debugger display proxy for SortedSet<T> that holds the set and shows its elements as an array.
 */
using System.Diagnostics;
using System.Linq;

namespace System.Collections.Generic
{
    internal class SortedSetDebugView<T>
    {
        private SortedSet<T> set;

        public SortedSetDebugView(SortedSet<T> set)
        {
            if (set == null)
            {
                throw new ArgumentNullException("set");
            }
            this.set = set;
        }

        /// <summary>
        /// RootHidden lists the array elements directly, instead of under an Items node.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public T[] Items
        {
            get
            {
                return set.ToArray();
            }
        }
    }
}

namespace IXSARIA.Common
{
    /// <summary>
    /// An item of ConcurrentSortedSet whose sort key changes through UpdateNode, called only while
    /// the item is out of the set.
    /// </summary>
    public interface ISortedSetKey<T>
    {
        bool UpdateNode(SortedSetKeyAction iA);
    }
}

/*
 * Action argument that ISortedSetKey.UpdateNode takes when an item's sort key changes.
 */
namespace IXSARIA.Common
{
    public enum SortedSetKeyAction
    {
        AddPlayer,
        RemovePlayer
    }
}

/*
 * Removal of a child, plus a query asking whether it may be removed.
 */
namespace MvvmPearls.Utilities
{
    public interface IChildRemovable<RemoveType>
    {
        bool Remove(RemoveType child);
        bool CanRemove(RemoveType child);
    }
}

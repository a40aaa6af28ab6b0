/*
 * Extends child removal with moving a child up or down, each with a can-query.
 */
namespace MvvmPearls.Utilities
{
    public interface IChildArrangeable<T> : IChildRemovable<T>
    {
        bool CanMoveUp(T item);
        bool MoveUp(T item);
        bool CanMoveDown(T item);
        bool MoveDown(T item);
    }
}

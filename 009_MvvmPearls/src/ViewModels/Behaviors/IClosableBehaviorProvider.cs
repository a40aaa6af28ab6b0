/*
 * Lets an object report whether it has a closable behavior and expose it.
 */
namespace MvvmPearls.ViewModels.Behaviors
{
    public interface IClosableBehaviorProvider
    {
        bool HasClosableBehavior { get; }
        IClosableBehavior ClosableBehavior { get; }
    }
}

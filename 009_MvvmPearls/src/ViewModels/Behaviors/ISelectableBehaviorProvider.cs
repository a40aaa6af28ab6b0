/*
 * Lets an object report whether it has a selectable behavior and expose it.
 */
namespace MvvmPearls.ViewModels.Behaviors
{
    public interface ISelectableBehaviorProvider
    {
        bool HasSelectableBehavior { get; }
        ISelectableBehavior SelectableBehavior { get; }
    }
}

/*
 * Lets an object report whether it has a validation behavior and expose it.
 */
namespace MvvmPearls.ViewModels.Behaviors
{
    public interface IValidationBehaviorProvider
    {
        bool HasValidationBehavior { get; }
        IValidationBehavior ValidationBehavior { get; }
    }
}

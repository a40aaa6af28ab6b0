/*
 * Asks whether an object holds a model matching the one given.
 */
namespace MvvmPearls.ViewModels
{
    public interface IContainsMatchingModel<ModelType>
    {
        bool ContainsMatchingModel(ModelType model);
    }
}

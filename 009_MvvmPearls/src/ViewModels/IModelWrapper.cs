/*
 * Wraps a model of type M behind a settable Model property.
 */
using MvvmPearls.Utilities;

namespace MvvmPearls.ViewModels
{
    public interface IModelWrapper<M>
    {
        M Model { get; set; }
    }
}

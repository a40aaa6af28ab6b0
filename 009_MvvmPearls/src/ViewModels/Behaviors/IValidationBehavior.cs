/*
 * Validation queries on top of IDataErrorInfo: any error, an error on one property, and overall
 * validity.
 */
using System.ComponentModel;

namespace MvvmPearls.ViewModels.Behaviors
{
    public interface IValidationBehavior : IDataErrorInfo
    {
        bool HasError { get; }
        bool HasPropertyError(string property);
        bool IsValid { get; }
    }
}

/*
 * Editing behavior for a view model over a self-copying model. It combines validation, property
 * registration, model copying and save and revert delegates.
 */
using System;
using MvvmPearls.Utilities;
using System.Threading.Tasks;
using SELLELIN.Tools.DataStructures;

namespace MvvmPearls.ViewModels.Behaviors
{
    public interface IEditBehavior<ViewModelType, ModelType>
        where ModelType : ICopyForEdit<ModelType>
    {
        IValidationBehavior<ViewModelType> Validation { get; set; }

        void RegisterSignificantProperty(string property);
        void RegisterInsignificantProperty(string property);

        void CopyModel();
        ModelType GetOriginalModel();

        /// <summary>
        /// These are set-only, so the delegates can be assigned but never read back.
        /// </summary>
        Func<Task<StatusResult>> SaveChanges { set; }
        Action RevertChanges { set; }
    }
}

/*
 * Non-generic edit state: locking, a dirty flag, an asynchronous save yielding a StatusResult,
 * revert, and a saving flag, with property change notifications.
 */
using System.ComponentModel;
using SELLELIN.Tools.DataStructures;
using System.Threading.Tasks;

namespace MvvmPearls.ViewModels.Behaviors
{
    public interface IEditBehavior : INotifyPropertyChanged
    {
        bool IsLocked { get; }
        void Lock();

        bool IsDirty { get; }
        Task<StatusResult> Save();
        void Revert();

        bool SavingChanges { get; }
    }
}

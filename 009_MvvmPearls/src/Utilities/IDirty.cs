/*
 * Dirty tracking with a settable flag and an event raised when it changes.
 */
using System;

namespace MvvmPearls.Utilities
{
    public interface IDirty
    {
        Boolean IsDirty { get; set; }
        bool SupportsPropertyChanged { get; }
        event EventHandler IsDirtyChanged;
    }
}

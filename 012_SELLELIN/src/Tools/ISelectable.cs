using System;

namespace SELLELIN.Tools
{
    /// <summary>
    /// An object with a selected state that tells when it changes.
    /// </summary>
    public interface ISelectable
    {
        bool IsSelected { get; set; }

        event EventHandler<SelectedChangedEventArgs> SelectedChanged;
    }
}

/*
 * Selection flag that raises both a SelectedChanged event and property change notifications.
 */
using System;
using System.ComponentModel;
using SELLELIN.Tools;

namespace MvvmPearls.ViewModels.Behaviors
{
    public interface ISelectableBehavior : INotifyPropertyChanged
    {
        event EventHandler<SelectedChangedEventArgs> SelectedChanged;
        bool IsSelected { get; set; }
    }
}

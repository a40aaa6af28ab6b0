/*
 * Gives a view model a close capability in which both the close command and Close only raise
 * RequestClose, leaving listeners to act on IsOpen and DisposeOnClose.
 */
using System;

namespace SELLELIN.Tools.ViewModels
{
    public class ClosableBehavior : IClosableBehavior, IViewModelBehavior
    {
        public ViewModelBase Parent { get; private set; }

        public bool IsOpen { get; set; }
        public bool DisposeOnClose { get; set; }
        public System.Windows.Input.ICommand CloseCmd { get; private set; }

        public event EventHandler RequestClose;

        public ClosableBehavior(ViewModelBase parent)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            Parent = parent;
            // Defaults to true, though nothing in this class reads it.
            DisposeOnClose = true;
            // The command ignores its parameter.
            CloseCmd = new RelayCommand((param) => Close(), false);
        }

        public void Close()
        {
            if (RequestClose != null)
                RequestClose(this, EventArgs.Empty);
        }
    }
}

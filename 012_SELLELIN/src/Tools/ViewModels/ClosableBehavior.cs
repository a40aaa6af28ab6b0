/*
 * Close support for a view model: Close and CloseCmd only raise RequestClose, and this class
 * closes nothing itself. IsOpen and DisposeOnClose are plain flags stored here, with
 * DisposeOnClose starting true.
 */
using System;
using System.Windows.Input;

namespace SELLELIN.Tools.ViewModels
{
    public interface IClosableBehavior : IViewModelBehavior
    {
        bool IsOpen { get; set; }

        bool DisposeOnClose { get; set; }

        ICommand CloseCmd { get; }

        event EventHandler RequestClose;

        void Close();
    }

    public class ClosableBehavior : IClosableBehavior
    {
        public ClosableBehavior( ViewModelBase parent )
        {
            if ( parent == null )
                throw new ArgumentNullException( nameof(parent) );
            Parent = parent;
            DisposeOnClose = true;
            CloseCmd = new RelayCommand( param => Close( ), false );
        }

        public ViewModelBase Parent { get; private set; }

        public bool IsOpen { get; set; }

        public bool DisposeOnClose { get; set; }

        public ICommand CloseCmd { get; private set; }

        public event EventHandler RequestClose;

        public void Close( )
        {
            // With no subscribers, Close does nothing.
            if ( this.RequestClose != null )
                this.RequestClose( this, EventArgs.Empty );
        }
    }
}

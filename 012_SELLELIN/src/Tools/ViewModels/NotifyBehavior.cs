/*
 * Lets a view model report success or failure. OnNotify wraps the success flag, reason and message
 * in NotifyEventArgs and raises Notify with the behavior as sender, and it does nothing when no
 * handler is attached. Subscriptions are kept in a private delegate field through explicit add and
 * remove accessors.
 */
using System;
using SELLELIN.Tools.Services;

namespace SELLELIN.Tools.ViewModels
{
    public interface INotifyBehavior : IViewModelBehavior, INotify
    {
        void OnNotify( bool success, string reason, string message );
    }

    public class NotifyBehavior : INotifyBehavior
    {
        private EventHandler<NotifyEventArgs> m_handler;

        public event EventHandler<NotifyEventArgs> Notify
        {
            add
            {
                m_handler += value;
            }
            remove
            {
                m_handler -= value;
            }
        }

        public NotifyBehavior( ViewModelBase parent )
        {
            if ( parent == null )
                throw new ArgumentNullException( nameof(parent) );
            Parent = parent;
        }

        public ViewModelBase Parent { get; private set; }

        public void OnNotify( bool success, string reason, string message )
        {
            if ( m_handler != null )
                m_handler( this, new NotifyEventArgs( success, reason, message ) );
        }
    }
}

using SELLELIN.Tools.Services;
using System;

namespace SELLELIN.Tools.ViewModels
{
    public class NotifyBehavior : INotifyBehavior
    {
        /// <summary>
        /// This is a plain delegate field, so handlers are not weak. Subscribers stay alive for as
        /// long as this object does.
        /// </summary>
        private EventHandler<NotifyEventArgs> m_handler;

        #region Implementing IViewModelBehavior

        public NotifyBehavior(ViewModelBase parent)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");
            Parent = parent;
        }

        public ViewModelBase Parent { get; private set; }
        #endregion

        #region Implementing INotify
        /// <summary>
        /// Occurs when a notification arrives for this node
        /// </summary>
        public event EventHandler<NotifyEventArgs> Notify
        {
            add { m_handler += value; }
            remove { m_handler -= value; }
        }
        #endregion

        /// <summary>
        /// Call if the parents IsOK
        /// </summary>
        /// <param name="success">Operation success</param>
        /// <param name="reason">The reason for failure for failure</param>
        /// <param name="message">The Message</param>
        public void OnNotify(bool success, string reason, string message)
        {
            if (m_handler != null)
                m_handler(this, new NotifyEventArgs(success, reason, message));
        }
    }
}

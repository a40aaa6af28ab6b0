using System;

namespace SELLELIN.Tools.ProgressNamespace
{
    /// <summary>
    /// A class to allow for asynchronous progress reporting regarding operation on the object and its calling class.
    /// <para> Implements <see cref="IProgress&lt;T&gt;"/> </para>
    /// </summary>
    /// <typeparam name="ProgressArgType">Argument specified by the event args</typeparam>
    public class ProgressReporter<ProgressArgType> : IProgressReporter<ProgressArgType>, IProgress<ProgressArgType>
    {
        public ProgressReporter()
        {
            // Progress<T> captures the SynchronizationContext current at construction, so
            // ProgressReported is raised on that context; create the reporter on the thread where
            // handlers should run.
            m_progress = new Progress<ProgressArgType>(OnProgressChanged);
        }

        #region OnProgressChanged, event
        public void OnProgressChanged(ProgressArgType progress)
        {
            // Copying the event to a local keeps a handler removed on another thread, between the
            // null check and the call, from causing a NullReferenceException.
            var changedEvent = ProgressReported;
            if (changedEvent != null)
                changedEvent(this, new EventArgs<ProgressArgType>(progress));
        }

        /// <summary>
        /// Event handler for when the progress of the object is reported.
        /// <para>Passes a <see cref="SELLELIN.Tools.ProgressNamespace.ProgressReporter&lt;ProgressArgType&gt;"/> cast as <see cref="System.Object"/> in parameter 1.</para>
        /// <para>Passes an <see cref="IEventArgs&lt;T&gt;"/> holding the reported progress in parameter 2.</para>
        /// </summary>
        public event ContraVarEventHandler<IEventArgs<ProgressArgType>> ProgressReported;
        #endregion

        /// <summary>
        /// Explicitly report progress of an operation, rather than via an event. May require cancellation support.
        /// </summary>
        /// <param name="value"></param>
        public void Report(ProgressArgType value)
        {
            // Goes through Progress<T>, so handlers run later and possibly on another thread, not
            // within this call; calling OnProgressChanged directly raises the event synchronously
            // instead.
            m_progress.Report(value);
        }

        #region private members
        private IProgress<ProgressArgType> m_progress;
        #endregion
    }
}

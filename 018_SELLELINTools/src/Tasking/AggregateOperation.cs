/*
 * Combines several operations into one view. Each added operation carries a priority, and the
 * running member with the highest priority becomes the current one that every property and command
 * forwards to. Any event or property change on a member selects the current member again and
 * raises PropertyChanged for the forwarded properties; events are then passed on with this object
 * as sender. When no member is running, the previous current member stays, so its last result and
 * error remain visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.ProgressNamespace;

namespace SELLELIN.Tools.Tasking
{
    /// <summary>
    /// Shows a group of operations as one: the running operation with the highest priority (when
    /// none runs, the one that ran last) gives the status, and the events of every member are
    /// passed on with this object as sender.
    /// </summary>
    public class AggregateOperation : ObservableObject, IOperation
    {
        /// <summary>
        /// Holds pairs of priority and operation. Locking the list itself also guards m_current in
        /// RemoveOperation and UpdateCurrent.
        /// </summary>
        private readonly List<Tuple<int, IOperation>> m_operations = new List<Tuple<int, IOperation>>();
        private IOperation m_current;

        /// <summary>
        /// Holds one change notification per forwarded property, built once and raised together by
        /// UpdateCurrent, because a change of the current member can change any of them.
        /// </summary>
        private static readonly PropertyChangedEventArgs[] _allArgs =
        {
            ObservableHelper.CreateArgs<AggregateOperation>(x => x.SupportsProgress),
            ObservableHelper.CreateArgs<AggregateOperation>(x => x.IsRunning),
            ObservableHelper.CreateArgs<AggregateOperation>(x => x.Description),
            ObservableHelper.CreateArgs<AggregateOperation>(x => x.Message),
            ObservableHelper.CreateArgs<AggregateOperation>(x => x.HasError),
            ObservableHelper.CreateArgs<AggregateOperation>(x => x.ErrorMessage),
            ObservableHelper.CreateArgs<AggregateOperation>(x => x.Fault),
            ObservableHelper.CreateArgs<AggregateOperation>(x => x.WasSuccessful),
            ObservableHelper.CreateArgs<AggregateOperation>(x => x.LastResult),
            ObservableHelper.CreateArgs<AggregateOperation>(x => x.AllowCancellation),
            ObservableHelper.CreateArgs<AggregateOperation>(x => x.DisplayEndMessage),
        };

        /// <summary>
        /// A higher number wins when several operations run at once.
        /// </summary>
        public void AddOperation(int priority, IOperation operation)
        {
            lock (m_operations)
                m_operations.Add(Tuple.Create(priority, operation));

            // Adding the same operation twice stores two entries and subscribes the handlers
            // twice, so its events are passed on twice.
            operation.Started += OnStarted;
            operation.Cancelled += OnCancelled;
            operation.Faulted += OnFaulted;
            operation.Finished += OnFinished;
            operation.ProgressReported += OnProgressReported;
            var notify = operation as INotifyPropertyChanged;
            if (notify != null)
                notify.PropertyChanged += OnOperationPropertyChanged;

            UpdateCurrent();
        }

        public void RemoveOperation(IOperation operation)
        {
            lock (m_operations)
            {
                m_operations.RemoveAll(o => o.Item2 == operation);
                // Clearing m_current lets UpdateCurrent choose again; if no remaining member is
                // running, it stays null and the properties return their fallback values.
                if (m_current == operation)
                    m_current = null;
            }

            operation.Started -= OnStarted;
            operation.Cancelled -= OnCancelled;
            operation.Faulted -= OnFaulted;
            operation.Finished -= OnFinished;
            operation.ProgressReported -= OnProgressReported;
            var notify = operation as INotifyPropertyChanged;
            if (notify != null)
                notify.PropertyChanged -= OnOperationPropertyChanged;

            UpdateCurrent();
        }

        private void UpdateCurrent()
        {
            lock (m_operations)
            {
                // OrderByDescending is stable, so among running members with equal priority, the
                // one added first wins. For example, running members with priorities 1 and 5 make
                // the priority-5 member current.
                var running = m_operations.Where(o => o.Item2.IsRunning).OrderByDescending(o => o.Item1).FirstOrDefault();
                // When no member is running, m_current is left unchanged, so the member shown last
                // keeps supplying the status after it has ended.
                if (running != null)
                    m_current = running.Item2;
            }

            foreach (var args in _allArgs)
                RaisePropertyChanged(args);
        }

        private void OnOperationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on any member selects the current member again, because its
            // IsRunning value may have changed.
            UpdateCurrent();
        }

        private void OnStarted(object sender, EventArgs e)
        {
            UpdateCurrent();
            // UpdateCurrent runs first, so handlers of the forwarded event already see the values
            // of the new current member.
            Started.Raise(this, e);
        }

        private void OnCancelled(object sender, EventArgs e)
        {
            UpdateCurrent();
            Cancelled.Raise(this, e);
        }

        private void OnFaulted(object sender, FaultedEventArgs e)
        {
            UpdateCurrent();
            Faulted.Raise(this, e);
        }

        private void OnFinished(object sender, EventArgs<StatusResult> e)
        {
            UpdateCurrent();
            Finished.Raise(this, e);
        }

        private void OnProgressReported(object sender, IEventArgs<IProgressPercentage> e)
        {
            // Only the operation shown reports progress to the dialog.
            if (sender == m_current)
            {
                var reported = ProgressReported;
                if (reported != null)
                    reported(this, e);
            }
        }

        #region IOperation Members

        /// <summary>
        /// When nothing is current, each forwarded property falls back to false for flags and to
        /// null for texts and objects.
        /// </summary>
        public bool SupportsProgress { get { return m_current != null && m_current.SupportsProgress; } }
        public bool IsRunning { get { return m_current != null && m_current.IsRunning; } }
        public string Description { get { return m_current == null ? null : m_current.Description; } }
        public string Message { get { return m_current == null ? null : m_current.Message; } }
        public bool HasError { get { return m_current != null && m_current.HasError; } }
        public string ErrorMessage { get { return m_current == null ? null : m_current.ErrorMessage; } }
        public Exception Fault { get { return m_current == null ? null : m_current.Fault; } }
        public bool WasSuccessful { get { return m_current != null && m_current.WasSuccessful; } }
        public StatusResult LastResult { get { return m_current == null ? null : m_current.LastResult; } }
        public Task<StatusResult> Task { get { return m_current == null ? null : m_current.Task; } }
        public bool AllowCancellation { get { return m_current != null && m_current.AllowCancellation; } }
        /// <summary>
        /// Unlike the other flags, DisplayEndMessage is true when nothing is current.
        /// </summary>
        public bool DisplayEndMessage { get { return m_current == null || m_current.DisplayEndMessage; } }

        public void ClearLastResult()
        {
            if (m_current != null)
                m_current.ClearLastResult();
        }

        public void Cancel()
        {
            // Cancel, ClearLastResult and HideEndMessage act only on the current member, not on
            // every member of the group.
            if (m_current != null)
                m_current.Cancel();
        }

        public void HideEndMessage()
        {
            if (m_current != null)
                m_current.HideEndMessage();
        }

        public event EventHandler Started;
        public event EventHandler Cancelled;
        public event EventHandler<FaultedEventArgs> Faulted;
        public event EventHandler<EventArgs<StatusResult>> Finished;
        public event ContraVarEventHandler<IEventArgs<IProgressPercentage>> ProgressReported;

        #endregion
    }
}

/*
 * Wraps an Action as a navigation action item whose command raises CommandExecuting, runs the
 * action, then raises CommandExecuted. Name and Description are set freely; setting either icon
 * also marks the item as having that icon and having an icon.
 */
using System;
using System.Windows.Input;
using MvvmPearls.Commands;
using SELLELIN.Tools;
using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.Navigation
{
    public class ReportingActionItem : IReportingActionItem
    {
        public event EventHandler CommandExecuting;
        public event EventHandler CommandExecuted;

        MvvmPearls.Commands.DelegateCommand m_cmd;
        private object m_smallIcon;
        private object m_largeIcon;
        private Action m_work;

        /// <summary>
        /// Passes update through to the DelegateCommand; it defaults to false here but to true in
        /// the overload that takes an enable predicate.
        /// </summary>
        public ReportingActionItem(Action work, bool update = false)
        {
            m_work = work;
            m_cmd = new DelegateCommand(DoWork, update);
        }

        /// <summary>
        /// The enable predicate goes to the DelegateCommand, which decides from it whether the
        /// command can run.
        /// </summary>
        public ReportingActionItem(Action work, Func<bool> enable, bool update = true)
        {
            m_work = work;
            m_cmd = new DelegateCommand(DoWork, enable, update);
        }

        #region IReportingActionItem implementation

        public ICommand Command
        {
            get { return m_cmd; }
        }
        
        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public bool HasIcon
        {
            get;
            private set;
        }

        public bool HasSmallIcon
        {
            get;
            private set;
        }

        /// <summary>
        /// Setting the icon, even to null, turns HasSmallIcon and HasIcon on, and nothing turns
        /// them off again.
        /// </summary>
        public object SmallIcon
        {
            get { return m_smallIcon; }
            set
            {
                m_smallIcon = value;
                HasSmallIcon = true;
                HasIcon = true;
            }
        }

        public bool HasLargeIcon
        {
            get;
            private set;
        }

        /// <summary>
        /// Setting the icon, even to null, turns HasLargeIcon and HasIcon on, and nothing turns
        /// them off again.
        /// </summary>
        public object LargeIcon
        {
            get { return m_largeIcon; }
            set
            {
                m_largeIcon = value;
                HasLargeIcon = true;
                HasIcon = true;
            }
        }

        /// <summary>
        /// If the action throws, the exception propagates and CommandExecuted is not raised.
        /// </summary>
        private void DoWork()
        {
            CommandExecuting.Raise(this, EventArgs.Empty);
            m_work();
            CommandExecuted.Raise(this, EventArgs.Empty);
        }
    #endregion
    }
}

/*
 * Wraps an Action as a command for toolbox display, with a name, a description and optional icons.
 * The command runs DoWork, which raises CommandExecuting, runs the action, then raises
 * CommandExecuted. Icons come from generator functions set through write-only properties, and each
 * setter recomputes HasIcon from both icon flags.
 */
using System;
using MvvmPearls.Commands;
using SELLELIN.AppliancePluginLibrary.Navigation;
using System.Windows.Input;
using SELLELIN.Tools;

namespace SELLELIN.AppliancePluginLibrary.Toolbox
{
    /// <summary>
    /// A Tool pairs a command with display metadata.
    /// </summary>
    public class Tool : IReportingActionItem
    {
        #region Events

        public event EventHandler CommandExecuting;
        public event EventHandler CommandExecuted;

        #endregion

        #region Fields

        private DelegateCommand m_cmd;
        private Func<object> m_getSmallIcon;
        private Func<object> m_getLargeIcon;
        private Action m_work;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the command without an enable predicate; update defaults to false here but to
        /// true in the other constructor.
        /// </summary>
        public Tool(Action work, bool update = false)
        {
            m_work = work;
            m_cmd = new DelegateCommand(DoWork, update);
        }

        public Tool(Action work, Func<bool> enable, bool update = true)
        {
            m_work = work;
            m_cmd = new DelegateCommand(DoWork, enable, update);
        }

        #endregion

        #region Property Getters/Setters

        public ICommand Command
        {
            get { return m_cmd; }
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public bool HasIcon { get; private set; }

        public bool HasSmallIcon { get; private set; }

        public object SmallIcon
        {
            get
            {
                // Calls the generator on every read with no caching, and returns null when none is
                // set.
                if (m_getSmallIcon == null)
                {
                    return null;
                }
                else
                {
                    return m_getSmallIcon();
                }
            }
        }

        public Func<object> SmallIconGenerator
        {
            set
            {
                m_getSmallIcon = value;
                // Assigning null clears HasSmallIcon; HasIcon stays true while a large icon
                // generator remains.
                HasSmallIcon = (value != null);
                HasIcon = (HasSmallIcon || HasLargeIcon);
            }
        }

        public bool HasLargeIcon { get; private set; }

        public object LargeIcon
        {
            get
            {
                if (m_getLargeIcon == null)
                {
                    return null;
                }
                else
                {
                    return m_getLargeIcon();
                }
            }
        }

        public Func<object> LargeIconGenerator
        {
            set
            {
                m_getLargeIcon = value;
                // Mirrors SmallIconGenerator for the large icon.
                HasLargeIcon = (value != null);
                HasIcon = (HasSmallIcon || HasLargeIcon);
            }
        }

        #endregion

        #region Private Helpers

        private void DoWork()
        {
            CommandExecuting.Raise(this, EventArgs.Empty);
            // If the action throws, the exception propagates and CommandExecuted is not raised.
            m_work();
            CommandExecuted.Raise(this, EventArgs.Empty);
        }

        #endregion
    }
}

/*
 * Describes a clickable navigation action. The constructors wrap the work, and optionally an
 * enable test, in one DelegateCommand; the name, description and icons are set afterwards. Each
 * icon can be a fixed object or a generator, and a set generator overrides the fixed icon and is
 * called on every read. The setters keep HasSmallIcon, HasLargeIcon and HasIcon up to date.
 */
using System;
using System.Windows.Input;
using MvvmPearls.Commands;

namespace SELLELIN.AppliancePluginLibrary.Navigation
{
    public class ActionItem : IActionItem, IDisplayItem
    {
        private DelegateCommand m_cmd;
        private Func<object> m_smallIconGenerator;
        private object m_smallIcon;
        private Func<object> m_largeIconGenerator;
        private object m_largeIcon;

        /// <summary>
        /// Without an enable test the update flag defaults to false; the constructor that takes an
        /// enable test defaults it to true.
        /// </summary>
        public ActionItem(Action work, bool update = false)
        {
            m_cmd = new DelegateCommand(work, update);
        }

        public ActionItem(Action work, Func<bool> enable, bool update = true)
        {
            m_cmd = new DelegateCommand(work, enable, update);
        }

        #region Properties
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

        public object SmallIcon
        {
            get
            {
                if (m_smallIconGenerator == null)
                {
                    return m_smallIcon;
                }
                // The generator runs on every read, so each read may return a new object.
                return m_smallIconGenerator();
            }
            set
            {
                m_smallIcon = value;
                // Assigning sets both flags to true even when the value is null.
                HasSmallIcon = true;
                HasIcon = true;
            }
        }

        public Func<object> SmallIconGenerator
        {
            set
            {
                m_smallIconGenerator = value;
                // Clearing the generator leaves HasSmallIcon true only if a fixed icon exists. For
                // example, with no fixed icon a null generator gives false, and HasIcon then
                // depends on the large icon alone.
                HasSmallIcon = value != null || m_smallIcon != null;
                HasIcon = HasSmallIcon || HasLargeIcon;
            }
        }

        public bool HasLargeIcon
        {
            get;
            private set;
        }

        public object LargeIcon
        {
            get
            {
                if (m_largeIconGenerator == null)
                {
                    return m_largeIcon;
                }
                return m_largeIconGenerator();
            }
            set
            {
                m_largeIcon = value;
                HasLargeIcon = true;
                HasIcon = true;
            }
        }

        public Func<object> LargeIconGenerator
        {
            set
            {
                m_largeIconGenerator = value;
                // Same rule as the small icon: a generator or a fixed large icon makes
                // HasLargeIcon true.
                HasLargeIcon = value != null || m_largeIcon != null;
                HasIcon = HasSmallIcon || HasLargeIcon;
            }
        }
        #endregion
    }
}

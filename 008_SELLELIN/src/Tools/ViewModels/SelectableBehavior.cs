/*
 * Holds an IsSelected flag for a view model and reports each real change twice: a PropertyChanged
 * for IsSelected and a SelectedChanged carrying the new value. Setting the value it already holds
 * raises neither event.
 */
using System;
using System.ComponentModel;

namespace SELLELIN.Tools.ViewModels
{
    public class SelectableBehavior : ISelectableBehavior
    {
        #region Implementing INotifiProperties
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Implementing IViewModelBehavior

        public ViewModelBase Parent { get; private set; }

        public SelectableBehavior(ViewModelBase parent)
        {
            Parent = parent;
        }
        #endregion

        #region Implementing ISelectable

        private EventHandler<SelectedChangedEventArgs> m_handler;
        public event EventHandler<SelectedChangedEventArgs> SelectedChanged
        {
            add { m_handler += value; }
            remove { m_handler -= value; }
        }

        /// <summary>
        /// Occurs when the IsSeslected has changed. Calls parents PropertyChanged method
        /// </summary>
        private void OnSelectionChanged()
        {
            // PropertyChanged goes out before SelectedChanged, and both use this behavior as
            // sender rather than Parent.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsSelected)));

            if (m_handler != null)
                m_handler(this, new SelectedChangedEventArgs(IsSelected));
        }

        private bool m_sel;
        public bool IsSelected
        {
            get { return m_sel; }
            set
            {
                // The guard stops repeated sets of the same value from raising either event.
                if ( m_sel != value)
                {
                    m_sel = value;
                    OnSelectionChanged();
                }
            }
        }
        #endregion
    }
}

using System;
using System.ComponentModel;

namespace SELLELIN.Tools.ViewModels
{
    /// <summary>
    /// Interface for behavior that allows an object to be selectable.
    /// </summary>
    public interface ISelectableBehavior : ISelectable, IViewModelBehavior
    {
    }

    /// <summary>
    /// Behavior that allows an object to be selectable.
    /// </summary>
    public class SelectableBehavior : ISelectableBehavior, INotifyPropertyChanged
    {
        private bool m_sel;

        /// <summary>
        /// Occurs when a property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public ViewModelBase Parent { get; private set; }

        public SelectableBehavior( ViewModelBase parent )
        {
            this.Parent = parent;
        }

        public event EventHandler<SelectedChangedEventArgs> SelectedChanged;

        /// <summary>
        /// PropertyChanged is raised before SelectedChanged, and both carry the new value.
        /// </summary>
        private void OnSelectionChanged( )
        {
            if ( PropertyChanged != null )
                PropertyChanged( this, new PropertyChangedEventArgs( nameof(this.IsSelected) ) );
            if ( SelectedChanged != null )
                SelectedChanged( this, new SelectedChangedEventArgs( IsSelected ) );
        }

        public bool IsSelected
        {
            get
            {
                return m_sel;
            }
            set
            {
                // Setting the current value again raises nothing.
                if ( m_sel != value )
                {
                    m_sel = value;
                    OnSelectionChanged( );
                }
            }
        }
    }
}

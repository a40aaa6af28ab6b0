/*
 * Combines the dirty state of a set of IDirty objects into one IsDirty value that is true while
 * any of them is dirty. A change raises PropertyChanged and then IsDirtyChanged. Each object is
 * watched through one of two events, picked by its SupportsPropertyChanged: PropertyChanged
 * filtered to IsDirty, or IsDirtyChanged. Every notification recomputes the aggregate over
 * m_monitor. Add, Remove, Set and Clear change which objects are watched but do not recompute
 * IsDirty; it is only updated on the next notification from a watched object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Linq.Expressions;
using SELLELIN.Tools;

namespace MvvmPearls.Utilities
{
    /// <summary>
    /// Provides an aggregate dirty state for a collection of objects that implement
    /// IDirty. This aggregrate is observable as well.
    /// </summary>
    public class DirtyAggregator : ObservableObject, IDirty, IDisposable
    {
        #region Static Fields

        /// <summary>
        /// Created once and shared by every instance, since the property name never changes.
        /// </summary>
        private static PropertyChangedEventArgs _dirtyArgs =
            ObservableHelper.CreateArgs<DirtyAggregator>( x => x.IsDirty );

        #endregion

        #region Public Methods

        public void Dispose()
        {
            Clear();
        }

        public void Clear()
        {
            foreach( var obj in m_monitor )
            {
                ClearWatch( obj );
            }

            m_monitor.Clear();
        }

        // Allows a single object's property notification and dirty state to
        // be removed from the monitoring aggregate
        public void ClearWatch( IDirty obj )
        {
            // Mirrors Watch, so the handler is detached from the same event it was attached to. An
            // object reporting SupportsPropertyChanged must implement INotifyPropertyChanged, or
            // notifier is null here.
            if( obj.SupportsPropertyChanged )
            {
                var notifier = ( obj as INotifyPropertyChanged );
                notifier.PropertyChanged -= OnPropertyChanged;
            }
            else
            {
                obj.IsDirtyChanged -= OnDirtyChanged;
            }
        }

        public void Set( IEnumerable<IDirty> dirtyObjects )
        {
            // Clearing first detaches every old handler before the new set is watched.
            Clear();
            // Start monitoring everything!
           dirtyObjects.ForEach( obj => 
           {
                Add( obj );
           });
        }

        public void Add( IEnumerable<IDirty> dirtyObjects )
        {
            dirtyObjects.ForEach( obj =>
            {
                Add( obj );  
            } );        
        }

        /// <summary>
        /// Adding the same object twice lists it twice and attaches two handlers; each Remove takes
        /// away one entry and one handler.
        /// </summary>
        public void Add( IDirty dirtyObject )
        {
            Watch( dirtyObject );
            m_monitor.Add( dirtyObject );
        }

        public void Remove( IEnumerable<IDirty> dirtyObjects )
        {
            dirtyObjects.ForEach( obj =>
            {
                Remove( obj );
            } );
        }

        public void Remove( IDirty dirtyObject )
        {
            ClearWatch( dirtyObject );
            m_monitor.Remove( dirtyObject );
        }

        #endregion

        #region Private Methods
        
        private void Watch( IDirty obj )
        {
            if( obj.SupportsPropertyChanged )
            {
                var notifier = (obj as INotifyPropertyChanged);
                notifier.PropertyChanged += OnPropertyChanged;
            }
            else
            {
                obj.IsDirtyChanged += OnDirtyChanged;        
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A PropertyChanged with a null or empty name does not match IsDirty, so it triggers
            // no recompute.
            if( e.PropertyName == ObservableHelper.GetPropertyName<IDirty>( d => d.IsDirty ) )
            {
                UpdateState();
            }
        }

        private void OnDirtyChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void UpdateState()
        {
            // An empty monitor yields false. Example: with three objects of which one is dirty,
            // Any returns true.
            IsDirty = m_monitor.Any( obj => obj.IsDirty );
        }

        #endregion

        #region Private Members

        IList<IDirty> m_monitor = new List<IDirty>();

        #endregion

        #region Public Properties

        // The aggregate dirty state
        public bool IsDirty
        {
            get
            {
                return m_dirty;
            }

            set
            {
                // Events are raised only on a real change, so repeated recomputes with the same
                // result stay silent.
                if( m_dirty != value )
                {
                    m_dirty = value;
                    RaisePropertyChanged( _dirtyArgs );
                    this.IsDirtyChanged.Raise( this, EventArgs.Empty );
                }
            }
        }

        /// <summary>
        /// Always true, so a DirtyAggregator nested in another aggregator is watched through its
        /// PropertyChanged event.
        /// </summary>
        public bool SupportsPropertyChanged
        {
            get { return true; }
        }

        #endregion

        #region Private Fields

        private bool m_dirty;

        #endregion

        #region Public Events

        public event EventHandler IsDirtyChanged;
        
        #endregion
    }
}

/*
 * Mirrors changes from other INotifyPropertyChanged objects onto a parent view model. Each watched
 * object is wrapped in a SyncObj whose handler, on a matching property name, either calls
 * registered actions with the watched object or makes the parent raise PropertyChanged for a
 * mapped property of its own. Objects are kept either in an unnamed list, where the RegisterSync
 * overloads without a name apply to the most recently registered object, or in a dictionary keyed
 * by registration name. Unregistering sets a SyncObj's Handler to null, which detaches it from its
 * source, and UnregisterSyncObjects does this for every entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace SELLELIN.Tools.ViewModels
{
    public interface ISyncBehavior : IViewModelBehavior
    {
        void RegisterSyncObject( INotifyPropertyChanged obj );

        void RegisterSync( string backgroundProp, string myProp );

        void RegisterSync( string backgroundProp, Action<object> handler );

        void UnregisterLastSyncObject( );

        void RegisterSyncObject( string regName, INotifyPropertyChanged obj );

        void RegisterSync( string regName, string backgroundProp, string myProp );

        void RegisterSync( string regName, string backgroundProp, Action<object> handler );

        void UnregisterSyncObject( string regName );

        void UnregisterSyncObjects( );
    }

    public class SyncBehavior : ISyncBehavior
    {
        public SyncBehavior( ViewModelBase vm )
        {
            Parent = vm;
        }

        /// <summary>
        /// Target of the RegisterSync calls without a name; those calls throw
        /// InvalidOperationException while it is null.
        /// </summary>
        private SyncObj m_last;

        private List<SyncObj> m_syncList;
        private List<SyncObj> SyncList
        {
            get
            {
                if ( m_syncList == null )
                    m_syncList = new List<SyncObj>( );

                return m_syncList;
            }
        }

        private Dictionary<string, SyncObj> m_syncDict;
        private Dictionary<string, SyncObj> SyncDict
        {
            get
            {
                if ( m_syncDict == null )
                    m_syncDict = new Dictionary<string, SyncObj>( );

                return m_syncDict;
            }
        }

        public void RegisterSyncObject( INotifyPropertyChanged obj )
        {
            if ( obj == null )
                throw new ArgumentNullException( nameof(obj) );

            m_last = new SyncObj( obj );
            // The handler captures the entry's list index rather than the entry itself. Entries
            // are removed only from the end or all at once, so the index of a still-registered
            // entry stays valid.
            int myInd = SyncList.Count;
            SyncList.Add( m_last );
            // Assigning Handler subscribes the lambda to obj.PropertyChanged, so watching starts
            // here, before any property mappings are added.
            m_last.Handler = ( sender, e ) =>
            {
                SyncObj sync = SyncList[myInd];

                if ( sync.SyncProperty.ContainsKey( e.PropertyName ) )
                    sync.SyncProperty.Each( e.PropertyName, item =>
                    {
                        item( sync.Object );
                    } );

                if ( sync.SyncProperties.ContainsKey( e.PropertyName ) )
                    sync.SyncProperties.Each( e.PropertyName, item =>
                    {
                        // For example, after RegisterSyncObject(model) and RegisterSync("Name",
                        // "Title"), model raising Name makes the parent raise PropertyChanged for
                        // Title.
                        Parent.OnPropertyChanged( item );
                    } );
            };
        }

        public void RegisterSync( string backgroundProp, string myProp )
        {
            if ( m_last == null )
                throw new InvalidOperationException( "No sync object registered." );

            // The mapping is added to the latest object only; objects registered earlier keep
            // their existing mappings.
            m_last.SyncProperties.AddItem( backgroundProp, myProp );
        }

        public void RegisterSync( string backgroundProp, Action<object> handler )
        {
            if ( m_last == null )
                throw new InvalidOperationException( "No sync object registered." );

            // The action receives the watched object itself, not the new value, and must read the
            // property it needs.
            m_last.SyncProperty.AddItem( backgroundProp, handler );
        }

        public void UnregisterLastSyncObject( )
        {
            if ( SyncList.Any( ) )
            {
                // Removes the last entry and detaches its handler. The previous entry, or null if
                // none remain, then becomes the target of RegisterSync calls without a name.
                SyncList.RemoveAt( SyncList.Count - 1 );
                m_last.Handler = null;
                m_last = SyncList.LastOrDefault( );
            }
        }

        public void RegisterSyncObject( string regName, INotifyPropertyChanged obj )
        {
            if ( obj == null )
                throw new ArgumentNullException( nameof(obj) );

            if ( regName == null )
                throw new ArgumentNullException( nameof(regName) );

            // Names must be unique and non-null; a duplicate throws InvalidOperationException
            // instead of replacing the earlier object.
            if ( SyncDict.ContainsKey( regName ) )
                throw new InvalidOperationException( "A sync object was ready registered with this name." );

            SyncObj sync = new SyncObj( obj );
            SyncDict.Add( regName, sync );
            // Dispatch is the same as in the unnamed form, but the lambda captures the SyncObj
            // directly, since the dictionary has no positions to look up.
            sync.Handler = ( sender, e ) =>
            {
                if ( sync.SyncProperty.ContainsKey( e.PropertyName ) )
                    sync.SyncProperty.Each( e.PropertyName, item =>
                    {
                        item( sync.Object );
                    } );

                if ( sync.SyncProperties.ContainsKey( e.PropertyName ) )
                    sync.SyncProperties.Each( e.PropertyName, item =>
                    {
                        Parent.OnPropertyChanged( item );
                    } );
            };
        }

        public void RegisterSync( string regName, string backgroundProp, string myProp )
        {
            if ( !SyncDict.ContainsKey( regName ) )
                throw new InvalidOperationException( "No sync object registered with that name." );

            SyncDict[regName].SyncProperties.AddItem( backgroundProp, myProp );
        }

        public void RegisterSync( string regName, string backgroundProp, Action<object> handler )
        {
            if ( !SyncDict.ContainsKey( regName ) )
                throw new InvalidOperationException( "No sync object registered with that name." );

            SyncDict[regName].SyncProperty.AddItem( backgroundProp, handler );
        }

        public void UnregisterSyncObject( string regName )
        {
            SyncObj sync;
            // An unknown name is ignored.
            if ( SyncDict.TryGetValue( regName, out sync ) )
            {
                sync.Handler = null;
                SyncDict.Remove( regName );
            }
        }

        public void UnregisterSyncObjects( )
        {
            // Both registries are detached before they are cleared, so no source keeps calling
            // into this behavior.
            foreach ( SyncObj obj in SyncList )
                obj.Handler = null;

            SyncList.Clear( );

            foreach ( SyncObj obj in SyncDict.Values )
                obj.Handler = null;

            SyncDict.Clear( );
        }

        public ViewModelBase Parent { get; private set; }

        /// <summary>
        /// Structure for keeping track of objects being monitored for change.
        /// </summary>
        private class SyncObj
        {
            public INotifyPropertyChanged Object { get; private set; }

            public ListDictionary<string, string> SyncProperties
            {
                get
                {
                    if ( m_syncProps == null )
                        m_syncProps = new ListDictionary<string, string>( );

                    return m_syncProps;
                }
            }

            public ListDictionary<string, Action<object>> SyncProperty
            {
                get
                {
                    if ( m_syncProp == null )
                        m_syncProp = new ListDictionary<string, Action<object>>( );

                    return m_syncProp;
                }
            }

            public SyncObj( INotifyPropertyChanged obj )
            {
                Object = obj;
            }

            private PropertyChangedEventHandler m_handler;
            public PropertyChangedEventHandler Handler
            {
                get
                {
                    return m_handler;
                }
                set
                {
                    // Swapping handlers removes the old subscription before adding the new one, so
                    // each SyncObj holds at most one subscription on its source; assigning the
                    // current delegate again does nothing.
                    if ( m_handler != value )
                    {
                        if ( m_handler != null )
                        {
                            Object.PropertyChanged -= m_handler;
                        }

                        if ( value != null )
                        {
                            Object.PropertyChanged += value;
                        }

                        m_handler = value;
                    }
                }
            }

            private ListDictionary<string, string> m_syncProps;

            private ListDictionary<string, Action<object>> m_syncProp;
        }
    }
}

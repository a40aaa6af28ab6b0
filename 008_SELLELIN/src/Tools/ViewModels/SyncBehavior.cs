/*
 * Forwards change notifications from watched source objects to a parent view model. Each source
 * gets a SyncObj mapping a source property name to parent property names re-raised through
 * Parent.OnPropertyChanged and to actions called with the source. Sources live either in an
 * unnamed list, where the two-argument RegisterSync overloads target the most recently registered
 * one, or in a dictionary by name; a source must be registered before mappings are added to it,
 * and unregistering detaches its PropertyChanged handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SELLELIN.Tools.ViewModels
{
    public class SyncBehavior : ISyncBehavior
    {

        #region Constructors
        public SyncBehavior(ViewModelBase vm)
        {
            Parent = vm;
        }
        #endregion

        #region SyncObj Helper Class

        /// <summary>
        /// Bundles one source with its two mapping tables and owns the subscription to its
        /// PropertyChanged event.
        /// </summary>
        private class SyncObj
        {
            public INotifyPropertyChanged Object { get; private set; }
            private ListDictionary<string, string> m_syncProps;
            public ListDictionary<string, string> SyncProperties
            {
                get
                {
                    if (m_syncProps == null)
                        m_syncProps = new ListDictionary<string, string>();
                    return m_syncProps;
                }
            }

            private ListDictionary<string, Action<object>> m_syncProp;
            public ListDictionary<string, Action<object>> SyncProperty
            {
                get
                {
                    if (m_syncProp == null)
                        m_syncProp = new ListDictionary<string, Action<object>>();
                    return m_syncProp;
                }
            }

            public SyncObj(INotifyPropertyChanged obj)
            {
                Object = obj;
            }


            private PropertyChangedEventHandler m_handler;

            /// <summary>
            /// Assigning a handler unsubscribes the previous one before subscribing the new one, so
            /// through this setter at most one handler per SyncObj is attached; assigning null only
            /// unsubscribes.
            /// </summary>
            public PropertyChangedEventHandler Handler
            {
                get { return m_handler; }
                set
                {
                    if (m_handler != value)
                    {
                        if (m_handler != null)
                            Object.PropertyChanged -= m_handler;
                        if (value != null)
                            Object.PropertyChanged += value;

                        m_handler = value;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Target of the unnamed RegisterSync overloads; it tracks the tail of SyncList.
        /// </summary>
        private SyncObj m_last;

        private List<SyncObj> m_syncList;
        private Dictionary<string, SyncObj> m_syncDict;

        private List<SyncObj> SyncList
        {
            get
            {
                if (m_syncList == null)
                    m_syncList = new List<SyncObj>();
                return m_syncList;
            }
        }
        private Dictionary<string, SyncObj> SyncDict
        {
            get
            {
                if (m_syncDict == null)
                    m_syncDict = new Dictionary<string, SyncObj>();
                return m_syncDict;
            }
        }




        #region Passive Members
        public ViewModelBase Parent { get; private set; }
        #endregion
        #region Methods
        public void RegisterSyncObject(INotifyPropertyChanged obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            m_last = new SyncObj(obj);

            // The handler finds its SyncObj by this captured position, so entries must leave the
            // list only from the end, as UnregisterLastSyncObject does, or handlers would read
            // another object's mappings.
            int myInd = SyncList.Count;
            SyncList.Add(m_last);

            

            m_last.Handler = (sender, e) =>
            {
                SyncObj sync = SyncList[myInd];
                // Action mappings run before parent notifications, and each action receives the
                // source object rather than the new value.
                if (sync.SyncProperty.ContainsKey(e.PropertyName))
                    sync.SyncProperty.Each(e.PropertyName, i => i(sync.Object));
                if (sync.SyncProperties.ContainsKey(e.PropertyName))
                    sync.SyncProperties.Each(e.PropertyName, i => Parent.OnPropertyChanged(i));
            };
            
        }

        public void RegisterSync(string backgroundProp, string myProp)
        {
            // Throws until an unnamed source has been registered, since mappings attach to m_last.
            if (m_last == null)
                throw new InvalidOperationException("No sync object registered.");

            m_last.SyncProperties.AddItem(backgroundProp, myProp);
        }

        public void RegisterSync(string backgroundProp, Action<object> handler)
        {
            if (m_last == null)
                throw new InvalidOperationException("No sync object registered.");

            m_last.SyncProperty.AddItem(backgroundProp, handler);
        }

        public void UnregisterLastSyncObject()
        {
            if (SyncList.Any())
            {
                // Removes the tail entry, detaches its handler and moves m_last back to the new
                // tail, or null once the list empties; an empty list makes this a no-op.
                SyncList.RemoveAt(SyncList.Count - 1);
                m_last.Handler = null;
                m_last = SyncList.LastOrDefault();
            }
        }



        public void RegisterSyncObject(string regName, INotifyPropertyChanged obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            if (regName == null)
                throw new ArgumentNullException("regName");
            // A null name throws, and so does reusing a name, even for a different source.
            if (SyncDict.ContainsKey(regName))
                throw new InvalidOperationException("A sync object was ready registered with this name.");

            SyncObj sync = new SyncObj(obj);
            SyncDict.Add(regName, sync);

            // Unlike the unnamed overload, this handler captures the SyncObj itself, so it needs
            // no index.
            sync.Handler = (sender, e) =>
                {
                    if (sync.SyncProperty.ContainsKey(e.PropertyName))
                        sync.SyncProperty.Each(e.PropertyName, i => i(sync.Object));

                    if (sync.SyncProperties.ContainsKey(e.PropertyName))
                        sync.SyncProperties.Each(e.PropertyName, i => Parent.OnPropertyChanged(i));
                };
        }

        public void RegisterSync(string regName, string backgroundProp, string myProp)
        {
            // An unknown name throws rather than creating an entry.
            if (!SyncDict.ContainsKey(regName))
                throw new InvalidOperationException("No sync object registered with that name.");

            SyncObj sync = SyncDict[regName];
            sync.SyncProperties.AddItem(backgroundProp, myProp);
        }

        public void RegisterSync(string regName, string backgroundProp, Action<object> handler)
        {
            if (!SyncDict.ContainsKey(regName))
                throw new InvalidOperationException("No sync object registered with that name.");

            SyncObj sync = SyncDict[regName];
            sync.SyncProperty.AddItem(backgroundProp, handler);
        }

        public void UnregisterSyncObject(string regName)
        {
            SyncObj sync;
            // Unregistering an unknown name does nothing.
            if (SyncDict.TryGetValue(regName, out sync))
            {
                sync.Handler = null;
                SyncDict.Remove(regName);
            }
        }

        /// <summary>
        /// Detaches every handler in both registries before clearing them, so the sources no longer
        /// call into this instance.
        /// </summary>
        public void UnregisterSyncObjects()
        {
            foreach (var syncObj in SyncList)
                syncObj.Handler = null;
            SyncList.Clear();

            foreach (var syncObj in SyncDict.Values)
                syncObj.Handler = null;
            SyncDict.Clear();
        }
        #endregion
    }
}

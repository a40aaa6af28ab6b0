/*
 * Keeps a live collection of the endpoints and triggers of one adapter whose LogSettings is
 * non-null. Subscribe fills it from the adapter and hooks the adapter's Endpoints and Triggers
 * collection events as well as each item's PropertyChanged. Later additions, removals and
 * LogSettings changes then flow through the handlers into AddItem and RemoveItem. Occupied is
 * raised only from AddItem, when the collection goes from empty to non-empty. Emptied is raised
 * from RemoveItem when the last item leaves, and from Unsubscribe, which clears everything and
 * raises Emptied if anything was held.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using System;
using System.Linq;

namespace SELLELIN.valreNo.InterfaceControls
{
    public class TXLogFolder : ObsConfigObjCollection<ConfigObject>
    {
        /// <summary>
        /// Adapter whose items are tracked; set by Subscribe and reset to null by Unsubscribe.
        /// </summary>
        private Adapter m_adapter;

        /// <summary>
        /// True between Subscribe and Unsubscribe; lets Unsubscribe return early when nothing is
        /// hooked, and makes a second Subscribe detach from the previous adapter first.
        /// </summary>
        private bool m_subscribed = false;

        public event Action<TXLogFolder> Occupied;

        public event Action<TXLogFolder> Emptied;

        private void FireOccupied()
        {
            if (Occupied != null)
                Occupied(this);
        }

        private void FireEmptied()
        {
            if (Emptied != null)
                Emptied(this);
        }

        public string Name { get { return m_adapter.Name; } }


        public void Subscribe(Adapter adapter)
        {
            if (adapter == null)
                throw new ArgumentNullException("adapter");

            if (m_subscribed)
                Unsubscribe();
            m_adapter = adapter;
            // Every endpoint gets a PropertyChanged handler, including ones without LogSettings,
            // so that setting LogSettings later adds it through endpoint_PropertyChanged; triggers
            // below are handled the same way.
            foreach (Endpoint endpoint in adapter.Endpoints)
            {
                if (endpoint.LogSettings != null)
                    AddItem(endpoint);
                endpoint.PropertyChanged += endpoint_PropertyChanged;
            }
            foreach (Trigger trigger in adapter.Triggers)
            {
                if (trigger.LogSettings != null)
                    AddItem(trigger);
                trigger.PropertyChanged += trigger_PropertyChanged;
            }
            m_adapter.Endpoints.CollectionChanged += Endpoints_CollectionChanged;
            m_adapter.Triggers.CollectionChanged += Triggers_CollectionChanged;
            m_subscribed = true;
        }

        public void Unsubscribe()
        {
            if (!m_subscribed)
                return;

            // Captured before Clear so Emptied is raised only when the folder held at least one
            // item; an already empty folder unsubscribes without raising anything.
            bool fire = this.Any();

            foreach (Endpoint endopint in m_adapter.Endpoints)
            {
                endopint.PropertyChanged -= endpoint_PropertyChanged;
            }
            foreach (Trigger trigger in m_adapter.Triggers)
            {
                trigger.PropertyChanged -= trigger_PropertyChanged;
            }
            m_adapter.Endpoints.CollectionChanged -= Endpoints_CollectionChanged;
            m_adapter.Triggers.CollectionChanged -= Triggers_CollectionChanged;
            Clear();
            if (fire)
                FireEmptied();
            m_subscribed = false;
            m_adapter = null;
        }


        /// <summary>
        /// Adds nothing and raises nothing if an item with the same Name is already contained. The
        /// emptiness check runs before Add so Occupied fires only on the transition: with 0 items
        /// Any is false and adding the first raises Occupied, while adding a second when 1 is held
        /// raises nothing.
        /// </summary>
        private void AddItem(ConfigObject item)
        {
            if (Contains(item.Name))
                return;

            bool fire = this.Any();

            Add(item);

            if (!fire)
                FireOccupied();
        }

        /// <summary>
        /// Raises Emptied only when Remove reports a removal and that removal left the collection
        /// empty; removing an item that was never added does nothing.
        /// </summary>
        private void RemoveItem(ConfigObject item)
        {
            if (Remove(item.Name) && !this.Any())
                FireEmptied();
        }


        private void Endpoints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no list of removed items, so the folder is rebuilt from the
            // adapter's current contents. The adapter is copied first because Unsubscribe sets
            // m_adapter to null. Unsubscribe may raise Emptied, and the following Subscribe raises
            // Occupied again if any logged item remains.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                Adapter adapter = m_adapter;
                Unsubscribe();
                Subscribe(adapter);
                return;
            }

            // Removed endpoints lose their handler and leave the folder; new endpoints are handled
            // as in Subscribe.
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    Endpoint endpoint = item as Endpoint;
                    if (endpoint != null)
                    {
                        endpoint.PropertyChanged -= endpoint_PropertyChanged;
                        RemoveItem(endpoint);
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    Endpoint endpoint = item as Endpoint;
                    if (endpoint != null)
                    {
                        if (endpoint.LogSettings != null)
                            AddItem(endpoint);
                        endpoint.PropertyChanged += endpoint_PropertyChanged;
                    }
                }
            }
        }

        private void endpoint_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Endpoint endpoint = sender as Endpoint;
            // Only LogSettings changes matter: a non-null value brings the endpoint in, while null
            // takes it out through RemoveItem.
            if (e.PropertyName == "LogSettings" && endpoint != null)
            {
                if (endpoint.LogSettings != null)
                {
                    if (!Contains(endpoint.Name))
                        AddItem(endpoint);
                }
                else
                {
                    RemoveItem(endpoint);
                }
            }
        }

        private void Triggers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Triggers are rebuilt on Reset in the same way as endpoints.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                Adapter adapter = m_adapter;
                Unsubscribe();
                Subscribe(adapter);
                return;
            }

            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    Trigger trigger = item as Trigger;
                    if (trigger != null)
                    {
                        trigger.PropertyChanged -= trigger_PropertyChanged;
                        RemoveItem(trigger);
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    Trigger trigger = item as Trigger;
                    if (trigger != null)
                    {
                        if (trigger.LogSettings != null)
                            AddItem(trigger);
                        trigger.PropertyChanged += trigger_PropertyChanged;
                    }
                }
            }
        }

        private void trigger_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Trigger trigger = sender as Trigger;
            // Same LogSettings rule as for endpoints.
            if (e.PropertyName == "LogSettings" && trigger != null)
            {
                if (trigger.LogSettings != null)
                {
                    if (!Contains(trigger.Name))
                        AddItem(trigger);
                }
                else
                {
                    RemoveItem(trigger);
                }
            }
        }
    }
}

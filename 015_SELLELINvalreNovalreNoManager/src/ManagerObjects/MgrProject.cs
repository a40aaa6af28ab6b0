/*
 * Extends Project with live statistics for display: totals of triggers, endpoints and message
 * paths. Init hooks CollectionChanged on Adapters, on MessagePaths, and on the Triggers and
 * Endpoints of every adapter present at that point. Each handler raises PropertyChanged for its
 * matching count, so a bound view can refresh. The Adapters handler moves the per-adapter
 * subscriptions as adapters are added or removed.
 */
using SELLELIN.valreNo.EditModel;
using System.Collections.Specialized;
using System.Xml;
using System.ComponentModel;

namespace SELLELIN.valreNo.valreNoManager.ManagerObjects
{
    public class MgrProject : Project
    {
        public MgrProject()
        {
            Init();
        }

        public MgrProject(string name)
            : base(name)
        {
            Init();
        }

        public MgrProject(string name, int id, string enableTagPath)
            : base(name, id, enableTagPath)
        {
            Init();
        }

        public MgrProject(XmlElement elem, IConfigObjectFactory configObjectFactory)
            : base(elem, configObjectFactory)
        {
            Init();
        }

        /// <summary>
        /// Every constructor calls this after its base constructor has run. Adapters already in
        /// Adapters at that point get their handlers here, and later additions are handled by
        /// Adapters_CollectionChanged.
        /// </summary>
        private void Init()
        {
            foreach (EditModel.Adapters.Adapter a in Adapters)
            {
                a.Triggers.CollectionChanged += Triggers_CollectionChanged;
                a.Endpoints.CollectionChanged += Endpoints_CollectionChanged;
            }
            Adapters.CollectionChanged += Adapters_CollectionChanged;
            MessagePaths.CollectionChanged +=MessagePaths_CollectionChanged;
        }

        void Adapters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed adapters are detached so they stop raising count changes for this project.
            // OldItems and NewItems are null for actions that carry no items, which is why both
            // are checked.
            if (e.OldItems != null)
            {
                foreach (EditModel.Adapters.Adapter a in e.OldItems)
                {
                    a.Triggers.CollectionChanged -= Triggers_CollectionChanged;
                    a.Endpoints.CollectionChanged -= Endpoints_CollectionChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (EditModel.Adapters.Adapter a in e.NewItems)
                {
                    a.Triggers.CollectionChanged += Triggers_CollectionChanged;
                    a.Endpoints.CollectionChanged += Endpoints_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Any change to any adapter's triggers, of whatever kind, raises a change for the
        /// NumTriggers total.
        /// </summary>
        void Triggers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("NumTriggers");
        }

        void Endpoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("NumEndpoints");
        }

        void MessagePaths_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("NumMessagePaths");
        }

        [GuiDisplayable(Category="Stats", DisplayName="Num Triggers",
            Description="The total number of triggers for this project", SortOrder=18)]
        public int NumTriggers
        {
            get
            {
                int count = 0;
                // Sums the counts over all adapters. For example, adapters with 2 and 3 triggers
                // give 5, and a project with no adapters gives 0.
                foreach (EditModel.Adapters.Adapter a in Adapters)
                {
                    count += a.Triggers.Count;
                }
                return count;
            }
        }

        [GuiDisplayable(Category = "Stats", DisplayName = "Num Endpoints",
            Description = "The total number of endpoints for this project", SortOrder = 19)]
        public int NumEndpoints
        {
            get
            {
                int count = 0;
                foreach (EditModel.Adapters.Adapter a in Adapters)
                {
                    count += a.Endpoints.Count;
                }
                return count;
            }
        }

        [GuiDisplayable(Category="Stats", DisplayName="Num Msg Paths",
            Description="The total number of message paths for this project", SortOrder=20)]
        public int NumMessagePaths
        {
            // Message paths are counted directly on the project, not per adapter.
            get
            {
                return MessagePaths.Count;
            }
        }
    }
}

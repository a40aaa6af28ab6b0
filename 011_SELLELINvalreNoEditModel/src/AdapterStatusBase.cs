/*
 * Keeps trigger and endpoint callbacks in step with a model of projects, adapters, triggers and
 * endpoints. It works either on every project in a Config, following projects as they are added or
 * removed, or on one fixed project. For each project it subscribes to the adapter list and to each
 * adapter's Triggers and/or Endpoints. It replays the existing items through the add callbacks,
 * then starts the online handler's fast update for that project. Close undoes this, reporting
 * every item to the remove callbacks and stopping each project's fast update.
 */
using log4net;
using SELLELIN.valreNo.EditModel.Adapters;
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace SELLELIN.valreNo.EditModel
{
    public class AdapterStatusBase
    {
        public delegate void AddTriggerDelegate(Trigger trigger);
        public delegate void RemoveTriggerDelegate(Trigger trigger);
        public delegate void AddEndpointDelegate(Adapters.Endpoint endpoint);
        public delegate void RemoveEndpointDelegate(Adapters.Endpoint endpoint);

        /// <summary>
        /// The four callbacks also act as switches. AddAdapter subscribes to and replays an
        /// adapter's Triggers only when the add-trigger callback is set, and its Endpoints only
        /// when the add-endpoint callback is set. RemoveAdapter does the same with the remove
        /// callbacks, so a null callback means that kind of item is not tracked.
        /// </summary>
        readonly AddTriggerDelegate _addTriggerCallback;
        readonly RemoveTriggerDelegate _removeTriggerCallback;
        readonly AddEndpointDelegate _addEndpointCallback;
        readonly RemoveEndpointDelegate _removeEndpointCallback;
        /// <summary>
        /// ActiveProject is set only by the single-project constructors and Config only by the
        /// config constructor. Close decides which of the two to tear down from whether
        /// ActiveProject is null.
        /// </summary>
        protected Project ActiveProject;
        protected Config Config;
        protected readonly OnlineCommandHandler m_onlineCommandHandler;
        protected System.Windows.Threading.Dispatcher m_dispatcher;

        /// <summary>
        /// Config mode: all four callbacks may be given, and every project in config.Projects is
        /// tracked, both those present now and those added later.
        /// </summary>
        public AdapterStatusBase(OnlineCommandHandler onlineCommandHandler, Dispatcher dispatcher, Config config,
            AddTriggerDelegate addTriggerCallback,RemoveTriggerDelegate removeTriggerCallback,
            AddEndpointDelegate addEndpointCallback,RemoveEndpointDelegate removeEndpointCallback)
        {
            m_onlineCommandHandler = onlineCommandHandler;
            m_dispatcher = dispatcher;
            this.Config = config;

            _addTriggerCallback = addTriggerCallback;
            _removeTriggerCallback = removeTriggerCallback;

            _addEndpointCallback = addEndpointCallback;
            _removeEndpointCallback = removeEndpointCallback;

            // Runs after the callbacks are stored, because it replays the existing triggers and
            // endpoints through them straight away.
            InitializeConfigStatus();

        }

        /// <summary>
        /// Single-project mode that tracks triggers only. The endpoint callbacks stay null, so
        /// endpoints are never subscribed to or reported, and project-list changes are not watched.
        /// </summary>
        public AdapterStatusBase(OnlineCommandHandler onlineCommandHandler, Dispatcher dispatcher, Project project,
            AddTriggerDelegate addTriggerCallback, RemoveTriggerDelegate removeTriggerCallback) 
        {
            m_onlineCommandHandler = onlineCommandHandler;
            m_dispatcher = dispatcher;
            ActiveProject = project;
            _addTriggerCallback = addTriggerCallback;
            _removeTriggerCallback = removeTriggerCallback;

            AddProject(ActiveProject);

        }

        /// <summary>
        /// Single-project mode that tracks endpoints only. The trigger callbacks stay null, so
        /// triggers are never subscribed to or reported.
        /// </summary>
        public AdapterStatusBase(OnlineCommandHandler onlineCommandHandler, Dispatcher dispatcher, Project project,
            AddEndpointDelegate addEndpointCallback, RemoveEndpointDelegate removeEndpointCallback) 
        {
            m_onlineCommandHandler = onlineCommandHandler;
            m_dispatcher = dispatcher;

            ActiveProject = project;

            _addEndpointCallback = addEndpointCallback;
            _removeEndpointCallback = removeEndpointCallback;

            AddProject(ActiveProject);
        }

        /// <summary>
        /// Needs Config to be set, which only the config constructor does. It subscribes to the
        /// project list first, then passes each existing project to AddProject.
        /// </summary>
        public void InitializeConfigStatus()
        {
            Config.Projects.CollectionChanged += projects_CollectionChanged;

            foreach (var project in Config.Projects)
            {
                AddProject(project);
            }
        }

        /// <summary>
        /// In single-project mode only that project is released. In config mode the project-list
        /// subscription is dropped first, then each project is released, which unsubscribes its
        /// collections, reports its items to the remove callbacks and stops its fast update.
        /// </summary>
        public void Close()
        {
            if (ActiveProject != null)
            {
                RemoveProject(ActiveProject);
            }
            else
            {
                Config.Projects.CollectionChanged -= projects_CollectionChanged;
                foreach (var project in Config.Projects)
                {
                    RemoveProject(project);
                }
            }
        }

        /// <summary>
        /// Subscribes to the adapter list, hands every current adapter to AddAdapter, then starts
        /// the fast update on the stored dispatcher. RemoveProject reverses these steps in the same
        /// order.
        /// </summary>
        private void AddProject(Project project)
        {
            project.Adapters.CollectionChanged += adapters_CollectionChanged;

            foreach (var adapter in project.Adapters)
            {
                AddAdapter(adapter);
            }

            m_onlineCommandHandler.StartFastProjectUpdate(project, m_dispatcher);
        }

        private void AddAdapter(Adapter adapter)
        {
            if(_addTriggerCallback != null)
            {
                adapter.Triggers.CollectionChanged += triggers_CollectionChanged;
                foreach(var trigger in adapter.Triggers)
                {
                    _addTriggerCallback(trigger);
                }
            }

            if(_addEndpointCallback != null)
            {
                adapter.Endpoints.CollectionChanged += endpoints_CollectionChanged;
                foreach(var endpoint in adapter.Endpoints)
                {
                    _addEndpointCallback(endpoint);
                }
            }
        }

        private void RemoveProject(Project project)
        {
            project.Adapters.CollectionChanged -= adapters_CollectionChanged;

            foreach (var adapter in project.Adapters)
            {
                RemoveAdapter(adapter);
            }

            m_onlineCommandHandler.StopFastProjectUpdate(project);
        }

        private void RemoveAdapter(Adapter adapter)
        {
            if(_removeTriggerCallback != null)
            {
                adapter.Triggers.CollectionChanged -= triggers_CollectionChanged;
                foreach(var trigger in adapter.Triggers)
                {
                    _removeTriggerCallback(trigger);
                }
            }

            if(_removeEndpointCallback != null)
            {
                adapter.Endpoints.CollectionChanged -= endpoints_CollectionChanged;
                foreach(var endpoint in adapter.Endpoints)
                {
                    _removeEndpointCallback(endpoint);
                }
            }
        }

        /// <summary>
        /// Only Add and Remove actions are handled, so Replace, Move and Reset produce no
        /// AddProject or RemoveProject calls. Items that are not a Project are skipped.
        /// </summary>
        void projects_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    var project = item as Project;

                    if (project != null)
                    {
                        RemoveProject(project);
                    }
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    var project = item as Project;

                    if (project != null)
                    {
                        AddProject(project);
                    }
                }
            }
        }


        /// <summary>
        /// Same Add/Remove pattern one level down. One handler serves every project's adapter list
        /// and the sender is ignored, so it does not matter which project raised the change.
        /// </summary>
        void adapters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    var adapter = item as Adapter;

                    if (adapter != null)
                    {
                        RemoveAdapter(adapter);
                    }
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    var adapter = item as Adapter;

                    if (adapter != null)
                    {
                        AddAdapter(adapter);
                    }
                }
            }
        }

        /// <summary>
        /// Shared by every adapter's trigger list. Each callback is checked again here because the
        /// add and remove callbacks are stored independently and either may be null.
        /// </summary>
        void triggers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    var trigger = item as Trigger;
                    if (trigger != null && _removeTriggerCallback != null)
                    {
                        _removeTriggerCallback(trigger);
                    }
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    var trigger = item as Trigger;
                    if (trigger != null && _addTriggerCallback != null)
                    {
                        _addTriggerCallback(trigger);
                    }
                }
            }
        }

        /// <summary>
        /// Shared by every adapter's endpoint list. Each added or removed Endpoint goes to the
        /// matching callback only when that callback was supplied.
        /// </summary>
        void endpoints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    var endpoint = item as Adapters.Endpoint;
                    if (endpoint != null && _removeEndpointCallback != null)
                    {
                        _removeEndpointCallback(endpoint);
                    }
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    var endpoint = item as Adapters.Endpoint;
                    if (endpoint != null && _addEndpointCallback != null)
                    {
                        _addEndpointCallback(endpoint);
                    }
                }
            }
        }

    }

}

/*
 * A WPF pane that lists online projects, endpoints and triggers found stopped in an edit command's
 * stop entries, so the user can restart them or clear them from the list. FillRestartList adds one
 * row per entry and starts status polling for it. The property-change handlers drop a row once the
 * polled status shows the object running or enabled again. The collection-change handlers drop
 * rows whose endpoint, trigger or adapter was deleted from the configuration. A private tree of
 * Project and Adapter objects records the subscribed endpoints and triggers, so each collection
 * handler is attached once and detached when its last member goes. Every Remove method closes the
 * host pane when the list becomes empty, and the restart buttons send one composite command
 * asynchronously.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Diagnostics;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.ConfigTool.Layout;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for RestartPaneContent.xaml
    /// </summary>
    public partial class RestartPaneContent : ConfigToolContent, IPaneContent
    {
        /// <summary>
        /// Set through Host. The setter moves the Closing subscription onto the new pane so that
        /// closing it runs the cleanup.
        /// </summary>
        private ViewPane m_host;                            //!< Hosting ViewPane

        /// <summary>
        /// Tree of Project and Adapter objects, keyed by project name and then adapter name,
        /// holding the endpoints and triggers that are being polled. A Project is added here only
        /// when an endpoint or trigger is subscribed; stopped projects themselves are never added.
        /// A shadow Adapter stays only while it holds at least one endpoint or trigger, and a
        /// shadow Project only while it holds at least one adapter.
        /// </summary>
        private ObsConfigObjCollection<Project> projects = new ObsConfigObjCollection<Project>();

        public RestartPaneContent()
        {
            // Set before InitializeComponent so the scope is in place when the XAML content loads.
            DisplayScope = ProjectType.BF_ONLINE;
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs when the host pane closes and undoes every subscription. First it removes the
        /// project rows, then it drains the tree of endpoints and triggers, which stops their
        /// polling and detaches the collection handlers.
        /// </summary>
        private void Closing(Object sender, ClosingEventArgs e)
        {
            // Walks backwards because RemoveProject deletes a row by index. The rows below i keep
            // their positions, so the next index is still valid.
            for (int i = restartList.Items.Count - 1; i >= 0; i--)
            {
                RestartObjectInfo obj = GetRestartObjectInfoFromListItem(restartList.Items[i] as ListBoxItem);
                if (obj != null && obj.type == StopEntryType.Project &&
                    AppContainer.Config.Projects.TryGetValue(obj.path, out Project project))
                {
                    RemoveProject(project);
                }
            }
            // Ends because RemoveEndpoint and RemoveTrigger prune the tree. An adapter is removed
            // once both its lists are empty, and a project once it has no adapters, so projects[0]
            // and Adapters[0] keep advancing. Example: an adapter with 2 endpoints and 1 trigger
            // loses its endpoints first and is kept; removing the trigger then removes the adapter
            // and, if it was the last one, the project.
            while(projects.Count > 0)
            {
                Project proj = projects[0];
                while(proj.Adapters.Count > 0)
                {
                    Adapter adap = proj.Adapters[0];
                    while(adap.Endpoints.Count > 0)
                    {
                        RemoveEndpoint(adap.Endpoints[0]);
                    }
                    while(adap.Triggers.Count > 0)
                    {
                        RemoveTrigger(adap.Triggers[0]);
                    }
                }
            }
        }

        //! Host
        //!
        //! Property for Host
        public ViewPane Host
        {
            // Assigning a different pane detaches Closing from the old pane before the new pane is
            // subscribed. The value must not be null, because it is subscribed without a check.
            get { return m_host; }
            set 
            {
                if (m_host != null && value != m_host)
                {
                    m_host.Closing -= new RoutedClosingEventHandler(Closing);
                }
                m_host = value;
                m_host.Closing += new RoutedClosingEventHandler(Closing);
            }
        }

        /// <summary>
        /// Tells whether the command's undo stop list contains anything this pane would list, and
        /// returns true at the first such entry. A project counts when its ProjectStatus reports
        /// UIEnabled false. An endpoint or trigger counts when its path still resolves, whatever
        /// its state. These are the same tests FillRestartList uses, minus its duplicate check.
        /// </summary>
        public static bool HasRestartItems(EditCommand cmd)
        {
            Debug.Assert(cmd != null);
            foreach (StopEntry entry in cmd.UndoStopList)
            {
                switch (entry.Type)
                {
                    case StopEntryType.Project:
                        if (!((AppContainer.Config).Projects[entry.RestartName].ExtendedData as ProjectStatus).UIEnabled)
                        {
                            return true;
                        }
                        break;
                    case StopEntryType.Endpoint:
                        if (AppContainer.Config.ResolveEndpoint(entry.RestartName) != null)
                        {
                            return true;
                        }
                        break;
                    case StopEntryType.Trigger:
                        if (AppContainer.Config.ResolveTrigger(entry.RestartName) != null)
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a row for each stop entry whose object still needs restarting and subscribes that
        /// object to status updates first. An entry whose path and type are already listed is
        /// skipped, so repeated entries give one row and one subscription. Endpoints and triggers
        /// that no longer resolve are ignored.
        /// </summary>
        public void FillRestartList(IEnumerable<StopEntry> runningStopEntries)
        {
            foreach (StopEntry entry in runningStopEntries)
            {
                switch (entry.Type)
                {
                    case StopEntryType.Project:
                        Project project = AppContainer.Config.Projects[entry.RestartName];
                        if (!(project.ExtendedData as ProjectStatus).UIEnabled && 
                            !IsObjectInList(entry.RestartName, StopEntryType.Project))
                        {
                            SubscribeToProjectStatus(project);
                            restartList.Items.Add(CreateListItem(entry.RestartName, StopEntryType.Project));
                        }
                        break;
                    case StopEntryType.Endpoint:
                        Endpoint endpoint = AppContainer.Config.ResolveEndpoint(entry.RestartName);
                        if (endpoint != null &&
                            !IsObjectInList(entry.RestartName, StopEntryType.Endpoint))
                        {
                            SubscribeToEndpointStatus(endpoint);
                            restartList.Items.Add(CreateListItem(entry.RestartName, StopEntryType.Endpoint));
                        }
                        break;
                    case StopEntryType.Trigger:
                        Trigger trigger = AppContainer.Config.ResolveTrigger(entry.RestartName);
                        if (trigger != null && 
                            !IsObjectInList(entry.RestartName, StopEntryType.Trigger))
                        {
                            SubscribeToTriggerStatus(trigger);
                            restartList.Items.Add(CreateListItem(entry.RestartName, StopEntryType.Trigger));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Attached to the real project's adapter collection. Only Remove is handled. For each
        /// removed adapter it finds the shadow copy by project and adapter name, removes all its
        /// endpoints and triggers (rows, handlers and polling), then drops the shadow adapter and,
        /// when empty, the shadow project.
        /// </summary>
        private void adapters_CollectionChanged(object sender, 
                                                  System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (Object o in e.OldItems)
                    {
                        Adapter adapter = o as Adapter;
                        if (adapter != null)
                        {
                            Project proj;
                            Adapter adap;
                            if (projects.TryGetValue(adapter.Project.Name, out proj) &&
                                proj.Adapters.TryGetValue(adapter.Name, out adap))
                            {
                                while(adap.Endpoints.Count > 0)
                                {
                                    RemoveEndpoint(adap.Endpoints[0]);
                                }
                                while(adap.Triggers.Count > 0)
                                {
                                    RemoveTrigger(adap.Triggers[0]);
                                }
                                proj.Adapters.Remove(adap.Name);
                                if (proj.Adapters.Count == 0)
                                {
                                    projects.Remove(adapter.Project.Name);
                                }
                            }
                        }
                    }
                    // Closes the pane when the removals left no rows.
                    if (restartList.Items.Count == 0)
                    {
                        PaneManager.ClosePane(Host);
                    }
                    break;
            }
        }

        /// <summary>
        /// Subscribes a trigger only while the appliance is connected. When it is not connected,
        /// FillRestartList still adds the row, but no polling or handlers are set up for it.
        /// </summary>
        private void SubscribeToTriggerStatus(Trigger trigger)
        {
            Debug.Assert(trigger != null);
            if (AppContainer.CurAppliance.IsConnected)
            {
                Project project;
                // The first endpoint or trigger subscribed for a project creates its shadow
                // Project and hooks the real project's adapter collection. Later subscriptions
                // find the shadow Project and skip this, so the handler is attached once per
                // project.
                if (!projects.TryGetValue((trigger.Adapter).Project.Name, out project))
                {
                    project = new Project(trigger.Adapter.Project.Name);
                    projects.Add(project);
                    (trigger.Adapter).Project.Adapters.CollectionChanged += 
                                        new System.Collections.Specialized.NotifyCollectionChangedEventHandler(adapters_CollectionChanged);
                }

                Adapter adapter;
                if (!project.Adapters.TryGetValue((trigger.Adapter).Name, out adapter))
                {
                    adapter = new Adapter(project, (trigger.Adapter).Name);
                    project.Adapters.Add(adapter);
                }
                // An empty trigger list on the shadow adapter means this is the adapter's first
                // subscribed trigger. The real adapter's trigger collection is hooked only then,
                // and RemoveTrigger unhooks it when the count falls back to zero.
                if (adapter.Triggers.Count == 0)
                {
                    trigger.Adapter.Triggers.CollectionChanged += 
                                        new System.Collections.Specialized.NotifyCollectionChangedEventHandler(triggers_CollectionChanged);
                }
                adapter.AddTrigger(trigger);

                (trigger).PropertyChanged += 
                                new PropertyChangedEventHandler(trigger_PropertyChanged);
                // Polling refreshes the trigger's ExtendedData and so raises
                // trigger_PropertyChanged. The dispatcher and poll period are passed to the online
                // command handler.
                AppContainer.onlineCommandHandler.StartTriggerUpdate(trigger, AppContainer.pollPeriod, this.Dispatcher);
            }
        }

        /// <summary>
        /// Handles triggers deleted from a subscribed adapter; other actions are ignored. Each
        /// removed trigger loses its row and subscriptions.
        /// </summary>
        private void triggers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (Object o in e.OldItems)
                    {
                        Trigger trigger = o as Trigger;
                        if (trigger != null)
                        {
                            RemoveTrigger(trigger);
                        }
                    }
                    if (restartList.Items.Count == 0)
                    {
                        PaneManager.ClosePane(Host);
                    }
                    break;
            }
        }

        /// <summary>
        /// Reacts only to ExtendedData changes. A trigger whose TriggerStatus has DesiredState
        /// Running no longer needs restarting, so its row and subscriptions are removed. A null
        /// status or any other state leaves it listed.
        /// </summary>
        private void trigger_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ExtendedData":
                    Trigger updatedTrigger = (sender as Trigger);
                    var ext = updatedTrigger != null ? updatedTrigger.ExtendedData as TriggerStatus : null;
                    if (updatedTrigger != null && ext != null &&
                        ext.DesiredState == TriggerState.Running)
                    {
                        RemoveTrigger(updatedTrigger);
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirrors SubscribeToTriggerStatus for endpoints. It uses the adapter's endpoint
        /// collection and endpoint polling, and does nothing while the appliance is disconnected.
        /// </summary>
        private void SubscribeToEndpointStatus(Endpoint endpoint)
        {
            Debug.Assert(endpoint != null);
            if (AppContainer.CurAppliance.IsConnected)
            {
                Project project;
                if (!projects.TryGetValue((endpoint.Adapter).Project.Name, out project))
                {
                    project = new Project(endpoint.Adapter.Project.Name);
                    projects.Add(project);
                    (endpoint.Adapter).Project.Adapters.CollectionChanged += 
                                        new System.Collections.Specialized.NotifyCollectionChangedEventHandler(adapters_CollectionChanged);
                }

                Adapter adapter;
                if (!project.Adapters.TryGetValue((endpoint.Adapter).Name, out adapter))
                {
                    adapter = new Adapter(project, (endpoint.Adapter).Name);
                    project.Adapters.Add(adapter);
                }
                // The first subscribed endpoint of this adapter hooks the real adapter's endpoint
                // collection; RemoveEndpoint unhooks it when the count falls back to zero.
                if (adapter.Endpoints.Count == 0)
                {
                    endpoint.Adapter.Endpoints.CollectionChanged += 
                                        new System.Collections.Specialized.NotifyCollectionChangedEventHandler(endpoint_CollectionChanged);
                }
                adapter.AddEndpoint(endpoint);

                (endpoint).PropertyChanged += 
                                new PropertyChangedEventHandler(endpoint_PropertyChanged);
                AppContainer.onlineCommandHandler.StartEndpointUpdate(endpoint, AppContainer.pollPeriod, this.Dispatcher);
            }
        }

        /// <summary>
        /// Handles endpoints deleted from a subscribed adapter. Closing the pane on an empty list
        /// is left to RemoveEndpoint, which checks this after each removal.
        /// </summary>
        private void endpoint_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (Object o in e.OldItems)
                    {
                        Endpoint endpoint = o as Endpoint;
                        if (endpoint != null)
                        {
                            RemoveEndpoint(endpoint);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// An endpoint leaves the list once its EndpointSFQStatus reports
        /// EndpointStatus.DesiredState Running. Other property names and states are ignored.
        /// </summary>
        private void endpoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ExtendedData":
                    Endpoint updatedEndpoint = (sender as Endpoint);
                    var ext = updatedEndpoint != null ? updatedEndpoint.ExtendedData as EndpointSFQStatus : null;
                    if (updatedEndpoint != null && ext != null &&
                        ext.EndpointStatus.DesiredState == EndpointState.Running)
                    {
                        RemoveEndpoint(updatedEndpoint);
                    }
                    break;
            }
        }

        /// <summary>
        /// Projects are not put into the tree. Only a property-changed handler and fast project
        /// polling are attached, and only while the appliance is connected.
        /// </summary>
        private void SubscribeToProjectStatus(Project project)
        {
            Debug.Assert(project != null);
            if (AppContainer.CurAppliance.IsConnected)
            { 
                (project).PropertyChanged += 
                                new PropertyChangedEventHandler(project_PropertyChanged);
                AppContainer.onlineCommandHandler.StartFastProjectUpdate(project, this.Dispatcher);
            }
        }

        /// <summary>
        /// A project leaves the list once its ProjectStatus reports UIEnabled, the opposite of the
        /// test that put it there.
        /// </summary>
        private void project_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ExtendedData":
                    Project updatedProj = (sender as Project);
                    var ext = updatedProj != null ? updatedProj.ExtendedData as ProjectStatus : null;
                    if (updatedProj != null && ext != null &&
                        ext.UIEnabled)
                    {
                        RemoveProject(updatedProj);
                    }
                    break;
            }
        }

        /// <summary>
        /// Linear scan comparing both path and type, so an endpoint and a trigger with the same
        /// path are different rows. Rows whose Tag is not a RestartObjectInfo are skipped.
        /// </summary>
        private bool IsObjectInList(string path, StopEntryType type)
        {
            for (int i = 0; i < restartList.Items.Count; i++)
            {
                RestartObjectInfo obj = GetRestartObjectInfoFromListItem(restartList.Items[i] as ListBoxItem);
                if (obj != null && obj.path == path && obj.type == type)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the trigger's row (at most one, since rows are not duplicated), detaches its
        /// handler, stops polling and prunes the tree. Row and tree lookups simply find nothing for
        /// a trigger that was never added.
        /// </summary>
        private void RemoveTrigger(Trigger trigger)
        {
            for (int i = 0; i < restartList.Items.Count; i++)
            {
                RestartObjectInfo obj = GetRestartObjectInfoFromListItem(restartList.Items[i] as ListBoxItem);
                if (obj != null && obj.type == StopEntryType.Trigger && obj.path == trigger.Path)
                {
                    restartList.Items.RemoveAt(i);
                    break;
                }
            }

            trigger.PropertyChanged -= new PropertyChangedEventHandler(trigger_PropertyChanged);
            if (AppContainer.onlineCommandHandler != null)
            {
                AppContainer.onlineCommandHandler.StopUpdate(trigger);
            }

            Project proj;
            Adapter adap;
            // The tree is searched by the real adapter's project and adapter names, which match
            // the names the shadow copies were created with.
            if ((projects.TryGetValue(trigger.Adapter.Project.Name, out proj)) &&
                (proj.Adapters.TryGetValue(trigger.Adapter.Name, out adap)))
            {
                adap.Triggers.Remove(trigger.Name);
                if (adap.Triggers.Count == 0)
                {
                    trigger.Adapter.Triggers.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(triggers_CollectionChanged);
                    // The adapter is kept while it still holds endpoints. Example: removing its
                    // only trigger when it has 2 endpoints unhooks the trigger collection but
                    // keeps the adapter. The project check that follows then sees at least one
                    // adapter and keeps the project.
                    if (adap.Endpoints.Count == 0)
                    {
                        proj.Adapters.Remove(trigger.Adapter.Name);
                    }
                    // The last adapter gone means no endpoint or trigger of this project is
                    // polled, so the shadow project and the adapter-collection hook are dropped
                    // together.
                    if (proj.Adapters.Count == 0)
                    {
                        projects.Remove(trigger.Adapter.Project.Name);
                        trigger.Adapter.Project.Adapters.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(adapters_CollectionChanged);
                    }
                }
            }

            if (restartList.Items.Count == 0)
            {
                PaneManager.ClosePane(Host);
            }
        }

        /// <summary>
        /// Mirror of RemoveTrigger for endpoints: it removes the row, detaches the handler, stops
        /// polling, prunes the tree and closes the pane on an empty list.
        /// </summary>
        private void RemoveEndpoint(Endpoint endpoint)
        {
            for (int i = 0; i < restartList.Items.Count; i++)
            {
                RestartObjectInfo obj = GetRestartObjectInfoFromListItem(restartList.Items[i] as ListBoxItem);
                if (obj != null && obj.type == StopEntryType.Endpoint && obj.path == endpoint.Path)
                {
                    restartList.Items.RemoveAt(i);
                    break;
                }
            }

            endpoint.PropertyChanged -= new PropertyChangedEventHandler(endpoint_PropertyChanged);
            if (AppContainer.onlineCommandHandler != null)
            {
                AppContainer.onlineCommandHandler.StopUpdate(endpoint);
            }

            Project proj;
            Adapter adap;
            if ((projects.TryGetValue(endpoint.Adapter.Project.Name, out proj)) &&
                (proj.Adapters.TryGetValue(endpoint.Adapter.Name, out adap)))
            {
                adap.Endpoints.Remove(endpoint.Name);
                if (adap.Endpoints.Count == 0)
                {
                    endpoint.Adapter.Endpoints.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(endpoint_CollectionChanged);
                    // The adapter stays while triggers remain, just as RemoveTrigger keeps it
                    // while endpoints remain. It is removed by whichever of the two removes its
                    // last member.
                    if (adap.Triggers.Count == 0)
                    {
                        proj.Adapters.Remove(endpoint.Adapter.Name);
                    }
                    if (proj.Adapters.Count == 0)
                    {
                        projects.Remove(endpoint.Adapter.Project.Name);
                        endpoint.Adapter.Project.Adapters.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(adapters_CollectionChanged);
                    }
                }
            }

            if (restartList.Items.Count == 0)
            {
                PaneManager.ClosePane(Host);
            }
        }

        /// <summary>
        /// Projects only have a row, a property-changed handler and polling, so there is no tree to
        /// prune here.
        /// </summary>
        private void RemoveProject(Project project)
        {
            for (int i = 0; i < restartList.Items.Count; i++)
            {
                RestartObjectInfo obj = GetRestartObjectInfoFromListItem(restartList.Items[i] as ListBoxItem);
                if (obj != null && obj.type == StopEntryType.Project && obj.path == project.Name)
                {
                    restartList.Items.RemoveAt(i);
                    break;
                }
            }

            (project).PropertyChanged -= new PropertyChangedEventHandler(project_PropertyChanged);
            if (AppContainer.onlineCommandHandler != null)
            {
                AppContainer.onlineCommandHandler.StopUpdate(project);
            }

            if (restartList.Items.Count == 0)
            {
                PaneManager.ClosePane(Host);
            }
        }

        /// <summary>
        /// Builds a row as a horizontal stack holding a type icon, styled from the resource for the
        /// type, and the object's path. The Tag carries the path and type that every lookup in this
        /// class compares against.
        /// </summary>
        private ListBoxItem CreateListItem(string path, StopEntryType type)
        {
            ListBoxItem item = new ListBoxItem();
            StackPanel stack = new StackPanel();
            stack.Orientation = Orientation.Horizontal;

            Image objTypeImg = new Image();
            switch (type)
            {
                case StopEntryType.Endpoint:
                    objTypeImg.Style = this.FindResource("endpointStopImageStyle") as Style;
                    break;
                case StopEntryType.Trigger:
                    objTypeImg.Style = this.FindResource("triggerStopImageStyle") as Style;
                    break;
                case StopEntryType.Project:
                    objTypeImg.Style = this.FindResource("projectStopImageStyle") as Style;
                    break;
            }
            stack.Children.Add(objTypeImg);
            stack.Background = Brushes.Transparent;
            // The list background is set again from the resource each time a row is created.
            restartList.Background = this.FindResource("MetalGradientV1") as Brush;

            TextBlock txtBlock = new TextBlock();
            txtBlock.Text = path;
            stack.Children.Add(txtBlock);

            item.Content = stack;
            item.Tag = new RestartObjectInfo(path, type);
            return item;
        }

        /// <summary>
        /// Returns null for a null item or for a Tag that is not a RestartObjectInfo, and callers
        /// skip such rows.
        /// </summary>
        private RestartObjectInfo GetRestartObjectInfoFromListItem(ListBoxItem item)
        {
            if (item != null)
            {
                return (item.Tag as RestartObjectInfo);
            }
            return null;
        }

        /// <summary>
        /// Restarts the selected rows. With nothing selected it shows a message; without an online
        /// command handler it returns silently. Rows are not removed here. They disappear when
        /// polling reports the objects running or enabled.
        /// </summary>
        private void OnRestart(object sender, RoutedEventArgs e)
        {
            if (restartList.SelectedItem == null)
            {
                AppContainer.ShowMessageBox("No object selected, select object to restart.");
                return;
            }

            if (AppContainer.onlineCommandHandler == null)
            {
                return;
            }

            // Selected rows are copied into a list first, and the commands are built from that
            // list afterwards.
            List<RestartObjectInfo> restartObjs = new List<RestartObjectInfo>();
            for (int i = 0; i < restartList.SelectedItems.Count; i++)
            {
                ListBoxItem item = restartList.SelectedItems[i] as ListBoxItem;
                if (item != null)
                {
                    restartObjs.Add(GetRestartObjectInfoFromListItem(item));
                }
            }

            CompositeCommand comp = new CompositeCommand();
            foreach (RestartObjectInfo restartInfo in restartObjs)
            {
                if (restartInfo != null)
                {
                    switch (restartInfo.type)
                    {
                        case StopEntryType.Endpoint:
                            StartEndpointCommand startEndpointCmd = new StartEndpointCommand(restartInfo.path);
                            comp.AddCommand(startEndpointCmd);
                            break;
                        case StopEntryType.Trigger:
                            Trigger trigger = AppContainer.Config.ResolveTrigger(restartInfo.path);
                            // A trigger that no longer resolves, or that fails IsTriggerValid
                            // (which shows its own message), is left out. The rest of the
                            // selection is still restarted.
                            if (trigger == null || !IsTriggerValid(trigger))
                            {
                                break;
                            }
                            SetTriggerModeCommand setTriggerCmd = new SetTriggerModeCommand(TriggerState.Running, restartInfo.path);
                            comp.AddCommand(setTriggerCmd);
                            break;
                        case StopEntryType.Project:
                            SetProjectModeCommand setProjCmd = new SetProjectModeCommand(SELLELIN.valreNo.EditModel.ProjectState.Started, restartInfo.path);
                            comp.AddCommand(setProjCmd);
                            break;
                    }
                }
            }

            // Nothing is sent when every selected item was left out. Example: selecting only one
            // invalid trigger shows its error message, and the window is never blocked.
            if (comp.Count > 0)
            {
                // The window stays blocked until RestartCompleteCallback runs.
                AppContainer.configWindow.StartBlocking("Restarting objects...");
                AppContainer.commClient.SendCommandAsync(comp, null, RestartCompleteCallback, this.Dispatcher);
            }
        }

        /// <summary>
        /// Runs two checks in order and shows a message for the first one that fails. The trigger
        /// itself must be valid, and then every linked message path must be valid; the message
        /// names the first bad path.
        /// </summary>
        private bool IsTriggerValid(Trigger trigger)
        {
            if (!trigger.IsValid)
            {
                AppContainer.ShowMessageBox("Error starting trigger: '" + trigger.Path + "'. Trigger is invalid.");
                return false;
            }

            string invalidLinkedMessagePath;
            if (trigger.IsLinkedMessagePathInvalid(out invalidLinkedMessagePath))
            {
                AppContainer.ShowMessageBox("Error starting trigger: '" + trigger.Path + "'. Linked message path '" +
                            invalidLinkedMessagePath + "' is invalid.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unblocks the window whatever the outcome. On failure it reports the failure reason of
        /// the last sub-response of the composite response, or a generic message when that reason
        /// is empty. A failed response that is not composite, or has no sub-responses, shows
        /// nothing.
        /// </summary>
        private void RestartCompleteCallback(CommandResponse resp, Object contextObj)
        {
            AppContainer.configWindow.StopBlocking();
            if (resp.Status != CommandResponse.CommandStatus.Success)
            {
                CompositeCommandResponse msg = resp as CompositeCommandResponse;
                if (msg != null && msg.Responses.Count > 0)
                {
                    CommandResponse last = msg.Responses[msg.Responses.Count - 1];
                    if (!string.IsNullOrEmpty(last.FailureReason))
                    {
                        AppContainer.ShowMessageBox(last.FailureReason);
                        return;
                    }
                    AppContainer.ShowMessageBox("Start object failed.");
                }
            }
        }

        /// <summary>
        /// Removes the selected rows and their subscriptions without sending any command to the
        /// appliance. Like OnRestart, it needs a selection and an online command handler.
        /// </summary>
        private void OnClear(object sender, RoutedEventArgs e)
        {
            if (restartList.SelectedItem == null)
            {
                AppContainer.ShowMessageBox("No object selected, select object to clear from restart list.");
                return;
            }

            if (AppContainer.onlineCommandHandler == null)
            {
                return;
            }

            // The selection is copied first because each removal deletes rows from the list while
            // the loop below runs.
            List<RestartObjectInfo> removeObjs = new List<RestartObjectInfo>();
            for (int i = 0; i < restartList.SelectedItems.Count; i++)
            {
                ListBoxItem item = restartList.SelectedItems[i] as ListBoxItem;
                if (item != null)
                {
                    removeObjs.Add(GetRestartObjectInfoFromListItem(item));
                }
            }

            foreach (RestartObjectInfo removeInfo in removeObjs)
            {
                if (removeInfo != null)
                {
                    switch (removeInfo.type)
                    {
                        case StopEntryType.Endpoint:
                            SELLELIN.valreNo.EditModel.Adapters.Endpoint endpoint =
                                AppContainer.Config.ResolveEndpoint(removeInfo.path);
                            RemoveEndpoint(endpoint);
                            break;
                        case StopEntryType.Trigger:
                            // A trigger that no longer resolves cannot go through RemoveTrigger,
                            // so its row is found by comparing each row's info with the one taken
                            // from the selection and is removed directly. The pane is then closed
                            // here if the list is empty.
                            Trigger trigger = AppContainer.Config.ResolveTrigger(removeInfo.path);
                            if (trigger != null)
                            {
                                RemoveTrigger(trigger);
                                break;
                            }
                            for (int i = 0; i < restartList.Items.Count; i++)
                            {
                                if (GetRestartObjectInfoFromListItem(restartList.Items[i] as ListBoxItem) == removeInfo)
                                {
                                    restartList.Items.RemoveAt(i);
                                    break;
                                }
                            }
                            if (restartList.Items.Count == 0)
                            {
                                PaneManager.ClosePane(Host);
                            }
                            break;
                        case StopEntryType.Project:
                            // Looks the project up by the row's path and lets RemoveProject remove
                            // the row, handler and polling.
                            Project project = AppContainer.Config.Projects[removeInfo.path];
                            RemoveProject(project);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Same as OnRestart but for every row, so no selection is required. Triggers that no
        /// longer resolve or that fail validation are still left out.
        /// </summary>
        private void OnRestartAll(object sender, RoutedEventArgs e)
        {
            if (AppContainer.onlineCommandHandler == null)
            {
                return;
            }

            List<RestartObjectInfo> restartObjs = new List<RestartObjectInfo>();
            for (int i = 0; i < restartList.Items.Count; i++)
            {
                ListBoxItem item = restartList.Items[i] as ListBoxItem;
                if (item != null)
                {
                    restartObjs.Add(GetRestartObjectInfoFromListItem(item));
                }
            }

            CompositeCommand comp = new CompositeCommand();
            foreach (RestartObjectInfo restartInfo in restartObjs)
            {
                switch (restartInfo.type)
                {
                    case StopEntryType.Endpoint:
                        StartEndpointCommand startEndpointCmd = new StartEndpointCommand(restartInfo.path);
                        comp.AddCommand(startEndpointCmd);
                        break;
                    case StopEntryType.Trigger:
                        Trigger trigger = AppContainer.Config.ResolveTrigger(restartInfo.path);
                        if (trigger != null && IsTriggerValid(trigger))
                        {
                            SetTriggerModeCommand setTriggerCmd = new SetTriggerModeCommand(TriggerState.Running, restartInfo.path);
                            comp.AddCommand(setTriggerCmd);
                        }
                        break;
                    case StopEntryType.Project:
                        SetProjectModeCommand setProjCmd = new SetProjectModeCommand(SELLELIN.valreNo.EditModel.ProjectState.Started, restartInfo.path);
                        comp.AddCommand(setProjCmd);
                        break;
                }
            }

            if (comp.Count > 0)
            {
                AppContainer.configWindow.StartBlocking("Restarting objects...");
                AppContainer.commClient.SendCommandAsync(comp, null, RestartCompleteCallback, this.Dispatcher);
            }
        }

        /// <summary>
        /// Gives keyboard focus to the Restart All button when the pane loads.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RestartAll.Focus();
        }
    }
}

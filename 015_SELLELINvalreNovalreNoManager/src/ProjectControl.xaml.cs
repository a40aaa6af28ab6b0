/*
 * Drives a tree-view item for one project: it loads the project's endpoints, keeps three warning
 * flags (lost messages, failover, store-and-forward queue filling) and offers start and stop menu
 * items. InitData runs on load and on every DataContext change. It checks permissions, requests
 * the project status with UpdateIcons as the callback, and subscribes to the appliance's endpoint
 * events. UninitData runs on unload or before reinitialising; it unsubscribes and drops the
 * endpoint list. UpdateIcons raises flags from a full status snapshot, while app_EndpointEvent
 * sets or clears them as single events arrive.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// One-way converter that yields true only when the bound project state is Stopped, and false
    /// for every other state; converting back throws, so any binding using it must not write back.
    /// </summary>
    [LogTrace]
    [ValueConversion(typeof(ProjectState), typeof(bool))]
    public class ProjectModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (ProjectState)value == ProjectState.Stopped;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Control for a project in the embedded Subnets TreeView control.<br />
    /// Contains:<ul>
    ///  <li>A list of all endpoints in the project</li>
    ///  <li>Flags for lost messages, failover and a filling Store and Forward Queue</li>
    ///  <li>Context menu for starting and stopping the project</li>
    /// </ul>
    /// </summary>
    [LogTrace]
    public partial class ProjectStatusControl
    {
        /// <summary>
        /// Default is false. WPF calls OnIsCollapsedChanged only when the value actually changes,
        /// so setting false on a fresh control raises no Expanded event, and assigning the current
        /// value again raises nothing.
        /// </summary>
        public static readonly DependencyProperty IsCollapsedProperty =
            DependencyProperty.Register("IsCollapsed", typeof(bool), typeof(ProjectStatusControl), new FrameworkPropertyMetadata(false, OnIsCollapsedChanged));

        /// <summary>
        /// Raised when the project's endpoint list is collapsed
        /// </summary>
        public static readonly RoutedEvent CollapsedEvent = EventManager.RegisterRoutedEvent("Collapsed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProjectStatusControl));

        /// <summary>
        /// Raised when the project's endpoint list is expanded
        /// </summary>
        public static readonly RoutedEvent ExpandedEvent = EventManager.RegisterRoutedEvent("Expanded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProjectStatusControl));

        /// <summary>
        /// View of the project's adapters built in InitData; null until InitData succeeds with open
        /// permission, and null again after UninitData.
        /// </summary>
        private HierarchicalCompObsCol<Endpoint> m_endpoints;

        /// <summary>
        /// Backing fields for the three flag properties below; they are written only through those
        /// properties, so each stays in step with its flag element's Visibility.
        /// </summary>
        private bool m_showLostMsgs;

        private bool m_showFailover;

        private bool m_showSFQFull;

        public bool IsCollapsed { get => (bool)GetValue(IsCollapsedProperty); set => SetValue(IsCollapsedProperty, value); }

        /// <summary>
        /// Hides or shows the endpoint list, turns the collapse arrow to 180 degrees or back to 0,
        /// then raises the matching bubbling routed event. The cast assumes the arrow's
        /// RenderTransform is a RotateTransform.
        /// </summary>
        private static void OnIsCollapsedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var projCtrl = obj as ProjectStatusControl;
            if ((bool)args.NewValue)
            {
                projCtrl.EndpointList.Visibility = Visibility.Collapsed;
                (projCtrl.CollapseProject.RenderTransform as RotateTransform).Angle = 180;
                projCtrl.RaiseEvent(new RoutedEventArgs(CollapsedEvent, projCtrl));
            }
            else
            {
                projCtrl.EndpointList.Visibility = Visibility.Visible;
                (projCtrl.CollapseProject.RenderTransform as RotateTransform).Angle = 0;
                projCtrl.RaiseEvent(new RoutedEventArgs(ExpandedEvent, projCtrl));
            }
        }

        /// <summary>
        /// CLR wrapper so handlers can be attached with ordinary event syntax while still going
        /// through the routed-event system.
        /// </summary>
        public event RoutedEventHandler Collapsed
        {
            add { AddHandler(CollapsedEvent, value); }
            remove { RemoveHandler(CollapsedEvent, value); }
        }

        public event RoutedEventHandler Expanded
        {
            add { AddHandler(ExpandedEvent, value); }
            remove { RemoveHandler(ExpandedEvent, value); }
        }

        /// <summary>
        /// Data hookup waits for Loaded and is undone on Unloaded, so a control taken out of the
        /// tree stops listening to appliance endpoint events.
        /// </summary>
        public ProjectStatusControl()
        {
            InitializeComponent();
            Loaded += ProjectStatusControl_Loaded;
            Unloaded += ProjectStatusControl_Unloaded;
        }

        public Project Project
        {
            get { return DataContext as Project; }
        }

        /// <summary>
        /// Start and Stop are enabled only when the user holds the run permission built from this
        /// project's name. This check runs once per load and not on DataContext change, and it
        /// assumes DataContext is already a Project.
        /// </summary>
        private void ProjectStatusControl_Loaded(object sender, RoutedEventArgs e)
        {
            Project project = DataContext as Project;
            bool hasPermission = App.CurAppliance.UserPermissions.CheckPermission(Permission.BuildNameFromProject(project.Name, Permission.RUN.Name));
            StartItem.IsEnabled = hasPermission;
            StopItem.IsEnabled = hasPermission;
            InitData();
        }

        private void ProjectStatusControl_Unloaded(object sender, RoutedEventArgs e)
        {
            UninitData();
        }

        /// <summary>
        /// Rebinding to another project rebuilds the endpoint list and subscriptions; InitData
        /// tears down any earlier state first.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InitData();
        }

        /// <summary>
        /// Without open permission the project stays collapsed with its arrow hidden. No status
        /// request, subscription or endpoint list is made, so m_endpoints stays null.
        /// </summary>
        private void InitData()
        {
            // Tearing down first keeps EndpointEvent from holding this handler twice when both
            // Loaded and DataContextChanged run InitData.
            if (m_endpoints != null)
            {
                UninitData();
            }
            var project = DataContext as Project;
            if (project != null)
            {
                bool hasPermission = App.CurAppliance.UserPermissions.CheckPermission(Permission.BuildName(project, Permission.OPEN));
                IsCollapsed = !hasPermission;

                if (!hasPermission)
                {
                    CollapseProject.Visibility = Visibility.Collapsed;
                }
                else
                {
                    CollapseProject.Visibility = Visibility.Visible;
                    // Asks the appliance for project status, passing the Dispatcher and
                    // UpdateIcons as the callback, which receives a success flag.
                    App.CurAppliance.OnlineHandler.GetProjectStatus(Project.Name, Dispatcher, UpdateIcons);
                    App.CurAppliance.EndpointEvent += app_EndpointEvent;

                    m_endpoints = new HierarchicalCompObsCol<Endpoint>("Endpoints") { BaseList = project.Adapters };
                    EndpointList.ItemsSource = m_endpoints;
                }
            }
        }

        /// <summary>
        /// Unhooks the handler only while an appliance exists, then clears the list and ItemsSource
        /// so the next InitData starts fresh.
        /// </summary>
        private void UninitData()
        {
            if (App.CurAppliance != null)
            {
                App.CurAppliance.EndpointEvent -= app_EndpointEvent;
            }
            m_endpoints = null;
            EndpointList.ItemsSource = null;
        }

        /// <summary>
        /// Reads the status snapshot in each endpoint's ExtendedData, which must be an
        /// EndpointSFQStatus. It only ever sets flags to true and leaves clearing to
        /// app_EndpointEvent.
        /// </summary>
        private void UpdateIcons(bool success)
        {
            if (!success) return;   // Failed to get info from appliance
            if (m_endpoints == null) return;   // Control unloaded or project no longer shown

            // Check for failover
            if (m_endpoints.Any(e => (e.ExtendedData as EndpointSFQStatus).SFQStatus.CurrentEndpointIndex != 0))
            {
                ShowFailover = true;
            }

            // Store & Forward status
            foreach (var endpoint in m_endpoints)
            {
                var status = endpoint.ExtendedData as EndpointSFQStatus;
                // Breaking at the first queue at 99.5 or more lets 100 win over an 80 set earlier.
                // Endpoints at 85 then 99.7 give threshold 80, then 100 and a break; at 99.7 then
                // 85 the loop ends at once with 100.
                if (status.SFQStatus.PercentFull >= 99.5)
                {
                    ShowSFQFull = true;
                    SFQFullFlag.SFQThreshold = 100;
                    break;
                }
                else if (status.SFQStatus.PercentFull >= 80)
                {
                    ShowSFQFull = true;
                    SFQFullFlag.SFQThreshold = 80;
                }
            }

            // Lost messages
            if (m_endpoints.Any(e =>
            {
                var status = e.ExtendedData as EndpointSFQStatus;
                return status.EndpointStatus.NumErrors > 0 || status.SFQStatus.NumDropped > 0 || status.SFQStatus.NumExpired != 0;
            }))
            {
                ShowLostMessages = true;
            }
        }

        /// <summary>
        /// Handles pushed per-endpoint events. The path is resolved against the current config, and
        /// unknown paths or endpoints of other projects are ignored.
        /// </summary>
        private void app_EndpointEvent(object sender, BFEndpointStatusEvent statusEvent)
        {
            var endpoint = (App.CurAppliance.Config as Config).ResolveEndpoint(statusEvent.Path);
            if (endpoint != null && endpoint.Adapter.Project == Project)
            {
                switch (statusEvent.EventType)
                {
                    case EndpointEventType.SFQThreshold:
                        SetSFThreshold(statusEvent.Path, statusEvent.Value);
                        break;
                    case EndpointEventType.Failover:
                        // A positive value turns failover on. Otherwise the flag is cleared only
                        // when every other endpoint still reports index 0; the event's own
                        // endpoint is excluded, so the pushed value decides for it.
                        if (statusEvent.Value > 0)
                        {
                            ShowFailover = true;
                        }
                        else if (m_endpoints.All(e => (e.ExtendedData as EndpointSFQStatus).SFQStatus.CurrentEndpointIndex == 0 || e.Path == statusEvent.Path))
                        {
                            ShowFailover = false;
                        }
                        break;
                    case EndpointEventType.MessageDropped:
                        ShowLostMessages = true;
                        break;
                    // Status events can only clear the lost-messages flag, and only when no other
                    // endpoint shows errors, drops or expiries. Raising the flag is left to
                    // MessageDropped events and UpdateIcons.
                    case EndpointEventType.Status:
                        // Check statuses to see if there are any problems anywhere
                        if (!m_endpoints.Any(e =>
                        {
                            if (e.Path == statusEvent.Path) return false;   // Don't include the endpoint that a value was just pushed from, it may have decreased or decreased to zero
                            var status = e.ExtendedData as EndpointSFQStatus;
                            return status.EndpointStatus.NumErrors > 0 || status.SFQStatus.NumDropped > 0 || status.SFQStatus.NumExpired != 0;
                        }))
                        {
                            ShowLostMessages = false;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Each flag property stores its field and at once shows or collapses the matching flag
        /// element.
        /// </summary>
        public bool ShowLostMessages
        {
            get { return m_showLostMsgs; }
            set {
                m_showLostMsgs = value;
                MsgLostFlag.Visibility = m_showLostMsgs ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool ShowFailover
        {
            get { return m_showFailover; }
            set {
                m_showFailover = value;
                FailoverFlag.Visibility = m_showFailover ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool ShowSFQFull
        {
            get { return m_showSFQFull; }
            set {
                m_showSFQFull = value;
                SFQFullFlag.Visibility = m_showSFQFull ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Applies a pushed queue percentage for one endpoint. At 100 or more the flag shows at
        /// 100. From 80 it shows, and drops to 80 only if no other endpoint holds 99.5 or more; for
        /// example, pushing 85 for A while B holds 99.7 keeps 100. Below 80 the flag hides only
        /// when every other endpoint's stored PercentFull is under 80; the pushing endpoint is
        /// skipped because its pushed value replaces its stored one.
        /// </summary>
        private void SetSFThreshold(string path, int percentage)
        {
            if (percentage >= 100)
            {
                ShowSFQFull = true;
                SFQFullFlag.SFQThreshold = 100;
            }
            else if (percentage >= 80)
            {
                ShowSFQFull = true;
                if (!m_endpoints.Any(e => e.Path != path && (e.ExtendedData as EndpointSFQStatus).SFQStatus.PercentFull >= 99.5))
                {
                    SFQFullFlag.SFQThreshold = 80;
                }
            }
            else if (m_endpoints.All(e => (e.ExtendedData as EndpointSFQStatus).SFQStatus.PercentFull < 80 || e.Path == path))
            {
                ShowSFQFull = false;
            }
        }

        #region Project expand/contract logic
        /// <summary>
        /// Capturing the mouse on press makes the release reach CollapseProject even if the pointer
        /// has moved off it. Marking the event handled stops it bubbling to ancestor elements.
        /// </summary>
        private void CollapseProject_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CollapseProject.CaptureMouse();
            e.Handled = true;
        }

        /// <summary>
        /// Toggling IsCollapsed goes through OnIsCollapsedChanged, which updates the list, the
        /// arrow and the routed events.
        /// </summary>
        private void CollapseProject_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CollapseProject.ReleaseMouseCapture();
            IsCollapsed = !IsCollapsed;
            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// StartProjects takes a sequence, so the single project is wrapped in a one-item sequence.
        /// </summary>
        private void StartItem_Click(object sender, RoutedEventArgs e)
        {
            ProjectDetails.StartProjects(Enumerable.Repeat(DataContext as Project, 1), Dispatcher);
        }

        /// <summary>
        /// Stop a project's handling of messages after the user confirms.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StopItem_Click(object sender, RoutedEventArgs e)
        {
            var project = DataContext as Project;
            // No is the default button, so only an explicit Yes sends the stop request, which
            // carries the appliance's current mode.
            if (App.ShowMessageBox("Stopping this project will cause related triggers to stop running. Are you sure you want to continue?", "Confirm Stop", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                App.CurAppliance.OnlineHandler.SetProjectState(App.CurAppliance.Mode, project, ProjectState.Stopped, false, Dispatcher);
            }
        }
    }
}

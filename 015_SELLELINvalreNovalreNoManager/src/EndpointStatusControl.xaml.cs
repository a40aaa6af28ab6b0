/*
 * Shows the status of one endpoint, taken from DataContext as an Endpoint, in either a collapsed
 * or an expanded layout. Changing IsCollapsed swaps which set of flag icons is shown, raises the
 * Collapsed or Expanded routed event, and stops or starts status polling through the appliance's
 * online handler. Icons are refreshed from the endpoint's ExtendedData status when the control
 * loads and when matching status notifications arrive; single flags are also updated from
 * appliance endpoint events. Context menu items send start, stop, flush, reset-failover and
 * clear-statistics commands asynchronously, passing this control's Dispatcher. Three value
 * converters for error colour, rounded percent and time since the last message follow the control.
 */
using System;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Data;
using SELLELIN.valreNo.valreNoManager.ManagerCommands;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.valreNoManager
{
    public partial class EndpointStatusControl : UserControl
    {
        /// <summary>
        /// Defaults to true, so a new control starts collapsed. OnIsCollapsedChanged runs only when
        /// the value really changes, so setting true on a control that is already collapsed does
        /// not call StopUpdate.
        /// </summary>
        public static readonly DependencyProperty IsCollapsedProperty =
            DependencyProperty.Register(
                "IsCollapsed",
                typeof(Boolean),
                typeof(EndpointStatusControl),
                new FrameworkPropertyMetadata(true, OnIsCollapsedChanged));

        /// <summary>
        /// Collapsed and Expanded bubble, so ancestor elements can react to any status control
        /// inside them.
        /// </summary>
        public static readonly RoutedEvent CollapsedEvent =
            EventManager.RegisterRoutedEvent(
                "Collapsed",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(EndpointStatusControl));

        public static readonly RoutedEvent ExpandedEvent =
            EventManager.RegisterRoutedEvent(
                "Expanded",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(EndpointStatusControl));

        public Boolean IsCollapsed
        {
            get { return (Boolean)GetValue(IsCollapsedProperty); }
            set { SetValue(IsCollapsedProperty, value); }
        }

        /// <summary>
        /// On collapse, the big flags' current visibility is copied into the small flags before the
        /// big ones are hidden, so any lit warning stays lit. Expanding does the reverse.
        /// </summary>
        private static void OnIsCollapsedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            EndpointStatusControl stat = obj as EndpointStatusControl;

            if ((Boolean)args.NewValue)
            {
                //Switch to collapsed setting

                //When collapsing, let the app know it needs to stop update regular endpoint and sfq status
                //for each endpoint
                stat.SmallMsgLostFlag.Visibility = stat.BigMsgLostFlag.Visibility;
                stat.SmallFailoverFlag.Visibility = stat.BigFailoverFlag.Visibility;
                stat.SmallSFFullFlag.Visibility = stat.BigSFFullFlag.Visibility;

                // Setting a local value here replaces any binding on these elements, including the
                // ones built on expand. Expanding therefore has to recreate those bindings every
                // time.
                stat.BigMsgLostFlag.Visibility = Visibility.Collapsed;
                stat.BigFailoverFlag.Visibility = Visibility.Collapsed;
                stat.BigSFFullFlag.Visibility = Visibility.Collapsed;
                stat.MsgBox.Visibility = Visibility.Collapsed;
                stat.SFBox.Visibility = Visibility.Collapsed;
                stat.FailoverLabel.Visibility = Visibility.Collapsed;
                stat.FailoverIndex.Visibility = Visibility.Collapsed;
                // Moves the arrow to row 0 and turns it upside down. The cast requires the arrow's
                // RenderTransform to be a RotateTransform; any other transform gives null and
                // throws.
                Grid.SetRow(stat.CollapseEndpoint, 0);
                stat.CollapseEndpoint.VerticalAlignment = VerticalAlignment.Bottom;
                stat.CollapseEndpoint.Margin = new Thickness(1); 
                (stat.CollapseEndpoint.RenderTransform as RotateTransform).Angle = 180.0;
                stat.RaiseEvent(new RoutedEventArgs(EndpointStatusControl.CollapsedEvent, stat));

                // Collapsed endpoints are not polled; polling starts again only on expand or in
                // Loaded.
                App.CurAppliance.OnlineHandler.StopUpdate(stat.DataContext as Endpoint);

            }
            else
            {
                // The small flags are the only record of which warnings were shown while
                // collapsed, so they are copied back before being hidden.
                stat.BigMsgLostFlag.Visibility = stat.SmallMsgLostFlag.Visibility;
                stat.BigFailoverFlag.Visibility = stat.SmallFailoverFlag.Visibility;
                stat.BigSFFullFlag.Visibility = stat.SmallSFFullFlag.Visibility;

                stat.SmallMsgLostFlag.Visibility = Visibility.Collapsed;
                stat.SmallFailoverFlag.Visibility = Visibility.Collapsed;
                stat.SmallSFFullFlag.Visibility = Visibility.Collapsed;

                stat.MsgBox.Visibility = Visibility.Visible;

                // SFBox visibility follows SFQSettings through HideNullConv rather than being set
                // to Visible, so the box appears according to whether the endpoint has
                // store-and-forward settings.
                Binding SFQBinding = new Binding("SFQSettings");
                SFQBinding.Mode = BindingMode.OneWay;
                SFQBinding.Converter = stat.FindResource("HideNullConv") as IValueConverter;
                stat.SFBox.SetBinding(UserControl.VisibilityProperty, SFQBinding);

                // One binding object is shared by the failover label and index, so both show or
                // hide together.
                Binding FailoverBinding = new Binding("FailoverSettings");
                FailoverBinding.Mode = BindingMode.OneWay;
                FailoverBinding.Converter = stat.FindResource("HideNullConv") as IValueConverter;
                stat.FailoverLabel.SetBinding(UserControl.VisibilityProperty, FailoverBinding);
                stat.FailoverIndex.SetBinding(UserControl.VisibilityProperty, FailoverBinding);

                // Puts the arrow back in row 4 with no rotation, the reverse of the collapsed
                // placement.
                Grid.SetRow(stat.CollapseEndpoint, 4);
                stat.CollapseEndpoint.VerticalAlignment = VerticalAlignment.Center;
                stat.CollapseEndpoint.Margin = new Thickness(3);
                (stat.CollapseEndpoint.RenderTransform as RotateTransform).Angle = 0.0;
                stat.RaiseEvent(new RoutedEventArgs(EndpointStatusControl.ExpandedEvent, stat));

                //Start expanded status updates
                App.CurAppliance.OnlineHandler.StartEndpointUpdate(stat.DataContext as Endpoint, App.POLL_PERIOD, stat.Dispatcher);

                // Subscribes on every expand, removing any earlier subscription first so only one
                // handler is attached. It is removed on Unload.
                App.CurAppliance.OnlineHandler.EndpointStatusUpdated -= stat.OnEndpointStatusUpdated;
                App.CurAppliance.OnlineHandler.EndpointStatusUpdated += stat.OnEndpointStatusUpdated;

            }

        }

        /// <summary>
        /// This event handler is attached to the online handler's endpoint status updated event,
        /// so that the icons are refreshed when the status of this endpoint is updated
        /// </summary>
        private void OnEndpointStatusUpdated(Object sender, EndpointStatusUpdatedArgs args)
        {
            // The notification is raised for every polled endpoint, so only a matching Path
            // triggers a refresh. Nothing happens when DataContext is not an Endpoint.
            if (Endpoint != null && args.Path == Endpoint.Path)
            {
                UpdateIcons();
            }
        }

        /// <summary>
        /// CLR wrapper so code and XAML can attach handlers to the routed Collapsed event with
        /// normal event syntax.
        /// </summary>
        public event System.Windows.RoutedEventHandler Collapsed
        {
            add { AddHandler(EndpointStatusControl.CollapsedEvent, value); }
            remove { RemoveHandler(EndpointStatusControl.CollapsedEvent, value); }
        }

        public event System.Windows.RoutedEventHandler Expanded
        {
            add { AddHandler(EndpointStatusControl.ExpandedEvent, value); }
            remove { RemoveHandler(EndpointStatusControl.ExpandedEvent, value); }
        }

        /// <summary>
        /// Null whenever DataContext is missing or is not an Endpoint; callers check for that.
        /// </summary>
        public Endpoint Endpoint
        {
            get { return DataContext as Endpoint; }
        }

        public EndpointStatusControl()
        {
            InitializeComponent();
            // Loaded and Unloaded can fire more than once as the control leaves and re-enters the
            // visual tree, so both handlers pair their subscriptions.
            Loaded += new RoutedEventHandler(EndpointStatusControl_Loaded);
            Unloaded += new RoutedEventHandler(EndpointStatusControl_Unloaded);
        }

        /// <summary>
        /// Set only when Unloaded stopped polling for an expanded control. Loaded reads it to
        /// restart polling and then clears it.
        /// </summary>
        private Boolean pollingStoppedOnUnload;

        private void EndpointStatusControl_Loaded(Object sender, RoutedEventArgs e)
        {
            Endpoint ep = DataContext as Endpoint;

            // The -= before += keeps exactly one EndpointStatusUpdated subscription even if a
            // handler is still attached.
            if (pollingStoppedOnUnload && ep != null && App.CurAppliance.OnlineHandler != null)
            {
                pollingStoppedOnUnload = false;
                App.CurAppliance.OnlineHandler.StartEndpointUpdate(ep, App.POLL_PERIOD, Dispatcher);
                App.CurAppliance.OnlineHandler.EndpointStatusUpdated -= OnEndpointStatusUpdated;
                App.CurAppliance.OnlineHandler.EndpointStatusUpdated += OnEndpointStatusUpdated;
            }

            // The permission name is built from the project name, so an endpoint without an
            // adapter or project gets no event subscription, no icon refresh and no permission
            // checks.
            if (ep != null && ep.Adapter != null && ep.Adapter.Project != null)
            {
                App.CurAppliance.EndpointEvent += app_EndpointEvent;
                UpdateIcons();

                // The project's RUN permission decides Start, Stop, Flush and Reset together.
                Boolean result = App.CurAppliance.UserPermissions.CheckPermission(Permission.BuildNameFromProject(ep.Adapter.Project.Name, Permission.RUN.Name));

                StartItem.IsEnabled = result;
                StopItem.IsEnabled = result;

                // With permission, Reset is enabled by a binding on FailoverSettings through
                // NullConv. Without permission, Flush and Reset have any binding cleared first so
                // nothing can re-enable them.
                if (result)
                {
                    IValueConverter NullConv = this.FindResource("NullConv") as IValueConverter;
                    Binding FailoverBinding = new Binding("FailoverSettings");
                    FailoverBinding.Converter = NullConv;
                    FailoverBinding.Mode = BindingMode.OneWay;
                    ResetItem.SetBinding(MenuItem.IsEnabledProperty, FailoverBinding);
                }
                else
                {
                    BindingOperations.ClearBinding(FlushItem, MenuItem.IsEnabledProperty);
                    FlushItem.IsEnabled = false;

                    BindingOperations.ClearBinding(ResetItem, MenuItem.IsEnabledProperty);
                    ResetItem.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Undoes what Loaded and expanding set up. Polling is stopped only when the control is
        /// expanded, because collapsing has already stopped it.
        /// </summary>
        private void EndpointStatusControl_Unloaded(Object sender, RoutedEventArgs e)
        {
            App.CurAppliance.EndpointEvent -= app_EndpointEvent;

            if (App.CurAppliance.OnlineHandler != null)
            {
                App.CurAppliance.OnlineHandler.EndpointStatusUpdated -= OnEndpointStatusUpdated;

                if (!IsCollapsed && DataContext is Endpoint)
                {
                    App.CurAppliance.OnlineHandler.StopUpdate(DataContext as Endpoint);
                    pollingStoppedOnUnload = true;
                }
            }

            // Loaded recreates the Reset binding if the user still has permission.
            BindingOperations.ClearBinding(FlushItem, MenuItem.IsEnabledProperty);
            BindingOperations.ClearBinding(ResetItem, MenuItem.IsEnabledProperty);
        }

        /// <summary>
        /// Has the command-callback shape of (response, context). Only a GetEndpointStatusResponse
        /// is used: its endpoint and queue status are copied into the endpoint's ExtendedData, then
        /// the icons are redrawn. Any other response is ignored.
        /// </summary>
        private void UpdateIcons(CommandResponse resp, object contextObj)
        {
            GetEndpointStatusResponse response = resp as GetEndpointStatusResponse;

            if (response != null)
            {
                ConfigObject endpoint = DataContext as Endpoint;

                (endpoint.ExtendedData as EndpointSFQStatus).EndpointStatus = response.EndpointStatus;
                (endpoint.ExtendedData as EndpointSFQStatus).SFQStatus = response.SFQStatus;

                UpdateIcons();
            }
        }

        /// <summary>
        /// Reads the cached EndpointSFQStatus from ExtendedData and does nothing if there is none.
        /// The failover and message-lost icons are only ever turned on here, never off. The
        /// store-and-forward icon can also be hidden through SetSFThreshold.
        /// </summary>
        private void UpdateIcons()
        {
            if (Endpoint != null)
            {
                EndpointSFQStatus curStatus = (Endpoint as ConfigObject).ExtendedData as EndpointSFQStatus;

                if (curStatus != null)
                {
                    // An index above 0 means the endpoint is using a failover entry rather than
                    // its primary.
                    if (curStatus.SFQStatus.CurrentEndpointIndex > 0)
                    {
                        FailoverIcon.Visibility = Visibility.Visible;
                    }

                    // Math.Round rounds halves to even. For example, 79.6 becomes 80 (band 80),
                    // while 0.5 becomes 0, which hides the icon.
                    SetSFThreshold(Convert.ToInt32(Math.Round(curStatus.SFQStatus.PercentFull)));

                    // Any error, dropped message or expired message marks messages as lost.
                    if ((curStatus.EndpointStatus.NumErrors > 0) || (curStatus.SFQStatus.NumDropped > 0) || (curStatus.SFQStatus.NumExpired > 0))
                    {
                        MsgLostIcon.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Pushed by the appliance for any endpoint; it is matched on Path. Each event type updates
        /// one icon, and the icon resolves to the small or big flag for the current layout.
        /// </summary>
        private void app_EndpointEvent(Object sender, BFEndpointStatusEvent statusEvent)
        {
            Endpoint endpoint = DataContext as Endpoint;

            if (statusEvent.Path == endpoint.Path)
            {
                switch (statusEvent.EventType)
                {
                    case EndpointEventType.EventTypeSFQCurrentIndex: //Failover changed
                        // Value carries the current failover index; 0 means back on the primary,
                        // so the icon is hidden.
                        if (statusEvent.Value > 0)
                        {
                            FailoverIcon.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            FailoverIcon.Visibility = Visibility.Collapsed;
                        }

                        break;
                    case EndpointEventType.EventTypeSFPercentFull: //SF Percent full changed
                        SetSFThreshold(statusEvent.Value);
                        break;
                    // Dropped and expired events only ever show the message-lost icon; nothing in
                    // this handler hides it again.
                    case EndpointEventType.EventTypeNumDropped: //New message dropped
                        MsgLostIcon.Visibility = Visibility.Visible;
                        break;
                    case EndpointEventType.EventTypeNumExpired: //Sent Q expired
                        MsgLostIcon.Visibility = Visibility.Visible;
                        break;

                }

            }
        }

        /// <summary>
        /// Maps a percentage to the highest band at or below it (1, 50, 80 or 100) and sets both
        /// flags, so the level survives a layout switch. For example, 65 gives 50 and 130 gives
        /// 100. Zero or negative values hide the icon and leave the thresholds as they were.
        /// </summary>
        private void SetSFThreshold(int percentage)
        {
            if (percentage >= 100)
            {
                SFQIcon.Visibility = Visibility.Visible;
                SmallSFFullFlag.SFQThreshold = 100;
                BigSFFullFlag.SFQThreshold = 100;
            }
            else if (percentage >= 80)
            {
                SFQIcon.Visibility = Visibility.Visible;
                SmallSFFullFlag.SFQThreshold = 80;
                BigSFFullFlag.SFQThreshold = 80;
            }
            else if (percentage >= 50)
            {
                SFQIcon.Visibility = Visibility.Visible;
                SmallSFFullFlag.SFQThreshold = 50;
                BigSFFullFlag.SFQThreshold = 50;
            }
            else if (percentage >= 1)
            {
                SFQIcon.Visibility = Visibility.Visible;
                SmallSFFullFlag.SFQThreshold = 1;
                BigSFFullFlag.SFQThreshold = 1;
            }
            else //0
            {
                SFQIcon.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// These three properties return the flag for the current layout, so updates land on the
        /// visible set. The collapse and expand swap then carries their state across.
        /// </summary>
        public Control FailoverIcon
        {
            get { return IsCollapsed ? SmallFailoverFlag : BigFailoverFlag; }
        }

        public SFQFlag SFQIcon
        {
            get { return IsCollapsed ? SmallSFFullFlag : BigSFFullFlag; }
        }

        public Control MsgLostIcon
        {
            get { return IsCollapsed ? SmallMsgLostFlag : BigMsgLostFlag; }
        }

        #region Event Handlers
        /// <summary>
        /// Capturing the mouse makes MouseUp arrive at the arrow even if the button is released
        /// elsewhere. The toggle happens on release, not on press.
        /// </summary>
        private void CollapseEndpoint_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CollapseEndpoint.CaptureMouse();
            e.Handled = true;
        }

        private void CollapseEndpoint_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CollapseEndpoint.ReleaseMouseCapture();
            // Goes through the dependency property, so OnIsCollapsedChanged performs the whole
            // layout switch.
            IsCollapsed = !IsCollapsed;
            e.Handled = true;
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IsCollapsed = !IsCollapsed;
            e.Handled = true;
        }

        /// <summary>
        /// Sends the requested state together with the appliance's current mode. Stop mirrors this
        /// with EndpointState.Stopped.
        /// </summary>
        private void StartItem_Click(Object sender, RoutedEventArgs e)
        {
            Endpoint endpoint = DataContext as Endpoint;

            App.CurAppliance.OnlineHandler.SetEndpointState(App.CurAppliance.Mode, endpoint, EndpointState.Running, this.Dispatcher);
        }

        private void StopItem_Click(Object sender, RoutedEventArgs e)
        {
            Endpoint endpoint = DataContext as Endpoint;

            App.CurAppliance.OnlineHandler.SetEndpointState(App.CurAppliance.Mode, endpoint, EndpointState.Stopped, this.Dispatcher);
        }

        private void FlushItem_Click(Object sender, RoutedEventArgs e)
        {
            // The confirmation defaults to No, because flushing discards queued messages.
            if (App.ShowMessageBox("Are you sure you want to flush the messages for the selected endpoints?", "Confirm Flush",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                ManagerClearSFQCommand curCommand = new ManagerClearSFQCommand((DataContext as Endpoint).Path);

                // The command is also passed as the context object, so the callback can run its
                // Execute with the current user name and configuration only after the appliance
                // reports success.
                App.CurAppliance.Comm.SendCommandAsync(curCommand, curCommand, ClearSFCallback, this.Dispatcher);
            }
        }

        private void ClearSFCallback(Object resp, Object context)
        {
            if ((resp as CommandResponse).Status != CommandResponse.CommandStatus.Success)
            {
                App.ShowMessageBox("Failed to flush messages.", "Failed to Flush", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
            else
            {
                (context as ManagerClearSFQCommand).Execute(App.CurAppliance.Username, App.CurAppliance.Config);
            }
        }

        private void ResetItem_Click(Object sender, RoutedEventArgs e)
        {
            // No context is passed, because ResetCallback only reports failure.
            ResetFailoverCommand curCommand = new ResetFailoverCommand((DataContext as Endpoint).Path);

            App.CurAppliance.Comm.SendCommandAsync(curCommand, null, ResetCallback, this.Dispatcher);
        }

        private void ResetCallback(Object resp, Object context)
        {
            if ((resp as CommandResponse).Status != CommandResponse.CommandStatus.Success)
            {
                App.ShowMessageBox("Failed to reset endpoint failover.", "Failed to Reset", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
        }

        private void ClearItem_Click(Object sender, RoutedEventArgs e)
        {
            // Unlike flush, this confirmation defaults to Yes.
            if (App.ShowMessageBox("Are you sure you want to clear the statistics of this endpoint?", "Confirm Clear Statistics",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                Endpoint endpoint = DataContext as Endpoint;

                // Takes a list of paths; here it holds only this endpoint's path.
                ManagerClearEndpointStatusCommand curCommand = new ManagerClearEndpointStatusCommand(new List<String>() { endpoint.Path });

                App.CurAppliance.Comm.SendCommandAsync(curCommand, curCommand, ClearStatsCallback, this.Dispatcher);
            }
        }

        private void ClearStatsCallback(Object resp, Object context)
        {
            if ((resp as CommandResponse).Status != CommandResponse.CommandStatus.Success)
            {
                App.ShowMessageBox("Failed to clear endpoint statistics.", "Failed to Clear", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
            else
            {
                (context as ManagerClearEndpointStatusCommand).Execute(App.CurAppliance.Username, App.CurAppliance.Config);
            }
        }

        /// <summary>
        /// The index is 1-based into the failover list, and 0 means no failover. For example, a
        /// value of 2 shows EndpointList[1]. An index past the end of the list leaves DestName
        /// unchanged.
        /// </summary>
        private void FailoverIndex_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (FailoverIndex.Value > 0)
            {
                FailoverDesc.Foreground = FindResource("ActiveFailoverBrush") as Brush;
                FailoverDesc.Text = "Failed To:";

                Int32 dispIndex = Convert.ToInt32(FailoverIndex.Value) - 1;

                if (dispIndex < Endpoint.FailoverSettings.EndpointList.Count)
                {
                    DestName.Text = Endpoint.FailoverSettings.EndpointList[dispIndex];
                }
            }
            else
            {
                FailoverDesc.Foreground = FindResource("NoFailoverBrush") as Brush;
                FailoverDesc.Text = "No Failover";
                DestName.Text = "";
            }
        }
        

        #endregion
    }

    /// <summary>
    /// Expects a boxed uint; any other value type throws InvalidCastException. Non-zero values give
    /// red and zero gives black. Converting back is not supported.
    /// </summary>
    public class ErrorColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((uint)value > 0)
            {
                return new SolidColorBrush(Colors.Red);
            }

            return new SolidColorBrush(Colors.Black);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Can't convert color brush back into numeric value.");
        }
    }

    /// <summary>
    /// A double is rounded with halves to even and shown in the UI culture, so 42.5 shows "42%".
    /// Anything else gives null, and ConvertBack strips "%" and parses the rest.
    /// </summary>
    public class RoundPercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double)
            {
                return Math.Round((double)value).ToString(System.Globalization.CultureInfo.CurrentUICulture) + "%";
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Double.Parse((value as string).Replace("%", ""), System.Globalization.CultureInfo.CurrentUICulture);
        }
    }

    /// <summary>
    /// Takes two values: the current UTC time and the last message's UTC time. DateTime.MinValue
    /// for the last message means none, giving "N/A". Gaps under a minute, including negative ones,
    /// give " &lt; 1min". Otherwise the result is days:hours:minutes, for example 1 day 2 h 5 min
    /// gives "1:02:05".
    /// </summary>
    public class TimeSinceMsgConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((values.Length == 2) && (values[0] is DateTime) && (values[1] is DateTime))
            {
                DateTime timeUTC = (DateTime)values[0];
                DateTime lastMsgUTC = (DateTime)values[1];

                if (lastMsgUTC == DateTime.MinValue)
                {
                    return "N/A";
                }

                TimeSpan timeDiff = timeUTC - lastMsgUTC;

                if (timeDiff.TotalMinutes < 1.0)
                {
                    return " < 1min";
                }

                return String.Format(System.Globalization.CultureInfo.CurrentUICulture, "{0}:{1:00}:{2:00}", timeDiff.Days, timeDiff.Hours, timeDiff.Minutes);
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Edits the failover settings of one endpoint: whether failover is on, an ordered list of failover
 * endpoint paths, and an optional reset time held as minutes. InitializeContents or the Settings
 * setter must run first, because the drag-and-drop handlers, the reset properties and the commands
 * all write into the FailoverSettings object it installs. Paths enter the list by dropping an
 * Endpoint from elsewhere or by dragging an existing row. Both routes end in DropName, which
 * checks type compatibility, removes any earlier copy and inserts the path at the row under the
 * pointer. An InsertionAdorner follows the pointer through enter, over and leave to show where the
 * drop will land.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SELLELIN.Controls;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class FailoverControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Insertion marker shown while a drag is over the list. OnEnterEndpoint creates it; leave,
        /// the drop handlers and DropName detach and clear it.
        /// </summary>
        private InsertionAdorner m_dropAdorner;
        /// <summary>
        /// Row the insertion marker is attached to; OnOverEndpoint measures the pointer position
        /// against this row.
        /// </summary>
        private ListBoxItem m_curItem;
        /// <summary>
        /// Position a dragged row had before OnMoveFailoverAdap removed it, or -1 when no row move
        /// is pending; DropName uses it to put the row back and then resets it.
        /// </summary>
        private int m_indexOfMoved = -1;

        /// <summary>
        /// Settings object being edited. It stays set even when failover is unchecked, so
        /// re-checking keeps earlier edits; the Settings getter returns null in that case.
        /// </summary>
        private FailoverSettings m_failoverSettings;
        private bool m_readonly;
        /// <summary>
        /// Text of the reset hour and minute boxes. It is kept as strings so that invalid input can
        /// stay in the boxes until IsInvalidFields reports it.
        /// </summary>
        private string m_resetHours = "0";
        private string m_resetMinutes = "30";
        /// <summary>
        /// Endpoint whose failover is being edited, set by InitializeContents; ValidateFailoverType
        /// compares the type of each drop against it.
        /// </summary>
        private Endpoint m_endpoint;
        /// <summary>
        /// True when the reset time is in use; false corresponds to a ResetTime below zero.
        /// </summary>
        private bool m_enableReset;

        public FailoverControl()
        {
            InitializeComponent();
            // Row numbers are drawn inside the item template, so they are refreshed whenever the
            // generator creates or recycles containers.
            failoverAdapters.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }
        #region public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region public Endpoint MyEndpoint { get; set; }

        /// <summary>
        /// Used only to refuse dropping an endpoint onto its own failover list, by comparing Path
        /// values.
        /// </summary>
        public Endpoint MyEndpoint { get; set; }

        #endregion

        #region Inherited events

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Two drop registrations are made. This one accepts Endpoint objects dragged in from
            // elsewhere; the second accepts the "failoverAdapter" format that OnDragFailoverAdap
            // produces when a row of this list is dragged.
            DragDropUtility.TypeSpecificDropData data = new DragDropUtility.TypeSpecificDropData(OnDropEndpoint, typeof(Endpoint));
            data.enter = OnEnterEndpoint;
            data.over = OnOverEndpoint;
            data.leave = OnLeaveEndpoint;

            DragDropUtility.TypeSpecificDropData data2 = new DragDropUtility.TypeSpecificDropData(OnDropEndpointName, "failoverAdapter");
            data2.enter = OnEnterEndpoint;
            data2.over = OnOverEndpoint;
            data2.leave = OnLeaveEndpoint;

            // Loaded can fire more than once for the same control, so subscriptions are added only
            // if the row-format drop is not already registered; Unloaded removes them again.
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(failoverAdapters, data2.dType))
            {
                AppContainer.dragDropManager.SubscribeDrag(failoverAdapters, OnDragFailoverAdap, OnMoveFailoverAdap);

                AppContainer.dragDropManager.SubscribeDrop(failoverAdapters, data2);
                AppContainer.dragDropManager.SubscribeDrop(failoverAdapters, data);
            }

            this.enableFailover.Focus();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            AppContainer.dragDropManager.UnsubscribeDrag(failoverAdapters);
            AppContainer.dragDropManager.UnsubscribeDrop(failoverAdapters);
        }

        private void ItemContainerGenerator_StatusChanged(object sender, System.EventArgs e)
        {
            // Writes a 1-based number into each row's indexLabel, so the item at index 2 shows
            // "3". Rows whose container has not been generated yet return null and are skipped.
            for (int i = 0; i < failoverAdapters.Items.Count; i++)
            {
                ListBoxItem curli = failoverAdapters.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;

                if (curli != null)
                {
                    ContentPresenter presenter = VisualUtility.FindVisualChild<ContentPresenter>(curli);
                    TextBlock tb = curli.ContentTemplate.FindName("indexLabel", presenter) as TextBlock;
                    tb.Text = Convert.ToString(i + 1);
                }
            }
        }

        #endregion
        #region public bool OnDragFailoverAdap(DragArgs args, out DataObject data, out DragDropEffects effects)

        public bool OnDragFailoverAdap(DragDropUtility.DragArgs args, out DataObject data, out DragDropEffects effects)
        {
            // HitItem is an element inside the row template, so the enclosing ListBoxItem is
            // looked up; a press outside any row starts no drag.
            ListBoxItem li = VisualUtility.FindVisualParent<ListBoxItem>(args.HitItem);
            if (li != null)
            {
                string path = failoverAdapters.ItemContainerGenerator.ItemFromContainer(li) as string;
                // The path string is carried under the custom "failoverAdapter" format, which the
                // second drop registration in UserControl_Loaded listens for.
                data = new DataObject("failoverAdapter", path);
                effects = DragDropEffects.Move;
                return true;
            }
            else
            {
                effects = DragDropEffects.None;
                data = null;
                return false;
            }
        }

        #endregion
        #region public void OnMoveFailoverAdap(SELLELIN.Tools.DragDropUtility.DragArgs args)

        public void OnMoveFailoverAdap(SELLELIN.Tools.DragDropUtility.DragArgs args)
        {
            ListBoxItem li = VisualUtility.FindVisualParent<ListBoxItem>(args.HitItem);
            if (li != null)
            {
                string path = failoverAdapters.ItemContainerGenerator.ItemFromContainer(li) as string;
                // The index is recorded before removal so that DropName can restore the row at its
                // old position when the drop cannot be placed against a row of this list.
                m_indexOfMoved = failoverAdapters.ItemContainerGenerator.IndexFromContainer(li);
                // The list no longer holds the row while the drag is in progress; DropName inserts
                // it again.
                m_failoverSettings.EndpointList.Remove(path);
            }
        }

        #endregion
        #region public DragDropEffects OnEnterEndpoint(SELLELIN.Tools.DragDropUtility.DropArgs e)

        public DragDropEffects OnEnterEndpoint(DragDropUtility.DropArgs e)
        {
            // Only rows of this list count as a target; a hit on anything else is treated as no
            // row.
            m_curItem = VisualUtility.FindVisualParent<ListBoxItem>(((DragDropUtility.DragArgs)e).HitItem);
            if (!VisualUtility.ContainsItem(failoverAdapters, m_curItem))
            {
                m_curItem = null;
            }

            // With no row under the pointer, the marker is attached to the last row, so a drop
            // into empty space reads as appending.
            if (m_curItem == null && failoverAdapters.Items.Count > 0)
            {
                m_curItem = failoverAdapters.ItemContainerGenerator.ContainerFromIndex(failoverAdapters.Items.Count - 1) as ListBoxItem;
            }

            if (m_curItem != null)
            {
                Point pt = ((DragDropUtility.DragArgs)e).GetMousePosition(m_curItem);
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(failoverAdapters);
                if (layer != null)
                {
                    // The marker goes above the row when the pointer is in its upper half. For a
                    // 20-pixel row, Y = 8 is in the first half and Y = 12 is not.
                    m_dropAdorner = new InsertionAdorner(true, pt.Y >= 0 && pt.Y < (m_curItem.ActualHeight / 2), m_curItem,
                        layer);
                }
            }

            return DragDropEffects.Copy | DragDropEffects.Move;
        }

        #endregion
        #region public DragDropEffects OnOverEndpoint(SELLELIN.Tools.DragDropUtility.DropArgs e)

        public DragDropEffects OnOverEndpoint(DragDropUtility.DropArgs e)
        {
            if (m_dropAdorner != null)
            {
                Point pt = ((DragDropUtility.DragArgs)e).GetMousePosition(m_curItem);

                // The half is re-evaluated on every move, so the marker switches between above and
                // below the row.
                m_dropAdorner.IsInFirstHalf = pt.Y >= 0 && pt.Y < (m_curItem.ActualHeight / 2);
                m_dropAdorner.InvalidateVisual();
            }

            return DragDropEffects.Copy | DragDropEffects.Move;
        }

        #endregion
        #region public DragDropEffects OnLeaveEndpoint(SELLELIN.Tools.DragDropUtility.DropArgs e)

        public DragDropEffects OnLeaveEndpoint(DragDropUtility.DropArgs e)
        {
            if (m_dropAdorner != null)
            {
                m_dropAdorner.Detach();
                m_dropAdorner = null;
            }

            return e.AllowedEffects;
        }

        #endregion
        #region public void OnDropEndpointName(SELLELIN.Tools.DragDropUtility.DropArgs args)

        public void OnDropEndpointName(DragDropUtility.DropArgs args)
        {
            string path = args.Data as string;

            if (path != null && MyEndpoint == null || path != MyEndpoint.Path)
            {
                DropName(path, args);
            }
            else
            {
                if (m_dropAdorner != null)
                {
                    m_dropAdorner.Detach();
                    m_dropAdorner = null;
                }
            }
        }

        #endregion
        #region public void OnDropEndpoint(SELLELIN.Tools.DragDropUtility.DropArgs args)

        public void OnDropEndpoint(DragDropUtility.DropArgs args)
        {
            Endpoint endpoint = args.Data as Endpoint;
            if (endpoint != null)
            {
                // Dropping an endpoint onto its own failover list does nothing except remove the
                // marker.
                if (MyEndpoint == null || endpoint.Path != MyEndpoint.Path)
                {
                    DropName(endpoint.Path, args);
                }
                else
                {
                    if (m_dropAdorner != null)
                    {
                        m_dropAdorner.Detach();
                        m_dropAdorner = null;
                    }
                }
            }
            else
            {
                // Dropped data that is not an Endpoint does nothing except remove the marker.
                if (m_dropAdorner != null)
                {
                    m_dropAdorner.Detach();
                    m_dropAdorner = null;
                }
            }
        }

        #endregion

        #region public void DropName(string path, DropArgs args)

        public void DropName(string path, DragDropUtility.DropArgs args)
        {
            // A rejected path is not added, and a message box reports the incompatibility.
            if (!ValidateFailoverType(path))
            {
                AppContainer.ShowMessageBox("Incompatible failover endpoint", "Error");
                return;
            }

            // Removing first keeps each path at most once in the list, so dropping an endpoint
            // that is already listed moves it instead of duplicating it.
            m_failoverSettings.EndpointList.Remove(path);

            ListBoxItem li = VisualUtility.FindVisualParent<ListBoxItem>(((DragDropUtility.DragArgs)args).HitItem);
            if (li != null)
            {
                int index = failoverAdapters.ItemContainerGenerator.IndexFromContainer(li);
                if (index >= 0)
                {
                    // A drop in the lower half of a row inserts after that row. Dropping at Y = 15
                    // on the row at index 1, height 20, inserts at index 2.
                    if (((DragDropUtility.DragArgs)args).GetMousePosition(li).Y >= li.ActualHeight / 2)
                    {
                        index++;
                    }

                    m_failoverSettings.EndpointList.Insert(index, path);
                }
                else if (m_indexOfMoved >= 0)
                {
                    // The hit row is not a container of this list, so a moved row goes back to the
                    // index it had before the drag.
                    m_failoverSettings.EndpointList.Insert(m_indexOfMoved, path);
                }
                else
                {
                    m_failoverSettings.EndpointList.Add(path);
                }
            }
            else
            {
                // A drop outside any row appends the path to the end.
                m_failoverSettings.EndpointList.Add(path);
            }

            // Selecting the inserted path shows where the drop landed and enables the remove and
            // edit commands, whose CanExecute needs a selection.
            failoverAdapters.SelectedItem = path;

            if (m_dropAdorner != null)
            {
                m_dropAdorner.Detach();
                m_dropAdorner = null;
            }

            // Clears the pending move so a later drop from outside is not placed at a stale
            // position.
            m_indexOfMoved = -1;
        }

        private bool ValidateFailoverType(string path)
        {
            // A path that does not resolve to an endpoint is rejected.
            Endpoint connectionAdapter = AppContainer.Config.ResolveEndpoint(path);
            if (connectionAdapter != null)
            {
                // Failover is allowed only within one family. If the edited endpoint is one of the
                // eight types listed here, the target must be one of them too; the ten types in
                // the next branch form the second family. An edited endpoint of any other type
                // accepts no target, and the is checks also match subclasses.
                if ((m_endpoint is MsSqlEndpoint) || (m_endpoint is OracleEndpoint) || (m_endpoint is MySqlEndpoint) || (m_endpoint is PostgreSqlEndpoint) || (m_endpoint is AccessEndpoint) || (m_endpoint is iDB2Endpoint) || (m_endpoint is zDB2Endpoint) || (m_endpoint is DB2Endpoint))
                {
                    if ((connectionAdapter is MsSqlEndpoint) || (connectionAdapter is OracleEndpoint) || (connectionAdapter is MySqlEndpoint) || (connectionAdapter is PostgreSqlEndpoint) || (connectionAdapter is AccessEndpoint) || (connectionAdapter is iDB2Endpoint) || (connectionAdapter is zDB2Endpoint) || (connectionAdapter is DB2Endpoint))
                    {
                        return true;
                    }
                }
                else if ((m_endpoint is TCPEndpoint) || (m_endpoint is SmtpEndpoint) || (m_endpoint is FtpEndpoint)
                || (m_endpoint is JmsEndpoint) || (m_endpoint is JmsAMQEndpoint) || (m_endpoint is JmsOWLEndpoint) || (m_endpoint is JmsXMSEndpoint)
                || (m_endpoint is WmqEndpoint) || (m_endpoint is MqttEndpoint) || (m_endpoint is MsMqEndpoint))
                {
                    if ((connectionAdapter is TCPEndpoint) || (connectionAdapter is SmtpEndpoint) || (connectionAdapter is FtpEndpoint) 
                    || (connectionAdapter is JmsEndpoint) || (connectionAdapter is JmsAMQEndpoint) || (connectionAdapter is JmsOWLEndpoint) || (connectionAdapter is JmsXMSEndpoint)
                    || (connectionAdapter is WmqEndpoint) || (connectionAdapter is MqttEndpoint) || (connectionAdapter is MsMqEndpoint))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion
        #region public void InitializeContents(Endpoint endpoint, FailoverSettings settings)

        /// <summary>
        /// Must be called before the control is used: m_endpoint drives drop validation, and
        /// InitFailoverSettings installs the object the other members write into.
        /// </summary>
        public void InitializeContents(Endpoint endpoint, FailoverSettings settings)
        {
            m_endpoint = endpoint;
            InitFailoverSettings(settings);
        }
        #endregion
        #region public void InitFailoverSettings(FailoverSettings settings)

        public void InitFailoverSettings(FailoverSettings settings)
        {
            // A null settings object means failover is off; the control then edits a default
            // object so the fields still have something to bind to.
            enableFailover.IsChecked = settings != null;
            if (settings == null)
            {
                settings = GenerateDefFailoverSettings();
            }

            m_failoverSettings = settings;
            failoverAdapters.ItemsSource = m_failoverSettings.EndpointList;

            // A negative ResetTime means no reset. The property setters are used here, but with
            // m_enableReset already false they only update the text and do not write ResetTime.
            if (m_failoverSettings.ResetTime < 0)
            {
                m_enableReset = false;
                ResetHours = "0";
                ResetMinutes = "10";
                RaisePropertyChanged("EnableReset");
            }
            else
            {
                m_enableReset = true;
                // Stored minutes are split straight into the fields, bypassing the setters so
                // ResetTime is not rewritten. A value of 90 gives hours "1" and minutes "30".
                m_resetHours = (m_failoverSettings.ResetTime / 60).ToString();
                m_resetMinutes = (m_failoverSettings.ResetTime % 60).ToString();
                RaisePropertyChanged("ResetMinutes");
                RaisePropertyChanged("ResetHours");
                RaisePropertyChanged("EnableReset");
            }

            // Clearing DataContext first forces the bindings to refresh, even when the same
            // settings object is passed again.
            this.DataContext = null;
            this.DataContext = settings;
        }
        #endregion
        #region public FailoverSettings Settings

        /// <summary>
        /// Builds new settings with an empty endpoint list; InitFailoverSettings uses them when
        /// failover starts out disabled.
        /// </summary>
        public static FailoverSettings GenerateDefFailoverSettings()
        {
            ObservableCollection<string> endpoints = new ObservableCollection<string>();
            return new FailoverSettings(3, endpoints);
        }

        public FailoverSettings Settings
        {
            get
            {
                // IsChecked is a nullable bool. Only an explicit true counts as enabled, so an
                // indeterminate checkbox also yields null.
                if (enableFailover.IsChecked.HasValue && enableFailover.IsChecked.Value)
                {
                    return m_failoverSettings;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Setting null unchecks failover and resets the fields to their defaults.
                InitFailoverSettings(value);
            }
        }
        #endregion
        #region public bool ReadOnly

        public bool ReadOnly
        {
            get
            {
                return m_readonly;
            }
            set
            {
                // All six input controls are enabled or disabled together from this one flag.
                m_readonly = value;

                enableFailover.IsEnabled = !m_readonly;
                failoverAdapters.IsEnabled = !m_readonly;
                numRetries.IsEnabled = !m_readonly;
                enableReset.IsEnabled = !m_readonly;
                resetHoursBox.IsEnabled = !m_readonly;
                resetMinutesBox.IsEnabled = !m_readonly;
            }
        }
        #endregion

        #region public bool IsInvalidFields(out string message)

        /// <summary>
        /// Returns true when something is invalid, the reverse of the Valid methods on the other
        /// content controls, and moves focus to the offending field. Checks run in order, so only
        /// the first problem is reported.
        /// </summary>
        public bool IsInvalidFields(out string message)
        {
            if (enableFailover.IsChecked.HasValue && enableFailover.IsChecked.Value)
            {
                if (m_failoverSettings.EndpointList.Count <= 0)
                {
                    message = "At least one failover adapter must be specified when failover is enabled.";
                    failoverAdapters.Focus();
                    return true;
                }

                // The retries box is bound, and an error on that binding counts as invalid input.
                if (numRetries.GetBindingExpression(TextBox.TextProperty).HasError)
                {
                    message = "Invalid entry in failover number of retries field.";
                    numRetries.Focus();
                    return true;
                }
            }

            // The reset fields are checked whenever reset is enabled, whether or not the failover
            // checkbox is set.
            if (EnableReset)
            {
                int value;
                // Only whether the text parses is checked; negative numbers or minutes over 59
                // pass.
                if (!Int32.TryParse(ResetHours, out value))
                {
                    message = "Invalid value in reset hours field.";
                    resetHoursBox.Focus();
                    return true;
                }

                if (!Int32.TryParse(ResetMinutes, out value))
                {
                    message = "Invalid value in reset minutes field.";
                    resetMinutesBox.Focus();
                    return true;
                }
            }

            message = "Validation successful.";
            return false;
        }
        #endregion

        #region EnableReset, ResetHours, ResetMinutes

        public bool EnableReset
        {
            get
            {
                return m_enableReset;
            }
            set
            {
                // Like the two text setters below, this writes into m_failoverSettings, so it must
                // not run before InitFailoverSettings.
                m_enableReset = value;
                if (m_enableReset)
                {
                    int hours;
                    int minutes;
                    // Enabling recomputes the minutes from the current text; if either field does
                    // not parse, ResetTime keeps its previous value.
                    if (Int32.TryParse(this.ResetHours, out hours) && Int32.TryParse(this.ResetMinutes, out minutes))
                    {
                        m_failoverSettings.ResetTime = (hours * 60) + minutes;
                    }
                }
                else
                {
                    // -1 is the disabled marker that InitFailoverSettings recognises through
                    // ResetTime < 0.
                    m_failoverSettings.ResetTime = -1;
                }
                RaisePropertyChanged("EnableReset");
            }
        }

        public string ResetHours
        {
            get
            {
                return m_resetHours;
            }
            set
            {
                // The text is stored even when it is not a number, so the box keeps what was
                // typed.
                m_resetHours = value;

                int hours;
                int minutes;
                // ResetTime is rewritten only when reset is on and both fields parse. Hours "2"
                // and minutes "15" give 135.
                if (this.EnableReset && Int32.TryParse(this.ResetHours, out hours) && Int32.TryParse(this.ResetMinutes, out minutes))
                {
                    m_failoverSettings.ResetTime = (hours * 60) + minutes;
                }

                RaisePropertyChanged("ResetHours");
            }
        }

        public string ResetMinutes
        {
            get
            {
                return m_resetMinutes;
            }
            set
            {
                m_resetMinutes = value;

                int hours;
                int minutes;
                // Same rule as ResetHours. Minutes are not limited to 0–59, so hours "1" and
                // minutes "75" also give 135.
                if (this.EnableReset && Int32.TryParse(this.ResetHours, out hours) && Int32.TryParse(this.ResetMinutes, out minutes))
                {
                    m_failoverSettings.ResetTime = (hours * 60) + minutes;
                }

                RaisePropertyChanged("ResetMinutes");
            }
        }
        #endregion

        #region Commands

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // The context menu item's DataContext is the row's path string.
            string path = (sender as MenuItem).DataContext as string;
            m_failoverSettings.EndpointList.Remove(path);
        }

        private void Cmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute is set only when a row is selected; otherwise nothing is set here.
            if (failoverAdapters.SelectedItem != null)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        private void RemoveFailoverCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            m_failoverSettings.EndpointList.Remove(failoverAdapters.SelectedItem as string);
        }

        private void EditFailoverCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string path = failoverAdapters.SelectedItem as string;
            // Opens the endpoint's own editing pane; a path that no longer resolves does nothing.
            Endpoint connectionAdapter = AppContainer.Config.ResolveEndpoint(path);
            if (connectionAdapter != null)
            {
                AppContainer.layout.OpenEndpointPane(connectionAdapter, true, false);
            }
        }

        #endregion

        #region private void RaisePropertyChanged(string property)

        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion
    }
}

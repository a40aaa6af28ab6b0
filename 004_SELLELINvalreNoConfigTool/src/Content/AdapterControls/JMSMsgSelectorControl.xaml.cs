/*
 * Edits the JMS message selector options of an endpoint: time to live, priority, delivery mode,
 * reply-to, and a list of application-specific properties. The caller fills the public properties
 * and Settings, calls InitializeContent to push them into the controls, and reads them back once
 * ChangesAccepted is true. Adding or editing a property opens a modal JMSAppPropControl pane. Its
 * Closed handler adds a new property, or copies an edited clone back into the selected one, only
 * when that pane was accepted. The Settings getter returns null whenever the selector checkbox is
 * unchecked, and the caller uses this to remove the selector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.InterfaceControls;
using System.Globalization;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for JMSMsgSelectorControl.xaml
    /// </summary>
    public partial class JMSMsgSelectorControl : UserControl, SELLELIN.Controls.ViewPaneLibrary.IPaneContent
    {
        private bool? m_result = null;
        private JMSMsgSelectorSettings m_settings = null;
        private bool m_readonly = false;
        /// <summary>
        /// The first SelectionChanged, which comes from initialization, skips the NON_PERSISTENT
        /// warning and then sets this flag. It is never reset.
        /// </summary>
        private bool okayToTestDeliveryModeControl = false; // do not process any delivery mode changes during initialization!
        private Int32 ttl;
        string jmsReplyTo;
        DeliveryMode jmsDeliveryMode;
        decimal jmsPriority;

        /// <summary>
        /// Clears any earlier result, because the same control instance is reopened by its owner.
        /// </summary>
        public void InitializeContent(bool selectorEnabled)
        {
            m_result = null;
            TimeToLiveControl.Text = TimeToLive.ToString(CultureInfo.CurrentUICulture);
            PriorityControl.Value = JMSPriority;
            // Selects the combo item whose text equals the enum name; if none matches, the
            // previous selection is kept.
            for (int i = 0; i < DeliveryModeControl.Items.Count; i++)
            {
                if (string.Compare((DeliveryModeControl.Items[i] as ComboBoxItem).Content as string, jmsDeliveryMode.ToString(), StringComparison.InvariantCulture) == 0)
                {
                    DeliveryModeControl.SelectedIndex = i;
                    break;
                }
            }
            JMSReplyToControl.Text = JMSReplyTo;
            if (selectorEnabled)
                enableSelector.IsChecked = true;
            else
                enableSelector.IsChecked = false;
        }

        public Int32 TimeToLive
        {
            get { return ttl; }
            // A negative value is ignored and the previous TTL is kept.
            set { if (value >= 0) ttl = value; }
        }

        public string JMSReplyTo
        {
            get { return jmsReplyTo; }
            set { jmsReplyTo = value; }
        }

        public DeliveryMode JMSDeliveryMode
        {
            get { return jmsDeliveryMode; }
            set { jmsDeliveryMode = value; }
        }

        public decimal JMSPriority
        {
            get { return jmsPriority; }
            // A value outside 0 to 9 is ignored and the previous priority is kept.
            set { if (value >= 0 && value <= 9) jmsPriority = value; }
        }

        public JMSMsgSelectorSettings Settings
        {
            get
            {
                // Unchecked means no selector, whatever properties have been edited.
                if (enableSelector.IsChecked == true)
                    return m_settings;

                // returns null if not checked
                return null;
            }
            set
            {
                // A null value is replaced by a fresh, empty settings object through a recursive
                // call, so m_settings and the property list are never null once set.
                if (value != null)
                {
                    this.DataContext = value;
                    m_settings = value;
                    properties.ItemsSource = m_settings.AppProps;
                }
                else
                    this.Settings = new JMSMsgSelectorSettings();
            }
        }

        public bool? ChangesAccepted
        {
            get
            {
                return m_result;
            }
        }

        #region Construction
        public JMSMsgSelectorControl()
        {
            InitializeComponent();
        }

        public ViewPane Host { get; set; }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TimeToLiveControl.Focus();
            TimeToLiveControl.SelectAll();
        }
        #endregion

        #region Button events
        /// <summary>
        /// Parses the text into a local that hides the ttl field; a non-integer or negative value
        /// keeps the pane open with the focus on the TTL box.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Int32 ttl;
            if (!Int32.TryParse(TimeToLiveControl.Text, out ttl))
            {
                InterfaceControls.Util.ShowMessageBox("Time to live must be an integer value.");
                TimeToLiveControl.Focus();
                return;
            }
            else if (ttl < 0)
            {
                InterfaceControls.Util.ShowMessageBox("Time to live must be greater than or equal to 0.");
                TimeToLiveControl.Focus();
                return;
            }
            m_result = true;
            if (Host != null)
                Host.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            m_result = false;
            if (Host != null)
                Host.Close();
        }
        #endregion
        /// <summary>
        /// Each call creates a new pane and property control, adds it to the layout and opens it
        /// modally over this control's host. The caller attaches the Closed handler.
        /// </summary>
        private ViewPane OpenPropEdit()
        {
            ViewPane settings = new ViewPane();
            settings.Title = "Application Property Pane";
            JMSAppPropControl adapterCtrl = new JMSAppPropControl();
            settings.Content = adapterCtrl;
            adapterCtrl.Host = settings;
            settings.HorizontalAlignment = HorizontalAlignment.Center;
            settings.VerticalAlignment = VerticalAlignment.Center;

            settings.Serialize = false;
            AppContainer.layout.AddPaneWithoutPositioning(settings);
            this.Host.OpenModalChild(settings);
            return settings;
        }

        /// <summary>
        /// Sets CanExecute only when a property row is selected; with no selection, routing
        /// continues and the command stays disabled.
        /// </summary>
        private void Cmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (properties.SelectedItem != null)
            {
                e.CanExecute = true;
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        private void NewCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewPane settings = OpenPropEdit();
            (settings.Content as JMSAppPropControl).DataContext = new JMSAppSpecProp();
            settings.Closed += new RoutedEventHandler(NewPropPane_Closed);
        }

        private void EditCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewPane settings = OpenPropEdit();
            JMSAppSpecProp prop = properties.SelectedItem as JMSAppSpecProp;
            (settings.Content as JMSAppPropControl).DataContext = prop.Clone();
            settings.Closed += new RoutedEventHandler(EditPropPane_Closed);
        }

        private void DeleteCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            JMSAppSpecProp prop = properties.SelectedItem as JMSAppSpecProp;
            // Removes the selected property from the list that the grid shows.
            m_settings.AppProps.Remove(prop);
        }

        private void NewPropPane_Closed(object sender, RoutedEventArgs e)
        {
            (sender as ViewPane).Closed -= NewPropPane_Closed;
            JMSAppPropControl propControl = (sender as ViewPane).Content as JMSAppPropControl;
            if (propControl.ChangesAccepted.HasValue && propControl.ChangesAccepted.Value)
            {
                // The new property object that was the pane's DataContext is added only when
                // accepted.
                m_settings.AppProps.Add(propControl.DataContext as JMSAppSpecProp);
            }
        }

        private void EditPropPane_Closed(object sender, RoutedEventArgs e)
        {
            (sender as ViewPane).Closed -= EditPropPane_Closed;
            JMSAppPropControl propControl = (sender as ViewPane).Content as JMSAppPropControl;
            if (propControl.ChangesAccepted.HasValue && propControl.ChangesAccepted.Value)
            {
                (properties.SelectedItem as JMSAppSpecProp).CopySettings(propControl.DataContext as JMSAppSpecProp);
            }
        }

        public bool ReadOnly
        {
            get
            {
                return m_readonly;
            }
            set
            {
                m_readonly = value;

                TimeToLiveControl.IsEnabled = !m_readonly;
                PriorityControl.IsEnabled = !m_readonly;
                DeliveryModeControl.IsEnabled = !m_readonly;
                JMSReplyToControl.IsEnabled = !m_readonly;
                SelectorBox.IsEnabled = !m_readonly;
                // OK is disabled in read-only mode, so the dialog can then only be cancelled.
                OK.IsEnabled = !m_readonly;
            }
        }

        private void DeliveryModeControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The warning appears only after initialization, only when NON_PERSISTENT is picked,
            // and with No as the default answer.
            if (okayToTestDeliveryModeControl &&
                string.Compare(((e.AddedItems[0] as ComboBoxItem).Content).ToString(), "NON_PERSISTENT", StringComparison.InvariantCulture) == 0 &&
                InterfaceControls.Util.ShowMessageBox("If the connection to the application server fails, the NON_PERSISTENT setting may cause loss of messages.\nAre you sure you want to set the Delivery mode to NON_PERSISTENT?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                // Resetting the index raises SelectionChanged again, but index 0 is not
                // NON_PERSISTENT, so no second warning appears.
                DeliveryModeControl.SelectedIndex = 0;    // Persistent
            }
            okayToTestDeliveryModeControl = true;
        }

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Help.ShowContextHelp(AppContainer.configWindow, ContextIDs.JMS_Endpoint);
            // After the help page opens, its use is recorded as an AUDIT log command for the
            // current configuration version.
            string contextMsg = "Help Page: JMS Endpoint, accessed from JMS Message Selector Control page";
            LogMessageEditCommand cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.AUDIT, contextMsg);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
        }
    }
}

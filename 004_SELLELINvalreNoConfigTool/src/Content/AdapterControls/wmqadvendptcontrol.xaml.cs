/*
 * Presents the advanced WMQ endpoint settings in a pane and reports whether the user accepted
 * them. The owner sets the seven data properties and ReadOnly, then calls InitializeContent, which
 * copies those values into the input controls. OK_Click runs its checks in a fixed order and stops
 * at the first failure. If every check passes, it records acceptance in ChangesAccepted and closes
 * the hosting pane; Cancel_Click records rejection and closes the pane. The owner reads
 * ChangesAccepted and the values when the pane's Closed event fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Globalization;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
        public partial class WMQAdvEndptControl : UserControl, Controls.ViewPaneLibrary.IPaneContent
        {
                #region Fields

                /// <summary>
                /// Null until OK passes its checks or Cancel is clicked, then true or false; it is
                /// read through ChangesAccepted, and InitializeContent does not reset it.
                /// </summary>
                private Nullable<bool> m_result;

                /// <summary>
                /// Backing value for ReadOnly; the setter also pushes it into each control's
                /// IsEnabled.
                /// </summary>
                private bool m_readonly;

                #endregion

                #region Data

                /// <summary>
                /// The data properties below are plain fields with no change notification; the
                /// owner assigns them before InitializeContent, which reads them once.
                /// </summary>
                int wmqExpiry;
                public int WMQExpiry
                {
                        get { return wmqExpiry; }
                        set { wmqExpiry = value; }
                }

                /// <summary>
                /// Decimal so it can be assigned straight to PriorityControl.Value.
                /// </summary>
                decimal wmqPriority;
                public decimal WMQPriority
                {
                        get { return wmqPriority; }
                        set { wmqPriority = value; }
                }

                string wmqCorrelationId;
                public string WMQCorrelationId
                {
                        get { return (wmqCorrelationId); }
                        set { wmqCorrelationId = value; }
                }

                /// <summary>
                /// Matched against the persistence combo box by enum name in InitializeContent.
                /// </summary>
                WmqEndpoint.Persistence wmqPersistence;
                public WmqEndpoint.Persistence WMQPersistence
                {
                        get { return wmqPersistence; }
                        set { wmqPersistence = value; }
                }

                string wmqReplyToQueueMgr;
                public string WMQReplyToQueueMgr
                {
                        get { return (wmqReplyToQueueMgr); }
                        set { wmqReplyToQueueMgr = value; }
                }

                string wmqReplyToQueue;
                public string WMQReplyToQueue
                {
                        get { return (wmqReplyToQueue); }
                        set { wmqReplyToQueue = value; }
                }

                /// <summary>
                /// Shown and entered as milliseconds; see InitializeContent.
                /// </summary>
                TimeSpan xactOverrunTimer;
                public TimeSpan XactOverrunTimer
                {
                        get { return xactOverrunTimer; }
                        set { xactOverrunTimer = value; }
                }

                #endregion

                #region Constructor

                public WMQAdvEndptControl()
            {
                InitializeComponent();
            }

                #endregion

                #region Methods

                /// <summary>
                /// Must run after the data properties are set, since it only copies them into the
                /// controls; calling it again re-reads them.
                /// </summary>
                public void InitializeContent()
                {
                    // Expiry is shown as a whole number formatted with the current UI culture.
                    ExpiryControl.Text = WMQExpiry.ToString(System.Globalization.CultureInfo.CurrentUICulture);
                    PriorityControl.Value = WMQPriority;
                    CorrelationIdControl.Text = WMQCorrelationId;
                    // Selects the first ComboBoxItem whose string Content equals
                    // wmqPersistence.ToString() exactly, case included. Items whose Content is not
                    // a string never match, and if nothing matches the previous selection is left
                    // as it was.
                    for (int i=0; i<PersistenceControl.Items.Count; ++i)
                    {
                            if (string.Compare((PersistenceControl.Items[i] as ComboBoxItem).Content as string, wmqPersistence.ToString(), StringComparison.InvariantCulture) == 0)
                            {
                                    PersistenceControl.SelectedIndex = i;
                                    break;
                            }
                    }
                    ReplyToQueueMgrControl.Text = WMQReplyToQueueMgr;
                    ReplyToQueueControl.Text = WMQReplyToQueue;
                    // The TimeSpan is shown as total milliseconds, so 2.5 seconds becomes 2500.
                    exeOverrunTimer.Text = XactOverrunTimer.TotalMilliseconds.ToString();
                }

                #endregion

                #region Properties
                public Nullable<bool> ChangesAccepted
                {
                    get { return m_result; }
                }
                #endregion

                #region Event handler routines

                /// <summary>
                /// Puts the cursor in the expiry box with its text selected, so typing replaces it.
                /// </summary>
                private void UserControl_Loaded(object sender, RoutedEventArgs e)
            {
                ExpiryControl.Focus();
                ExpiryControl.SelectAll();
                }

                /// <summary>
                /// Checks run in this order, and the first failure shows a message and returns,
                /// leaving m_result unchanged and the pane open.
                /// </summary>
                private void OK_Click(object sender, RoutedEventArgs e)
            {
                BindingExpression expiryBe = ExpiryControl.GetBindingExpression(TextBox.TextProperty);
                // Relies on the binding's validation state instead of parsing the text here.
                if (expiryBe.HasError)
                {
                    SELLELIN.valreNo.InterfaceControls.Util.ShowMessageBox("Expiry must be greater than or equal to zero milliseconds.", "Expiry Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // Up to 24 characters pass; 25 or more are rejected.
                if (CorrelationIdControl.Text.Length > 24)
                {
                    SELLELIN.valreNo.InterfaceControls.Util.ShowMessageBox("Correlation ID must be less than or equal to 24 characters.", "Correlation ID Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                BindingExpression be;
                be = ReplyToQueueMgrControl.GetBindingExpression(TextBox.TextProperty);
                // Reply-to failures focus the box and show the binding's own error text.
                if (be.HasError)
                {
                    ReplyToQueueMgrControl.Focus();
                    SELLELIN.valreNo.InterfaceControls.Util.ShowMessageBox(be.ValidationError.ErrorContent.ToString());
                    return;
                }
                be = ReplyToQueueControl.GetBindingExpression(TextBox.TextProperty);
                if (be.HasError)
                {
                    ReplyToQueueControl.Focus();
                    SELLELIN.valreNo.InterfaceControls.Util.ShowMessageBox(be.ValidationError.ErrorContent.ToString());
                    return;
                }
                BindingExpression bExeOverrunTimer = exeOverrunTimer.GetBindingExpression(TextBox.TextProperty);
                // The timer box also gets its text selected so the user can retype it.
                if (bExeOverrunTimer.HasError)
                {
                    exeOverrunTimer.SelectAll();
                    exeOverrunTimer.Focus();
                    SELLELIN.valreNo.InterfaceControls.Util.ShowMessageBox("Transaction overrun timer field contains an invalid value\n" + bExeOverrunTimer.ValidationError.ErrorContent.ToString());
                    return;
                }
                // Closing the host raises its Closed event, where the owner reads ChangesAccepted.
                m_result = true;
                if (Host != null)
                        Host.Close();
                }

                private void Cancel_Click(object sender, RoutedEventArgs e)
                {
                // Marks the edit as rejected so the owner leaves its values unchanged.
                m_result = false;
                if (Host != null)
                        Host.Close();
                }

                #endregion

                #region IPaneContent Implementation

                /// <summary>
                /// If true, all user input controls are disabled.
                /// </summary>
                public bool ReadOnly
                {
                    get { return m_readonly; }
                    set
                    {
                        // OK is disabled along with the inputs, but Cancel is not, so a read-only
                        // pane can still be dismissed.
                        m_readonly = value;
                        ExpiryControl.IsEnabled = !m_readonly;
                        PriorityControl.IsEnabled = !m_readonly;
                        CorrelationIdControl.IsEnabled = !m_readonly;
                        PersistenceControl.IsEnabled = !m_readonly;
                        ReplyToQueueMgrControl.IsEnabled = !m_readonly;
                        ReplyToQueueControl.IsEnabled = !m_readonly;
                        exeOverrunTimer.IsEnabled = !m_readonly;
                        OK.IsEnabled = !m_readonly;
                    }
                }
                /// <summary>
                /// The pane this control sits in; OK and Cancel close it only when it is set.
                /// </summary>
                public Controls.ViewPaneLibrary.ViewPane Host { get; set; }

                #endregion
                /// <summary>
                /// Opens the WMQ endpoint help topic and logs a SYSTEM-type message through the
                /// current appliance's edit handler, dispatched with this control's Dispatcher.
                /// </summary>
                public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
                {
                   HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.WMQ_Endpoint);

                   string description = "Help Page: WMQ Endpoint, accessed from WMQ Endpoint Advanced Settings page";
                   SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand emec = new SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand(AppContainer.Config.ConfigVersion, SELLELIN.valreNo.EditModel.LogType.SYSTEM, description);
                        AppContainer.CurAppliance.EditHandler.ExecuteCommand(emec, null, Dispatcher, null);
                }
        }
}

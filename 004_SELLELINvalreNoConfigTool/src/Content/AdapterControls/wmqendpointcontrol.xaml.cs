/*
 * Edits a WMQ endpoint's queue and channel names and hosts a separate pane for its advanced
 * settings. Load binds the endpoint as the DataContext, and Valid checks the queue and channel
 * bindings, throwing ValidationException on the first error. The Validate button sends an
 * asynchronous connection check to the appliance and shows the reply. The Advanced button copies
 * the endpoint's values into one reused WMQAdvEndptControl and opens its pane modally.
 * SettingsPane_Closed copies the values back only when that pane reports its changes accepted, and
 * m_controlOpen keeps the pane from being opened twice at once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
        public partial class WMQEndpointControl : UserControl, ICustomContent, SELLELIN.Controls.ViewPaneLibrary.IPaneContent
        {
                #region Fields

                /// <summary>
                /// If true, the advanced settings pane is open (being displayed).
                /// </summary>
                private bool m_controlOpen;

                /// <summary>
                /// The endpoint being edited.
                /// </summary>
                private WmqEndpoint m_endpoint;

                /// <summary>
                /// Created once in the constructor and reused for every opening, so its
                /// ChangesAccepted keeps the result of the last OK or Cancel.
                /// </summary>
                private WMQAdvEndptControl m_advEndptControl;

                /// <summary>
                /// Backing field for Host.
                /// </summary>
                private SELLELIN.Controls.ViewPaneLibrary.ViewPane pane;

                /// <summary>
                /// The EditDialog hosting this control, if any; used to show and clear the busy
                /// indicator while validating.
                /// </summary>
                private EditDialog editDlg;
                #endregion

                #region Constructor

                public WMQEndpointControl()
            {
                        InitializeComponent();

                        // The advanced pane is built here once with Serialize turned off. Its
                        // Closed event is wired to SettingsPane_Closed, so every close of that
                        // pane goes through that handler.
                        SELLELIN.Controls.ViewPaneLibrary.ViewPane paneAdvEndpt = new SELLELIN.Controls.ViewPaneLibrary.ViewPane();
                        paneAdvEndpt.Title = "Advanced Endpoint Settings";
                        paneAdvEndpt.Serialize = false;
                        m_advEndptControl = new WMQAdvEndptControl();
                        m_advEndptControl.Host = paneAdvEndpt;
                        m_advEndptControl.Host.Closed += SettingsPane_Closed;
                        paneAdvEndpt.Content = m_advEndptControl;
            }

                #endregion

                #region Properties

                /// <summary>
                /// If true, all user input controls are disabled.
                /// </summary>
                public bool ReadOnly
                {
                    // Reports read-only only when both boxes are disabled; the setter changes just
                    // these two controls, and OpenAdvEndptSettings passes the value on to the
                    // advanced pane.
                    get { return ((!queueName.IsEnabled)&&(!channelName.IsEnabled)); }
                    set
                    {
                        queueName.IsEnabled = !value;
                        channelName.IsEnabled = !value;
                    }
                }

                #endregion

                #region ICustomContent Members

                /// <summary>
                /// An argument that is not a WmqEndpoint leaves m_endpoint null. Clearing
                /// DataContext first makes the bindings refresh even when the same endpoint is
                /// loaded again, because WPF raises no change when a property is set to its current
                /// value.
                /// </summary>
                public void Load(ConfigObject obj)
            {
                m_endpoint = obj as WmqEndpoint;

                this.DataContext = null;
                this.DataContext = m_endpoint;
            }

                /// <summary>
                /// message is set only on success. On a binding error the box is focused and
                /// ValidationException is thrown with the binding's error text, so callers get an
                /// exception rather than a false result.
                /// </summary>
                public bool Valid(out string message)
            {
                BindingExpression bQueueName = queueName.GetBindingExpression(TextBox.TextProperty);
                if (bQueueName.HasError)
                {
                                queueName.Focus();
                    throw new ValidationException(bQueueName.ValidationError.ErrorContent.ToString());
                }
                BindingExpression bChannelName = channelName.GetBindingExpression(TextBox.TextProperty);
                if (bChannelName.HasError)
                {
                                channelName.Focus();
                    throw new ValidationException(bChannelName.ValidationError.ErrorContent.ToString());
                }
                message = "Validation successful.";
                return (true);
            }

                public void ApplyChanges()
            {
            }

                #endregion

                #region IPaneContent Implementation

                /// <summary>
                /// Parent ViewPane (for dialog handling).
                /// </summary>
                public SELLELIN.Controls.ViewPaneLibrary.ViewPane Host
                {
                    get
                    {
                        return pane;
                    }
                    // editDlg is refreshed only for a non-null pane; assigning null keeps the
                    // previous dialog reference.
                    set
                    {
                        pane = value;
                        if(pane != null)
                            editDlg = pane.Content as EditDialog;
                    }
                }

            #endregion

                #region Event handler routines

                /// <summary>
                /// Does nothing unless the appliance is connected and an endpoint is loaded.
                /// </summary>
                private void Validate_Click(object sender, RoutedEventArgs rea)
            {
                if (AppContainer.CurAppliance.IsConnected && m_endpoint != null)
                {
                        if (editDlg != null)
                            editDlg.busy.StartBlocking("Validating Connection...");
                        SELLELIN.valreNo.EditModel.Comm.ValidateConnectionCommand vcc = new SELLELIN.valreNo.EditModel.Comm.ValidateConnectionCommand(m_endpoint, m_endpoint.Adapter);
                        // The reply is handled in ValidateConnectionResult, dispatched through
                        // this control's Dispatcher, and the busy indicator started above stays up
                        // until then.
                        AppContainer.commClient.SendCommandAsync(vcc, null, ValidateConnectionResult, Dispatcher);
                }
            }

            private void ValidateConnectionResult(SELLELIN.valreNo.EditModel.Comm.CommandResponse resp, object contextObj)
            {
                if (editDlg != null)
                editDlg.busy.StopBlocking();
                // On success the response is read as a StringListResponse and its first string is
                // shown; any other status shows a generic warning instead.
                if (resp.Status == SELLELIN.valreNo.EditModel.Comm.CommandResponse.CommandStatus.Success)
                {
                     AppContainer.ShowMessageBox((resp as SELLELIN.valreNo.EditModel.Comm.StringListResponse).Strings[0], "Connection Status", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    AppContainer.ShowMessageBox("The connection is invalid!", "Connection Status", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            #endregion

            #region Custom Dialog routines
            private void Advanced_Click(object sender, RoutedEventArgs e)
            {
                OpenAdvEndptSettings();
            }

            /// <summary>
            /// Ignored while the advanced pane is already open.
            /// </summary>
            private void OpenAdvEndptSettings()
            {
                if (m_controlOpen == false)
                {
                    // Set control data
                    m_advEndptControl.WMQExpiry = m_endpoint.WMQExpiry;
                    m_advEndptControl.WMQPriority = m_endpoint.WMQPriority;
                    m_advEndptControl.WMQCorrelationId = m_endpoint.WMQCorrelationId;
                    m_advEndptControl.WMQPersistence = m_endpoint.WMQPersistence;
                    m_advEndptControl.WMQReplyToQueueMgr = m_endpoint.WMQReplyToQueueMgr;
                    m_advEndptControl.WMQReplyToQueue = m_endpoint.WMQReplyToQueue;
                    m_advEndptControl.XactOverrunTimer = m_endpoint.ExeTimer;
                    // The advanced pane takes on this control's read-only state.
                    m_advEndptControl.ReadOnly = ReadOnly;

                    // Add and size pane
                    AppContainer.layout.AddPaneWithoutPositioning(m_advEndptControl.Host);
                    // Centred as a modal child of this control's pane when there is one; without a
                    // Host the pane is only added to the layout.
                    if (Host != null)
                    {
                            m_advEndptControl.Host.XOffset = 0;
                            m_advEndptControl.Host.YOffset = 0;
                        m_advEndptControl.Host.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        m_advEndptControl.Host.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                        Host.OpenModalChild(m_advEndptControl.Host);
                    }

                    // Initialize data in the pane and open it
                    m_advEndptControl.InitializeContent();

                    // Set control state as open
                    m_controlOpen = true;
                }
            }

            /// <summary>
            /// Runs for every close of the advanced pane; values are written back only after OK, so
            /// Cancel leaves the endpoint unchanged.
            /// </summary>
            private void SettingsPane_Closed(object sender, RoutedEventArgs e)
            {
                // Set control state as closed
                m_controlOpen = false;

                // Get control data
                if (m_advEndptControl.ChangesAccepted == true)
                {
                    // Apply changes
                    m_endpoint.WMQExpiry = m_advEndptControl.WMQExpiry;
                    // Priority is read from the spin control's Value and cast to int, which drops
                    // any fractional part, so 4.7 becomes 4; the other values come from the
                    // advanced control's properties.
                    m_endpoint.WMQPriority = (int)m_advEndptControl.PriorityControl.Value;
                    m_endpoint.WMQCorrelationId = m_advEndptControl.WMQCorrelationId;
                    m_endpoint.WMQPersistence = m_advEndptControl.WMQPersistence;
                    m_endpoint.WMQReplyToQueueMgr = m_advEndptControl.WMQReplyToQueueMgr;
                    m_endpoint.WMQReplyToQueue = m_advEndptControl.WMQReplyToQueue;
                    m_endpoint.ExeTimer = m_advEndptControl.XactOverrunTimer;
                }
            }
            #endregion
        }
}

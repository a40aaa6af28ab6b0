using System.Windows;
using System.Windows.Data;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using Microsoft.Win32;
using System.Windows.Controls;
using System.ComponentModel;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for MSMQEndpointControl.xaml
    /// </summary>
    public partial class MSMQEndpointControl : System.Windows.Controls.UserControl, ICustomContent, IPaneContent
    {
        private MsMqEndpoint m_endpoint = null;
        private ViewPane pane;
        private EditDialog editDlg;

        public MSMQEndpointControl()
        {
            InitializeComponent();
        }

        #region ICustomContent Members

        public bool ReadOnly
        {
            // Reports read-only only when all three inputs are disabled; the setter always changes
            // them together.
            get { return (!queueName.IsEnabled && !timeToRX.IsEnabled && !recoverableCheckbox.IsEnabled); }
            set { queueName.IsEnabled = !value; timeToRX.IsEnabled = !value; recoverableCheckbox.IsEnabled = !value;}
        }
        public void Load(ConfigObject obj)
        {
            // A ConfigObject that is not an MsMqEndpoint leaves m_endpoint null, which makes the
            // validate button do nothing.
            m_endpoint = obj as MsMqEndpoint;
            // Clearing DataContext first makes WPF rebind even when the same endpoint is loaded
            // again.
            this.DataContext = null;
            this.DataContext = m_endpoint;
        }

        /// <summary>
        /// Binding errors are thrown as ValidationException rather than returned as false, so the
        /// caller must catch them. Only the first failing field is reported, and it gets focus.
        /// </summary>
        public bool Valid(out string message)
        {
            BindingExpression queueNameBind = queueName.GetBindingExpression(TextBox.TextProperty);
            if (queueNameBind.HasError)
            {
                queueName.Focus();
                throw new ValidationException(queueNameBind.ValidationError.ErrorContent.ToString());
            }
            BindingExpression timeToRXBind = timeToRX.GetBindingExpression(TextBox.TextProperty);
            if (timeToRXBind.HasError)
            {
                timeToRX.Focus();
                throw new ValidationException(timeToRXBind.ValidationError.ErrorContent.ToString());
            }
            // The method returns true only when neither binding has an error.
            message = "Validation successful.";
            return true;
        }

        public void ApplyChanges()
        {
        }

        public ViewPane Host
        {
            get{return pane;}
            // A null pane, or a pane whose Content is not an EditDialog, keeps any earlier
            // editDlg.
            set {
                pane = value;
                if (pane != null)
                {
                    editDlg = pane.Content as EditDialog;
                }
            }
        }

        #endregion

        #region Interface Control event handlers.

        /// <summary>
        /// Validate_Click :
        /// Event handler for the validate button.  Sends a validation command
        /// to the server.
        /// </summary>
        /// <param name="sender"> Standard event handler arguments </param>
        /// <param name="rea"> Standard event handler arguments </param>
        private void Validate_Click(object sender, RoutedEventArgs rea)
        {
            // The command is sent only while the appliance is connected and an endpoint is loaded.
            if (AppContainer.CurAppliance.IsConnected && m_endpoint != null)
            {
                if (editDlg != null)
                {
                    // This busy state is released in ValidateConnectionResult, so every send must
                    // end in that callback.
                    editDlg.busy.StartBlocking("Validating Connection...");
                }
                ValidateConnectionCommand comm = new ValidateConnectionCommand(m_endpoint, m_endpoint.Adapter);
                // Passing the Dispatcher makes the callback run on the UI thread, where it can
                // touch editDlg and show a message box.
                AppContainer.commClient.SendCommandAsync(comm, null, ValidateConnectionResult, this.Dispatcher);
            }
         }

        /// <summary>
        /// ValidateConnectionResult:
        /// Notifies a user of whether or not the connection information they
        /// entered worked.  This is just a MessageBox with a summary of what was
        /// displayed to the LogPane on the server.
        /// </summary>
        /// <param name="resp"> The string list response from the server. </param>
        /// <param name="contextObj"> Standard event handler args.  Unused. </param>
        private void ValidateConnectionResult(CommandResponse resp, object contextObj)
        {
          // Release the busy state before anything else, so a failing response never leaves the
          // dialog blocked.
          if (editDlg != null)
          {
                    editDlg.busy.StopBlocking();
          }
          if (resp.Status == CommandResponse.CommandStatus.Success)
          {
              // A Good status is read as a StringListResponse, and its first string is shown.
              AppContainer.ShowMessageBox((resp as StringListResponse).Strings[0], "Connection Status", MessageBoxButton.OK, MessageBoxImage.Asterisk);
          }
          else
          {
              AppContainer.ShowMessageBox("The connection is invalid!", "Connection Status", MessageBoxButton.OK, MessageBoxImage.Exclamation);
          }
        }


        #endregion
    }
}

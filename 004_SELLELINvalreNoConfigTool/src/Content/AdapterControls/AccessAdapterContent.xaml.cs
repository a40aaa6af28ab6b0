/*
 * Supplies the Access-specific fields of an adapter editor that sits inside a BaseAdapterControl.
 * It binds an AccessAdapter as its DataContext, hides the parent's connection-timeout fields, and
 * shows or hides its own credential fields according to the selected protocol. The parent first
 * calls InitializeSpecificContent, then calls Save, IsInvalidFields and ValidateSpecificContent
 * while applying changes. Turning ReadOnly off replaces the bound adapter with the result of
 * Clone(), or with a newly created adapter, and the EditAdapter setter passes every replacement on
 * to the parent. The Validate and Enumerate buttons start asynchronous work and report the outcome
 * in message boxes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class AccessAdapterContent : UserControl, IAdapterContent
    {
        public AccessAdapterContent()
        {
            InitializeComponent();
            // With this flag false, the parent's ApplyChanges skips the message-path scan it would
            // otherwise run when an existing adapter is renamed.
            CheckForAdapterChangeInPathsAndEndpoints = false;
        }

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        /// <summary>
        /// Adds nothing for Access: the create or edit command built by the parent comes back
        /// unchanged.
        /// </summary>
        public EditCommand CreateAdapterSpecificCommand(Config config, EditCommand cmd)
        {
            return cmd;
        }

        public void InitializeSpecificContent(Adapter a, BaseAdapterControl parent)
        {
            // ParentControl must be set before EditAdapter, because the EditAdapter setter writes
            // into ParentControl.m_editAdapter.
            ParentControl = parent;
            // The 'as' cast gives null when the parent passes null for a new adapter or passes a
            // non-Access adapter. The DataContext then stays null and the password box is not
            // filled.
            EditAdapter = a as AccessAdapter;
            ParentControl.ConnTimeoutLabel.Visibility = Visibility.Collapsed;
            ParentControl.ConnectionTimeout.Visibility = Visibility.Collapsed;
            DataContext = EditAdapter;
            // The PasswordBox is filled here by hand, and Save copies the value back, because the
            // password is not carried by the binding.
            if (EditAdapter != null)
                password.Password = EditAdapter.Password;
        }

        private AccessAdapter m_editAdapter;
        public  AccessAdapter EditAdapter
        {
            get => m_editAdapter;
            set
            {
                // Keeps the parent in step, since the parent validates, names and applies its own
                // m_editAdapter and never reads this control's field.
                m_editAdapter = value;
                ParentControl.m_editAdapter = value;
            }
        }

        private BaseAdapterControl ParentControl { get; set; }

        private bool m_readonly;
        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                protocol.IsEnabled = !m_readonly;
                filename.IsEnabled = !m_readonly;
                workgroupFilename.IsEnabled = !m_readonly;
                username.IsEnabled = !m_readonly;
                password.IsEnabled = !m_readonly;
                host.IsEnabled = !m_readonly;
                port.IsEnabled = !m_readonly;
                // On leaving read-only mode, editing continues on a clone of the loaded adapter.
                // If nothing is loaded, a new adapter is created, with a name based on "MSAccess"
                // and made unique through CheckForAdapterNameUsed.
                if (!m_readonly)
                {
                    if(EditAdapter != null)
                        EditAdapter = EditAdapter.Clone() as AccessAdapter;
                    else
                    {
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreateAccessAdapter(AppContainer.Project);
                        EditAdapter.Name = StringUtility.GetUniqueName("MSAccess", AppContainer.Project.CheckForAdapterNameUsed);
                    }
                    DataContext = EditAdapter;
                }
            }
        }

        public void Save()
        {
            // Copies the password box back into the adapter. This has to run before the adapter is
            // exported or sent.
            EditAdapter.Password = password.Password;
        }

        // Throws MissingNameException
        public void ValidateSpecificContent()
        {
            if (String.IsNullOrEmpty(EditAdapter.Filename))
                throw new MissingNameException("No filename was specified.");

            // Only the listed characters are rejected: / * ? " < > |. Backslash and colon are not
            // in the list, so drive-letter paths pass this check.
            if (EditAdapter.Filename.IndexOfAny("/*?\"<>|".ToCharArray()) != -1)
                throw new MissingNameException("A filename cannot contain any of the following characters: /*?\"<>|");
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.Access_Excel_Adapter;
        }

        public bool IsInvalidFields(out string msg)
        {
            // Checks run in order: host, then port. The first failure moves focus to that field
            // and returns true. The port error comes from the text box's own binding validation.
            if (String.IsNullOrEmpty(host.Text))
            {
                host.Focus();
                msg = "No proxy host was entered.";
                return true;
            }
            else if (port.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                port.Focus();
                msg = "Proxy port is invalid.";
                return true;
            }

            msg = "Validation successful.";
            return false;
        }

        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return EditAdapter.Export(xmlDoc);
        }

        private void Validate_Click(object sender, RoutedEventArgs rea)
        {
            Adapter a = DataContext as Adapter;
            // Nothing happens when no adapter is bound or the appliance is not connected.
            if (a != null && AppContainer.CurAppliance.IsConnected)
            {
                // Saving first puts the current password on the adapter that the validation
                // command carries.
                ParentControl.Save(a);
                if (ParentControl.EditDlg != null)
                    ParentControl.EditDlg.busy.StartBlocking("Validating Connection...");
                ValidateConnectionCommand c = new ValidateConnectionCommand(a);
                // The reply is handed to ValidateConnectionResult, with this control's Dispatcher
                // passed along with the callback.
                AppContainer.commClient.SendCommandAsync(c, null, new CommCallback(ValidateConnectionResult), Dispatcher);
            }
        }

        private void ValidateConnectionResult(CommandResponse resp, object contextObj)
        {
            // Ends the busy state that Validate_Click started, whatever the outcome.
            if (ParentControl.EditDlg != null)
                ParentControl.EditDlg.busy.StopBlocking();

            // On success the message is the first string of the StringListResponse. Any other
            // status shows a fixed warning.
            if (resp.Status == CommandResponse.CommandStatus.Success)
                AppContainer.ShowMessageBox((resp as StringListResponse).Strings[0], "Connection Status",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            else
                AppContainer.ShowMessageBox("The connection is invalid!", "Connection Status",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void protocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index follows the order of the protocol list. ODBC shows only the password. DAO
            // shows workgroup file, username and password. MDBLIB and DBLIB hide all three. Any
            // other index leaves visibility as it was.
            switch (protocol.SelectedIndex)
            {
            default:
                break;
            case 0: // AccessAdapter.PROTOCOL_ODBC
                workgroupLabel.Visibility = Visibility.Collapsed;
                workgroupFilename.Visibility = Visibility.Collapsed;
                usernameLabel.Visibility = Visibility.Collapsed;
                username.Visibility = Visibility.Collapsed;
                passwordLabel.Visibility = Visibility.Visible;
                password.Visibility = Visibility.Visible;
                break;
            case 1: // AccessAdapter.PROTOCOL_DAO
                workgroupLabel.Visibility = Visibility.Visible;
                workgroupFilename.Visibility = Visibility.Visible;
                usernameLabel.Visibility = Visibility.Visible;
                username.Visibility = Visibility.Visible;
                passwordLabel.Visibility = Visibility.Visible;
                password.Visibility = Visibility.Visible;
                break;
            case 2: // AccessAdapter.PROTOCOL_MDBLIB
            case 3: // AccessAdapter.PROTOCOL_DBLIB
                workgroupLabel.Visibility = Visibility.Collapsed;
                workgroupFilename.Visibility = Visibility.Collapsed;
                usernameLabel.Visibility = Visibility.Collapsed;
                username.Visibility = Visibility.Collapsed;
                passwordLabel.Visibility = Visibility.Collapsed;
                password.Visibility = Visibility.Collapsed;
                break;
            }
        }

        /// <summary>
        /// Button click event to activate the Enumeration window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="reArgs"></param>
        public void EnumerateDatabase_Click(object sender, RoutedEventArgs reArgs)
        {
            Adapter a = DataContext as Adapter;
            if (a != null)
            {
                ParentControl.Save(a);
                // An editable adapter with unsaved changes must be applied before enumerating. On
                // OK, the handler is attached before ApplyChanges so that enumeration runs once
                // the changes land. Cancel does nothing. A read-only adapter, or one with no
                // changes, is enumerated at once.
                if (!ReadOnly && ParentControl.EditDlg.AnyChangesMade())
                {
                    if (AppContainer.ShowMessageBox("You must save your changes before enumerating.\nSelect \"OK\" if you want to save and continue.", "Enumeration"
                        , MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel)
                        == MessageBoxResult.OK)
                    {
                        ParentControl.EditDlg.ChangesApplied += adapterChangesApplied;
                        ParentControl.EditDlg.ApplyChanges();
                    }
                }
                else
                {
                    DatabaseEnumeration.ExecuteEnum(EditAdapter, Dispatcher);
                }
            }
        }

        public void adapterChangesApplied(Object sender, EventArgs e)
        {
            DatabaseEnumeration.ExecuteEnum(EditAdapter, Dispatcher);
            // Unsubscribing means each confirmed click enumerates only once and doesn't run again
            // on later applies.
            ParentControl.EditDlg.ChangesApplied -= adapterChangesApplied;
        }
    }
}

/*
 * Edits one connection adapter from the configuration in a WPF control. Shared connection settings
 * (host, port, credentials, name and timeouts) are handled here, and an IConnectionAdapterContent
 * panel handles the settings for the adapter's type. The editing cycle runs in this order:
 * InitializeContent or Import binds the adapter, AcquireLocks locks its path, ApplyChanges
 * validates and builds an EditCommand, and ApplyChangesComplete or CancelChanges then reloads the
 * adapter from the config. Load copies the adapter's fields into the connect control and Save
 * copies them back. The fields m_adapterPath and m_adapterName hold the stored identity, and
 * m_editAdapter holds the object being edited.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.Controls.ViewPaneLibrary;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Data;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for ConnectionAdapterControl.xaml
    /// </summary>
    public partial class ConnectionAdapterControl : ConfigToolContent, IEditableContent
    {
        /// <summary>
        /// Name of the adapter as stored in the config. It is null or empty for a new adapter, and
        /// ApplyChanges uses that to choose between creating and editing. ApplyChanges also
        /// compares it with the edited name to detect a rename.
        /// </summary>
        private string m_adapterName;

        /// <summary>
        /// Config path of the stored adapter. It is the key for the lock, for GetKeyContent, for
        /// Export and for reloading in CancelChanges. It is null for a new adapter until
        /// ApplyChangesComplete copies the saved path in.
        /// </summary>
        public string m_adapterPath;
        /// <summary>
        /// Adapter object bound as DataContext and changed by editing. Save writes the connect
        /// control's values into it before a command is built.
        /// </summary>
        public Adapter m_editAdapter;

        /// <summary>
        /// Panel for the adapter's type. It is set by the second constructor or by Import.
        /// InitializeContent, ReadOnly, ApplyChanges and the help and export members call it
        /// without a null check, so it must be set first.
        /// </summary>
        private IConnectionAdapterContent SpecificAdapterContent;

        /// <summary>
        /// Locks from the latest AcquireLocks call. Its first element is handed to an edit command,
        /// and the whole list is returned when the edit completes or is cancelled.
        /// </summary>
        private List<Lock> m_locks;
        /// <summary>
        /// When true, a successful create makes ApplyChangesComplete open the pane for creating a
        /// trigger endpoint for the new adapter.
        /// </summary>
        public bool useCreateTEPane;
        private bool m_readonly;
        private ViewPane m_host;
        
        /// <summary>
        /// EditDialog hosting this control, taken from Host. It is used for the busy indicator and
        /// for applying changes before enumeration.
        /// </summary>
        public EditDialog EditDlg { get; set; }

        #region content initialization

        public string AdapterName
        {
            get { return m_adapterName; }
        }

        /// <summary>
        /// Leaves SpecificAdapterContent null, so this form relies on Import to add a panel before
        /// content is initialized.
        /// </summary>
        public ConnectionAdapterControl()
        {
            DisplayScope = ProjectType.BF_ONLINE | ProjectType.BF_OFFLINE;
            InitializeComponent();
        }

        public ConnectionAdapterControl(IConnectionAdapterContent adapterContent)
        {
            DisplayScope = ProjectType.BF_ONLINE | ProjectType.BF_OFFLINE;
            SpecificAdapterContent = adapterContent;
            InitializeComponent();
        }

        /// <summary>
        /// Initialize this content for editing a completely new Adapter.
        /// </summary>
        public void InitializeNewContent()
        {
            // Clearing the stored name makes the next ApplyChanges take the create branch.
            // m_editAdapter is not changed here.
            m_adapterPath = null;
            m_adapterName = null;
            SpecificAdapterContent.InitializeSpecificContent(null, this);
            DataContext = null;
        }

        /// <summary>
        /// Initialize this content based on the definition in the Config class.
        /// </summary>
        public void InitializeContent(string path)
        {
            m_adapterPath = path;

            // Only when the path resolves is the specific panel initialized, and it receives this
            // control along with the adapter.
            Adapter adapter = AppContainer.Config.ResolveAdapter(path);
            if (adapter != null)
            {
                m_adapterName = adapter.Name;
                SpecificAdapterContent.InitializeSpecificContent(adapter, this);
            }
            else
            {
                // An unresolved path clears the adapter, so the DataContext is null and Load only
                // clears the bindings.
                m_adapterName = null;
                m_editAdapter = null;
            }
            // In the resolved case this binds whatever m_editAdapter holds after
            // InitializeSpecificContent, because this method assigns it only when the path does
            // not resolve.
            DataContext = m_editAdapter;
            Load(m_editAdapter);
        }

        public ViewPane Host
        {
            get { return m_host; }
            set
            {
                m_host = value;
                // The value must not be null. EditDlg becomes null when the host's content is not
                // an EditDialog, and later uses check for that.
                EditDlg = m_host.Content as EditDialog;
            }
        }

        /// <summary>
        /// Pushes read-only state to each editable field and to the specific panel. Leaving
        /// read-only mode rebinds and reloads, so the fields show m_editAdapter's current values.
        /// Entering read-only mode reloads nothing.
        /// </summary>
        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                connect.ReadOnly = m_readonly;
                name.IsEnabled = !m_readonly;
                ConnectionTimeout.IsEnabled = !m_readonly;
                TXTimeout.IsEnabled = !m_readonly;
                SpecificAdapterContent.ReadOnly = value;
                connect.customFieldIsEnabled = !m_readonly;
                if(!m_readonly)
                {
                    DataContext = m_editAdapter;
                    Load(m_editAdapter);
                }
            }
        }

        #endregion

        #region IEditableContent Members

        public List<Lock> AcquireLocks()
        {
            // Each call replaces the earlier list with a single adapter lock keyed on the stored
            // path. That path is null for a new adapter.
            m_locks = new List<Lock>();
            m_locks.Add(new Lock(LockType.Adapter, m_adapterPath));

            return m_locks;
        }

        /// <summary>
        /// Set by ApplyChanges and read by ApplyChangesComplete, so that ApplyChangesComplete knows
        /// the applied command created an adapter.
        /// </summary>
        bool newAdapter = false;

        /// <summary>
        /// Runs every check before Save copies the connect fields into m_editAdapter, and reports a
        /// failure by throwing. The checks go in this order: bound field errors, a missing name, a
        /// name already in use, then the panel's own check. It returns a create command for a new
        /// adapter and an edit command for an existing one. A rename also updates the references
        /// that depend on the adapter.
        /// </summary>
        public EditCommand ApplyChanges()
        {
            newAdapter = false;

            // check data for errors
            string validateStr;
            if (IsInvalidFields(out validateStr))
            {
                throw new ValidationException(validateStr);
            }

            // check for missing name
            if (string.IsNullOrEmpty(m_editAdapter.Name))
            {
                throw new MissingNameException("No name was specified for your adapter.");
            }

            // test for item by same name
            if (m_editAdapter.Name != m_adapterName && AppContainer.Config.ResolveAdapter(m_editAdapter.Path) != null)
            {
                // Checked only when the name differs from the stored one, because an unchanged
                // name would resolve to the adapter itself.
                throw new ItemExistsException("An adapter with the specified name already exists.");
            }

            // validate specifics of this content
            SpecificAdapterContent.ValidateSpecificContent();

            // Host, port and credentials are not bound, so they are copied into the adapter only
            // here, after validation has passed.
            Save(m_editAdapter);

            // if we are renaming
            if (!string.IsNullOrEmpty(m_adapterName))
            {
                // Resolved from the old path so the command holds both the stored adapter and the
                // edited one.
                Adapter originalAdapter = AppContainer.Config.ResolveAdapter(m_adapterPath);
                m_editAdapter.IsValid = true;
                EditAdapterCommand command = new EditAdapterCommand(AppContainer.Config, AppContainer.Project.Name, originalAdapter, m_editAdapter);
                // Moves the adapter lock into the command when locks were acquired, so the command
                // manages it.
                if (m_locks != null)
                    command.MoveLockToUIManagedLocks(m_locks[0]);

                // An unchanged name needs no dependency updates, so the plain edit command is
                // enough.
                if (m_editAdapter.Name == m_adapterName)
                {
                    // if new name is the same, just return command
                    return command;
                }
                else
                {
                    // if rename, update references to this adapter to use new path name
                    EditCommand schemaCommands = AppContainer.Config.CreateAdapterWithSchemaDependenciesEditCommands(originalAdapter.Project.Name, command);

                    // update message paths and endpoints if talking to SF
                    if (SpecificAdapterContent.CheckForAdapterChangeInPathsAndEndpoints)
                    {
                        // Filled by the two checks below with the message paths and endpoints that
                        // refer to the old adapter path.
                        Dictionary<string, MessagePath> payPaths = new Dictionary<string, MessagePath>();
                        Dictionary<string, Endpoint> payEndpoints = new Dictionary<string, Endpoint>();
                        AppContainer.Config.CheckForAdapterChangeInMessagePaths(originalAdapter.Project.Name, m_adapterPath, m_editAdapter.Path, payPaths);
                        AppContainer.Config.CheckForAdapterChangeInEndpoints(originalAdapter.Project.Name, m_adapterPath, m_editAdapter.Path, payEndpoints);
                        // Only when something refers to the old path is the wider command built,
                        // covering schemas, message paths and endpoints.
                        if (payPaths.Count > 0 || payEndpoints.Count > 0)
                        {
                            return AppContainer.Config.CreateDependenciesEditCommands(schemaCommands, null, null, null, null, payPaths, payEndpoints);
                        }
                    }

                    // otherwise, return schema dependencies command only
                    return schemaCommands;
                }
            }
            else
            {
                // new Adapter (can be used by copy)
                newAdapter = true;
                // Reached when m_adapterName is null or empty, which is the case after
                // InitializeNewContent or for an unresolved path.
                EditCommand command = new CreateAdapterCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, m_editAdapter);

                // only the legacy web services create an endpoint
                if (m_editAdapter.Type().Equals("WSAdapter") || m_editAdapter.Type().Equals("RESTWSAdapter"))
                {
                    // For these two type strings the create command is returned by itself, and no
                    // endpoint is added here.
                    return command;
                }

                // check that a new endpoint can be added
                ConfigObjectCountVisitor countVisitor = new ConfigObjectCountVisitor();
                // Counts the config's objects with a visitor to learn how many endpoints already
                // exist.
                AppContainer.Config.accept(countVisitor);
                if (countVisitor.EndpointCount >= SystemLimits.Instance.MaxEndpoints)
                {
                    AppContainer.ShowMessageBox("Maximum number of endpoints has been reached for this appliance.\nYou cannot create a new endpoint.", "Error");
                    // At or over the endpoint limit the user is told, but the adapter is still
                    // created without an endpoint.
                    return command;
                }

                // also add a composite edit command that creates an endpoint associated with this adapter
                CompositeEditCommand composite = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                // The adapter command comes first, so the adapter exists before the endpoint
                // command that uses its path.
                composite.AddCommand(command);

                Endpoint endpt = AppContainer.Config.UIObjectFactory.CreateEndpoint(m_editAdapter);
                // Uses "Endpoint" as the base and the adapter's name check as the test, so the
                // name given to the endpoint is not already in use.
                string uniqueEndptName = StringUtility.GetUniqueName("Endpoint", m_editAdapter.CheckForEndpointNameUsed);
                endpt.Name = uniqueEndptName;

                CreateEndpointCommand createEndptCommand = new CreateEndpointCommand(AppContainer.Config.ConfigVersion, m_editAdapter.Path, endpt);
                composite.AddCommand(createEndptCommand);

                return composite;
            }
        }

        /// <summary>
        /// Runs after the command is applied. It adopts the saved path and name so the next
        /// ApplyChanges treats the adapter as existing, and then binds the config's resolved
        /// instance in place of the edited copy.
        /// </summary>
        public List<Lock> ApplyChangesComplete()
        {
            m_adapterPath = m_editAdapter.Path;
            m_adapterName = m_editAdapter.Name;
            m_editAdapter = AppContainer.Config.ResolveAdapter(m_adapterPath);
            DataContext = m_editAdapter;
            Load(m_editAdapter);
            if (Host != null)
                Host.Title = "Adapter: " + m_adapterPath;

            // Opens the trigger endpoint pane only after a create, and only when useCreateTEPane
            // was set.
            if (newAdapter && useCreateTEPane ) 
            { 
                AppContainer.layout.OpenCreateTriggerEndpointPane(m_editAdapter);
            }

            return m_locks;
        }

        /// <summary>
        /// Discards edits by re-resolving the stored path and reloading the fields from the
        /// config's adapter.
        /// </summary>
        public List<Lock> CancelChanges()
        {
            m_editAdapter = AppContainer.Config.ResolveAdapter(m_adapterPath);
            DataContext = m_editAdapter;
            Load(m_editAdapter);

            return m_locks;
        }

        #endregion

        #region IConfigToolCommand Members

        public void GetObjectFocus()
        {
            // set the focus on the name text field
            this.name.Focus();
            // Selecting the whole name lets the user type over it at once.
            this.name.SelectAll();
        }


        #endregion

        #region IKeyContent Members

        public int GetContextHelpID()
        {
            return SpecificAdapterContent.GetContextHelpID();
        }

        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return SpecificAdapterContent.ExportEditableObject(xmlDoc);
        }

        /// <summary>
        /// The key is the one-element array holding the stored adapter path.
        /// </summary>
        public string[] GetKeyContent()
        {
            return new string[] { m_adapterPath };
        }

        /// <summary>
        /// Builds the same one-element key shape from a given adapter path.
        /// </summary>
        public static string[] CreateKeyContent(string adapter)
        {
            return new string[] { adapter };
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The Validate button needs both a connected appliance and the RUN permission.
            // Otherwise it is disabled.
            if (AppContainer.CurAppliance.IsConnected && AppContainer.CheckPermission(ProjectPermission.RUN))
            {
                Validate.IsEnabled = true;
            }
            else
            {
                Validate.IsEnabled = false;
            }
        }

        public void Load(string adapterName)
        {
            // Builds the path from the project and the adapter name. For project "P1" and name "A"
            // the path is "\P1\A".
            string path = "\\" + AppContainer.Project.Name + "\\" + adapterName;
            Adapter adapter = AppContainer.Config.ResolveAdapter(path);
            if (adapter != null)
            {
                Load(adapter);
            }
            else
            {
                DataContext = null;
            }
        }

        /// <summary>
        /// Fills the connect control from the adapter and sets which fields are shown. Name and
        /// timeouts come from the DataContext bindings instead. A null adapter only clears the
        /// bindings.
        /// </summary>
        public void Load(Adapter adapter)
        {
            // Clearing the DataContext first makes the bindings refresh even when the same adapter
            // object is assigned again.
            DataContext = null;
            DataContext = adapter;

            if (adapter != null)
            {
                connect.Host = adapter.Host;
                connect.Port = adapter.Port;

                // Only adapters that derive from AuthAdapter show and fill the username and
                // password fields.
                AuthAdapter authAdapter = adapter as AuthAdapter;
                if (authAdapter != null)
                {
                    connect.ShowAuthentication = true;
                    connect.Username = authAdapter.Username;
                    connect.Password = authAdapter.Password;
                }
                else
                {
                    connect.ShowAuthentication = false;
                }

                // Check for MSMQ adapter.  MSMQ does not support connection timeout
                if ( adapter is MsMqAdapter)
                {
                    ConnTimeoutLabel.Visibility = System.Windows.Visibility.Collapsed;
                    ConnectionTimeout.Visibility = System.Windows.Visibility.Collapsed;
                    connect.hidePortField();
                }
                // These two types hide both timeouts. Nothing in Load shows hidden fields again
                // for another type.
                if ( (adapter is CouchDBAdapter) || (adapter is MongoDBAdapter)) 
                {
                    ConnTimeoutLabel.Visibility = System.Windows.Visibility.Collapsed;
                    ConnectionTimeout.Visibility = System.Windows.Visibility.Collapsed;
                    TXTimeoutLabel.Visibility = System.Windows.Visibility.Collapsed;
                    TXTimeout.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (adapter is JmsAdapter)
                {
                    JmsAdapter jmsAdapter = adapter as JmsAdapter;
                    // Protocols starting with "corbaloc" or "corbaname" disable the host and port
                    // fields, and any other protocol enables them.
                    if (jmsAdapter.Protocol.StartsWith("corbaloc") || jmsAdapter.Protocol.StartsWith("corbaname"))
                    {
                        connect.enableHost(false);
                        connect.enablePort(false);
                    }
                    else
                    {
                        connect.enableHost(true);
                        connect.enablePort(true);
                    }
                }
            }
        }

        /// <summary>
        /// For a panel whose adapter this control holds (the DB2 panels): takes the adapter and shows
        /// its database name in the custom field, as the Oracle panel does; nameChanged takes edits.
        /// </summary>
        public void HoldAdapter(Adapter a, string dbName, InterfaceControls.ConnectionDetailsControl.CustomPropertyChangedEventHandler nameChanged)
        {
            // Sets m_editAdapter directly, without resolving a path. Each call adds nameChanged to
            // CustomChanged again. The database name is shown only for a non-null adapter.
            m_editAdapter = a;
            connect.showCustomField = true;
            connect.CustomLabel = "Database Name:";
            connect.CustomChanged += nameChanged;
            if (a != null)
            {
                connect.CustomText = dbName;
            }
        }

        /// <summary>
        /// Enumerate Database of a panel whose adapter this control holds (the DB2 panels), as the
        /// Oracle panel's: unsaved edits are applied first and changesApplied enumerates after them.
        /// </summary>
        public void EnumerateDatabase(EventHandler changesApplied)
        {
            if (m_editAdapter != null)
            {
                // Copies the connect fields first so the change check and the enumeration see the
                // current host, port and credentials.
                Save(m_editAdapter);
                // Editable content with pending changes must be applied first. If the user picks
                // OK, changesApplied is registered before ApplyChanges so that it runs after the
                // save. Cancel does nothing.
                if ((!ReadOnly) && (EditDlg.AnyChangesMade()))
                {
                    if (AppContainer.ShowMessageBox("You must save your changes before enumerating.\nSelect \"OK\" if you want to save and continue.",
                        "Enumeration", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                    {
                        EditDlg.ChangesApplied += changesApplied;
                        EditDlg.ApplyChanges();
                    }
                }
                else
                {
                    // Read-only content, or content with no pending changes, enumerates at once
                    // using the adapter as a DbAdapter.
                    DatabaseEnumeration.ExecuteEnum(m_editAdapter as DbAdapter, this.Dispatcher);
                }
            }
        }

        /// <summary>
        /// Writes host and port back, plus the credentials for AuthAdapter types. Name and timeouts
        /// are not copied here because they reach the adapter through bindings.
        /// </summary>
        public void Save(Adapter adapter)
        {
            adapter.Host = connect.Host;
            adapter.Port = connect.Port;

            AuthAdapter authAdapter = adapter as AuthAdapter;
            if (authAdapter != null)
            {
                authAdapter.Username = connect.Username;
                authAdapter.Password = connect.Password;
            }
        }

        /// <summary>
        /// Checks in this order: the connect control, the name binding, the connection timeout and
        /// the transaction timeout. The first failure focuses its field, sets msg and returns true.
        /// The name reports its own validation text, while the timeouts use fixed messages.
        /// </summary>
        public bool IsInvalidFields(out string msg)
        {
            if (connect.IsInvalidFields(out msg))
            {
                return true;
            }

            // check the name
            BindingExpression binding = name.GetBindingExpression(TextBox.TextProperty);
            if (binding.HasError)
            {
                name.Focus();
                msg = binding.ValidationError.ErrorContent.ToString();
                return true;
            }

            binding = ConnectionTimeout.GetBindingExpression(TextBox.TextProperty);
            if (binding.HasError)
            {
                ConnectionTimeout.Focus();
                msg = "Connection timeout is invalid.";
                return true;
            }

            binding = TXTimeout.GetBindingExpression(TextBox.TextProperty);
            if (binding.HasError)
            {
                TXTimeout.Focus();
                msg = "Transaction timeout is invalid.";
                return true;
            }

            msg = "Validation successful.";
            return false;
        }

        #region click events

        /// <summary>
        /// Does nothing unless the DataContext is an adapter and the appliance is connected. The
        /// fields are validated and saved into the adapter first, so the command carries the values
        /// on screen.
        /// </summary>
        private void ValidateConnection_Click(object sender, System.Windows.RoutedEventArgs rea)
        {
            Adapter adapter = DataContext as Adapter;

            if (adapter != null)
            {
                if (AppContainer.CurAppliance.IsConnected)
                {
                    // check for missing fields
                    string msg;
                    if (IsInvalidFields(out msg))
                    {
                        AppContainer.ShowMessageBox(msg, "Invalid Fields", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    Save(adapter);
                    if (EditDlg != null)
                    {
                        EditDlg.busy.StartBlocking("Validating Connection...");
                    }
                    ValidateConnectionCommand command = new ValidateConnectionCommand(adapter);
                    // Sends without waiting and passes this control's Dispatcher along with the
                    // result callback.
                    AppContainer.commClient.SendCommandAsync(command, null, new CommCallback(ValidateConnectionResult), Dispatcher);
                }
            }
        }

        private void ValidateConnectionResult(CommandResponse resp, object contextObj)
        {
            if (EditDlg != null)
            {
                // The busy state is ended before either outcome is shown, matching StartBlocking
                // in the click handler.
                EditDlg.busy.StopBlocking();
            }

            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                // On success the response is read as a StringListResponse, and its first string is
                // shown as the status.
                AppContainer.ShowMessageBox((resp as StringListResponse).Strings[0], "Connection Status", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                AppContainer.ShowMessageBox("The connection is invalid!", "Connection Status", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        #endregion

        #region IXMLConvertable Members

        /// <summary>
        /// Stores the adapter path and the short class name of the specific panel, which are the
        /// two attributes Import reads.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("ConnectionAdapterContent");
            elem.SetAttribute("Adapter", m_adapterPath);

            // save extended class name
            string adapterType = SpecificAdapterContent.GetType().ToString();
            // Keeps the text after the last dot. For example, "A.B.OracleAdapterContent" gives
            // "OracleAdapterContent", which matches a case label in Import.
            adapterType = adapterType.Substring(adapterType.LastIndexOf('.') + 1);
            elem.SetAttribute("Type", adapterType);

            return elem;
        }

        /// <summary>
        /// Re-creates the panel named by Type, adds it to MainStackPanel, and then initializes the
        /// content from the Adapter path. Any exception, including one from a missing attribute, is
        /// rethrown as an XmlException with the cause inside.
        /// </summary>
        public void Import(XmlElement elem)
        {
            try
            {
                // add xml import for specific adapters
                string adapterType = elem.Attributes.GetNamedItem("Type").Value;
                switch (adapterType)
                {
                    case "OracleAdapterContent":
                        {
                            OracleAdapterContent specificAdapter = new OracleAdapterContent();
                            SpecificAdapterContent = specificAdapter;
                            MainStackPanel.Children.Add(specificAdapter);
                        }
                        break;
                    case "MSSQLAdapterContent":
                        {
                            MSSQLAdapterContent specificAdapter = new MSSQLAdapterContent();
                            SpecificAdapterContent = specificAdapter;
                            MainStackPanel.Children.Add(specificAdapter);
                        }
                        break;
                    case "MySQLAdapterContent":
                        {
                            MySQLAdapterContent specificAdapter = new MySQLAdapterContent();
                            SpecificAdapterContent = specificAdapter;
                            MainStackPanel.Children.Add(specificAdapter);
                        }
                        break;
                    case "PostgreSqlAdapterContent":
                        {
                            PostgreSqlAdapterContent specificAdapter = new PostgreSqlAdapterContent();
                            SpecificAdapterContent = specificAdapter;
                            MainStackPanel.Children.Add(specificAdapter);
                        }
                        break;
                    case "iDB2AdapterContent":
                        {
                            iDB2AdapterContent specificAdapter = new iDB2AdapterContent();
                            SpecificAdapterContent = specificAdapter;
                            MainStackPanel.Children.Add(specificAdapter);
                        }
                        break;
                    case "zDB2AdapterContent":
                        {
                            zDB2AdapterContent specificAdapter = new zDB2AdapterContent();
                            SpecificAdapterContent = specificAdapter;
                            MainStackPanel.Children.Add(specificAdapter);
                        }
                        break;
                    case "DB2AdapterContent":
                        {
                            DB2AdapterContent specificAdapter = new DB2AdapterContent();
                            SpecificAdapterContent = specificAdapter;
                            MainStackPanel.Children.Add(specificAdapter);
                        }
                        break;
                    case "CouchDBAdapterContent":
                        {
                            CouchDBAdapterContent specificAdapter = new CouchDBAdapterContent();
                            SpecificAdapterContent = specificAdapter;
                            MainStackPanel.Children.Add(specificAdapter);
                        }
                        break;
                    case "MongoDBAdapterContent":
                        {
                            MongoDBAdapterContent specificAdapter = new MongoDBAdapterContent();
                            SpecificAdapterContent = specificAdapter;
                            MainStackPanel.Children.Add(specificAdapter);
                        }
                        break;
                    case "JMSAdapterContent":
                        {
                            JMSAdapterContent specificAdapter = new JMSAdapterContent();
                            // The JMS panel is the only one given a back-reference to this
                            // control.
                            specificAdapter.cac = this;
                            SpecificAdapterContent = specificAdapter;
                            MainStackPanel.Children.Add(specificAdapter);
                        }
                        break;
                    case "JMSOWLAdapterContent":
                        {
                            JMSOWLAdapterContent specificAdapter = new JMSOWLAdapterContent();
                            SpecificAdapterContent = specificAdapter;
                            MainStackPanel.Children.Add(specificAdapter);
                        }
                        break;
                    case "JMSAMQAdapterContent":
                        {
                            JMSAMQAdapterContent specificAdapter = new JMSAMQAdapterContent();
                            SpecificAdapterContent = specificAdapter;
                            MainStackPanel.Children.Add(specificAdapter);
                        }
                        break;
                    case "JMSXMSAdapterContent":
                        {
                            JMSXMSAdapterContent specificAdapter = new JMSXMSAdapterContent();
                            SpecificAdapterContent = specificAdapter;
                            MainStackPanel.Children.Add(specificAdapter);
                        }
                        break;
                    case "WMQAdapterContent":
                        {
                            WMQAdapterContent specificAdapter = new WMQAdapterContent();
                            SpecificAdapterContent = specificAdapter;
                            MainStackPanel.Children.Add(specificAdapter);
                        }
                        break;
                    case "MSMQAdapterContent":
                        {
                            MSMQAdapterContent specificAdapter = new MSMQAdapterContent();
                            SpecificAdapterContent = specificAdapter;
                            MainStackPanel.Children.Add(specificAdapter);
                        }
                        break;
                    case "FtpAdapterContent":
                        {
                            FtpAdapterContent specificAdapter = new FtpAdapterContent();
                            SpecificAdapterContent = specificAdapter;
                            MainStackPanel.Children.Add(specificAdapter);
                        }
                        break;
                    default:
                        // An unknown Type leaves SpecificAdapterContent as it was, and the
                        // initialization that follows still runs.
                        break;  // Handle new adapter cases here
                }

                // don't wait for app to save the import
                InitializeContent(elem.Attributes.GetNamedItem("Adapter").Value);
            }
            catch (Exception e)
            {
                // Wraps the original exception as the inner exception, so the cause is kept for
                // callers.
                throw new XmlException("Unexpected XML format at ConnectionAdapterContent.Import(XmlElement)", e);
            }
        }

        #endregion
    }
}

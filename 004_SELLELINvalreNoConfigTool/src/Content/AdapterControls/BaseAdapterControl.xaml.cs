/*
 * Provides the shared part of an adapter editor, holding the name and the two timeouts, and hands
 * type-specific fields, saving, validation, help ID and export to an IAdapterContent child.
 * m_adapterPath and m_adapterName record the adapter as it exists in the configuration.
 * m_editAdapter is the object being edited, and the child sets it through its EditAdapter setter.
 * ApplyChanges validates and saves, then builds an edit command (plus dependency commands on
 * rename) or a create command with a default endpoint. ApplyChangesComplete and CancelChanges then
 * re-resolve the adapter from the configuration. Export and Import persist the adapter path and
 * the child's type name so the pane can be rebuilt.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using System.Xml;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;

using Adapter = SELLELIN.valreNo.EditModel.Adapters.Adapter;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class BaseAdapterControl : ConfigToolContent, IEditableContent
    {
        /// <summary>
        /// Configuration path of the adapter as last loaded or applied. It is null for a new
        /// adapter, and it is used for locking, key content and re-resolving.
        /// </summary>
        public string m_adapterPath;
        /// <summary>
        /// Name at load or apply time. ApplyChanges compares it with the edited name to detect a
        /// rename, and null or empty means the adapter is being created rather than edited.
        /// </summary>
        private string m_adapterName;
        public Adapter m_editAdapter;

        /// <summary>
        /// Holds the single adapter lock from AcquireLocks. It is handed back from
        /// ApplyChangesComplete and CancelChanges.
        /// </summary>
        private List<Lock> m_locks;
        private IAdapterContent SpecificAdapterContent;
        /// <summary>
        /// When true, successfully creating a new adapter opens the trigger-endpoint pane in
        /// ApplyChangesComplete.
        /// </summary>
        public bool useCreateTEPane = false;

        public BaseAdapterControl()
        {
            DisplayScope = ProjectType.BF_OFFLINE | ProjectType.BF_ONLINE;
            InitializeComponent();
        }

        /// <summary>
        /// The parameterless constructor leaves the child null until Import assigns one.
        /// </summary>
        public BaseAdapterControl(IAdapterContent adapterContent)
        {
            DisplayScope = ProjectType.BF_OFFLINE | ProjectType.BF_ONLINE;
            SpecificAdapterContent = adapterContent;
            InitializeComponent();
        }

        public void InitializeNewContent()
        {
            m_adapterPath = null;
            m_adapterName = null;

            // Passing null tells the child that no adapter exists yet. Turning ReadOnly off later
            // makes the child create one.
            SpecificAdapterContent.InitializeSpecificContent(null, this);
            DataContext = null;
        }

        public void InitializeContent(string path)
        {
            m_adapterPath = path;
            
            // When the adapter resolves, the child stores it in m_editAdapter through its
            // EditAdapter setter, and the DataContext below binds that value.
            Adapter editAdapter = AppContainer.Config.ResolveAdapter(path);
            if (editAdapter != null)
            {
                m_adapterName = editAdapter.Name;
                SpecificAdapterContent.InitializeSpecificContent(editAdapter, this);
            }
            else
            {
                m_adapterName = null;
                m_editAdapter = null;
            }

            DataContext = m_editAdapter;

            // Handle Visibility issues
            Load(m_editAdapter);
        }

        /// <summary>
        /// Builds the path as backslash, project name, backslash, adapter name. For example,
        /// project "P" and adapter "A" give "\P\A".
        /// </summary>
        public void Load(string adapterName)
        {
            // Construct full path using adapter name
            string path = "\\" + AppContainer.Project.Name + "\\" + adapterName;

            // Get requested adapter
            Adapter adapter = AppContainer.Config.ResolveAdapter(path);
            
            if (adapter != null)
            {
                // Call main Load method
                Load(adapter);
            }
            else // Null -> exit without update
            {
                DataContext = null;
            }

        }

        public void Load(Adapter adapter)
        {
            // Disable timeout functionality for REST Client adapter type
            if (adapter is RESTClientAdapter)
            {
                ConnTimeoutLabel.Visibility = Visibility.Collapsed;
                ConnectionTimeout.Visibility = Visibility.Collapsed;

                TXTimeoutLabel.Visibility = Visibility.Collapsed;
                TXTimeout.Visibility = Visibility.Collapsed;
            }

            // Clearing DataContext first makes WPF see a change and refresh all bindings, even
            // when the same adapter is assigned again.
            DataContext = null;
            DataContext = adapter;
        }

        public void Save(Adapter adapter)
        {
            SpecificAdapterContent.Save();
        }

        private bool m_readonly;
        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                name.IsEnabled = !m_readonly;
                ConnectionTimeout.IsEnabled = !m_readonly;
                TXTimeout.IsEnabled = !m_readonly;
                // The child is updated first, because turning ReadOnly off makes the child replace
                // m_editAdapter, and that replacement is what gets bound here.
                SpecificAdapterContent.ReadOnly = value;
                if (!m_readonly)
                {
                    DataContext = m_editAdapter;
                    Load(m_editAdapter);
                }
            }
        }

        /// <summary>
        /// Checks run in order: name, connection timeout, transaction timeout, then the child's
        /// fields. The first failure focuses its field and returns true with a message.
        /// </summary>
        public bool IsInvalidFields(out string msg) { 
        
            // Check for valid name
            BindingExpression b = name.GetBindingExpression(TextBox.TextProperty);
            
            if (b.HasError)
            {
                name.Focus();
                // The name's message is the error content reported by its binding validation.
                msg = b.ValidationError.ErrorContent.ToString();
                return true;
            }

            // Set focus and show the error
            if (ConnectionTimeout.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                ConnectionTimeout.Focus();
                msg = "Connection timeout is invalid.";
                return true;
            }

            // Set focus and show the error
            if (TXTimeout.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                TXTimeout.Focus();
                msg = "Transaction timeout is invalid.";
                return true;
            }
            if (SpecificAdapterContent.IsInvalidFields(out msg))
                return true;

            msg = "Validation successful.";
            return false;
        }

        public EditDialog EditDlg { get; set; }

        private ViewPane m_host;
        public ViewPane Host
        {
            get => m_host;
            set
            {
                m_host = value;
                // EditDlg becomes null when the host's content is not an EditDialog.
                EditDlg = m_host.Content as EditDialog;
            }
        }

        public List<Lock> AcquireLocks()
        {
            m_locks = new List<Lock>();
            // One lock on the current path. For a new adapter the path is null.
            m_locks.Add(new Lock(LockType.Adapter, m_adapterPath));
            return m_locks;
        }


        // Throws Validation Exception
        // Throws MissingNameException
        // Throws ItemExistsException
        public EditCommand ApplyChanges()
        {
            // Reset on every apply so that only a create that reaches the else branch leaves it
            // set.
            newAdapter = false; // turn off flag on each Apply
            if (IsInvalidFields(out string msg))
                throw new ValidationException(msg);

            if (String.IsNullOrEmpty(m_editAdapter.Name))
                throw new MissingNameException("No name was specified for your adapter.");

            // The collision check runs only when the name changed, by resolving the edited
            // adapter's new path.
            if (m_editAdapter.Name != m_adapterName && 
                AppContainer.Config.ResolveAdapter(m_editAdapter.Path) != null)
                throw new ItemExistsException("An adapter with the specified name already exists.");

            SpecificAdapterContent.ValidateSpecificContent();
            Save(m_editAdapter);

            // A non-empty original name means an existing adapter is being edited.
            if (!String.IsNullOrEmpty(m_adapterName))
            {
                Adapter oldAdapter = AppContainer.Config.ResolveAdapter(m_adapterPath);

                // Send original object along with updated one. The assumption is that old name is
                // the currently resolved object.
                m_editAdapter.IsValid = true; // hack to avoid unmodifiedObject exception
                EditAdapterCommand eac = new EditAdapterCommand(AppContainer.Config, m_editAdapter.Project.Name, oldAdapter, m_editAdapter);
                if (m_locks != null)
                    eac.MoveLockToUIManagedLocks(m_locks[0]);

                // With an unchanged name, the result is the edit command as passed through the
                // child. A rename is wrapped with schema dependencies. If the child asks for it
                // and message paths refer to the old path, the dependency command is returned
                // without the child's specific command.
                if (m_editAdapter.Name == m_adapterName)
                    return SpecificAdapterContent.CreateAdapterSpecificCommand(AppContainer.Config, eac);
                else
                {
                    EditCommand msgPathsCmd = AppContainer.Config.CreateAdapterWithSchemaDependenciesEditCommands(
                            oldAdapter.Project.Name, eac);
                    if (SpecificAdapterContent.CheckForAdapterChangeInPathsAndEndpoints){
                        Dictionary<string, MessagePath> messagePaths = new Dictionary<string, MessagePath>();
                        AppContainer.Config.CheckForAdapterChangeInMessagePaths(oldAdapter.Project.Name, m_adapterPath, m_editAdapter.Path, messagePaths);
                        if (messagePaths.Count > 0)
                            return AppContainer.Config.CreateDependenciesEditCommands(msgPathsCmd, null, null, null, null, messagePaths, null);
                    }

                    msgPathsCmd = SpecificAdapterContent.CreateAdapterSpecificCommand(AppContainer.Config, msgPathsCmd);

                    return msgPathsCmd;
                }
            }
            else
            {
                // creating a adapterication.  create endpoint
                newAdapter = true;
                EditCommand cmd = new CreateAdapterCommand(
                    AppContainer.Config.ConfigVersion, AppContainer.Project.Name, m_editAdapter);
                cmd = SpecificAdapterContent.CreateAdapterSpecificCommand(AppContainer.Config, cmd);

                // For WSAdapter and RESTWSAdapter check endpoint limitation in WSAdapterSubForm.cs (ConfigTool). For other adapters check here.
                if (m_editAdapter.Type().Equals("WSAdapter") || m_editAdapter.Type().Equals("RESTWSAdapter"))
                    return cmd;

                // Check number of endpoints in configuration, show message to user if limit is reached
                ConfigObjectCountVisitor counter = new ConfigObjectCountVisitor();
                // Counts endpoints across the configuration. For example, with MaxEndpoints 10 and
                // 10 endpoints present, the message is shown and only the create command is
                // returned, so the adapter is still created but has no default endpoint.
                AppContainer.Config.accept(counter);
                if (counter.EndpointCount >= SystemLimits.Instance.MaxEndpoints)
                {
                    AppContainer.ShowMessageBox("Maximum number of endpoints has been reached for this appliance.\nYou cannot create a new endpoint.", "Error");
                    return cmd;
                }

                // must create a default endpoint
                CompositeEditCommand cec = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                cec.AddCommand(cmd);
                Endpoint ep = AppContainer.Config.UIObjectFactory.CreateEndpoint(m_editAdapter);
                // The name starts from "Endpoint" and is made unique against the adapter's own
                // endpoints through CheckForEndpointNameUsed.
                string name = StringUtility.GetUniqueName("Endpoint", m_editAdapter.CheckForEndpointNameUsed);
                ep.Name = name;
                CreateEndpointCommand epCmd = new CreateEndpointCommand(
                    AppContainer.Config.ConfigVersion, m_editAdapter.Path, ep);
                cec.AddCommand(epCmd);
                return cec;
            }
        }

        public List<Lock> ApplyChangesComplete()
        {
            // Reset adapter path and name, which are used for locking and deltas.
            m_adapterPath = m_editAdapter.Path;
            m_adapterName = m_editAdapter.Name;

            // Refresh editable adapter with updated one
            m_editAdapter = AppContainer.Config.ResolveAdapter(m_adapterPath);
            DataContext = m_editAdapter;

            // Handle Visibility issues
            Load(m_editAdapter);

            if (m_host != null)
                m_host.Title = "Adapter: " + m_adapterPath;

            // Both conditions are needed: only a create in this apply, and only when requested.
            if(newAdapter && useCreateTEPane)
                AppContainer.layout.OpenCreateTriggerEndpointPane(m_editAdapter);

            // Return acquired locks so that they won't be released by EditDlg
            return m_locks;
        }

        public List<Lock> CancelChanges()
        {
            // Reset edit adapter to model adapter
            m_editAdapter = AppContainer.Config.ResolveAdapter(m_adapterPath);
            DataContext = m_editAdapter;

            // Handle Visibility issues
            Load(m_editAdapter);

            // Return acquired locks so that they won't be released by EditDlg
            return m_locks;
        }

        public void GetObjectFocus()
        {
            name.Focus();
            name.SelectAll();
        }

        public int GetContextHelpID()
        {
            return SpecificAdapterContent.GetContextHelpID();
        }

        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return SpecificAdapterContent.ExportEditableObject(xmlDoc);
        }

        /// <summary>
        /// Key content is a one-element array holding the path. CreateKeyContent builds the same
        /// shape from a given path so keys can be matched.
        /// </summary>
        public string[] GetKeyContent()
        {
            return new string[] { m_adapterPath };
        }
        public static string[] CreateKeyContent(string adapter)
        {
            return new string[] { adapter };
        }

        #region XML stuff
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("BaseAdapterContent");
            elem.SetAttribute("Adapter", m_adapterPath);

            string s = SpecificAdapterContent.GetType().ToString();

            // Drops the namespace, so "A.B.AccessAdapterContent" becomes "AccessAdapterContent",
            // which matches the cases in Import.
            s = s.Substring(s.LastIndexOf('.') + 1);

            elem.SetAttribute("Type", s);

            return elem;
        }

        public void Import(XmlElement elem)
        {
            try
            {
                string s2 = elem.Attributes.GetNamedItem("Type").Value;
                // An unrecognised type adds no child and keeps the previous
                // SpecificAdapterContent.
                switch (s2)
                {
                    case "AccessAdapterContent":
                        AccessAdapterContent aac = new AccessAdapterContent();
                        SpecificAdapterContent = aac;
                        MainStackPanel.Children.Add(aac);
                        break;

                    case "SmtpAdapterContent":
                        SmtpAdapterContent smac = new SmtpAdapterContent();
                        SpecificAdapterContent = smac;
                        MainStackPanel.Children.Add(smac);
                        break;

                    case "TCPAdapterContent":
                        TCPAdapterContent tcpac = new TCPAdapterContent();
                        SpecificAdapterContent = tcpac;
                        MainStackPanel.Children.Add(tcpac);
                        break;

                    case "RESTClientAdapterContent":
                        RESTClientAdapterContent restca = new RESTClientAdapterContent();
                        SpecificAdapterContent = restca;
                        MainStackPanel.Children.Add(restca);
                        break;

                    case "MqttAdapterContent": // MQTT
                        MqttAdapterContent mqttac = new MqttAdapterContent();
                        SpecificAdapterContent = mqttac;
                        MainStackPanel.Children.Add(mqttac);
                        break;
                }

                // The child has to be assigned before this call, because InitializeContent calls
                // into it.
                InitializeContent(elem.Attributes.GetNamedItem("Adapter").Value);
            }
            catch (Exception e1)
            {
                // Any failure is rethrown as an XmlException with the original as inner exception,
                // including a missing attribute, where GetNamedItem returns null.
                throw new XmlException("Unexpected XML format at BaseAdapterContent.Import(XmlElement)", e1);
            }
        }
        #endregion

        private bool newAdapter = false;
        public string AdapterName => m_adapterName;
    }

}//end namespace

/*
 * Shows a filterable list of endpoints, either for one adapter or for every adapter in the
 * project, and lets the user create, import, or open endpoints from it. The constructor registers
 * for endpoint-change notifications with AppContainer. Setting Host hooks the hosting pane's
 * Closed event, and closing the pane undoes that registration and reports the adapter name through
 * the registered callback. Loading the control and every endpoint notification rebuild
 * EndpointOptsList from the project, keeping only endpoints that match the filter type. Creating
 * an endpoint first checks the configuration-wide endpoint limit, then either opens the
 * new-endpoint pane directly or offers a menu of adapters allowed by the filter and licensing.
 * Importing parses exported XML, checks the adapter type, and submits a CreateEndpointCommand.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.ConfigTool.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for EndpointOptsManager.xaml
    /// </summary>
    public partial class EndpointOptsManager : UserControl, IPaneContent
    {
        /// <summary>
        /// Each endpoint's Path is compared with this value while the list is built, and the
        /// matching view model is marked Selected. It must be set before UpdateEndpointOptsList
        /// runs to take effect; changing it later marks nothing until the next rebuild.
        /// </summary>
        public string SelectedEndpointPath = "";

        /// <summary>
        /// Reference to the Adapter that this adapter view is being shown for. This may be null, in which case all adapters collections will be shown
        /// </summary>
        Adapter m_adapter = null;
        /// <summary>
        /// Decides which endpoints are listed, which adapters the new-endpoint menu offers, which
        /// help topic opens, and the flag passed when opening endpoint panes, which is true for
        /// every filter except Auto.
        /// </summary>
        TransactionManager.TFilter m_filterType;
        /// <summary>
        /// Receives the chosen endpoint path, together with the filter type, through
        /// SetSelectedEndpoint.
        /// </summary>
        public ITransaction m_transaction;

        /// <summary>
        /// Backing store for the list the control binds to through DataContext.
        /// UpdateEndpointOptsList clears and refills it on each rebuild, and an import appends to
        /// it directly.
        /// </summary>
        private ObsConfigObjCollection<EndpointOptsViewModel> endpointOptsList = new ObsConfigObjCollection<EndpointOptsViewModel>();
        public ObsConfigObjCollection<EndpointOptsViewModel> EndpointOptsList
        {
            get
            {
                return endpointOptsList;
            }
            set
            {
                endpointOptsList = value;
            }
        }

        /// <summary>
        /// Only one callback is kept, so a second RegisterNotifyClosed replaces the first. The
        /// callback receives the adapter name, or an empty string when the pane lists all adapters.
        /// </summary>
        private Action<String> m_notifyClosed;

        /// <summary>
        /// Constructor when an Adapter is being shown
        /// </summary>
        /// <param name="adapter">Reference to the Adapter that this adapter view is being shown for</param>
        /// <param name="transaction">The token for events to link back to this pane</param>
        public EndpointOptsManager(ITransaction transaction, TransactionManager.TFilter filterType, Adapter adapter)
        {
            // Registration happens as soon as the pane is constructed. In this class the only
            // unregistration is in pane_Closed, which runs only after Host has been set, so a pane
            // that never gets a host stays registered.
            AppContainer.RegisterForEndpointNotifications(NotifyEndpointChanges);
            m_transaction = transaction;
            m_filterType = filterType;
            m_adapter = adapter;

            InitializeComponent();
        }

        /// <summary>
        /// Used to allow access to the busy control.
        /// </summary>
        /// <returns></returns>
        public BusyControl GetBusyControl()
        {
            return busy;
        }
        /// <summary>
        /// Register a function to be called when this pane closes
        /// </summary>
        /// <param name="notifyClosed"></param>
        public void RegisterNotifyClosed(Action<string> notifyClosed)
        {
            m_notifyClosed = notifyClosed;
        }

        /// <summary>
        /// Stays null until the hosting pane assigns itself through Host.
        /// </summary>
        private ViewPane m_host=null;
        /// <summary>
        /// The pane hosting this view
        /// </summary>
        public ViewPane Host 
        {
            get
            {
                return m_host;
            }
            set
            {
                // The value must be a non-null pane, because the next statement subscribes to its
                // Closed event. Each assignment adds one more Closed handler.
                m_host = value;

                // when host is set, we attach to its Closed event so we can unregister for notifications
                m_host.Closed += pane_Closed;
            }
        }

        private void pane_Closed (object sender, RoutedEventArgs e)
        {
            // Detaching first means a later Closed event from the same host does not run this
            // cleanup again.
            m_host.Closed -= pane_Closed;

            AppContainer.UnRegisterForEndpointNotifications(NotifyEndpointChanges);   // although we will also be de-registered after returning from this method

            if (m_notifyClosed != null)
            {
                // When the pane lists every adapter, m_adapter is null and the callback receives
                // an empty name.
                String adapterName = "";
                if (m_adapter != null)
                {
                    adapterName = m_adapter.Name;
                }
                m_notifyClosed(adapterName);
            }
        }

        public void SetSelectedEndpoint(string selectedEndpoint)
        {
            // Forwards the endpoint path and this pane's filter type to the transaction.
            m_transaction.SetEndpoint(selectedEndpoint, m_filterType);
        }

        /// <summary>
        /// We use the Loaded event of the pane contained so that we don't get multiple calls to Initialise etc. if the pane is moved around
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // load pane etc.
            UpdateEndpointOptsList();

            // DataContext is set after the list is filled, so bindings to EndpointOptsList see the
            // populated collection when they first evaluate.
            this.DataContext = this;

            // set default focus
            newEndpointOptsButton.Focus();
        }

        /// <summary>
        /// Function to refresh the view when a notification of new Endpoints is received
        /// </summary>
        private void NotifyEndpointChanges ()
        {
            // Every notification rebuilds the whole list rather than patching it, which also
            // reapplies the SelectedEndpointPath selection.
            UpdateEndpointOptsList();
        }
        /// <summary>
        /// Updates the list of adapter options being shown
        /// </summary>
        public void UpdateEndpointOptsList()
        {
            // Clearing first keeps repeated notifications from piling up duplicate entries.
            EndpointOptsList.Clear();

            // A null m_adapter means the pane covers all project adapters, and view models are
            // then created with their third argument set to true.
            if (m_adapter == null)
            {
                // if no specific adapter was specified, then we are showing all adapters
                // hence we need to get all Endpoints from all adapters
                foreach (Adapter adapter in AppContainer.Project.Adapters)
                {
                    AddAdapterEndpointsToList(adapter);
                }
            }
            else
            {
                AddAdapterEndpointsToList(m_adapter);
            }
        }

        /// <summary>
        /// Exports the adapter into a scratch XmlDocument only to read its Type attribute, then
        /// filters its endpoints. With the Auto filter, only endpoints whose adapter name is
        /// exactly "Automation" are kept. With any other filter, endpoints of that adapter are
        /// dropped: DB keeps ten database types, SQLOnlyDB keeps eight of them without CouchDB and
        /// MongoDB, and any other filter keeps everything except those ten. For example, under
        /// TFilter.IT a MySqlAdapter endpoint reaches the break in the last switch and is skipped,
        /// while a TCPAdapter endpoint falls to default and is added.
        /// </summary>
        void AddAdapterEndpointsToList(Adapter adapter)
        {
            // create a dummy document, this will be needed to check the adapter type
            System.Xml.XmlDocument document = new XmlDocument();
            // export the configuration for the Adapter, providing the dummy document.
            String adapterType = ((ConfigObject)adapter).Export(document).GetAttribute("Type");


            // The export above has already run, so an adapter with no endpoints still costs one
            // export before returning.
            if (adapter.Endpoints.Count == 0) return; // no Endpoints for this adapter
            foreach (Endpoint endpoint in adapter.Endpoints)
            {
                // The Auto test uses the adapter's Name rather than the exported type string, and
                // Equals here is case-sensitive.
                if (m_filterType == TransactionManager.TFilter.Auto)
                {
                    if (endpoint.Adapter.Name.Equals("Automation"))
                    {
                        // The third argument is true only when the pane lists endpoints from all
                        // adapters.
                        EndpointOptsViewModel endpointOptsViewModel = new EndpointOptsViewModel(endpoint, this, m_adapter == null );
                        if (endpoint.Path == SelectedEndpointPath) endpointOptsViewModel.Selected = true;
                        EndpointOptsList.Add(endpointOptsViewModel);
                    }
                }
                else
                {
                    if(!endpoint.Adapter.Name.Equals("Automation")) { 

                        switch (m_filterType)
                        {
                            case TransactionManager.TFilter.DB:
                                switch (adapterType)
                                {
                                    case "MsSqlAdapter":
                                    case "MySqlAdapter":
                                    case "OracleAdapter":
                                    case "AccessAdapter":
                                    case "PostgreSqlAdapter":
                                    case "iDB2Adapter":
                                    case "zDB2Adapter":
                                    case "DB2Adapter":
                                    case "CouchDBAdapter":
                                    case "MongoDBAdapter":
                                        EndpointOptsViewModel endpointOptsViewModel1 = new EndpointOptsViewModel(endpoint, this, m_adapter == null );
                                        if (endpoint.Path == SelectedEndpointPath) endpointOptsViewModel1.Selected = true;
                                        EndpointOptsList.Add(endpointOptsViewModel1);
                                        break;
                                }
                                // The inner break only leaves the type switch. This continue skips
                                // the general switch below, so DB-filtered endpoints are never
                                // considered twice.
                                continue;
                            // Same as the DB case, but CouchDB and MongoDB endpoints are left out.
                            case TransactionManager.TFilter.SQLOnlyDB:
                                switch (adapterType)
                                {
                                    case "MsSqlAdapter":
                                    case "MySqlAdapter":
                                    case "OracleAdapter":
                                    case "AccessAdapter":
                                    case "PostgreSqlAdapter":
                                    case "iDB2Adapter":
                                    case "zDB2Adapter":
                                    case "DB2Adapter":
                                        EndpointOptsViewModel endpointOptsViewModel1 = new EndpointOptsViewModel(endpoint, this, m_adapter == null );
                                        if (endpoint.Path == SelectedEndpointPath) endpointOptsViewModel1.Selected = true;
                                        EndpointOptsList.Add(endpointOptsViewModel1);
                                        break;
                                }
                                continue;
                        }
                        // This switch is reached only for filters other than Auto, DB and
                        // SQLOnlyDB. The database types listed fall through to break and are
                        // excluded, and every other type is added in default.
                        switch (adapterType)
                        {
                            case "MsSqlAdapter":
                                break;
                            case "MySqlAdapter":
                                break;
                            case "OracleAdapter":
                                break;
                            case "AccessAdapter":
                                break;
                            case "PostgreSqlAdapter":
                                break;
                            case "iDB2Adapter":
                                break;
                            case "zDB2Adapter":
                                break;
                            case "DB2Adapter":
                                break;
                            case "CouchDBAdapter":
                                break;
                            case "MongoDBAdapter":
                                break;
                            default:
                                EndpointOptsViewModel endpointOptsViewModel = new EndpointOptsViewModel(endpoint, this, m_adapter == null );
                                if (endpoint.Path == SelectedEndpointPath) endpointOptsViewModel.Selected = true;
                                EndpointOptsList.Add(endpointOptsViewModel);
                                break;

                        }


                    }
                }
            }
        }

        /// <summary>
        /// Create a new endpoint selecting from a drop down choice of types.  Menu item click events handled via inline function.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewEndpointOpts_Click(object sender, RoutedEventArgs e)
        {
            // The visitor counts endpoints across the whole configuration, not just this adapter.
            // For example, with MaxEndpoints at 100 and 100 endpoints already present, creation is
            // refused.
            ConfigObjectCountVisitor visitor = new ConfigObjectCountVisitor();
            AppContainer.Config.accept( visitor);
            if (visitor.EndpointCount >= SystemLimits.Instance.MaxEndpoints)
            {
                string msg = string.Format("Maximum number of endpoints has been reached for this appliance.\nYou cannot create a new endpoint.");
                AppContainer.ShowMessageBox(msg, "Error");
                return;
            }
            // With a fixed adapter no menu is needed. The second argument is false only for the
            // Auto filter.
            if (m_adapter != null)
            {
                AppContainer.layout.OpenNewEndpointPane(m_adapter, (m_filterType != TransactionManager.TFilter.Auto));
                return;
            }

            // Built fresh on each click, with one item for each adapter the current filter and
            // licensing allow.
            ContextMenu cm = new ContextMenu();

            foreach (Adapter adapter in AppContainer.Project.Adapters)
            {
                MenuItem menuItem = null;
                System.Xml.XmlDocument document = new XmlDocument();
                String adapterType = adapter.Export(document).GetAttribute("Type");

                // PLCAdapter is offered only under Auto. The eight SQL types are offered under DB
                // or SQLOnlyDB when licensed, and CouchDB and MongoDB only under DB. The
                // messaging, web service, REST and FTP types are offered under IT when licensed.
                // SmtpAdapter is offered under IT with no license check, and any unlisted type
                // gets no item.
                switch (adapterType)
                {
                    case "PLCAdapter":
                        if (m_filterType == TransactionManager.TFilter.Auto)
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "Automation:  " + adapter.Path;
                        }
                        break;
                    case "OracleAdapter":
                        if (((m_filterType == TransactionManager.TFilter.DB) || (m_filterType == TransactionManager.TFilter.SQLOnlyDB))
                            && (AppContainer.LicenseActivation.IsOracleLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "Oracle:  " + adapter.Path;
                        }
                        break;
                    case "MsSqlAdapter":
                        if (((m_filterType == TransactionManager.TFilter.DB) || (m_filterType == TransactionManager.TFilter.SQLOnlyDB))
                            && ( AppContainer.LicenseActivation.IsMSSQLLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "MSSQL:  " + adapter.Path;
                        }
                        break;
                    case "MySqlAdapter":
                        if (((m_filterType == TransactionManager.TFilter.DB) || (m_filterType == TransactionManager.TFilter.SQLOnlyDB))
                            && ( AppContainer.LicenseActivation.IsMySQLLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "MySQL:  " + adapter.Path;
                        }
                        break;
                    case "PostgreSqlAdapter":
                        if (((m_filterType == TransactionManager.TFilter.DB) || (m_filterType == TransactionManager.TFilter.SQLOnlyDB))
                            && ( AppContainer.LicenseActivation.IsPostgreSqlLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "PostgreSql:  " + adapter.Path;
                        }
                        break;
                    case "iDB2Adapter":
                        if (((m_filterType == TransactionManager.TFilter.DB) || (m_filterType == TransactionManager.TFilter.SQLOnlyDB))
                            && (AppContainer.LicenseActivation.IsiDB2Licensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "iDB2:  " + adapter.Path;
                        }
                        break;
                    case "zDB2Adapter":
                        if (((m_filterType == TransactionManager.TFilter.DB) || (m_filterType == TransactionManager.TFilter.SQLOnlyDB))
                             && ( AppContainer.LicenseActivation.IszDB2Licensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "zDB2:  " + adapter.Path;
                        }
                        break;
                    case "DB2Adapter":
                        if (((m_filterType == TransactionManager.TFilter.DB) || (m_filterType == TransactionManager.TFilter.SQLOnlyDB))
                             && ( AppContainer.LicenseActivation.IsDB2Licensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "DB2:  " + adapter.Path;
                        }
                        break;
                    case "AccessAdapter":
                        if (((m_filterType == TransactionManager.TFilter.DB) || (m_filterType == TransactionManager.TFilter.SQLOnlyDB))
                            && ( AppContainer.LicenseActivation.IsAccessLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "Access/Excel:  " + adapter.Path;
                        }
                        break;
                    case "CouchDBAdapter":
                        if ((m_filterType == TransactionManager.TFilter.DB)
                            && ( AppContainer.LicenseActivation.IsCouchDBLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "CouchDB:  " + adapter.Path;
                        }
                        break;
                    case "MongoDBAdapter":
                        if ((m_filterType == TransactionManager.TFilter.DB)
                            && ( AppContainer.LicenseActivation.IsMongoDBLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "MongoDB:  " + adapter.Path;
                        }
                        break;

                    case "JmsAdapter":
                        if ((m_filterType == TransactionManager.TFilter.IT)
                            && ( AppContainer.LicenseActivation.IsJMSLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "JMS:  " + adapter.Path;
                        }
                        break;
                    case "JmsOWLAdapter":
                        if ((m_filterType == TransactionManager.TFilter.IT)
                            && ( AppContainer.LicenseActivation.IsJMSOWLLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "JMS OWL:  " + adapter.Path;
                        }
                        break;
                    case "JmsAMQAdapter":
                        if ((m_filterType == TransactionManager.TFilter.IT)
                            && ( AppContainer.LicenseActivation.IsJMSAMQLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "JMS AMQ:  " + adapter.Path;
                        }
                        break;
                    case "JmsXMSAdapter":
                        if ((m_filterType == TransactionManager.TFilter.IT)
                            && (AppContainer.LicenseActivation.IsJMSXMSLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "JMS XMS:  " + adapter.Path;
                        }
                        break;
                    case "WmqAdapter":
                        if ((m_filterType == TransactionManager.TFilter.IT)
                            && (AppContainer.LicenseActivation.IsWMQLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "WMQ:  " + adapter.Path;
                        }
                        break;
                    case "MqttAdapter":
                        if ((m_filterType == TransactionManager.TFilter.IT)
                            && (AppContainer.LicenseActivation.IsMqttLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "MQTT:  " + adapter.Path;
                        }
                        break;
                    case "MsMqAdapter":
                        if ((m_filterType == TransactionManager.TFilter.IT)
                            && (AppContainer.LicenseActivation.IsMSMQLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "MSMQ:  " + adapter.Path;
                        }
                        break;
                    case "TCPAdapter":
                        if ((m_filterType == TransactionManager.TFilter.IT)
                            && ( AppContainer.LicenseActivation.IsTCPLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "TCP/IP:  " + adapter.Path;
                        }
                        break;
                    case "WSAdapter":
                        if ((m_filterType == TransactionManager.TFilter.IT)
                            && (AppContainer.LicenseActivation.IsWSLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "WS:  " + adapter.Path;
                        }
                        break;
                    case "WSClientAdapter":   // WS Client
                        if ((m_filterType == TransactionManager.TFilter.IT)
                            && (AppContainer.LicenseActivation.IsWSClientLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "WS Client:  " + adapter.Path;
                        }
                        break;
                    case "RESTWSAdapter":   // REST WS
                        if ((m_filterType == TransactionManager.TFilter.IT)
                            && ( AppContainer.LicenseActivation.IsRESTWSLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "REST WS:  " + adapter.Path;
                        }
                        break;
                    case "RESTWSClientAdapter":   // REST WS CLIENT
                        if ((m_filterType == TransactionManager.TFilter.IT)
                            && ( AppContainer.LicenseActivation.IsRESTWSClientLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "REST WS Client:  " + adapter.Path;
                        }
                        break;
                    case "RESTClientAdapter":
                        if ((m_filterType == TransactionManager.TFilter.IT)
                            && ( AppContainer.LicenseActivation.IsRESTClientLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "REST Client:  " + adapter.Path;
                        }
                        break;
                    case "SmtpAdapter":
                        if (m_filterType == TransactionManager.TFilter.IT)
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "Email:  " + adapter.Path;
                        }
                        break;
                    case "FtpAdapter":
                        if ((m_filterType == TransactionManager.TFilter.IT) 
                            && ( AppContainer.LicenseActivation.IsFtpLicensed(false)))
                        {
                            menuItem = new MenuItem();
                            menuItem.Header = "FTP:  " + adapter.Path;
                        }
                        break;
                    default: break;
                }

                // menuItem stays null when the filter or license excluded the adapter. The Tag
                // carries the adapter to EndpointOptsTypeSelectComplete.
                if (menuItem != null)
                {
                    menuItem.Tag = adapter; // keep a reference to the adapter
                    menuItem.Click += new RoutedEventHandler(EndpointOptsTypeSelectComplete);
                    cm.Items.Add(menuItem);
                }
            }

            // The menu opens under the new-endpoint button. If no adapter qualified, it opens with
            // no items.
            cm.PlacementTarget = newEndpointOptsButton;
            cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            cm.IsOpen = true;
        }


        /// <summary>
        /// Detaches itself from the clicked item, reads the adapter stored in its Tag, and opens
        /// the new-endpoint pane with the same Auto-dependent flag used for a fixed adapter. The
        /// casts assume the sender is a MenuItem from the menu built in NewEndpointOpts_Click.
        /// </summary>
        private void EndpointOptsTypeSelectComplete(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).Click -= EndpointOptsTypeSelectComplete;
            Adapter adapter = (sender as MenuItem).Tag as Adapter;
                   AppContainer.layout.OpenNewEndpointPane(adapter, (m_filterType != TransactionManager.TFilter.Auto));
        }

        private void EditEndpointSelectComplete(object sender, RoutedEventArgs e)
        {
            string endpointpath = (sender as MenuItem).Header as string;
        }


        /// <summary>
        /// Edit Endpoint
        /// </summary>
        private void endpointOpts_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Acts only when the selection is an EndpointOptsViewModel. It opens the endpoint it
            // wraps for editing, with the flag false only under the Auto filter.
            if (endpointOptsListBox.SelectedItem is EndpointOptsViewModel)
            {
                EndpointOptsViewModel endpointOptsControl = endpointOptsListBox.SelectedItem as EndpointOptsViewModel;

            AppContainer.layout.OpenEndpointPane(endpointOptsControl.m_EndpointOpts, true, (m_filterType != TransactionManager.TFilter.Auto));
        }
        }

        private void SelectEndpointOptsControl_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void SelectEndpointOptsControl_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Auto uses the Automation help topic. Every other filter shares the Adapter_Endpoints topic.
            if (m_filterType == TransactionManager.TFilter.Auto)
            {
                Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Select_Automation_Endpoint); return;
            }
            else
            {
                Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Adapter_Endpoints); return;
            }
        }

        private void ImportEndpointOptsButton_OnClickEndpointOpts_Click(object sender, RoutedEventArgs e)
        {
            // With no adapter given, the first "PLCAdapter" is used. If none exists, a warning is
            // shown and nothing is imported. The chosen adapter is used for this import only.
            Adapter adapter = m_adapter ?? AppContainer.Project.Adapters.FirstOrDefault(x => (x.Type() == "PLCAdapter"));
            if (adapter == null)
            {
                AppContainer.ShowStandardWarningMessage("No automation adapter is available for the imported endpoint.");
                return;
            }
            // Same configuration-wide limit as for creating an endpoint. It is checked only after
            // an adapter has been found, so a missing adapter is reported first.
            ConfigObjectCountVisitor visitor = new ConfigObjectCountVisitor();
            AppContainer.Config.accept(visitor);
            if (visitor.EndpointCount >= SystemLimits.Instance.MaxEndpoints)
            {
                string msg = string.Format("Maximum number of endpoints has been reached for this appliance.\nYou cannot create a new endpoint.");
                AppContainer.ShowMessageBox(msg, "Error");
                return;
            }

            // A null result from the dialog ends the import without any message.
            string text = NavigationPaneContent.ShowImportDialog("Endpoint");
            if (text == null)
                return;

            // Paths in the exported text are rewritten to use the current project's name before
            // the XML is parsed.
            text = Project.ChangeProjectNameInPaths(text, ((ConfigObject)AppContainer.Project).Name);

            // Malformed XML and a missing TSConfig root both produce the same warning and import
            // nothing.
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(text);
            }
            catch (XmlException)
            {
                AppContainer.ShowStandardWarningMessage("Imported file did not contain an endpoint.");
                return;
            }
            XmlElement element = document.SelectSingleNode("TSConfig") as XmlElement;
            if (element == null)
            {
                AppContainer.ShowStandardWarningMessage("Imported file did not contain an endpoint.");
                return;
            }
            XmlElement adapterElement = element.SelectSingleNode("Adapter") as XmlElement;
            // If there is no Adapter element, adapterType is null, the comparison below fails, and
            // the warning shows an empty required type.
            String adapterType = adapterElement?.GetAttribute("Type");

            // The exported Type attribute is compared with the adapter's CLR class name, while the
            // message shows adapter.Type(). For example, XML exported from a TCPAdapter endpoint
            // and imported into a PLCAdapter stops here with a warning.
            if (adapterType != adapter.GetType().Name )
            {
                AppContainer.ShowStandardWarningMessage("Adapter type " + adapter.Type() +
                                                        " does not match the type required by the imported endpoint: " +
                                                        adapterType + ".");
                return;
            }

            // A missing Endpoint element leaves this null, and it is passed to the factory as is.
            XmlNode endpoint = element.SelectSingleNode("Endpoint");


            Endpoint newEndpoint = new UIConfigObjectFactory().CreateEndpoint(adapter, endpoint as XmlElement);
            // GetUniqueName uses the adapter's CheckForEndpointNameUsed check to pick a name that
            // does not clash with an existing endpoint on that adapter.
            newEndpoint.Name = StringUtility.GetUniqueName(newEndpoint.Name, adapter.CheckForEndpointNameUsed);
            // The command carries the current configuration version and the target adapter's path
            // along with the new endpoint.
            CreateEndpointCommand command = new CreateEndpointCommand(AppContainer.Config.ConfigVersion, adapter.Path, newEndpoint);
            // The response callback runs through the application dispatcher. Success is silent,
            // ObjectAlreadyExists gets its own message, and every other status shows the generic
            // failure message.
            AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(command, (response, cmd, context) =>
            {
                switch (response.Status)
                {
                    case CommandResponse.CommandStatus.Success:
                        break;
                    case CommandResponse.CommandStatus.ObjectAlreadyExists:
                        AppContainer.ShowMessageBox("Endpoint already exists! Try paste again.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        break;
                    case CommandResponse.CommandStatus.ObjectInvalid:
                    case CommandResponse.CommandStatus.CompositeCommandFailed:
                    default:
                        AppContainer.ShowMessageBox("Paste Endpoint failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        break;
                }
            }, App.Current.Dispatcher, this);
            // The view model is appended as soon as the command is submitted, with its third
            // argument true. Any later endpoint notification rebuilds the list from the project.
            endpointOptsList.Add(new EndpointOptsViewModel(newEndpoint, this, true));
        }
    }
}

/*
 * A WPF user control that lists the project's adapters matching a TFilter kind and lets the user
 * choose an adapter and, when it has several, one of its endpoints, passing the result to the
 * parent ITransaction through SetEndpoint. The constructor cuts the preselected endpoint path down
 * to a short path. UpdateAdapterList rebuilds the list when the control loads and whenever
 * AppContainer reports adapter or endpoint changes, marking the adapter named in that short path
 * as selected. Each view model is built with a reference to this control, and the public
 * SetSelectedEndpoint and EditEndpoint methods take a view model or an adapter name. A "new"
 * button opens a license-filtered menu whose item tags pick which adapter creation pane the layout
 * opens. Endpoint option panes are tracked per adapter name so each opens only once, and closing
 * the host pane closes them and drops the change registrations.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.ConfigTool.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.HelpInterface;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    using static TransactionManager;

    public partial class DBAppSelectManager : UserControl, IPaneContent
    {
        /// <summary>
        /// Sent to the parent's SetEndpoint when SetSelectedEndpoint receives a null adapter, in
        /// place of an endpoint path.
        /// </summary>
        private const string Unselected = "Unselected";

        /// <summary>
        /// Emptied and refilled in place by UpdateAdapterList; XAML reaches it through the
        /// AdapterList property once UserControl_Loaded sets DataContext to this control.
        /// </summary>
        private ObsConfigObjCollection<DBAppSelectViewModel> adapterList = new ObsConfigObjCollection<DBAppSelectViewModel>();
        /// <summary>
        /// Fixed at construction; it decides which adapters are listed, which set of adapter types
        /// the "new" menu offers, and which help topic opens.
        /// </summary>
        private TFilter m_filterType;

        /// <summary>
        /// Receives every endpoint choice through SetEndpoint and is also handed to each endpoint
        /// manager pane opened by EditEndpoint.
        /// </summary>
        public ITransaction m_parent;
        /// <summary>
        /// Starts as the constructor's schemaSelected value; every later selection or clearing
        /// through this control sets it back to false.
        /// </summary>
        public bool EndpointSchemaSelected = false;

        /// <summary>
        /// Full path of the endpoint chosen before this control opened; an empty or null value
        /// means nothing is preselected.
        /// </summary>
        private string m_selectedEndpointPath = "";
        /// <summary>
        /// Part of the full path after the first backslash found from index 1, e.g.
        /// "Root\Db1\Orders" gives "Db1\Orders".
        /// </summary>
        private string m_selectedEndpointShortPath = "";

        /// <summary>
        /// Called once, from pane_Closed, after the child panes have been closed.
        /// </summary>
        private Action m_notifyClosed;
        private ViewPane m_host;

        /// <summary>
        /// View model from the latest SetSelectedEndpoint call, kept because the endpoint menu
        /// handlers run later and must update the same item.
        /// </summary>
        private DBAppSelectViewModel m_vm;
        /// <summary>
        /// Lets EndpointMenu_Closed tell an item click (set true by EndpointSelectComplete) from a
        /// menu dismissed without a choice; it relies on the item's Click being raised before the
        /// menu's Closed event.
        /// </summary>
        private bool m_selectionCompleted;
        /// <summary>
        /// Endpoint option panes keyed by adapter name; an entry lives from EditEndpoint until the
        /// pane reports back through EditEndpointComplete or the host closes.
        /// </summary>
        private Dictionary<string, EndpointOptsManager> m_endpointManagerDict = new Dictionary<string, EndpointOptsManager>();

        public DBAppSelectManager(ITransaction parent, string selectedEndpointPath, bool schemaSelected, TFilter filterType)
        {
            this.m_parent = parent;
            m_selectedEndpointPath = selectedEndpointPath;
            EndpointSchemaSelected = schemaSelected;

            // Searching from index 1 skips a backslash at index 0, so "\Root\Db1\Orders" also
            // yields "Db1\Orders"; a path with no later backslash leaves the short path empty.
            if (!string.IsNullOrEmpty(m_selectedEndpointPath))
            {
                int adapterNameEndIndex = m_selectedEndpointPath.IndexOf('\\', 1);
                if (adapterNameEndIndex != -1)
                {
                    m_selectedEndpointShortPath = m_selectedEndpointPath.Substring(adapterNameEndIndex + 1);
                }
            }

            m_filterType = filterType;

            // The XAML parts (dbListBox, busy) exist only after this call.
            InitializeComponent();

            // These delegates keep this control reachable from AppContainer, so they have to be
            // removed in pane_Closed or closed instances would keep rebuilding their lists.
            AppContainer.RegisterForAdapterNotifications(NotifyAdapterChanges);
            AppContainer.RegisterForEndpointNotifications(NotifyEndpointChanges);
        }

        /// <summary>
        /// Gives the hosting pane the busy indicator declared in this control's XAML.
        /// </summary>
        public BusyControl GetBusyControl()
        {
            return this.busy;
        }

        public ObsConfigObjCollection<DBAppSelectViewModel> AdapterList
        {
            get
            {
                return this.adapterList;
            }
            set
            {
                this.adapterList = value;
            }
        }

        /// <summary>
        /// Stores one callback; a second call replaces the first.
        /// </summary>
        public void RegisterNotifyClosed(Action notifyClosed)
        {
            this.m_notifyClosed = notifyClosed;
        }

        public ViewPane Host
        {
            get
            {
                return this.m_host;
            }
            set
            {
                this.m_host = value;
                // Each assignment adds another Closed handler to the new pane; pane_Closed removes
                // the handler only from the pane held at the time it runs.
                this.m_host.Closed += new RoutedEventHandler(pane_Closed);
            }
        }

        private void pane_Closed(object sender, RoutedEventArgs e)
        {
            // Detaching first keeps a later Closed event on the same pane from running the cleanup
            // a second time.
            this.m_host.Closed -= new RoutedEventHandler(pane_Closed);

            AppContainer.UnRegisterForAdapterNotifications(NotifyAdapterChanges);
            AppContainer.UnRegisterForEndpointNotifications(NotifyEndpointChanges);

            // Closes every endpoint manager pane this control opened, then empties the dictionary
            // so no stale entries remain.
            foreach (KeyValuePair<string, EndpointOptsManager> pair in this.m_endpointManagerDict)
            {
                pair.Value.Host.Close();
            }
            this.m_endpointManagerDict.Clear();

            if (this.m_notifyClosed != null)
            {
                this.m_notifyClosed();
            }
        }

        /// <summary>
        /// The list is filled before DataContext is set, so the first binding pass already sees the
        /// adapters and the preselected entry.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateAdapterList();
            this.DataContext = this;
            this.dbListBox.Focus();
        }

        private void NotifyAdapterChanges()
        {
            UpdateAdapterList();
        }

        private void NotifyEndpointChanges()
        {
            UpdateAdapterList();
        }

        public void UpdateAdapterList()
        {
            string selectedAdapter = "";

            // The adapter name is the short path text before its first backslash, e.g.
            // "Db1\Orders" gives "Db1"; with no backslash no adapter is preselected.
            if (!string.IsNullOrEmpty(m_selectedEndpointShortPath))
            {
                int slashIndex = m_selectedEndpointShortPath.IndexOf('\\');
                if (slashIndex != -1)
                {
                    selectedAdapter = m_selectedEndpointShortPath.Substring(0, slashIndex);
                }
            }

            // A full rebuild: Selected states the user set on earlier view models are lost, and
            // only the adapter named in the constructor's path is marked again.
            AdapterList.Clear();

            foreach (Adapter app in AppContainer.Project.Adapters)
            {
                // Adapters with no endpoints are never listed, whatever the filter.
                if (app.Endpoints.Count > 0)
                {
                    // DB takes any DbAdapter; SQLOnlyDB takes a DbAdapter whose first endpoint is
                    // not a NoSQL database; IT takes anything that is neither a DbAdapter nor an
                    // AutomationAdapter; BiDirectional takes adapters reporting bidirectional
                    // endpoints. Any other filter value leaves the list empty.
                    if ((m_filterType == TFilter.DB && app is DbAdapter)
                        || (m_filterType == TFilter.SQLOnlyDB && app is DbAdapter && !app.Endpoints[0].IsNoSQLDB)
                        || (m_filterType == TFilter.IT && !(app is DbAdapter) && !(app is AutomationAdapter))
                        || (m_filterType == TFilter.BiDirectional && app.HasBiDirectionalEndpoints))
                    {
                        DBAppSelectViewModel newVM = new DBAppSelectViewModel(app, this);

                        // Matched by adapter name only; the view model's SelectedEndpoint gets the
                        // whole short path such as "Db1\Orders", not just the endpoint part.
                        if (app.Name == selectedAdapter)
                        {
                            newVM.Selected = true;
                            newVM.SelectedEndpoint = m_selectedEndpointShortPath;
                        }

                        AdapterList.Add(newVM);
                    }
                }
            }
        }

        private void NewDBApp_Click(object sender, RoutedEventArgs e)
        {
            // The limit is checked before any menu is built, so at the limit the user sees only
            // the message.
            if (AppContainer.MaxAdapterLimitReached(null, "create"))
            {
                AppContainer.ShowMessageBox("Maximum adapter limit has been reached.");
                return;
            }

            ContextMenu newDBAppMenu = new ContextMenu();
            MenuItem item;

            // DB and SQLOnlyDB get database adapter types; every other filter value, including IT
            // and BiDirectional, gets the messaging and service types in the else branch.
            if (m_filterType == TFilter.DB || m_filterType == TFilter.SQLOnlyDB)
            {
                item = new MenuItem();

                // Each entry appears only when its license check passes; its Tag is the key
                // DBAppTypeSelectComplete switches on, so a Tag and its case label must change
                // together.
                if (AppContainer.LicenseActivation.IsOracleLicensed(false))
                {
                    item.Header = "New Oracle Adapter";
                    item.Tag = "Oracle";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }

                if (AppContainer.LicenseActivation.IsMSSQLLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New MSSQL Adapter";
                    item.Tag = "MSSQL";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }

                if (AppContainer.LicenseActivation.IsMySQLLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New MySQL Adapter";
                    item.Tag = "MySQL";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                if (AppContainer.LicenseActivation.IsPostgreSqlLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New PostgreSql Adapter";
                    item.Tag = "PostgreSql";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                if (AppContainer.LicenseActivation.IsiDB2Licensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New DB2 for System i Adapter";
                    item.Tag = "iDB2";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                if (AppContainer.LicenseActivation.IszDB2Licensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New DB2 for System z Adapter";
                    item.Tag = "zDB2";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                if (AppContainer.LicenseActivation.IsDB2Licensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New DB2 Adapter";
                    item.Tag = "DB2";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                // CouchDB and MongoDB are offered for DB only, matching the SQLOnlyDB list filter
                // that leaves out NoSQL databases.
                if (m_filterType == TFilter.DB)
                {
                    if (AppContainer.LicenseActivation.IsCouchDBLicensed(false))
                    {
                        item = new MenuItem();
                        item.Header = "New CouchDB Adapter";
                        item.Tag = "CouchDB";
                        item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                        newDBAppMenu.Items.Add(item);
                    }
                    if (AppContainer.LicenseActivation.IsMongoDBLicensed(false))
                    {
                        item = new MenuItem();
                        item.Header = "New MongoDB Adapter";
                        item.Tag = "MongoDB";
                        item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                        newDBAppMenu.Items.Add(item);
                    }
                }
                if (AppContainer.LicenseActivation.IsAccessLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New Access/Excel Adapter";
                    item.Tag = "Access/Excel";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
            }
            else
            {
                if (AppContainer.LicenseActivation.IsJMSLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New JMS Adapter";
                    item.Tag = "JMS";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                if (AppContainer.LicenseActivation.IsJMSOWLLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New JMS OWL Adapter";
                    item.Tag = "JMSOWL";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                if (AppContainer.LicenseActivation.IsJMSAMQLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New JMS AMQ Adapter";
                    item.Tag = "JMSAMQ";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                if (AppContainer.LicenseActivation.IsJMSXMSLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New JMS XMS Adapter";
                    item.Tag = "JMSXMS";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                if (AppContainer.LicenseActivation.IsWMQLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New WMQ Adapter";
                    item.Tag = "WMQ";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                if (AppContainer.LicenseActivation.IsMqttLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New MQTT Adapter";
                    item.Tag = "MQTT";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                if (AppContainer.LicenseActivation.IsMSMQLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New MSMQ Adapter";
                    item.Tag = "MSMQ";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                if (AppContainer.LicenseActivation.IsTCPLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New TCP/IP Adapter";
                    item.Tag = "TCP";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                if (AppContainer.LicenseActivation.IsWSLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New Web Service Adapter";
                    item.Tag = "WebService";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                if (AppContainer.LicenseActivation.IsWSClientLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New Web Service Client Adapter";
                    item.Tag = "WebServiceClient";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                if (AppContainer.LicenseActivation.IsRESTWSLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New REST Web Service Adapter";
                    item.Tag = "RESTWebService";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                if (AppContainer.LicenseActivation.IsRESTWSClientLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New REST Web Service Client Adapter";
                    item.Tag = "RESTWebServiceClient";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                if (AppContainer.LicenseActivation.IsRESTClientLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New REST Client Adapter";
                    item.Tag = "RESTClient";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
                // The Email entry is always offered; the SMTP license is checked only when it is
                // clicked, in DBAppTypeSelectComplete.
                item = new MenuItem();
                item.Header = "New Email Adapter";
                item.Tag = "Email";
                item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                newDBAppMenu.Items.Add(item);

                if (AppContainer.LicenseActivation.IsFtpLicensed(false))
                {
                    item = new MenuItem();
                    item.Header = "New Ftp Adapter";
                    item.Tag = "FTP";
                    item.Click += new RoutedEventHandler(DBAppTypeSelectComplete);
                    newDBAppMenu.Items.Add(item);
                }
            }
            // The separator is always appended, so with no licensed types the menu still opens
            // holding only the separator.
            newDBAppMenu.Items.Add(new Separator());

            newDBAppMenu.Placement = PlacementMode.Bottom;
            // Opening the menu is all this handler does; the actual work happens in
            // DBAppTypeSelectComplete when an item is clicked.
            newDBAppMenu.IsOpen = true;
        }

        /// <summary>
        /// Maps the clicked item's Tag to the layout method that opens a creation pane for that
        /// adapter type; the branch follows the same filter test as NewDBApp_Click, so each tag is
        /// only looked up in the list it came from.
        /// </summary>
        private void DBAppTypeSelectComplete(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).Click -= new RoutedEventHandler(DBAppTypeSelectComplete);

            // Unknown or missing tags reach the default cases and do nothing.
            string selection = (sender as MenuItem).Tag as string;

            if (m_filterType == TFilter.DB || m_filterType == TFilter.SQLOnlyDB)
            {
                switch (selection)
                {
                    case "Oracle":
                        AppContainer.layout.OpenNewOracleAdapterPane();
                        break;
                    case "MSSQL":
                        AppContainer.layout.OpenNewMSSQLAdapterPane();
                        break;
                    case "MySQL":
                        AppContainer.layout.OpenNewMySQLAdapterPane();
                        break;
                    case "PostgreSql":
                        AppContainer.layout.OpenNewPostgreSqlAdapterPane();
                        break;
                    case "iDB2":
                        AppContainer.layout.OpenNewiDB2AdapterPane();
                        break;
                    case "zDB2":
                        AppContainer.layout.OpenNewzDB2AdapterPane();
                        break;
                    case "DB2":
                        AppContainer.layout.OpenNewDB2AdapterPane();
                        break;
                    case "CouchDB":
                        AppContainer.layout.OpenNewCouchDBAdapterPane();
                        break;
                    case "MongoDB":
                        AppContainer.layout.OpenNewMongoDBAdapterPane();
                        break;
                    case "Access/Excel":
                        AppContainer.layout.OpenNewAccessAdapterPane();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (selection)
                {
                    case "JMS":
                        AppContainer.layout.OpenNewJMSAdapterPane();
                        break;
                    case "JMSOWL":
                        AppContainer.layout.OpenNewJMSOWLAdapterPane();
                        break;
                    case "JMSAMQ":
                        AppContainer.layout.OpenNewJMSAMQAdapterPane();
                        break;
                    case "JMSXMS":
                        AppContainer.layout.OpenNewJMSXMSAdapterPane();
                        break;
                    case "WMQ":
                        AppContainer.layout.OpenNewWMQAdapterPane();
                        break;
                    case "MQTT":
                        AppContainer.layout.OpenNewMqttAdapterPane();
                        break;
                    case "MSMQ":
                        AppContainer.layout.OpenNewMSMQAdapterPane();
                        break;
                    case "TCP":
                        AppContainer.layout.OpenNewTCPAdapterPane();
                        break;
                    case "WebService":
                        AppContainer.layout.OpenNewWSAdapterPane();
                        break;
                    case "WebServiceClient":
                        AppContainer.layout.OpenNewWSClientAdapterPane();
                        break;
                    case "RESTWebService":
                        AppContainer.layout.OpenNewRESTWSAdapterPane();
                        break;
                    case "RESTWebServiceClient":
                        AppContainer.layout.OpenNewRESTWSClientAdapterPane();
                        break;
                    case "RESTClient":
                        AppContainer.layout.OpenNewRESTClientAdapterPane();
                        break;
                    case "Email":
                        // Both paths open the same pane; the flag is false when SMTP is licensed
                        // and true when it is not, and OpenNewSmtpAdapterPane decides what it
                        // means.
                        if (AppContainer.LicenseActivation.IsSmtpLicensed(false))
                        {
                            AppContainer.layout.OpenNewSmtpAdapterPane(false);
                        }
                        else
                        {
                            AppContainer.layout.OpenNewSmtpAdapterPane(true);
                        }
                        break;
                    case "FTP":
                        AppContainer.layout.OpenNewFtpAdapterPane();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the selected adapter's own configuration pane; a double-click with nothing
        /// selected, or on an item that is not a DBAppSelectViewModel, does nothing.
        /// </summary>
        private void db_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dbListBox.SelectedItem is DBAppSelectViewModel)
            {
                DBAppSelectViewModel dbvm = dbListBox.SelectedItem as DBAppSelectViewModel;
                AppContainer.layout.OpenAdapterPane(dbvm.Adapter, true);
            }
        }

        /// <summary>
        /// Opens the endpoint options pane for the named adapter, positioned against that adapter's
        /// name text in the list. A second request for the same name only focuses the pane already
        /// open.
        /// </summary>
        public void EditEndpoint(string selectedAdapter)
        {
            if (m_endpointManagerDict.ContainsKey(selectedAdapter))
            {
                m_endpointManagerDict[selectedAdapter].Host.Focus();
                return;
            }

            // Items whose container is not generated (null) are skipped, so an adapter whose row
            // is not realized gets no pane and the call returns without any effect.
            foreach (object item in dbListBox.ItemsSource)
            {
                ListBoxItem container = dbListBox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                if (container != null)
                {
                    ContentPresenter myContentPresenter = VisualUtility.FindVisualChild<ContentPresenter>(container);
                    if (myContentPresenter != null)
                    {
                        // The name TextBlock lives inside the item's data template, so it is found
                        // through the template with the presenter as its templated parent, not by
                        // a plain child search.
                        TextBlock selectedTextBlock = (TextBlock)myContentPresenter.ContentTemplate.FindName("DBAppNameControl", myContentPresenter);

                        if (selectedTextBlock != null && selectedTextBlock.Text == selectedAdapter)
                        {
                            // The adapter object is resolved again from the full path of the name
                            // rather than taken from the list's view model.
                            Adapter app = AppContainer.Config.ResolveAdapter(AppContainer.GetFullPath(selectedAdapter));
                            EndpointOptsManager man = AppContainer.layout.OpenPositionedEndpointManager(selectedTextBlock, m_parent, m_filterType, selectedAdapter, app);
                            // The close callback removes the dictionary entry, which lets a later
                            // EditEndpoint for the same adapter open a new pane.
                            man.RegisterNotifyClosed(EditEndpointComplete);
                            m_endpointManagerDict.Add(selectedAdapter, man);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removing a name that is not in the dictionary does nothing.
        /// </summary>
        public void EditEndpointComplete(string adapter)
        {
            m_endpointManagerDict.Remove(adapter);
        }

        /// <summary>
        /// Records the view model, then reports a choice in one of three ways: a null adapter
        /// clears it with the Unselected marker, an adapter with exactly one endpoint is reported
        /// at once, and one with several endpoints gets a menu listing them under its name in the
        /// list.
        /// </summary>
        public void SetSelectedEndpoint(Adapter adapter, DBAppSelectViewModel vm)
        {
            m_vm = vm;

            if (adapter == null)
            {
                m_parent.SetEndpoint(Unselected, m_filterType);
                EndpointSchemaSelected = false;
                return;
            }

            // With one endpoint there is nothing to choose, so its ShortPath is passed to the
            // parent without showing a menu.
            if (adapter.Endpoints.Count == 1)
            {
                string path = adapter.Endpoints[0].ShortPath;
                m_parent.SetEndpoint(path, m_filterType);
                m_vm.NotifyEndpoint(path);
                EndpointSchemaSelected = false;
                return;
            }

            // As in EditEndpoint, rows without a generated container are skipped; if the adapter's
            // row is not found, no menu opens and nothing is reported to the parent.
            foreach (object item in dbListBox.ItemsSource)
            {
                ListBoxItem container = dbListBox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                if (container == null)
                {
                    continue;
                }

                ContentPresenter myContentPresenter = VisualUtility.FindVisualChild<ContentPresenter>(container);
                if (myContentPresenter == null)
                {
                    continue;
                }

                TextBlock nameBlock = (TextBlock)myContentPresenter.ContentTemplate.FindName("DBAppNameControl", myContentPresenter);

                if (nameBlock != null && nameBlock.Text == adapter.Name)
                {
                    ContextMenu dbSelectionMenu = new ContextMenu();
                    // The Closed handler is what resets the view model's Selected flag when the
                    // menu is dismissed without a choice.
                    dbSelectionMenu.Closed += new RoutedEventHandler(EndpointMenu_Closed);
                    foreach (Endpoint ep in adapter.Endpoints)
                    {
                        MenuItem menuItem = new MenuItem();
                        TextBlock itemText = new TextBlock();
                        itemText.Text = ep.Name;
                        // The endpoint name is carried as the header TextBlock's text, and the
                        // adapter as the Tag, because EndpointSelectComplete rebuilds the path
                        // from exactly these two.
                        menuItem.Header = itemText;
                        menuItem.Click += new RoutedEventHandler(EndpointSelectComplete);
                        menuItem.Tag = adapter;
                        dbSelectionMenu.Items.Add(menuItem);
                    }

                    dbSelectionMenu.PlacementTarget = nameBlock;
                    dbSelectionMenu.Placement = PlacementMode.Bottom;
                    // Reset before opening so a choice made in an earlier menu does not count for
                    // this one.
                    m_selectionCompleted = false;
                    dbSelectionMenu.IsOpen = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Detaches itself from the menu, which is created anew on each SetSelectedEndpoint call.
        /// On a dismissal only the view model's Selected flag is cleared; the parent keeps whatever
        /// endpoint it had before.
        /// </summary>
        private void EndpointMenu_Closed(object sender, RoutedEventArgs e)
        {
            (sender as ContextMenu).Closed -= new RoutedEventHandler(EndpointMenu_Closed);

            if (!m_selectionCompleted)
            {
                m_vm.Selected = false;
            }
        }

        /// <summary>
        /// Builds the path as adapter name, backslash, endpoint name, e.g. "Db1" and "Orders" give
        /// "Db1\Orders", the same form whose adapter part UpdateAdapterList splits off before the
        /// first backslash.
        /// </summary>
        private void EndpointSelectComplete(object sender, RoutedEventArgs e)
        {
            // Set first so the Closed handler that runs after this click sees the choice as
            // completed.
            m_selectionCompleted = true;

            MenuItem menuItem = (sender as MenuItem);
            string endpointName = (menuItem.Header as TextBlock).Text;
            string adapterName = (menuItem.Tag as Adapter).Name;
            string path = adapterName + "\\" + endpointName;
            m_parent.SetEndpoint(path, m_filterType);
            m_vm.NotifyEndpoint(path);
            EndpointSchemaSelected = false;
        }

        /// <summary>
        /// Opens the database selection help topic for DB and SQLOnlyDB and the application
        /// selection topic for every other filter value.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (m_filterType == TFilter.DB || m_filterType == TFilter.SQLOnlyDB)
            {
                Help.ShowContextHelp(AppContainer.configWindow, ContextIDs.Select_Database);
            }
            else
            {
                Help.ShowContextHelp(AppContainer.configWindow, ContextIDs.Select_Application);
            }
        }
    }
}

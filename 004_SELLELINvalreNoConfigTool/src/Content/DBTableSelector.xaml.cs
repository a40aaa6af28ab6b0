/*
 * Lets the user pick database tables and routines from a DbAdapter in two phases, and hands the
 * checked rows to a caller's callback. When the adapter uses schemas, the first pass lists schema
 * names; OK records the checked ones and reruns enumeration for tables and routines in those
 * schemas. Adapters without schemas skip directly to the table phase. Each pass runs DoGetDBSchema
 * on a background thread and sends an async command to the connected appliance. The response
 * handlers pre-check rows that the project already configures, and AddDBTableInfo keeps the list
 * sorted with duplicates dropped. m_dbSchemasSelected marks which phase is active, and it is read
 * by the thread, the handlers and the OK button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;


namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for DBTableSelector.xaml
    /// </summary>

    public partial class DBTableSelector : ConfigToolContent, IPaneContent, IKeyContent
    {
        /// <summary>
        /// Invoked once, from OKButton_Click, with the adapter and the checked table rows, and only
        /// if at least one row is checked.
        /// </summary>
        public delegate void SelectedTablesCallback(ISchemaProvider provider, IEnumerable<DBTableInfo> tables);
        private delegate void ListSchemaCallback(bool success, IEnumerable<DBTableInfo> tables, string message);
        private ViewPane m_host;
        private ISchemaProvider m_adapter;
        private SelectedTablesCallback m_callback;
        private string m_keyPath;
        /// <summary>
        /// False while schemas are being picked and true while tables are being picked. It is
        /// flipped by DoGetDBSchema, OKButton_Click and the empty-result path.
        /// </summary>
        private bool m_dbSchemasSelected = false;
        private IList<string> m_schemas;
        /// <summary>
        /// Names that should start checked. The set is rebuilt by each handler: schema names in the
        /// schema phase and table names in the table phase.
        /// </summary>
        private HashSet<string> m_checkItems;

        public ViewPane Host
        {
            get { return m_host; }
            set { m_host = value; }
        }

        public DBTableSelector()
        {
            InitializeComponent();
        }

        public void GetDBSchema(DbAdapter adapter, SelectedTablesCallback callback)
        {           
               // Only an empty list starts enumeration, so repeated calls on a pane that is
               // already populated do nothing.
               if (dbTables.Items.Count == 0)
               {
                   m_adapter = adapter;
                   m_callback = callback;
                   m_keyPath = adapter.Path;
                   StartThread();
               }            
        }

        private void StartThread()
        {
            if (m_dbSchemasSelected)
                busy.StartBlocking("Enumerating database tables...");
            else
                busy.StartBlocking("Enumerating database schemas...");

            Thread thrd = new Thread(DoGetDBSchema);
            // A background thread does not keep the process alive if the window closes during
            // enumeration.
            thrd.IsBackground = true;
            thrd.Start();
        }

        private void DoGetDBSchema()
        {
            // Runs off the UI thread. It only builds and sends the command, and UI work goes
            // through the Dispatcher or the response callbacks.
            DbAdapter adapter = m_adapter as DbAdapter;
            IList<DBTableInfo> tables = null;
            CommCallback callback;
            Command command;

            // some dbs like access do not have schemas
            if (adapter.UsesSchemas == false)
            {
                // Adapters without schemas jump straight to the table phase, with an empty schema
                // list passed to the table command.
                m_dbSchemasSelected = true;
                m_schemas = new List<string>();
            }

            //if appliance is connected send command to refresh the tables and schemas.
            if (AppContainer.CurAppliance.IsConnected)
            {
                if (m_dbSchemasSelected)
                {
                    command = new ListTablesAndRoutinesCommand(adapter.Path, m_schemas);
                    callback = new CommCallback(ListTablesfromResponse);
                }
                else
                {
                    command = new ListDBSchemasCommand(adapter.Path, "");
                    callback = new CommCallback(ListSchemasfromResponse);
                }
                AppContainer.commClient.SendCommandAsync(command, null, callback, Dispatcher);
            }
            else
            {
                // With no appliance connected, ListTables runs as a success with null tables, so
                // no rows are added and the busy overlay is simply stopped.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                      new ListSchemaCallback(ListTables), true, tables, "Schema enumeration successful.");
            }
        }

        private void ListSchemasfromResponse(SELLELIN.valreNo.EditModel.Comm.CommandResponse resp, object context)
        {
            if (resp.Status == SELLELIN.valreNo.EditModel.Comm.CommandResponse.CommandStatus.ListedDBSchemas)
            {
                ListDBSchemasResponse r = resp as ListDBSchemasResponse;
                DbAdapter adapter = this.m_adapter as DbAdapter;

                // Get the current UISchemas for the adapter and split tables into names and checked list
                UIDBSchema dbConfiguration = null;
                UIPrototypeGroup prototypeConfiguration = null;
                AppContainer.Project.UITablesAndViews.TryGetValue(adapter.Name, out UISchema o);
                dbConfiguration = o as UIDBSchema;
                try
                {
                    // The indexer is wrapped in a try block, so a missing adapter entry leaves
                    // prototypeConfiguration null instead of failing.
                    prototypeConfiguration = AppContainer.Project.UIPrototypes[adapter.Name] as UIPrototypeGroup;
                }
                catch (Exception) { }

                // Schemas that already contain configured tables or prototypes start checked.
                // Empty schema names are skipped.
                m_checkItems = new HashSet<string>();
                if (dbConfiguration != null && dbConfiguration.Children != null)
                {
                    foreach (UITableSchema ts in dbConfiguration.Children)
                    {
                        string schemaName = adapter.GetSchemaName(ts);
                        if (string.IsNullOrEmpty(schemaName) == false)
                            m_checkItems.Add(schemaName);
                    }
                }

                if (prototypeConfiguration != null && prototypeConfiguration.Children != null)
                {
                    foreach (UIPrototypeSchema pts in prototypeConfiguration.Children)
                    {
                        string schemaName = adapter.GetSchemaName(pts);
                        if (string.IsNullOrEmpty(schemaName) == false)
                            m_checkItems.Add(schemaName);
                    }
                }

                foreach (var name in r.Schemas)
                {
                    DBTableInfo info = new DBTableInfo("", name, null, null, "");

                    if (m_checkItems.Contains(name))
                    {
                        info.Check = true;
                    }
                    else
                    {
                        info.Check = false;
                    }

                    AddDBTableInfo(info);
                }
                // The busy overlay is stopped only after every row is added.
                busy.StopBlocking();
                OKButton.Focus();
            }
            else
            {
                // Any status other than ListedDBSchemas closes the pane before the warning
                // appears.
                PaneManager.ClosePane(Host);
                AppContainer.ShowMessageBox("Cannot enumerate database!", "Enumeration Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void ListTablesfromResponse(SELLELIN.valreNo.EditModel.Comm.CommandResponse resp, object context)
        {
            if (resp is ListTablesAndRoutinesResponse)
            {
                ListTablesAndRoutinesResponse r = resp as ListTablesAndRoutinesResponse;


                // The result counts as empty only when both tables and routines are null or have
                // no items.
                if ((r.Tables == null || r.Tables.Count <= 0) && (r.Routines == null || r.Routines.Count <= 0))
                {
                    AppContainer.ShowMessageBox("The schemas you selected do not have any tables or routines!",
                        "Enumeration Error", MessageBoxButton.OK, MessageBoxImage.Information);

                    if ((m_adapter as DbAdapter).UsesSchemas == false)
                    {
                        PaneManager.ClosePane(Host);                        
                        return;
                    }
                    else
                    {
                        // Returns to the schema phase so the user can choose different schemas.
                        // The list was already cleared when OK started this pass.
                        m_dbSchemasSelected = false;
                        StartThread();
                        return;

                    }
                }


                // Routines are appended to the same list as tables, so both appear as rows in one
                // sorted list.
                IList<DBTableInfo> tables = r.Tables;    
                
                if (tables == null)
                    tables = new List<DBTableInfo>();

                if (r.Routines != null)
                {
                    foreach (var routine in r.Routines)
                    {
                        tables.Add(routine);
                    }
                }

                // Success here means only a ListedTablesAndRoutines status. Any other status closes the pane and
                // shows the status text.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ListSchemaCallback(ListTables), r.Status == SELLELIN.valreNo.EditModel.Comm.CommandResponse.CommandStatus.ListedTablesAndRoutines, tables, r.Status.ToString());
            }
            else if (resp is StringListResponse)
            {
                StringListResponse r = resp as StringListResponse;
                // An error arrives as a string list. Its first string becomes the message, and
                // ListTables closes the pane.
                ListTables(false, null, r.Strings[0]);
            }
            else
            {
                PaneManager.ClosePane(Host);
                AppContainer.ShowMessageBox("Cannot enumerate database!", "Enumeration Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }


        private void ListTables(bool success, IEnumerable<DBTableInfo> tables, string message)
        {
            if (success)
            {
                DbAdapter adapter = m_adapter as DbAdapter;

                // Get the current UISchemas for the adapter and split tables into names and checked list
                UIDBSchema dbConfiguration = null;
                UIPrototypeGroup prototypeConfiguration = null;
                AppContainer.Project.UITablesAndViews.TryGetValue(adapter.Name, out UISchema o);
                dbConfiguration = o as UIDBSchema;
                try
                {
                    prototypeConfiguration = AppContainer.Project.UIPrototypes[adapter.Name] as UIPrototypeGroup;
                }
                catch (Exception) { }

                // Unlike the schema phase, this set holds full table names, matched against each
                // row's FullName. For example, a configured table whose Name equals a row's
                // FullName makes that row start checked.
                m_checkItems = new HashSet<string>();
                if (dbConfiguration != null && dbConfiguration.Children != null)
                {
                    foreach (UITableSchema ts in dbConfiguration.Children)
                    {
                        m_checkItems.Add(ts.Name);
                    }
                }

                if (prototypeConfiguration != null && prototypeConfiguration.Children != null)
                {
                    foreach (UIPrototypeSchema pts in prototypeConfiguration.Children)
                    {
                        m_checkItems.Add(pts.Name);
                    }
                }

                if (tables != null)
                {
                    foreach (DBTableInfo info in tables)
                    {
                        if (m_checkItems.Contains(info.FullName))
                        {
                            info.Check = true;
                        }
                        else
                        {
                            info.Check = false;
                        }

                        AddDBTableInfo(info);
                    }
                }

                busy.StopBlocking();
                OKButton.Focus();
            }
            else
            {
                PaneManager.ClosePane(Host);
                AppContainer.ShowMessageBox(message, "Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Inserts a row in sorted order by linear scan. The sort key is FullName, or
        /// FullSpecificName when SpecificName is set. For example, with rows A and C, inserting B
        /// compares greater than A at index 0 and less than C at index 1, so it is inserted at
        /// index 1.
        /// </summary>
        private void AddDBTableInfo(DBTableInfo info)
        {
            int index = 0;
            bool inserted = false;
            while (!inserted && index < dbTables.Items.Count)
            {
                DBTableInfo item = dbTables.Items[index] as DBTableInfo;

                int comparison;
                if (string.IsNullOrEmpty(info.SpecificName))
                {
                    comparison = SELLELIN.Tools.StringUtility.CompareNumericStrings(info.FullName, item.FullName, true);
                }
                else
                {
                    comparison = SELLELIN.Tools.StringUtility.CompareNumericStrings(info.FullSpecificName, item.FullSpecificName, true);
                }

                if (comparison < 0)
                {
                    inserted = true;
                    info.ListName = string.IsNullOrEmpty(info.SpecificName) ? info.FullName : info.FullSpecificName;
                    dbTables.Items.Insert(index, info);
                }
                else if (comparison == 0)
                {
                    // An equal key means the row already exists. The new row is dropped and gets
                    // no ListName.
                    inserted = true;
                }

                index++;
            }

            // The row sorts after every existing row, or the list is empty, so it is appended.
            if (!inserted)
            {
                info.ListName = string.IsNullOrEmpty(info.SpecificName) ? info.FullName : info.FullSpecificName;
                dbTables.Items.Add(info);
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            List<DBTableInfo> list = new List<DBTableInfo>();

            // Checked state is read from the generated CheckBoxes in the visual tree, not from the
            // DBTableInfo items.
            StackPanel stackPanel = VisualUtility.FindVisualChild<StackPanel>(dbTables);
            int nChildren = VisualTreeHelper.GetChildrenCount(stackPanel);
            for (int iChild = 0; iChild < nChildren; ++iChild)
            {
                CheckBox cb = VisualUtility.FindVisualChild<CheckBox>(VisualTreeHelper.GetChild(stackPanel, iChild));
                if (cb.IsChecked == true)
                {
                    // This relies on the StackPanel child at position i being the container for
                    // Items[i].
                    DBTableInfo info = dbTables.Items[iChild] as DBTableInfo;
                    if (info != null)
                    {
                        list.Add(info);
                    }
                }
            }

            if (m_dbSchemasSelected)
            {
                // Which ever list we have we need to fill in UITablesAndViews
                if (list.Count > 0)
                {
                    // The callback runs only when at least one row is checked. The pane closes
                    // either way.
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, m_callback, m_adapter, list);
                }
                PaneManager.ClosePane(Host);
            }
            else // must be selecting dbSchemas.
            {
                // Clear the schema list
                m_schemas = new List<string>();

                // Only ObjectName is kept from each checked schema row, for the
                // ListTablesAndRoutinesCommand sent by the next pass.
                foreach (var schema in list)
                    m_schemas.Add(schema.ObjectName);

                // Signal that we have picked the schemas.
                m_dbSchemasSelected = true;

                // Bind list to new items.
                dbTables.Items.Clear();
                // Starts the table phase. Because the list was just cleared, rows from the new
                // pass are not deduplicated against old schema rows.
                StartThread();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            PaneManager.ClosePane(Host);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Space toggles the checkbox of every selected row, so a multi-row selection can be
            // checked or unchecked in one key press.
            if (e.Key == Key.Space)
            {
                foreach (var item in dbTables.SelectedItems)
                {
                    // Find the parent item container. From there, find the checkbox.
                    CheckBox cb = VisualUtility.FindVisualChild<CheckBox>(dbTables.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem);
                    cb.IsChecked = !cb.IsChecked;
                }
            }
        }

        #region IKeyContent Members

        public string[] GetKeyContent()
        {
            // The key is the adapter path captured by GetDBSchema, so it is null until enumeration
            // has been requested.
            return new string[] { m_keyPath };
        }

        /// <summary>
        /// Builds the same one-element key shape from a path alone, without needing an instance.
        /// </summary>
        public static string[] CreateKeyContent(string path)
        {
            return new string[] { path };
        }

        #endregion

        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Each row's CheckBox is found through its item container and set to checked.
            foreach (var item in dbTables.Items)
            {
                // Find the parent item container. From there, find the checkbox.
                CheckBox cb = VisualUtility.FindVisualChild<CheckBox>(dbTables.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem);
                cb.IsChecked = true;
            }
        }

        #region custom commands

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Help.ShowContextHelp(AppContainer.configWindow, ContextIDs.Database_Enumeration);

            string message = "Help Page: Database Enumeration, accessed from Database Enumeration Pane";
            // Records the help access as a system log entry through the appliance's edit handler,
            // tagged with the current config version.
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, message), null, Dispatcher, null);
        }


        #endregion

    }
}

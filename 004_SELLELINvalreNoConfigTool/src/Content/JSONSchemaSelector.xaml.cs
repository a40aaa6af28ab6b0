/*
 * Lets the user pick one JSON schema from those a database reports, then hands the choice back to
 * the caller. GetDBSchema stores the adapter, database name, update schema and callback, blocks
 * the pane and sends an asynchronous list command. The response handler runs on this control's
 * Dispatcher, parses each returned schema and adds a SchemaSelectInfo to the list. OK, Enter or a
 * double-click pass the selected entry to the stored callback and close the host pane. Escape or
 * Cancel close the pane without calling it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json.Schema;

using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.ConfigTool.Layout;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for JSONSchemaSelector.xaml
    /// </summary>
    public partial class JSONSchemaSelector : ConfigToolContent, SELLELIN.Controls.ViewPaneLibrary.IKeyContent
    {

      

        // Xml schema provider
        SELLELIN.valreNo.EditModel.Adapters.ISchemaProvider m_adapter;
        /// <summary>
        /// Database name sent in the list command. The callback fires later, so these fields carry
        /// the request's state across to the response.
        /// </summary>
        private string m_dbName;
        /// <summary>
        /// Copied into every SchemaSelectInfo built from the response, so the callback receives it
        /// with the chosen schema.
        /// </summary>
        private string m_updateSchema;
        private SelectedSchemasCallback m_callback;
        private string m_keyPath;

        private delegate void ListSchemaCallback(bool success, IEnumerable<SchemaSelectInfo> schemas, string message);
        public delegate void SelectedSchemasCallback(SchemaSelectInfo schemaInfo);

        private SELLELIN.Controls.ViewPaneLibrary.ViewPane m_host;
        public SELLELIN.Controls.ViewPaneLibrary.ViewPane Host
        {
            get { return m_host; }
            set { m_host = value; }
        }

        public JSONSchemaSelector()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The list command is sent only while the appliance is connected. The busy overlay is
        /// started before that check, and only the response handler stops it.
        /// </summary>
        public void GetDBSchema(DbAdapter adapter, string dbName, string updateSchema, SelectedSchemasCallback callback)
        {
            this.m_adapter = adapter;
            this.m_dbName = dbName;
            this.m_updateSchema = updateSchema;
            this.m_callback = callback;
            this.m_keyPath = adapter.Path;
            busy.StartBlocking("Enumerating database schemas...");

            DbAdapter dbAdapter = this.m_adapter as DbAdapter;
            if (AppContainer.CurAppliance.IsConnected)
            {
                ListDBSchemasCommand cmd = new ListDBSchemasCommand(dbAdapter.Path, this.m_dbName);
                // The response is marshalled to this control's Dispatcher, so
                // ListSchemasfromResponse may touch the list and buttons directly.
                AppContainer.commClient.SendCommandAsync(cmd, null, ListSchemasfromResponse, this.Dispatcher);
            }
        }

        private void ListSchemasfromResponse(CommandResponse resp, object context)
        {
            // Any status other than ListedDBSchemas counts as failure. The pane closes and a
            // warning is shown, so partial results are never listed.
            if (resp.Status == CommandResponse.CommandStatus.ListedDBSchemas)
            {
                ListDBSchemasResponse schema = resp as ListDBSchemasResponse; 

                foreach (string str in schema.Schemas)
                {
                    JSchema jSchema;
                    try
                    {
                        jSchema = JSchema.Parse(str);

                    }
                    catch (Exception)
                    {
                        // A string that JSchema.Parse rejects is skipped, so it never appears in
                        // the list and cannot be chosen.
                        continue;
                    }

                    // Builds a shorter display text. After CRLFs are removed, a schema that starts
                    // with the fixed object-and-properties header has that text replaced out and
                    // its last character dropped. For example, {  "type": "object",
                    // "properties":{"id":{}}} becomes {"id":{}}. Other schemas are shown as they
                    // are.
                    string t = str.Replace("\r\n", "");
                    string start = "{  \"type\": \"object\",  \"properties\":";
                    if (t.IndexOf(start) == 0)
                    {
                         t = t.Replace(start, "");
                         t = t.Substring(0, t.Length - 1);
                    }

                    // Keeps the display text, the untouched original string and the parsed schema
                    // together, so the caller gets all three.
                    SchemaSelectInfo jsonSchema = new SchemaSelectInfo(t, str, jSchema, this.m_updateSchema);
                    AddSchemaSelectInfo(jsonSchema);
                }
                busy.StopBlocking();
                OKButton.Focus();
            }
            else
            {
                Layout.PaneManager.ClosePane(Host);
                AppContainer.ShowMessageBox("Cannot enumerate database!", "Enumeration Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
 

        private void AddSchemaSelectInfo(SchemaSelectInfo info)
        {
            dbSchemas.Items.Add(info);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            SchemaSelectInfo selectInfo = dbSchemas.SelectedItem as SchemaSelectInfo;
            if (selectInfo != null)
            {
                // Dispatcher.Invoke runs the callback synchronously, so it finishes before the
                // pane closes. With no selection the callback is skipped and the pane still
                // closes.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, this.m_callback, selectInfo);
            }
           

            SELLELIN.valreNo.ConfigTool.Layout.PaneManager.ClosePane(this.m_host);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            SELLELIN.valreNo.ConfigTool.Layout.PaneManager.ClosePane(this.m_host);
        }

        private void dbSchemas_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OKButton_Click(sender, e);
        }

        private void dbSchemas_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Enter:		//VK_RETURN
                    OKButton_Click(sender, e);
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.Escape:
                    CancelButton_Click(sender, e);
                    e.Handled = true;
                    break;
                default:
                    // Keys other than Enter and Escape go to the base handler and stay unhandled
                    // here.
                    base.OnKeyDown(e);
                    break;
            }
        }

        /// <summary>
        /// The key is the adapter path captured in GetDBSchema. CreateKeyContent builds the same
        /// one-element array from a given path.
        /// </summary>
        public string[] GetKeyContent()
        {
            return new string[] { this.m_keyPath };
        }

        public static string[] CreateKeyContent(string path)
        {
            return new string[] { path };
        }
        #region Context Help
        /// <summary>
        /// F1 opens the database enumeration help page. It also records an audit log entry through
        /// the edit handler, stamped with the current config version.
        /// </summary>
        public void ContextHelp_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Help to display the context-sensitive help for this page
            SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Database_Enumeration);
            // Log page accessed using F1
            string message = "Help Page: Database Enumeration, accessed from Database Enumeration Pane";
            SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand cmd = new SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand(AppContainer.Config.ConfigVersion, SELLELIN.valreNo.EditModel.LogType.AUDIT, message);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
        }
        #endregion
    }

    /// <summary>
    /// One selectable row: the display text shown in the list, the raw schema, its parsed JSchema
    /// and the update schema passed to GetDBSchema.
    /// </summary>
    public class SchemaSelectInfo
    {
        private bool check;
        public string UpdateSchema;
        public bool Check
        {
            get { return check; }
            set { check = value; }
        }

        private string schema;
        public string Schema
        {
            get { return schema; }
            set { schema = value; }
        }

        private string displaySchema;
        public string DisplaySchema
        {
            get { return displaySchema; }
            set { displaySchema = value; }
        }

        public JSchema jSchema;
        public SchemaSelectInfo(string displaySchema, string schema, JSchema jSchema, string updateSchema)
        {
            this.displaySchema = displaySchema;
            this.schema = schema;
            this.jSchema = jSchema;
            this.UpdateSchema = updateSchema;
        }

    }
}

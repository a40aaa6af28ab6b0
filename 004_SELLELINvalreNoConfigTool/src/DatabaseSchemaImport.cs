/*
 * Runs the database-to-JSON-schema import and update as chains of callbacks. ExecuteImport opens a
 * schema selector for a database adapter, and ContinueImport saves the returned schema to a file
 * the user picks, then imports that file. ExecuteUpdate first lets the user pick an existing root
 * JSON schema. SelectSchemaComplete then opens the update selector, and ContinueUpdate saves the
 * new schema and starts editing the chosen project schema with it. Adapters that are not DbAdapter
 * instances go no further.
 */
namespace SELLELIN.valreNo.ConfigTool
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Threading;

    using Layout;
    using Content;
    using EditModel;
    using EditModel.Adapters;
    using EditModel.Comm;
    using EditModel.EditCommands;
    using EditModel.UISchemas;
    using InterfaceControls;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Schema;
    using System;
    using System.IO;
    using Controls.ViewPaneLibrary;

    public static class DatabaseSchemaImport
    {
        /// <summary>
        /// Dispatcher from the most recent ExecuteImport or ExecuteUpdate call; both flows share
        /// it, and each call overwrites it.
        /// </summary>
        private static Dispatcher m_dispatcher;

        public static void ExecuteImport(ISchemaProvider adapter, string dbName, Dispatcher dispatcher)
        {
            m_dispatcher = dispatcher;

            DbAdapter dbAdapter = adapter as DbAdapter;
            // An adapter that is not a DbAdapter does nothing. For a DbAdapter the selector loads
            // the schema for dbName with an empty update-schema name and calls ContinueImport with
            // the result.
            if (dbAdapter != null)
                (AppContainer.layout.OpenDBImportSchemasPane(dbAdapter.Path).Content as JSONSchemaSelector).GetDBSchema(dbAdapter, dbName, "", ContinueImport);
        }

        private static void ContinueImport(SchemaSelectInfo schemaInfo)
        {
            String fileName;

            // Prompt for a file name to save the JSON schema.
            FileDlgProperties dlgProps = new FileDlgProperties();
            // The suggested file name comes from the first top-level property key of the returned
            // schema; for example, a key Orders gives Orders.json. With no properties, no name is
            // set here.
            foreach (KeyValuePair<String, JSchema> schemaPair in schemaInfo.jSchema.Properties)
            {
                dlgProps.FileName = schemaPair.Key + ".json";
                break;
            }
            dlgProps.CheckFileExists = false;

            dlgProps.InitialDirectory = InterfaceControls.Util.GetBaseUserFolder() + "Files\\";
            // The folder is created before the dialog so that the initial directory exists;
            // CreateDirectory does nothing if it already exists.
            System.IO.Directory.CreateDirectory(dlgProps.InitialDirectory);
            dlgProps.Filter = "JSON Schema Files(*.json)|*.JSON";
            dlgProps.DefaultExt = "*.json";
            dlgProps.Title = "Save JSON Schema";
            fileName = InterfaceControls.Util.ShowSaveFileDialog(dlgProps);

            // A null name means the dialog was dismissed, so nothing is written or imported.
            if (fileName != null)
            {
                // Write the JSON schema to the user selected file.
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    sw.Write(schemaInfo.Schema);
                }

                // The import reads the file just written, so the writer must be disposed first,
                // which the using block ensures.
                ViewManager.ImportJSONSchemaFromFile(fileName);
            }
        }

        /// <summary>
        /// Carries the adapter and database name through the selection dialog in the control's
        /// context, because the Closed handler receives only the pane.
        /// </summary>
        private class UpdateSchemaInfo
        {
            public ISchemaProvider adapter;
            public string dbName;

            public UpdateSchemaInfo(ISchemaProvider adapter, string dbName)
            {
                this.adapter = adapter;
                this.dbName = dbName;
            }
        }

        public static void ExecuteUpdate(ISchemaProvider adapter, string dbName, Dispatcher dispatcher)
        {
            m_dispatcher = dispatcher;

            ViewPane dlg = new ViewPane();
            StringSelectControl selectControl = new StringSelectControl();
            selectControl.context = new UpdateSchemaInfo(adapter, dbName);
            dlg.Content = selectControl;
            selectControl.Host = dlg;
            dlg.HorizontalAlignment = HorizontalAlignment.Center;
            dlg.VerticalAlignment = VerticalAlignment.Center;
            dlg.Serialize = false;
            dlg.Width = 310;
            dlg.Height = 510;
            dlg.Title = "Select JSON Schema to Update";
            // Closed fires however the dialog is dismissed; SelectSchemaComplete then checks
            // whether a name was chosen.
            dlg.Closed += new RoutedEventHandler(SelectSchemaComplete);

            List<string> schemaNames = new List<string>();

            // Only root JSON schemas in the project are offered; when there are none the user is
            // told, and the dialog is never opened.
            foreach (UISchema uis in AppContainer.Project.UISchemas)
            {
                if (uis is UIRootJSONSchema)
                {
                    schemaNames.Add(uis.Name);
                }
            }

            if (schemaNames.Count == 0)
            {
                AppContainer.ShowMessageBox("No JSON schemas to update.");
                return;
            }

            selectControl.FillList(schemaNames);

            AppContainer.configWindow.OpenDialog(dlg);
        }

        private static void SelectSchemaComplete(object sender, RoutedEventArgs e)
        {
            (sender as ViewPane).Closed -= SelectSchemaComplete;

            // The handler was detached above, so it runs once per dialog; the context set in
            // ExecuteUpdate supplies the adapter and database name.
            StringSelectControl schemaSelect = ((sender as ViewPane).Content as StringSelectControl);
            ISchemaProvider adapter = (schemaSelect.context as UpdateSchemaInfo).adapter;
            String dbName = (schemaSelect.context as UpdateSchemaInfo).dbName;
            String schemaName = schemaSelect.Selection;

            // A null or empty selection means no schema was chosen, and the update stops here.
            if (!String.IsNullOrEmpty(schemaName))
            {
                DbAdapter dbAdapter = adapter as DbAdapter;
                if (dbAdapter != null)
                    (AppContainer.layout.OpenDBUpdateSchemasPane(dbAdapter.Path).Content as JSONSchemaSelector).GetDBSchema(dbAdapter, dbName, schemaName, ContinueUpdate);
            }
        }

        private static void ContinueUpdate(SchemaSelectInfo schemaInfo)
        {
            UIRootJSONSchema updateSchema;

            // Get the selected schema from the project.
            updateSchema = AppContainer.Project.UISchemas[schemaInfo.UpdateSchema] as UIRootJSONSchema;

            // The target is looked up by the name the selector returns in UpdateSchema; a missing
            // entry, or one that is not a root JSON schema, stops the update with a message.
            if (updateSchema == null)
            {
                AppContainer.ShowMessageBox("JSON Schema was not found.");
                return;
            }

            String fileName;

            // Prompt for a file name to save the JSON schema.
            FileDlgProperties dlgProps = new FileDlgProperties();
            foreach (KeyValuePair<String, JSchema> schemaPair in schemaInfo.jSchema.Properties)
            {
                dlgProps.FileName = schemaPair.Key + ".json";
                break;
            }
            dlgProps.CheckFileExists = false;

            dlgProps.InitialDirectory = InterfaceControls.Util.GetBaseUserFolder() + "Files\\";
            System.IO.Directory.CreateDirectory(dlgProps.InitialDirectory);
            dlgProps.Filter = "JSON Schema Files(*.json)|*.JSON";
            dlgProps.DefaultExt = "*.json";
            dlgProps.Title = "Save JSON Schema";
            fileName = InterfaceControls.Util.ShowSaveFileDialog(dlgProps);

            if (fileName != null)
            {
                // Write the JSON schema to the user selected file.
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    sw.Write(schemaInfo.Schema);
                }

                // A blocking notice is shown first; the edit then uses the schema text held in
                // memory, not the saved file.
                AppContainer.configWindow.StartBlocking("Updating JSON schema...");

                //Start Edit
                ViewManager.EditJSONSchema2(schemaInfo.Schema, updateSchema);

            }
        }
    }
}

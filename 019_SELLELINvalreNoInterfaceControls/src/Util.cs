/*
 * WPF helpers for the editor UI: message-box overloads, a modal host for dialog content, open and
 * save file pickers, a stream-to-file copy and a recursive folder copy. The largest task writes
 * one MQTT adapter of a project to an assets JSON file. ExportAssetsImpl picks the file and the
 * type style, and Do_ExportAssets walks the project's message paths to build a flat Assets list.
 * ExportJsonSchema and CreateProperty then turn schema entries into asset model properties before
 * Json.NET writes the result. These export steps share static fields rather than parameters, so
 * AppliancewName has to be set before exporting.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using static SELLELIN.valreNo.EditModel.Config;
using SELLELIN.valreNo.EditModel.UISchemas;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using UISchemas = SELLELIN.valreNo.EditModel.UISchemas;
using SchemaType = SELLELIN.valreNo.EditModel.UISchemas.SchemaType;

namespace SELLELIN.valreNo.InterfaceControls
{
    public static class Util
    {
        /// <summary>
        /// Holds the window opened by the latest ShowDialog call so that the static close handler
        /// can reach it. A second ShowDialog while one is open replaces it, and any later close
        /// request then acts on the newer window.
        /// </summary>
        private static Window m_dlg;

        /// <summary>
        /// Thin pass-throughs to MessageBox.Show. The overloads that take a Window make that window
        /// the owner, so the box is modal to it and stays over it.
        /// </summary>
        public static MessageBoxResult ShowMessageBox(string message)
        {
            return MessageBox.Show(message);
        }

        public static MessageBoxResult ShowMessageBox(Window owner, string message)
        {
            return MessageBox.Show(owner, message);
        }

        public static MessageBoxResult ShowMessageBox(string message, string caption)
        {
            return MessageBox.Show(message, caption);
        }

        public static MessageBoxResult ShowMessageBox(Window owner, string message, string caption)
        {
            return MessageBox.Show(owner, message, caption);
        }

        public static MessageBoxResult ShowMessageBox(string message, string caption,
             MessageBoxButton button)
        {
            return MessageBox.Show(message, caption, button);
        }

        public static MessageBoxResult ShowMessageBox(Window owner, string message, string caption,
             MessageBoxButton button)
        {
            return MessageBox.Show(owner, message, caption, button);
        }

        public static MessageBoxResult ShowMessageBox(string message, string caption,
             MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(message, caption, button, icon);
        }

        public static MessageBoxResult ShowMessageBox(Window owner, string message, string caption,
             MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(owner, message, caption, button, icon);
        }

        public static MessageBoxResult ShowMessageBox(string message, string caption,
             MessageBoxButton button, MessageBoxImage icon, MessageBoxResult def)
        {
            return MessageBox.Show(message, caption, button, icon, def);
        }

        public static MessageBoxResult ShowMessageBox(Window owner, string message, string caption,
             MessageBoxButton button, MessageBoxImage icon, MessageBoxResult def)
        {
            return MessageBox.Show(owner, message, caption, button, icon, def);
        }

        public static MessageBoxResult ShowMessageBox(string message, string caption,
             MessageBoxButton button, MessageBoxImage icon, MessageBoxResult def,
             MessageBoxOptions options)
        {
            return MessageBox.Show(message, caption, button, icon, def, options);
        }

        public static MessageBoxResult ShowMessageBox(Window owner, string message, string caption,
             MessageBoxButton button, MessageBoxImage icon, MessageBoxResult def,
             MessageBoxOptions options)
        {
            return MessageBox.Show(owner, message, caption, button, icon, def, options);
        }

        // This method displays a dialog for specified dialog content view. When the dialog's content is closed,
        // the dialog is closed. The method accepts a string which will be displayed as the dialog
        // window title.
        public static bool? ShowDialog(IDialogResponse content, string title)
        {
            // First off, instantiate a Window to host the passed in UsesrControl as its content control.
            m_dlg = new Window();

            // Next, assign UserControl to dialog's content control.
            m_dlg.Content = content;

            // Next, assign the title for the dialog window.
            m_dlg.Title = title;

            // Next, wire an event handler to catch the dilaog content's RequestDialogClose event.
            content.RequestDialogClose += content_RequestDialogClose;

            // Next, set the configuration for the dialog window.
            m_dlg.ResizeMode = ResizeMode.NoResize;
            // The window is kept out of the taskbar and sized by its content, because NoResize
            // leaves the user no way to change its size.
            m_dlg.ShowInTaskbar = false;
            m_dlg.SizeToContent = SizeToContent.WidthAndHeight;
            m_dlg.Topmost = true;
            m_dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Set the owner of this dialog to the main window.
            m_dlg.Owner = Application.Current.MainWindow;

            // Next, display this dialog (in a modal state) and return the DialogResult value.
            return m_dlg.ShowDialog();
        }

        /// <summary>
        /// Catches the RequestDialogClose event originated from the dialog content
        /// and closes the owner dialog.
        /// </summary>
        /// <param name="result">The dialog result.</param>
        static void content_RequestDialogClose(bool? result)
        {
            // Close the child window with the result.
            m_dlg.DialogResult = result;
            // DialogResult is set before closing so that m_dlg.ShowDialog in ShowDialog returns
            // the content's own result to the caller.
            m_dlg.Close();
        }

        public static string ShowOpenFileDialog(FileDlgProperties properties)
        {
            // Builds a fresh picker on each call from the caller's settings. Single selection,
            // link dereferencing and a hidden read-only box are fixed here and are not taken from
            // properties.
            Microsoft.Win32.OpenFileDialog m_openFileDlg      = new Microsoft.Win32.OpenFileDialog();
            m_openFileDlg.AddExtension                        = properties.AddExtension;
            m_openFileDlg.CheckFileExists                     = properties.CheckFileExists;
            m_openFileDlg.CheckPathExists                     = properties.CheckPathExists;
            m_openFileDlg.DefaultExt                          = properties.DefaultExt;
            m_openFileDlg.DereferenceLinks                    = true;
            m_openFileDlg.FileName                            = properties.FileName;
            m_openFileDlg.Filter                              = properties.Filter;
            m_openFileDlg.FilterIndex                         = properties.FilterIndex;
            m_openFileDlg.InitialDirectory                    = properties.InitialDirectory;
            m_openFileDlg.Multiselect                         = false;
            m_openFileDlg.ReadOnlyChecked                     = false;
            m_openFileDlg.RestoreDirectory                    = false;
            m_openFileDlg.ShowReadOnly                        = false;            
            m_openFileDlg.Title                               = properties.Title;
            m_openFileDlg.ValidateNames                       = properties.ValidateNames;

            // Owned by the main window so the picker is modal to it. Only a true result counts as
            // a choice; null and false both lead to the null return below.
            bool? result = m_openFileDlg.ShowDialog(Application.Current.MainWindow);

            if (result == true)
            {
                // If the user selected a file from the dialog, it was given the global file name.  Return it to
                // the calling method.
                return m_openFileDlg.FileName;
            }
            else
            {
                // If the user clicked cancel or otherwise did not select a file from the dialog,
                // return null.
                return null;
            }
        } // end ShowOpenFileDialog

        /// <summary>
        /// Mirrors ShowOpenFileDialog but turns OverwritePrompt on, so picking an existing file
        /// asks for confirmation before the path is returned. Nothing is written to the file here.
        /// </summary>
        public static string ShowSaveFileDialog(FileDlgProperties properties)
        {
            Microsoft.Win32.SaveFileDialog m_saveFileDlg      = new Microsoft.Win32.SaveFileDialog();
            m_saveFileDlg.AddExtension                        = properties.AddExtension;
            m_saveFileDlg.CheckFileExists                     = properties.CheckFileExists;
            m_saveFileDlg.CheckPathExists                     = properties.CheckPathExists;
            m_saveFileDlg.DefaultExt                          = properties.DefaultExt;
            m_saveFileDlg.DereferenceLinks                    = true;
            m_saveFileDlg.FileName                            = properties.FileName;
            m_saveFileDlg.Filter                              = properties.Filter;
            m_saveFileDlg.FilterIndex                         = properties.FilterIndex;
            m_saveFileDlg.InitialDirectory                    = properties.InitialDirectory;
            m_saveFileDlg.RestoreDirectory                    = false;
            m_saveFileDlg.Title                               = properties.Title;
            m_saveFileDlg.ValidateNames                       = properties.ValidateNames;
            m_saveFileDlg.OverwritePrompt                     = true;
            
            bool? result = m_saveFileDlg.ShowDialog(Application.Current.MainWindow);

            if (result == true)
            {
                // If the user selected a file from the dialog, it was given the global file name.  Return it to
                // the calling class.
                return m_saveFileDlg.FileName;
            }
            else
            {
                // If the user clicked cancel or otherwise did not select a file from the dialog,
                // return null.
                return null;
            }
        } // end ShowSaveFileDialog
        
        /// <summary>
        /// Copies the stream from its current position to its end into filename, replacing any
        /// existing file. A null or empty name writes nothing, and the stream itself is not closed
        /// here.
        /// </summary>
        public static void SaveFileToDisk(string filename, Stream stream)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                // FileMode.Create truncates an existing file, so a shorter payload leaves none of
                // the old bytes behind.
                BinaryWriter Writer = new BinaryWriter(new FileStream(filename, FileMode.Create));

                // Create a byte buffer and copy the stream into the file through it.
                const int bufferSize = 100 * 1024;
                var buffer = new byte[bufferSize];
                bool allDataReceived = false;
                while (!allDataReceived)
                {
                    // Read may return fewer bytes than asked, so the loop continues until a read
                    // returns 0. For example, a 256000-byte stream can be read as 102400, 102400
                    // and 51200 bytes, followed by a final 0.
                    int length = stream.Read(buffer, 0, bufferSize);
                    if (length <= 0)
                    {
                        // The zero-length read still reaches the Write below, which writes no
                        // bytes, and the loop then stops on its next check.
                        allDataReceived = true;
                    }
                    // Write out the byte data.
                    Writer.Write(buffer, 0, length);
                }

                // Closing the BinaryWriter also closes the FileStream it wraps, which flushes the
                // buffered data to disk.
                Writer.Close();
            }
        }

        /// <summary>
        /// Lists at most ten names, one per line, and adds "- and others..." when there are more than
        /// ten (the same text as 017's Util.CreateUsedByText). An empty list gives "Unknown".
        /// </summary>
        public static string CreateUsedByText(List<string> usedByList)
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            if (usedByList.Count == 0)
            {
                result.AppendLine("Unknown");
            }
            else
            {
                // Each name goes through AppendLine, so the returned text always ends with a line
                // break, even in the "Unknown" case.
                for (int i = 0; i < usedByList.Count && i < 10; i++)
                {
                    result.AppendLine(usedByList[i]);
                }
                if (usedByList.Count > 10)
                {
                    result.AppendLine("- and others...");
                }
            }
            return result.ToString();
        }

        public static string GetBaseUserFolder()
        {
            // Combines the Documents (Personal) folder with a fixed workspace subfolder and keeps
            // the trailing backslash. Callers can then append names such as Files\ directly, as
            // ExportAssetsImpl does.
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\My eATM tManager Files\";
        }

        /// <summary>
        /// Names the top Device asset of an export. It can only be set through AppliancewName,
        /// which has no getter. If it is still null at export time, the device entry is written
        /// without a name, because null values are ignored.
        /// </summary>
        private static string appliancewName;
        /// <summary>
        /// ExportJsonSchema sets this when a property or schema is skipped. Do_ExportAssets reads
        /// it after serializing to choose between the success and the warning message. It is
        /// cleared at the start of each export.
        /// </summary>
        private static bool successWarning;
        /// <summary>
        /// Set per export by the Yes/No prompt. CreateProperty reads it to choose
        /// DataTypeToJSONType (Yes) or DataTypeTotManagerType (No) for every property.
        /// </summary>
        private static bool exportStrictJSON;
        /// <summary>
        /// Set each time ExportJsonSchema is entered, including recursive calls, and not restored
        /// on return. Error text therefore names the schema entered most recently.
        /// </summary>
        private static UISchema currentUISchemaExport;

        public static string AppliancewName
        {
            set { appliancewName = value; }
        }

        /// <summary>
        /// Asks for the destination through the open-file picker with CheckFileExists off, so a new
        /// name can be typed. The picker starts in the workspace Files folder and filters on .json.
        /// Cancelling returns null, and nothing else happens.
        /// </summary>
        public static void ExportAssetsImpl(MqttAdapter mqttAdapter, UIConfig uiConfig)
        {
            string filename = Util.ShowOpenFileDialog(
                new FileDlgProperties
                {
                    Title = "Select or enter a filename destination to write the exported assets",
                    CheckFileExists = false,
                    InitialDirectory = Util.GetBaseUserFolder() + @"Files\",
                    Filter = "JSON Exported Asset Files(*.json)|*.JSON|All files (*.*)|*.*",
                    DefaultExt = "*.json",
                });

            if (!String.IsNullOrEmpty(filename))
            {
                // Both flags are static and keep their values from the previous export, so they
                // are reset before each run.
                successWarning = false;
                exportStrictJSON = false;

                // Yes, which is also the default button, selects JSON type names. No keeps the
                // editor's own type names.
                if (Util.ShowMessageBox("Would you like your exported assets file to contain JSON or tManager data types? Click Yes for JSON data types.", "Choose export assets data types", MessageBoxButton.YesNo, MessageBoxImage.Question,
                    MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    exportStrictJSON = true;
                }

                try
                {
                    Do_ExportAssets(mqttAdapter, filename);
                }
                catch (Exception ex)
                {
                    Util.ShowMessageBox("Exception occurred while attempting to export assets. " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            }
        }

        /// <summary>
        /// Builds the Assets tree in a fixed order. First a Device entry whose child is the
        /// project, then a Project entry whose child is the adapter, then an Adapter entry listing
        /// the qualifying message paths. One Transaction follows per path, one Endpoint per
        /// distinct destination endpoint, and finally one asset model per distinct destination
        /// schema. Entries refer to each other only by name. The file is opened only after the
        /// whole tree is built, so a failure while collecting leaves no file behind.
        /// </summary>
        private static void Do_ExportAssets(MqttAdapter mqttAdapter, string filename)
        {
            try
            {
                Project project = mqttAdapter.Project;

                Assets assets = new Assets();

                AssetList assetListAppliance = new AssetList(appliancewName);
                assetListAppliance.assetType = "Device";
                AssetChildren assetChildrenAppliance = new AssetChildren(project.Name);
                assetListAppliance.assetChildren.Add(assetChildrenAppliance);
                assets.assetList.Add(assetListAppliance);

                AssetList assetListProject = new AssetList(project.Name);
                assetListProject.assetType = "Project";
                AssetChildren assetChildrenProject = new AssetChildren(mqttAdapter.Name);
                assetListProject.assetChildren.Add(assetChildrenProject);
                assets.assetList.Add(assetListProject);

                AssetList assetListAdapter = new AssetList(mqttAdapter.Name);
                assetListAdapter.assetType = "Adapter";
                List<MessagePath> messagePaths = new List<MessagePath>();
                Dictionary<string, MessagePath> adapterEndpointsDict = new Dictionary<string, MessagePath>();
                // Keeps only paths that go through this adapter, belong to this project, are
                // unidirectional, and map a generic source to a JSON or XML destination.
                foreach (MessagePath messagePath in project.MessagePaths)
                {
                    // Get the destination endpoint path.
                    string[] endpointPathComponents = messagePath.DestEndpointPath.Split('\\');

                    // See if this path goes through the MQTT adapter.
                    if (endpointPathComponents[2] == mqttAdapter.Name)
                    {
                        // See if this path connects a UISchema of this project to a root XML or JSON schema.
                        Map map = messagePath.Map;
                        if (map.Project.Name == project.Name && messagePath.Type == MessagePathType.UniDirectional)
                        {
                            if (map.SrcSchemaType == SchemaType.Generic && (map.DestSchemaType == UISchemas.SchemaType.JSON ||
                                map.DestSchemaType == UISchemas.SchemaType.XML))
                            {
                                // Add transaction asset child for the endpoint path.
                                AssetChildren assetChildren = new AssetChildren(messagePath.Name);
                                // Added before the duplicate check below. A message path that
                                // appears twice in project.MessagePaths is therefore listed twice
                                // as an adapter child but only once as a transaction.
                                assetListAdapter.assetChildren.Add(assetChildren);

                                // Add message path to transactions list, if it has not already been added.
                                if (!messagePaths.Contains(messagePath))
                                {
                                    messagePaths.Add(messagePath);
                                }

                                // Add a new adapter endpoint to the list, if it has not already been added.
                                if (!adapterEndpointsDict.ContainsKey(endpointPathComponents[3]))
                                {
                                    adapterEndpointsDict.Add(endpointPathComponents[3], messagePath);
                                }
                            }
                        }
                    }
                }
                assets.assetList.Add(assetListAdapter);

                // Create the list of unique used endpoints.
                List<Endpoint> endpoints = new List<Endpoint>();
                // Each path kept above becomes a Transaction that names its destination endpoint.
                // Endpoints shared by several paths are collected once, in first-seen order, using
                // List.Contains.
                foreach (MessagePath messagePath in messagePaths)
                {
                    AssetList assetListTransaction = new AssetList(messagePath.Name);
                    assetListTransaction.assetType = "Transaction";
                    AssetChildren assetChildren = new AssetChildren(messagePath.DestEndpoint.Name);
                    assetListTransaction.assetChildren.Add(assetChildren);
                    if (!endpoints.Contains(messagePath.DestEndpoint))
                    {
                        endpoints.Add(messagePath.DestEndpoint);
                    }
                    assets.assetList.Add(assetListTransaction);
                }

                // Process each endpoint/MQTT message path.
                foreach (Endpoint endpoint in endpoints)
                {
                    AssetList assetListEndpoint = new AssetList(endpoint.Name);
                    assetListEndpoint.assetType = "Endpoint";
                    // The property object is added even when the endpoint is not an MqttEndpoint.
                    // In that case its fields stay null and it serializes as an empty object.
                    AssetProperty assetProperty = new AssetProperty();
                    assetListEndpoint.assetProperties.Add(assetProperty);
                    MqttEndpoint mqttEndpoint = endpoint as MqttEndpoint;
                    if (mqttEndpoint != null)
                    {
                        // Looks up the endpoint's Name as the dictionary key, so it has to match
                        // path part 3 recorded above. If no entry matches, the indexer throws and
                        // the outer catch reports the export as failed.
                        Schema schema = adapterEndpointsDict[mqttEndpoint.Name].DestSchema;
                        assetProperty.assetModel = schema.Name;
                        assetProperty.iotClientIDField = mqttEndpoint.ClientID;
                        assetProperty.iotTopic = mqttEndpoint.PublishTopic;
                    }
                    assets.assetList.Add(assetListEndpoint);
                }

                // Create asset model for each path with unique UISchema.
                List<string> schemaNames = new List<string>();
                // Several endpoints can map to the same schema. The schemaNames check makes each
                // destination schema name produce only one asset model.
                foreach (KeyValuePair<string, MessagePath> kvp in adapterEndpointsDict)
                {
                    string schemaName = kvp.Value.Map.DestSchemaName;
                    if (!schemaNames.Contains(schemaName))
                    {
                        schemaNames.Add(schemaName);

                        UISchema destUISchema = null;
                        // Finds the first project UI schema whose name matches exactly, using
                        // case-sensitive Equals. If none matches, no model is created for that
                        // name and no message is shown.
                        foreach (UISchema uiSchema in project.UISchemas)
                        {
                            if (uiSchema.Name.Equals(schemaName))
                            {
                                destUISchema = uiSchema;
                                break;
                            }
                        }
                        if (destUISchema != null)
                        {
                            // Only root XML and root JSON schemas get a model. Any other UI schema
                            // type is passed over silently.
                            SchemaType schemaType = UISchemas.SchemaType.None;
                            if (destUISchema is UIRootXMLSchema)
                            {
                                schemaType = UISchemas.SchemaType.XML;
                            }
                            else if (destUISchema is UIRootJSONSchema)
                            {
                                schemaType = UISchemas.SchemaType.JSON;
                            }

                            if (schemaType != SchemaType.None)
                            {
                                AssetModelList amList = new AssetModelList(destUISchema.Name);
                                amList.assetModelType = "Schema";
                                ExportJsonSchema(amList, destUISchema, schemaType);
                                assets.assetModelList.Add(amList);
                            }
                        }
                    }
                }

                // Per-property errors from schema export have all been shown by this point. The
                // StreamWriter overwrites any existing file at the chosen path.
                using (var sw = new StreamWriter(@filename))
                {
                    using (JsonTextWriter writer = new JsonTextWriter(sw))
                    {
                        writer.Formatting = Formatting.Indented;

                        // Don't include any null-value properties.
                        JsonSerializer serializer = new JsonSerializer();
                        // Null fields, such as maxItems on non-array properties or a null device
                        // name, are left out instead of being written as null.
                        serializer.NullValueHandling = NullValueHandling.Ignore;
                        // Serialization errors are shown through ReportJsonSerializationError. The
                        // handler does not mark them handled, so Json.NET still throws, and the
                        // catch below reports the export as failed.
                        serializer.Error += new EventHandler<Newtonsoft.Json.Serialization.ErrorEventArgs>(ReportJsonSerializationError);

                        serializer.Serialize(writer, assets);

                        // Only problems recorded during schema export set this flag. A serializer
                        // error never reaches this point because it throws first.
                        if (successWarning)
                        {
                            Util.ShowMessageBox("Successfully exported assets to " + filename + ".\n\nWARNING: Error(s) occurred during the export process causing one or more asset model properties to be excluded from the exported file.", "Success with warning", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        }
                        else
                        {
                            Util.ShowMessageBox("Successfully exported assets to " + filename + ".", "Success", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Util.ShowMessageBox("Exception occurred while attempting to export assets. " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Shows the serializer's message when one is available and a generic one otherwise. Each
        /// step of args.ErrorContext.Error.Message is null-checked before use.
        /// </summary>
        private static void ReportJsonSerializationError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
        {
            string reason = "";
            if (args != null && args.ErrorContext != null && args.ErrorContext.Error != null && !string.IsNullOrEmpty(args.ErrorContext.Error.Message))
            {
                reason = args.ErrorContext.Error.Message;
            }
            if (!string.IsNullOrEmpty(reason))
            {
                Util.ShowMessageBox("Failed export asset serialization. Reason: " + reason, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
            else
            {
                Util.ShowMessageBox("Failed export asset serialization.", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Walks the children of a UI schema in order and adds one asset model property per child
        /// entry. A child whose base type is XMLFRAGMENT (XML case) or JSON (JSON case) is walked
        /// again into the same model. Nested members therefore land flat in saml right after their
        /// parent. A failure on one child sets successWarning, shows a message and moves on to the
        /// next child.
        /// </summary>
        private static void ExportJsonSchema(AssetModelList saml, UISchema uiSchema, SchemaType schemaType)
        {
            if (uiSchema == null)
            {
                return;
            }
            UISchema propUISchema = uiSchema;
            currentUISchemaExport = uiSchema;
            try
            {
                switch (schemaType)
                {
                    case UISchemas.SchemaType.XML:
                        foreach (UISchema childUISchema in uiSchema.Children)
                        {
                            // A child without Data ends the walk of this level. That child and all
                            // later siblings are skipped, while earlier siblings stay added.
                            if (childUISchema.Data == null)
                            {
                                break;
                            }
                            // Recorded before the try so the catch can name the child that failed.
                            propUISchema = childUISchema;
                            try
                            {
                                SchemaEntry se = childUISchema.Data;
                                // The parent property is added before recursing, so for a struct S
                                // the model lists S first and then each of S's members.
                                CreateProperty(saml, se);
                                if (se.Type.BaseType == BaseType.XMLFRAGMENT)
                                {
                                    ExportJsonSchema(saml, childUISchema, SchemaType.XML);
                                }
                            }
                            catch (Exception ex)
                            {
                                successWarning = true;
                                Util.ShowMessageBox("Exception occurred while attempting to export asset property " + propUISchema.Name + " in " + currentUISchemaExport.Name + " schema. " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                            }
                        }    // end for
                        break;
                    case UISchemas.SchemaType.JSON:
                        // Same walk as the XML case, except that the JSON base type triggers the
                        // recursion.
                        foreach (UISchema childUISchema in uiSchema.Children)
                        {
                            if (childUISchema.Data == null)
                            {
                                break;
                            }
                            propUISchema = childUISchema;
                            try
                            {
                                SchemaEntry se = childUISchema.Data;
                                CreateProperty(saml, se);
                                if (se.Type.BaseType == BaseType.JSON)
                                {
                                    ExportJsonSchema(saml, childUISchema, SchemaType.JSON);
                                }
                            }
                            catch (Exception ex)
                            {
                                successWarning = true;
                                Util.ShowMessageBox("Exception occurred while attempting to export asset property " + propUISchema.Name + " in " + currentUISchemaExport.Name + " schema. " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                            }
                        }    // end for
                        break;
                    default:
                        successWarning = true;
                        Util.ShowMessageBox("Failed exporting assets for " + uiSchema.Name + " because this schema is neither XML nor JSON.", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside a single child, such as enumerating Children. Unlike
                // the per-child catch, it does not set successWarning.
                Util.ShowMessageBox("Exception occurred while attempting to export assets for " + currentUISchemaExport.Name + ". " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Builds one property. Backslashes in the entry name become dots, and the type name comes
        /// from the mapper that exportStrictJSON selects. A one-dimensional array also records its
        /// length. Example: an entry A\B of type INT32 with ArrayDims [5] gives name A.B, type
        /// Integer or INT32, and maxItems "5".
        /// </summary>
        private static void CreateProperty(AssetModelList saml, SchemaEntry se)
        {
            AssetModelProperty amp = new AssetModelProperty();
            string seName = se.Name;
            if (seName.Contains(@"\"))
            {
                seName = seName.Replace(@"\", ".");
            }
            amp.name = seName;
            DataType dataType = se.Type;
            amp.dataType = exportStrictJSON ? DataTypeToJSONType(dataType) : DataTypeTotManagerType(dataType);
            // Null ArrayDims means a scalar, so maxItems stays null and is left out of the JSON.
            if (dataType.ArrayDims != null)
            {
                if (dataType.ArrayDims.Length != 1)
                {
                    // Thrown after the type mapping but before the Add, so this property is not
                    // added. ExportJsonSchema catches it as a per-child warning.
                    throw new Exception("Property, " + se.Name + ", consisting of a multi-dimensional array is not supported.");
                }
                amp.maxItems = dataType.ArrayDims[0].ToString();
            }
            saml.assetModelProperties.Add(amp);
        }

        /// <summary>
        /// Maps every integer width and BIT to Integer, and BLOB, XMLFRAGMENT, JSON and STRUCT to
        /// Object. Any other base type throws, which the caller reports as a skipped property.
        /// </summary>
        private static string DataTypeToJSONType(DataType dataType)
        {
            switch (dataType.BaseType)
            {
                case BaseType.BOOL:
                    return "Boolean";
                case BaseType.INT64:
                case BaseType.INT32:
                case BaseType.INT16:
                case BaseType.INT8:
                case BaseType.UINT64:
                case BaseType.UINT32:
                case BaseType.UINT16:
                case BaseType.UINT8:
                case BaseType.BIT:
                    return "Integer";
                case BaseType.FLOAT32:
                case BaseType.FLOAT64:
                    return "Number";
                case BaseType.CHAR:
                case BaseType.STRING:
                    return "String";
                case BaseType.BLOB:
                case BaseType.XMLFRAGMENT:
                case BaseType.JSON:
                case BaseType.STRUCT:
                    return "Object";
                default:
                    throw new Exception("Mapping from " + dataType.BaseType.ToString() + " to a JSON type is not supported.");
            }
        }

        /// <summary>
        /// Gives each scalar base type its own upper-case name and folds all four composite types
        /// into "UDT (STRUCT)". Other base types throw, as in DataTypeToJSONType.
        /// </summary>
        private static string DataTypeTotManagerType(DataType dataType)
        {
            switch (dataType.BaseType)
            {
                case BaseType.BOOL:
                    return "BOOL";
                case BaseType.BIT:
                    return "BIT";
                case BaseType.INT8:
                    return "INT8";
                case BaseType.UINT8:
                    return "UINT8";
                case BaseType.INT16:
                    return "INT16";
                case BaseType.UINT16:
                    return "UINT16";
                case BaseType.INT32:
                    return "INT32";
                case BaseType.UINT32:
                    return "UINT32";
                case BaseType.INT64:
                    return "INT64";
                case BaseType.UINT64:
                    return "UINT64";
                case BaseType.FLOAT32:
                    return "FLOAT32";
                case BaseType.FLOAT64:
                    return "FLOAT64";
                case BaseType.CHAR:
                    return "CHAR";
                case BaseType.STRING:
                    return "STRING";
                case BaseType.BLOB:
                case BaseType.XMLFRAGMENT:
                case BaseType.JSON:
                case BaseType.STRUCT:
                    return "UDT (STRUCT)";
                default:
                    throw new Exception("Mapping from " + dataType.BaseType.ToString() + " to a tManager type is not supported.");
            }
        }

        /// <summary>
        /// Creates the workspace folder under Documents when it is missing, then copies the
        /// application's bundled folder of the same name into it.
        /// </summary>
        public static void CheckAndCopyDemoFiles()
        {
            // Setup User Workspace Folder (when needed)
            string userWorkFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\My eATM tManager Files";

            // Check if the User Workspace Folder exists
            if (Directory.Exists(userWorkFolderPath) == false)
            {
                // make the folder
                Directory.CreateDirectory(userWorkFolderPath);
            }                           
            // Copying adds or replaces files but never deletes anything. Files that exist only in
            // the workspace are left untouched.
            RecursivelyCopyFiles(AppDomain.CurrentDomain.BaseDirectory + "My eATM tManager Files" ?? "", userWorkFolderPath);
        }

        /// <summary>
        /// Depth-first copy: subfolders are created and copied before this folder's own files. The
        /// two steps have separate try blocks. A failure here while listing or creating subfolders
        /// stops the remaining subfolders, but this folder's files are still attempted. A failure
        /// inside a subfolder is reported by that call and does not stop its siblings.
        /// </summary>
        private static void RecursivelyCopyFiles(string source, string dest)
        {
            // copy all directories and files (recurse)

            // step 1: get all the directories and make them in the dest folder
            // get the directories in this folder

            string dispdir = "";
            // dispdir, dispfile and path track the item being processed so that the error messages
            // can name it.
            string path = "";
            string dispfile = "";

            try
            {
                foreach (string directory in Directory.EnumerateDirectories(source))
                {
                    dispdir = directory;
                    path = Path.Combine(dest, Path.GetFileName(directory));
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    RecursivelyCopyFiles(directory, path);
                }
            }
            catch (Exception ex)
            {
                Util.ShowMessageBox("Exception e1 occurred while attempting to EnumerateDirectories. " + ex.Message + "; source = " + source + "; dispdir = " + dispdir + "; path = " + path, "Exception", MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK);
            }

            // step 2: get all the files and copy them
            dispfile = "";

            try
            {
                foreach (string file in Directory.EnumerateFiles(source))
                {
                    dispfile = file;
                    path = Path.Combine(dest, Path.GetFileName(file));
                    // The true argument overwrites existing files. The first file that fails to
                    // copy stops the rest of this folder's files.
                    File.Copy(file, path, true);
                }
            }
            catch (Exception ex)
            {
                Util.ShowMessageBox("Exception e2 occurred while attempting to EnumerateFiles. " + ex.Message + "; source = " + source + "; dispfile = " + dispfile + "; path = " + path, "Exception", MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
    }


    /// <summary>
    /// Settings passed to ShowOpenFileDialog and ShowSaveFileDialog. The defaults suit opening an
    /// .atm configuration file. ExportAssetsImpl overrides Title, Filter, DefaultExt,
    /// InitialDirectory and CheckFileExists.
    /// </summary>
    public class FileDlgProperties
    {
        public int       FilterIndex;
        public string    InitialDirectory;

        public bool      AddExtension = true;
        public bool      CheckFileExists = true;
        public bool      CheckPathExists = true;

        /// <summary>
        /// DefaultExt is appended when AddExtension is on and the typed name has no extension.
        /// </summary>
        public string    DefaultExt = ".atm";
        public string    FileName = "";
        public string    Filter = "ATM Config Files(*.atm)|*.ATM|All files (*.*)|*.*";
        public string    Title = "Open Configuration";

        public bool      ValidateNames = true;
    }
}

/*
 * A WPF pane that lists a project's database tables and views on the left and shows the columns of
 * the selected one in fieldGrid. Users can set a column's Required value or point an xml column at
 * an XML root schema, either from a context menu or by dropping the schema on the row. Each edit
 * is made on a clone of the whole schema and sent with an audit log message as one composite
 * command. The pending-edit fields hold what to copy into the shown columns, and the callback
 * copies it only when the command succeeds. Selected columns can also be dragged out as copies,
 * and Export/Import save the schema path and table name so the pane can be reopened.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Documents;
using System.Globalization;
using SELLELIN.Tools;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	/// <summary>
	/// Interaction logic for DatabaseSchemaContent.xaml
	/// </summary>
	public partial class DatabaseSchemaContent : ConfigToolContent, IKeyContent, IXMLConvertable
	{
		#region Attributes
        /// <summary>
        /// Whole schema resolved in InitializeContent; its Children are the tables and views shown
        /// in the tables list, and it is the base that every edit clones.
        /// </summary>
        private UISchema m_schema = null;
        /// <summary>
        /// Clone that receives the edits and is sent as the new schema; it is reset to null only
        /// when the edit callback reports success.
        /// </summary>
        private UISchema m_newSchema = null;
        /// <summary>
        /// Table last selected in the list; it is used as ParentSchema of dragged columns and
        /// exported as the "Table" attribute.
        /// </summary>
        private UITableSchema m_tableSchema = null;
        /// <summary>
        /// Original (not cloned) columns waiting to receive m_requiredValue once the edit succeeds;
        /// null when no required edit is pending.
        /// </summary>
        private ObsConfigObjCollection<UIColumnSchema> m_requiredEdits = null;
        private string m_requiredValue;
        /// <summary>
        /// Pending XML-path edit: the chosen root schema and the original column whose path is set
        /// from it at call-back.
        /// </summary>
        private UIRootXMLSchema m_xmlSchema = null;
        private UIColumnSchema m_xmlSchemaEdit = null;
		#endregion

		#region Contructor(s)
        public DatabaseSchemaContent()
        {
			// Flags combine, so the pane applies to both online and offline projects.
			this.DisplayScope = ProjectType.BF_ONLINE | ProjectType.BF_OFFLINE;
			InitializeComponent();
        }
		#endregion

		#region Properties
		public UISchema Schema
		{
			get { return m_schema; }
			set { m_schema = value; }
		}

		public UITableSchema TableSchema
		{
			get { return m_tableSchema; }
			set { m_tableSchema = value; }
		}
		#endregion

		#region Event Handlers
        /// <summary>
        /// The IsTypeDropSubscribed check keeps a second Loaded event from subscribing the grid
        /// twice; UserControl_Unloaded removes both the drop and drag subscriptions.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
			if (!AppContainer.dragDropManager.IsTypeDropSubscribed(fieldGrid, typeof(UISchema)))
			{
				AppContainer.dragDropManager.SubscribeDrop(fieldGrid, typeof(UISchema), this.OnSchemaDrop, this.AllowSchemaDrop);
				AppContainer.dragDropManager.SubscribeDrag(fieldGrid, CreateFieldData);
			}

			fieldGrid.Focus();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
			AppContainer.dragDropManager.UnsubscribeDrop(fieldGrid);
			AppContainer.dragDropManager.UnsubscribeDrag(fieldGrid);
        }

		/// <summary>
		/// Drag source for fieldGrid: a drag starts only when the mouse is over a ListViewItem, and
		/// it then carries all selected columns, not just the one under the mouse.
		/// </summary>
		private bool CreateFieldData(DragDropUtility.DragArgs args, out DataObject data, out DragDropEffects effects)
		{
			VisualUtility vu = new VisualUtility();
			vu.CalcHitItem(args.SubscribedElement, args.GetMousePosition(args.SubscribedElement), typeof(ListViewItem));
			if (vu.HitItem == null)
			{
				data = null;
				effects = DragDropEffects.None;
				return false;
			}

			IList items = fieldGrid.SelectedItems;

			if (items != null && items.Count > 0)
			{
				List<SchemaEntry> schemaList = new List<SchemaEntry>();
				foreach (Object item in items)
				{
					UIColumnSchema ref_col = item as UIColumnSchema;
					// Columns flagged IncompatibleType or with no Data are skipped; e.g. three
					// selected columns with one incompatible give two entries, and if none qualify
					// the drag is refused.
					if ((ref_col != null) && !ref_col.IncompatibleType && ref_col.Data != null)
						schemaList.Add(ref_col.Data.Clone() as SchemaEntry);
				}

				if (schemaList.Count > 0)
				{
					SchemaDragObj dragObj = new SchemaDragObj();
					dragObj.ParentSchema = m_tableSchema;
					dragObj.Entries = schemaList.ToArray();

					data = new DataObject(typeof(SchemaDragObj), dragObj);
					effects = DragDropEffects.Copy;
					return true;
				}
			}

			data = null;
			effects = DragDropEffects.None;
			return false;
		}

		public void InitializeContent(String path, String tableName)
		{
			// Returns null when the path does not resolve, which leaves the previous lists in
			// place.
			m_schema = AppContainer.Config.ResolveUITablesAndViews(path);
			if (m_schema != null)
			{
				tables.ItemsSource = m_schema.Children;

				// With no children there is nothing to select, so no SelectionChanged would clear
				// the grid; it is cleared here instead.
				if (m_schema.Children == null)
					fieldGrid.ItemsSource = null;
			}
			// Selects the first table even when nothing was resolved; a non-empty tableName then
			// overrides that choice when a schema was resolved.
			tables.SelectedIndex = 0;
			if (m_schema != null && !String.IsNullOrEmpty(tableName))
				SelectTable(tableName);
		}

		/// <summary>
		/// Clear the Schema.  This can be used when there is an error retrieving the newest Schema; clearing the previous one avoids
		/// apparent opportunities for applying an outdate the schema to the repo.
		/// </summary>
		public void ClearSchema()
		{
			tables.ItemsSource = null;
			fieldGrid.ItemsSource = null;
		}

        /// <summary>
        /// Any UISchema selection refills the grid, but only a UITableSchema updates m_tableSchema
        /// and the label; the "VIEW" comparison is case-sensitive.
        /// </summary>
        private void tables_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UISchema schema;
            if ((schema = tables.SelectedValue as UISchema) != null)
            {
                UITableSchema tableSchema;
                if ((tableSchema = schema as UITableSchema) != null)
                {
                    m_tableSchema = tableSchema;

                    if (tableSchema.TableType == "VIEW")
                    {
                        tableLabel.Content = "View:";
                    }
                    else
                    {
                        tableLabel.Content = "Table:";
                    }
                }
                fieldGrid.ItemsSource = schema.Children;
            }
        }

		public void SelectTable(string tableName)
		{
			// Requires m_schema to be set; InitializeContent checks that before calling. A match
			// that is not a UITableSchema leaves the current selection as it is.
			UISchema searchSchema = m_schema.FindChild(tableName);

			if (searchSchema is UITableSchema)
				tables.SelectedItem = searchSchema;
		}

		/// <summary>
		/// This returns the schema dropped (as well as the column if allowed).  This can be used both for
		/// the "AllowDrop" method to check validity of dropping and then the actual drop to determine where
		/// it should be plugged in.
		/// </summary>
		private bool CheckSchemaDrop(DragDropUtility.DropArgs args, out UIRootXMLSchema schema, out UIColumnSchema column)
		{
			// column is cleared first so every early return leaves both out values defined; it is
			// set before the type check, so a false result can still carry a column.
			column = null;
			schema = args.Data as UIRootXMLSchema;
			if (schema == null)
				return false;

			ListViewItem lviRow = VisualUtility.FindVisualParent<ListViewItem>(args.HitItem);
			// Drops outside fieldGrid's rows, such as on a header or empty space, are refused.
			if (!VisualUtility.ContainsItem(fieldGrid, lviRow))
				return false;

			column = (UIColumnSchema)fieldGrid.ItemContainerGenerator.ItemFromContainer(lviRow);
			// Comparison is on the lower-cased type, so "XMLTYPE" or "Xml" pass and "varchar"
			// fails.
			String displayType = column.DisplayType.ToLower();
			if (displayType != "xml" && displayType != "xmltype")
				return false;

			return true;
		}

		private DragDropEffects AllowSchemaDrop(DragDropUtility.DropArgs e)
		{
			// Without edit permission the cursor shows no drop even for a valid xml column.
			if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
				return DragDropEffects.None;

			// Make sure the schema is an SchemaXMLType and that it matches the datatype of the column on which it was dropped
			UIRootXMLSchema extRootXmlSchema;
			UIColumnSchema column;

			if (!CheckSchemaDrop(e, out extRootXmlSchema, out column))
				return DragDropEffects.None;

			return DragDropEffects.Copy;
		}

		private void OnSchemaDrop(DragDropUtility.DropArgs args)
		{
			// Make sure the schema is an SchemaXMLType and that it matches the datatype of the column on which it was dropped
			UIRootXMLSchema extRootXmlSchema;
			UIColumnSchema column;

			if (!CheckSchemaDrop(args, out extRootXmlSchema, out column))
				return;

			EditXmlSchemaPath(column, extRootXmlSchema);
		}
		#endregion

		#region Commands
		#region SetRequired Command
		/// <summary>
		/// CanExecute stays at its default false and Handled is not set when nothing is selected or
		/// permission is missing.
		/// </summary>
		private void SetRequiredCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if ((fieldGrid.SelectedItem != null) && AppContainer.CheckPermission(ProjectPermission.EDIT))
			{
				e.CanExecute = true;
				e.Handled = true;
			}
		}

		private void SetRequiredCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (fieldGrid.SelectedItem == null)
				return;

			if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
				return;

			// ContainerFromItem is null when the selected row has no generated container, so the
			// menu is not opened.
			if (fieldGrid.ItemContainerGenerator.ContainerFromItem(fieldGrid.SelectedItem) == null)
				return;

			// All three items share one handler, which reads the clicked item's Header text
			// ("Auto", "Yes" or "No") as the new Required value.
			ContextMenu contextMenu = new ContextMenu();

			MenuItem mi = new MenuItem();
			mi.Header = "Auto";
			mi.Click += new RoutedEventHandler(this.SetRequiredComplete);
			contextMenu.Items.Add(mi);
			mi = new MenuItem();
			mi.Header = "Yes";
			mi.Click += new RoutedEventHandler(this.SetRequiredComplete);
			contextMenu.Items.Add(mi);
			mi = new MenuItem();
			mi.Header = "No";
			mi.Click += new RoutedEventHandler(this.SetRequiredComplete);
			contextMenu.Items.Add(mi);

			contextMenu.IsOpen = true;
		}

		private void SetRequiredComplete(object sender, RoutedEventArgs e)
		{
			if (fieldGrid.SelectedItems.Count == 0)
				return;

			// Use randomly one (first) column
			UITableSchema tableSchema = (fieldGrid.SelectedItems[0] as UIColumnSchema).Parent as UITableSchema;
			if (tableSchema == null)
				return;

			// A fresh clone each time discards any clone left by an earlier unfinished edit.
			m_newSchema = m_schema.Clone() as UISchema;

			MenuItem mi = sender as MenuItem;
			m_requiredValue = mi.Header as String;

			m_requiredEdits = new ObsConfigObjCollection<UIColumnSchema>();
			bool foundOne = false;
			// Audit text built below, e.g. table ORDERS with columns ID and NOTE gives "table
			// ORDERS, column(s): ID, NOTE".
			String names = "table " + tableSchema.Name + ", column(s): ";
			bool first = true;

			foreach (UIColumnSchema selectedColumnSchema in fieldGrid.SelectedItems)
			{
				UISchema newTable = m_newSchema.FindChild(tableSchema.Name);
				UISchema oldTable = m_schema.FindChild(tableSchema.Name);
				if (newTable != null && oldTable != null)	// Find table schema in cloned schema and in original schema
				{
					UIColumnSchema columnNewSchema = newTable.FindChild(selectedColumnSchema.Name) as UIColumnSchema;
					UIColumnSchema columnSchema = oldTable.FindChild(selectedColumnSchema.Name) as UIColumnSchema;
					if (columnSchema != null && columnNewSchema != null)	// Find column in cloned schema and in original schema
					{
						if (first)
							first = false;
						else
							names += ", ";
						names += columnNewSchema.Name;
					
						// Only the clone changes now; the original column is stored so the shown
						// grid changes only after the server accepts the edit.
						columnNewSchema.Required = m_requiredValue;
						foundOne = true;

						m_requiredEdits.Add(columnSchema);	// We store the original schemas for verification at call-back
					}
				}
			}


			if (foundOne)
			{
				// The busy overlay blocks the pane until EditUISchemaCompleteCallback calls
				// StopBlocking.
				busy.StartBlocking("Saving schema changes...");

				// Do the edit in a CompositeCommand, also adding in an edit to store in the edit history
				CompositeEditCommand compCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);

				// First the schema edits
				EditUISchemaCommand uiCmd = new EditUISchemaCommand(AppContainer.Config, m_schema.Project.Name, 
																	SchemaGroup.Schema, m_schema /*note: this can be UITableSchema or UIRootXMLSchema*/, m_newSchema);
				compCmd.AddCommand(uiCmd);

				// Second an setting message to the library
				LogMessageEditCommand logCmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.AUDIT, 
																		 "required attribute set to '" + m_requiredValue + "' for " + names);
				compCmd.AddCommand(logCmd);

                // Passing this.Dispatcher lets the callback touch the WPF controls; when no column
                // was matched nothing is sent and the pane is not blocked.
                AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(compCmd, EditUISchemaCompleteCallback, this.Dispatcher);
            }
		}
		#endregion

		#region SetXMLSchemaCmd Command
		private void SetXMLSchemaCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if ((fieldGrid.SelectedItem != null) && AppContainer.CheckPermission(ProjectPermission.EDIT))
			{
				// The cast assumes the selected item is a UIColumnSchema; XML-only commands are
				// enabled just for xml and xmltype columns.
				String displayType = (fieldGrid.SelectedItem as UIColumnSchema).DisplayType.ToLower();
				e.CanExecute = (displayType == "xml" || displayType == "xmltype");
				e.Handled = true;
			}
		}

		private void SetXMLSchemaCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (fieldGrid.SelectedItem == null)
				return;

			if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
				return;

			if (fieldGrid.ItemContainerGenerator.ContainerFromItem(fieldGrid.SelectedItem) == null)
				return;

			ContextMenu contextMenu = new ContextMenu();

			// Only schemas of type XML are offered; each Header holds the schema object itself,
			// which SetXMLSchemaComplete casts back to UIRootXMLSchema.
			foreach (UISchema schema in AppContainer.Project.UISchemas)
			{
				if (schema.SchemaType == SchemaType.XML)
				{
					MenuItem mi = new MenuItem();
					mi.Header = schema;
                    mi.Click += new RoutedEventHandler(this.SetXMLSchemaComplete);
					contextMenu.Items.Add(mi);
				}
			}

			contextMenu.IsOpen = true;
		}

		private void SetXMLSchemaComplete(object sender, RoutedEventArgs e)
		{
			if (fieldGrid.SelectedItems.Count == 0)
				return;

			// Use randomly one (first) column
			UITableSchema tableSchema = (fieldGrid.SelectedItems[0] as UIColumnSchema).Parent as UITableSchema;
			if (tableSchema == null)
				return;

			// The explicit cast throws if the chosen header is not a UIRootXMLSchema.
			UIRootXMLSchema schema = (UIRootXMLSchema)(((MenuItem)sender).Header as UISchema);
			UIColumnSchema theColumn = null;

			// Setting m_newSchema here makes EditXmlSchemaPath edit this fresh clone instead of
			// making its own.
			m_newSchema = m_schema.Clone() as UISchema;

			foreach (UIColumnSchema selectedColumnSchema in fieldGrid.SelectedItems)
			{
				UISchema newTable = m_newSchema.FindChild(tableSchema.Name);
				UISchema oldTable = m_schema.FindChild(tableSchema.Name);
				if (newTable != null && oldTable != null)	// Find table schema in cloned schema and in original schema
				{
					UIColumnSchema columnNewSchema = newTable.FindChild(selectedColumnSchema.Name) as UIColumnSchema;
					UIColumnSchema columnSchema = oldTable.FindChild(selectedColumnSchema.Name) as UIColumnSchema;
					// After the loop theColumn is the clone's column for the last selected item,
					// or null when the table was not found, in which case EditXmlSchemaPath does
					// nothing.
					theColumn = columnNewSchema;
				}
			}

			EditXmlSchemaPath(theColumn, schema);
		}
		#endregion

		#region ImportXMLCmd Command
		private void ImportXMLCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if ((fieldGrid.SelectedItem != null) && AppContainer.CheckPermission(ProjectPermission.EDIT))
			{
				String displayType = (fieldGrid.SelectedItem as UIColumnSchema).DisplayType.ToLower();
				e.CanExecute = (displayType == "xml" || displayType == "xmltype");
				e.Handled = true;
			}
		}

		private void ImportXMLCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (fieldGrid.SelectedItem == null)
				return;

			if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
				return;

			if (fieldGrid.ItemContainerGenerator.ContainerFromItem(fieldGrid.SelectedItem) == null)
				return;

			// The import itself is left to ViewManager; this handler only checks selection,
			// permission and row container.
			ViewManager.ImportXMLSchema();
		}
		#endregion

		#region UpdateXMLCmd Command
		private void UpdateXMLCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if ((fieldGrid.SelectedItem != null) && AppContainer.CheckPermission(ProjectPermission.EDIT))
			{
				String displayType = (fieldGrid.SelectedItem as UIColumnSchema).DisplayType.ToLower();
				e.CanExecute = (displayType == "xml" || displayType == "xmltype");
				e.Handled = true;
			}
		}

		private void UpdateXMLCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (fieldGrid.SelectedItem == null)
				return;

			if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
				return;

			if (fieldGrid.ItemContainerGenerator.ContainerFromItem(fieldGrid.SelectedItem) == null)
				return;

            	ContextMenu contextMenu = new ContextMenu();
            	// Same schema menu as SetXMLSchemaCmd, but the clicks go to UpdateXMLComplete.
            	foreach (UISchema schema in AppContainer.Project.UISchemas)
            	{
            		if (schema.SchemaType == SchemaType.XML)
            		{
            			MenuItem mi = new MenuItem();
            			mi.Header = schema;
                        mi.Click += new RoutedEventHandler(this.UpdateXMLComplete);
            			contextMenu.Items.Add(mi);
            		}
            	}

            contextMenu.IsOpen = true;
		}

		private void UpdateXMLComplete(object sender, RoutedEventArgs e)
		{
			// The checks are repeated because selection or permission may change while the menu is
			// open.
			if (fieldGrid.SelectedItem == null)
				return;

			if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
				return;

			if (fieldGrid.ItemContainerGenerator.ContainerFromItem(fieldGrid.SelectedItem) == null)
				return;

			MenuItem item = (MenuItem)sender;
			ViewManager.UpdateXMLSchema((UIRootXMLSchema)((item.Header as UISchema)));
		}
		#endregion
		#endregion

		/// <summary>
		/// Sends the edit that points the column at the XML schema. As with the required flag, a
		/// clone of the whole schema is edited and the local column changes only when the edit
		/// system reports success (MakeEditsToLocalSchema).
		/// </summary>
		private void EditXmlSchemaPath(UIColumnSchema column, UIRootXMLSchema schema)
		{
			// Shared by OnSchemaDrop and SetXMLSchemaComplete; null input is a no-op.
			if (column == null || schema == null)
				return;

			UITableSchema tableSchema = column.Parent as UITableSchema;
			if (tableSchema == null)
				return;

			// A clone that is still set (from SetXMLSchemaComplete, or an edit that did not
			// succeed) is reused; a drop with no clone pending makes a new one.
			if (m_newSchema == null)
				m_newSchema = m_schema.Clone() as UISchema;

			UISchema newTable = m_newSchema.FindChild(tableSchema.Name);
			UISchema oldTable = m_schema.FindChild(tableSchema.Name);
			if (newTable == null || oldTable == null)
				return;

			UIColumnSchema newColumn = newTable.FindChild(column.Name) as UIColumnSchema;
			UIColumnSchema oldColumn = oldTable.FindChild(column.Name) as UIColumnSchema;
			if (newColumn == null || oldColumn == null)
				return;

			// Only the clone gets the path now; clearing m_requiredEdits makes the callback apply
			// just the XML part.
			newColumn.Data.Type.XmlSchemaPath = schema.Path;
			m_xmlSchema = schema;
			m_xmlSchemaEdit = oldColumn;	// The original column is updated at call-back
			m_requiredEdits = null;

			busy.StartBlocking("Saving schema changes...");

			CompositeEditCommand compCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
			EditUISchemaCommand uiCmd = new EditUISchemaCommand(AppContainer.Config, m_schema.Project.Name,
																SchemaGroup.Schema, m_schema, m_newSchema);
			compCmd.AddCommand(uiCmd);
			LogMessageEditCommand logCmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.AUDIT,
																	 "XML schema set to '" + schema.Path + "' for table " + tableSchema.Name + ", column: " + column.Name);
			compCmd.AddCommand(logCmd);

			AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(compCmd, EditUISchemaCompleteCallback, this.Dispatcher);
		}

		/// <summary>
		/// Applies the accepted edit to the columns shown here: the required value or the XML
		/// schema path.
		/// </summary>
		private void MakeEditsToLocalSchema()
		{
			// The two kinds of pending edit are applied independently, and each resets its fields
			// so a later callback does not apply it again.
			if (m_requiredEdits != null)
			{
				foreach (UIColumnSchema column in m_requiredEdits)
					column.Required = m_requiredValue;
				m_requiredEdits = null;
			}

			if (m_xmlSchemaEdit != null && m_xmlSchema != null)
			{
				m_xmlSchemaEdit.Data.Type.XmlSchemaPath = m_xmlSchema.Path;
				// Both the entry's type data and the column's own XmlSchemaPath are set.
				m_xmlSchemaEdit.XmlSchemaPath = m_xmlSchema.Path;
				m_xmlSchemaEdit = null;
				m_xmlSchema = null;
			}
		}

		private void EditUISchemaCompleteCallback(CommandResponse response, Command cmd, object contextObj)
		{
			// StopBlocking runs first, so the busy overlay is released whatever the status.
			busy.StopBlocking();
			
			switch (response.Status)
			{
				case CommandResponse.CommandStatus.Success:
					{
						// Only success copies the edit into the shown columns and drops the clone;
						// other statuses leave both the pending fields and m_newSchema set.
						MakeEditsToLocalSchema();
						m_newSchema = null;
						break;
					}
				case CommandResponse.CommandStatus.LockFailed:
					{
						// Assumes a LockFailed status always comes with a LockFailedResponse,
						// whose details are appended to the message.
						LockFailedResponse lfr = response as LockFailedResponse;
						AppContainer.ShowMessageBox("Failed to acquire locks!" + lfr.GetDetails(), "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
						break;
					}
				case CommandResponse.CommandStatus.SFQNotEmpty:
					{
						// A SFQNotEmpty status only opens the dependency pane when the response is
						// an SFQNotEmptyResponse; otherwise nothing is shown.
						SFQNotEmptyResponse resp = response as SFQNotEmptyResponse;
						if (resp != null)
						{
							AppContainer.ShowMessageBox("The XML schema update failed because messages are in process for one or more dependent endpoints.", "Warning");
							// Opens the dependency pane and fills it with the endpoint paths
							// reported in the response.
							ViewPane dependencyPane = AppContainer.layout.OpenSFQDependenciesPane(0,0);
							if (dependencyPane.Content is SFQDependencyContent)
							{
								(dependencyPane.Content as SFQDependencyContent).FillSFQDependencyList(resp.EndpointPaths);
								break;
							}
						}
						break;
					}
				default:
					{
						AppContainer.ShowMessageBox("Edit database schema failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
						break;
					}
			}
		}

		#region IXMLConvertable Members
		/// <summary>
		/// Key is the schema path alone; null when no schema has been loaded. CreateKeyContent
		/// builds the same one-element key from a path without an instance.
		/// </summary>
		public String[] GetKeyContent()
		{
			// Due to how we deal with multiple tables with multiple usage, we cannot include table name in key
			if (m_schema != null)
				return new String[] { m_schema.Path };
			return null;
		}

		static public String[] CreateKeyContent(String path)
		{
			return new String[] { path };
		}

		public override XmlElement Export(XmlDocument doc)
		{
			// Attributes whose value is unknown are left out rather than written empty.
			XmlElement elem = doc.CreateElement("DatabaseSchemaContent");
            if (m_schema != null)
            {
                elem.SetAttribute("Schema", m_schema.Path);
            }
            if (m_tableSchema != null)
            {
                elem.SetAttribute("Table", m_tableSchema.Name);
            }
            return elem;
		}

		public void Import(XmlElement elem)
		{
			try
			{
				// GetAttribute gives an empty string for a missing attribute, so an element
				// without "Table" just selects the first table.
				this.InitializeContent(elem.GetAttribute("Schema"), elem.GetAttribute("Table"));
			}
			catch (Exception e)
			{
				// Any failure, including one while resolving the schema, is rethrown as an
				// XmlException with the original as the inner exception.
				throw new XmlException("An error occured while parsing a DatabaseSchemaContent object.", e);
			}
		}
		#endregion

		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Database_Schema);
            String logMessage = "Help Page: Tables/View Details, accessed from Database Schema Content page";
            LogMessageEditCommand logMsg = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.AUDIT, logMessage);
            // The audit entry goes through the appliance's edit handler with no callback, so its
            // result is not checked.
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(logMsg, null, this.Dispatcher);
		}
	}

	/// <summary>
	/// One-way binding converter: an empty or null path becomes null so the bound element gets no
	/// value; the cast throws for a value that is not a string, and ConvertBack always throws.
	/// </summary>
	public class XmlSchemaDisplayConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string str = (string)value;
			if (String.IsNullOrEmpty(str))
				return null;
			return str;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException("Cannot back convert!");
		}

		#endregion
	}
}

using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Threading;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.Content;
using System.Collections;
using System.Linq;
using System.Xml;
using SELLELIN.valreNo.ConfigTool.UICommands;

namespace SELLELIN.valreNo.ConfigTool
{
	/// <summary>
	/// Common methods for enumerating an external data store (RDBMS) to obtain schemas for valreNo Config Tool.
	/// </summary>
	public static class DatabaseEnumeration
	{
		/// <summary>
		/// Shared by all enumeration runs and overwritten on each entry call, so overlapping runs
		/// from different dispatchers would both report to the last one set.
		/// </summary>
		private static Dispatcher m_dispatcher;

		private struct EnumSchemaData
		{
			public ISchemaProvider provider;
			public object[] settings;
			public string logMsg;
		}

		/// <summary>
		/// Signature used to marshal the result back to the UI thread; failure passes null schemas
		/// and the error text.
		/// </summary>
		private delegate void FinishSchemaEnum( bool success, IList<UISchema> schemas, string message, EnumSchemaData data );

		/// <summary>
		/// Enumerate schemas from database at <em>adapter</em> path.
		/// </summary>
		/// <param name="adapter">ISchemaProvider in local UI project to receive schemas</param>
		/// <param name="dispatcher">For user interface operations (ThreadSafeLogger)</param>
		public static void ExecuteEnum( ISchemaProvider adapter, Dispatcher dispatcher )
		{
			// Saved before any thread starts, because the worker and callbacks read it to return
			// to the UI thread.
			m_dispatcher = dispatcher;

			DbAdapter dbAdapter = adapter as DbAdapter;
			if( dbAdapter != null )
			{
				// A DbAdapter first lets the user pick tables in a selector pane; enumeration
				// resumes in ContinueEnum once the selection is made.
				ViewPane dbPane = AppContainer.layout.OpenDBSelectorPane( dbAdapter.Path );
				DBTableSelector selector = ( (ContentControl)dbPane ).Content as DBTableSelector;
				selector.GetDBSchema( dbAdapter, ContinueEnum );
			}
			else
				StartEnumThread( adapter, null, "Begin enumeration of database: " + adapter.Path );
		}

		private static void ContinueEnum( ISchemaProvider provider, IEnumerable<DBTableInfo> tables )
		{
			// Blocks the window until FinishEnumeratingSchemas or DBSchemaUpdateFinished calls
			// StopBlocking; every exit path must release it.
			AppContainer.configWindow.StartBlocking( "Enumerating database schema..." );
			StartEnumThread( provider, tables.ToArray(), "Begin enumeration of database: " + provider.Path );
		}

		/// <summary>
		/// Update schema from database at <em>adapter</em> path.
		/// </summary>
		/// <param name="provider">ISchemaProvider in local UI project to receive schemas</param>
		/// <param name="tables">A collection of tables selected for update from an external data store</param>
		/// <param name="dispatcher">For user interface operations (ThreadSafeLogger)</param>
		public static void ContinueEnum( ISchemaProvider provider, IEnumerable<DBTableInfo> tables, Dispatcher dispatcher )
		{
			m_dispatcher = dispatcher;

			StartEnumThread( provider, tables.ToArray(), "Begin update of database: " + provider.Path );
		}

		private static void StartEnumThread( ISchemaProvider provider, object[] tables, string logMsg )
		{
			EnumSchemaData enumSchemaData;
			enumSchemaData.provider = provider;
			enumSchemaData.settings = tables;
			enumSchemaData.logMsg = logMsg;

			ParameterizedThreadStart ts;
			// Connection state is read once here; it decides whether the server or the local
			// provider builds the schemas.
			if( AppContainer.CurAppliance.IsConnected )
			{
				// New enumeration of tables and routines resides on the server.
				// This eliminates much superfluous dataset comm that takes place when enumeration resides in the config tool.
				ts = new ParameterizedThreadStart( DoEnumSchema_Online );
			}
			else
			{
				ts = new ParameterizedThreadStart( DoEnumSchema );
			}
			// Background thread so a pending enumeration does not keep the process alive on exit.
			new Thread( ts ) { IsBackground = true }.Start( enumSchemaData );
		}

		private static void DoEnumSchema( object parameters )
		{
			// do enumeration of tables and stored procedures
			EnumSchemaData enumSchemaData = (EnumSchemaData)parameters;
			IList<UISchema> enumeratedSchemas = null;

			try
			{
				enumeratedSchemas = enumSchemaData.provider.GetUISchemas( enumSchemaData.settings );
			}
			catch( Exception ex )
			{
				// Invoke blocks this worker until the UI thread has handled the failure.
				m_dispatcher.Invoke( DispatcherPriority.Background, new FinishSchemaEnum( FinishEnumeratingSchemas ), false, enumeratedSchemas, ex.Message, enumSchemaData );
				return;
			}
			m_dispatcher.Invoke( DispatcherPriority.Background, new FinishSchemaEnum( FinishEnumeratingSchemas ), true, enumeratedSchemas, "Enumeration completed successfully.", enumSchemaData );
		}

		private static void DoEnumSchema_Online( object parameters )
		{
			EnumSchemaData enumSchemaData = (EnumSchemaData)parameters;
			DbAdapter dbAdapter = enumSchemaData.provider as DbAdapter;
			string adapterName;

			if( dbAdapter == null )
				adapterName = enumSchemaData.provider.Path;
			else
				adapterName = dbAdapter.Path;

			IList<DBTableInfo> tables = new List<DBTableInfo>();
			IList<DBTableInfo> sprocs = new List<DBTableInfo>();
			// Settings are re-split by Type: tables and views go to one list, procedures and
			// functions to another, and any other type is dropped.
			foreach( object setting in enumSchemaData.settings )
			{
				DBTableInfo dbSetting = setting as DBTableInfo;
				if( dbSetting != null )
				{
					switch( dbSetting.Type )
					{
						case "TABLE":
						case "VIEW":
							// The table form passes an empty string for the last argument and
							// carries no specific or full names, unlike the routine form.
							tables.Add( new DBTableInfo( dbSetting.SchemaName, dbSetting.ObjectName, dbSetting.Type, dbSetting.DataType, "" ) );
							break;
						case "PROCEDURE":
						case "FUNCTION":
							sprocs.Add( new DBTableInfo( dbSetting.SchemaName, dbSetting.ObjectName, dbSetting.SpecificName, dbSetting.FullName, dbSetting.FullSpecificName, dbSetting.Type, dbSetting.DataType ) );
							break;
					}
				}
			}
			EnumerateTablesAndRoutinesCommand enumSchemaCmd = new EnumerateTablesAndRoutinesCommand( adapterName, tables, sprocs );
			// The reply comes back through EnumerateSchemasCallback on m_dispatcher, with
			// enumSchemaData as context.
			AppContainer.commClient.SendCommandAsync( enumSchemaCmd, enumSchemaData, EnumerateSchemasCallback, m_dispatcher );
		}

		/// <summary>
		/// The success branch assumes the provider is a DbAdapter registered in the project under
		/// its Name.
		/// </summary>
		private static void EnumerateSchemasCallback( CommandResponse resp, object context )
		{
			EnumerateTablesAndRoutinesResponse enumResp = resp as EnumerateTablesAndRoutinesResponse;
			EnumSchemaData enumSchemaData = (EnumSchemaData)context;
			DbAdapter dbAdapter = enumSchemaData.provider as DbAdapter;

			if( resp.Status == CommandResponse.CommandStatus.EnumeratedSchemas )
			{
				IList<UISchema> enumeratedSchemas = new List<UISchema>();

				UISchema tableOrViewSchemaGroup = dbAdapter.GetUISchema();
				tableOrViewSchemaGroup.Name = dbAdapter.Name;
				tableOrViewSchemaGroup.HostAdapter = AppContainer.Project.Adapters[dbAdapter.Name] as ISchemaProvider;

				// UITableSchemas received from the server
				foreach( UITableSchema tableSchema in enumResp.TableSchemas )
					tableOrViewSchemaGroup.AddChild( tableSchema );
				// Order matters: index 0 must be the table/view group and index 1 the prototype
				// group, as FinishEnumeratingSchemas reads them by position.
				enumeratedSchemas.Add( tableOrViewSchemaGroup );

				UISchema prototypeGroup = dbAdapter.GetUIPrototypeGroup();
				prototypeGroup.Name = dbAdapter.Name;
				prototypeGroup.HostAdapter = AppContainer.Project.Adapters[dbAdapter.Name] as ISchemaProvider;

				// UIPrototypeSchemaEntry schemas received from the server
				foreach( UIPrototypeSchema routineSchema in enumResp.RoutineSchemas )
					prototypeGroup.AddChild( routineSchema );
				enumeratedSchemas.Add( prototypeGroup );

				m_dispatcher.Invoke( DispatcherPriority.Background, new FinishSchemaEnum( FinishEnumeratingSchemas ), true, enumeratedSchemas, null, enumSchemaData );
			}
			else
			{
				StringListResponse errResp = resp as StringListResponse;
				// On failure the response is taken as a StringListResponse whose first string is
				// the error text.
				m_dispatcher.Invoke( DispatcherPriority.Background, new FinishSchemaEnum( FinishEnumeratingSchemas ), false, null, errResp.Strings[0], enumSchemaData );
			}
		}

		private static void FinishEnumeratingSchemas( bool success, IList<UISchema> enumeratedSchemas, string message, EnumSchemaData data )
		{
			if( success )
			{
				CompositeEditCommand enumSchemaCommand = new CompositeEditCommand( AppContainer.Config.ConfigVersion );
				enumSchemaCommand.AddCommand( new LogMessageEditCommand( AppContainer.Config.ConfigVersion, LogType.SYSTEM, data.logMsg ) );

				// Reads by position, so the schema list must have at least two entries even when
				// one of them is null.
				UISchema tableOrViewSchema = enumeratedSchemas[0];
				if( tableOrViewSchema != null )
				{
					// Retained attributes are saved before the create command is built, so values
					// kept from the old schema survive the replacement.
					NavigationPaneContent.SaveRetainedAttributesForSchema( tableOrViewSchema );
					CreateUISchemaCommand createTableOrViewCmd = new CreateUISchemaCommand( AppContainer.Config, AppContainer.Project.Name, SchemaGroup.TableOrView, tableOrViewSchema );
					enumSchemaCommand.AddCommand( createTableOrViewCmd );
				}

				UISchema sprocSchema = enumeratedSchemas[1];
				if( sprocSchema != null )
				{
					// If any imported recordset is known to be read-only, mark it as being read-only.
					//	A read-only record set shall have no descendant nodes imported to it.
					SetReadOnlyRecordsets( sprocSchema );

					// Because the selection of schemas to receive sproc imports does not show any record sets as existing,
					//	(Sprocs are defined independently of record sets.)
					//	when an import contains a record set which already exists in the Prototypes group,
					//	the import shall Save the record set in the Prototypes group.
					//	The save shall be to a record set having the same recapIndex as the per import record set.
					//	If that record set already exists and has descendants, the child nodes of the import record set overwrite
					//	the per Prototypes record set. Otherwise, the child nodes of the import record set merge with the existing
					//	record set in the Prototypes group.
					// Save record sets after SetReadOnlyRecordsets since the saved record sets should identify their actual
					//	read only condition,
					SaveRecordsetForSchema( sprocSchema );

					CreateUISchemaCommand createSprocCmd = new CreateUISchemaCommand( AppContainer.Config, AppContainer.Project.Name, SchemaGroup.Prototype, sprocSchema );
					enumSchemaCommand.AddCommand( createSprocCmd );
				}

				// The log command makes Count at least 1, so the else branch cannot be reached.
				if( enumSchemaCommand.Count > 0 ) // Could be 1 which is just LogMessageEditCommand that will never happen
				{
					EditDBSchemas( enumSchemaCommand, data.provider as DbAdapter );
				}
				else
				{ // This never happens
					AppContainer.configWindow.StopBlocking();
				}
			}
			else
			{
				AppContainer.configWindow.StopBlocking();
				AppContainer.ShowMessageBox( message, "Error" );
			}
		}

		/// <summary>
		/// Mark imported record sets as read only as determined by the existence of descendant nodes.
		/// </summary>
		/// <param name="schema">The root of the schema hierarchy imported from the server, containing child nodes of stored procedures.</param>
		public static void SetReadOnlyRecordsets( UISchema schema )
		{
			// A record set is marked read-only only when it already holds descendant nodes; record
			// sets without children keep their flag.
			UIPrototypeGroup schemaGroup = schema as UIPrototypeGroup;
			if( schemaGroup == null )
				return; // not expected to happen. Stored procedures are child nodes of a UIPrototypeGroup node.

			if( schemaGroup.Children != null )
			{
				foreach( UISchema schemata in schemaGroup.Children )
				{
					// schemata are stored procedures
					if( schemata.Children != null )
					{
						foreach( UISchema entry in schemata.Children )
						{
							UIPrototypeSchemaEntry rs = entry as UIPrototypeSchemaEntry;
							if( rs != null && rs.RecordSet )
							{
								if( rs.GetChildCount() > 0 )
								{
									rs.RecordSetReadOnly = true;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Previous step sets the read only condition for record sets according to presence of descendent nodes
		/// in the imported node on the given stored procedure. That is, the corresponding node which will reside
		/// in the Prototypes (Stored procedure prototypes) node on the server.
		/// This step saves an imported Prototype (stored procedure) node in its corresponding place in the Prototypes
		/// node if the imported Prototype node has a child node. The import shall update the entire Prototypes node.
		/// </summary>
		public static void SaveRecordsetForSchema( UISchema schema )
		{
			// Works only when the project already has a prototype group of this name; otherwise
			// nothing is merged.
			UIPrototypeGroup prototypesGroup = schema as UIPrototypeGroup;
			if( prototypesGroup == null )
				return; // not expected to happen. Stored procedures are child nodes of a UIPrototypeGroup node.

			UISchema storedProcedureSchema;

			if( AppContainer.Project.UIPrototypes.TryGetValue( prototypesGroup.Name, out storedProcedureSchema ) && storedProcedureSchema is UIPrototypeGroup )
			{
				var existingPrototypeGroup = storedProcedureSchema as UIPrototypeGroup;
				if( existingPrototypeGroup.Children != null )
				{
					foreach( UISchema impProtoSchemata in existingPrototypeGroup.Children )
					{	// impProtoSchemata are stored procedures
						if( impProtoSchemata.Children != null )
						{
							foreach( UISchema impEntry in impProtoSchemata.Children )
							{
								UIPrototypeSchemaEntry impNodeChildOfProtoGroup = impEntry as UIPrototypeSchemaEntry;
								if( impNodeChildOfProtoGroup != null && impNodeChildOfProtoGroup.RecordSet )
								{
									// The existing entry's path is resolved inside the imported
									// group; true is passed to ResolvePath in every lookup here.
									UISchema existingPrototypesNode = prototypesGroup.ResolvePath( impNodeChildOfProtoGroup.SchemaPath, true ); // existing prototypes node importing node resides
									if( existingPrototypesNode != null )
									{
										var existingRecordSetInPrototypes = existingPrototypesNode as UIPrototypeSchemaEntry;
										// Only an empty target is filled from the other side; a
										// target that already has children is left as it is.
										if( existingPrototypesNode.GetChildCount() == 0 )	 // if the existing prototypes node has no child node descendants
										{	// remove read-only status from the record set having no child nodes in Prototypes group
											// the import will overwrite the whole Prototypes group
											existingRecordSetInPrototypes.RecordSetReadOnly = false;  // merge import with existing record set
											foreach( UISchema child in impNodeChildOfProtoGroup.Children )
											{ // import the union of the tree of the existing prototypes node and the 
												UISchema newChild = existingPrototypesNode.CreateChild( child );
												existingPrototypesNode.AddChild( newChild );
											}
										}
									}
									else
									{ // even if the prototype in the import has no children,
										// should retain the row/column structure of the imported node.
										UISchema parentNode = prototypesGroup.ResolvePath( impProtoSchemata.SchemaPath, true ); // parent node of the new stored procedure node
										if( parentNode != null )
										{	// parent node of merged child resides within the existing Prototypes group
											parentNode.AddChild( impNodeChildOfProtoGroup.Clone() as UISchema ); // merged child to existing prototypes group
										}
									}
								}
								// As part of import, copy imported schema entries to the appropriate spot in the protoentry dictionary.
								if( impNodeChildOfProtoGroup != null
									&& impNodeChildOfProtoGroup.Data != null
									&& impNodeChildOfProtoGroup.Data.Type != null
									&& impNodeChildOfProtoGroup.Data.Type.BaseType == Config.BaseType.INT32
									&& impNodeChildOfProtoGroup.Data.Type.XmlSchemaPath != null )
								{
									UIPrototypeSchemaEntry protoEntry = prototypesGroup.ResolvePath( impNodeChildOfProtoGroup.SchemaPath, true ) as UIPrototypeSchemaEntry;
									if( protoEntry != null )
									{
										// Import XmlSchemaPath from the imported enum message, obtained from XEIS import.
										protoEntry.Data.Type.XmlSchemaPath = impNodeChildOfProtoGroup.Data.Type.XmlSchemaPath;
										protoEntry.Data.Type.XmlSchema = impNodeChildOfProtoGroup.Data.Type.XmlSchema;
										protoEntry.XmlSchemaPath = impNodeChildOfProtoGroup.XmlSchemaPath;
									}
								}
							}
						}
					}
				}
			}
		}
		private static void EditDBSchemas( CompositeEditCommand compositeCmd, DbAdapter adapter )
		{
			// The edit is first tried on a copy of the config rebuilt from an XML export, so the
			// live config is not changed before the user confirms.
			XmlDocument xmlDoc = new XmlDocument();
			AppContainer.Config.Export( xmlDoc );

			UIConfigObjectFactory objectFactory = new UIConfigObjectFactory();
			UICommandFactory uiCommandFactory = new UICommandFactory( objectFactory );

			UIConfig clonedConfig = new UIConfig( xmlDoc.DocumentElement, objectFactory );
			clonedConfig.AutomationSchema = AppContainer.Config.AutomationSchema;
			// AutomationSchema and TagLists are assigned by reference, so the copy shares them
			// with the live config.
			clonedConfig.TagLists = AppContainer.Config.TagLists;

			// CleanCommand rebuilds the command with the clone's factory before it runs against
			// the clone.
			CompositeEditCommand compositeCloneCommand = EditCommandHandler.CreateResolveReferencesWrapperCommand( (EditCommand)compositeCmd.CleanCommand( uiCommandFactory ) );
			CommandResponse response = clonedConfig.ExecuteCommand( "user", compositeCloneCommand );

			// decrement for config version for local clone
			clonedConfig.ConfigVersion--;

			EditDBSchemaResult( response, clonedConfig, compositeCmd, adapter );
		}

		private static void EditDBSchemaResult( CommandResponse response, UIConfig clonedConfig, CompositeEditCommand compositeCmd, DbAdapter adapter )
		{
			if( response != null && response.Status == CommandResponse.CommandStatus.Success )
			{
				UISchema createdSchema = null;
				// apply all edits (command) to cloned schema (result) [to detect existence of dependent objects]
				CompositeEditCommand compositeResultCmd = new CompositeEditCommand( clonedConfig.ConfigVersion );
				// The original create commands go first, followed by whatever extra edits each
				// resulting schema on the clone requires.
				compositeResultCmd.AddCommand( compositeCmd );
				for( int i = 0; i < compositeCmd.Count; i++ )
				{
					CreateUISchemaCommand createSchemaCmd = compositeCmd.GetCommand( i ) as CreateUISchemaCommand;
					if( createSchemaCmd != null )
					{
						createdSchema = createSchemaCmd.Schema;
						string schemaPath = createdSchema.Path;
						// A path with fewer than three backslash parts, such as "\Adapter", has no
						// project segment, so "\Project" is put in front before lookup.
						if( schemaPath.Split( '\\' ).Length < 3 )
						{	// Path lacks Project ConfigObject.Name
							schemaPath = "\\" + AppContainer.Project.Name + createdSchema.Path;
						}
						UISchema resultSchema = clonedConfig.ResolveUISchema( schemaPath, createdSchema.SchemaType );
						if( resultSchema != null )
						{	// the local clone will be modified by the server's prescription because of adaption algorithms
							CompositeEditCommand resultCmd = resultSchema.GetSchemaUpdateEdits( clonedConfig );
							if( resultCmd.Count > 0 )
							{
								compositeResultCmd.AddCommand( resultCmd );
							}
						}
					}
				}
				// Show warning if stopping dependent objects will be required
				bool updateSchema = true;
				// Asks only when the edits would stop running objects; the default answer is No,
				// and declining applies nothing.
				if( compositeResultCmd.AnyRunningStopEntries( AppContainer.Config ) )
				{
					if( AppContainer.ShowMessageBox( "Database schema has dependent objects.\nDo you wish to stop the following objects and update the schema?\n" +
						compositeResultCmd.GetStopTriggersWarningList( AppContainer.Config ), "Warning",
						System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No ) != System.Windows.MessageBoxResult.Yes )
					{
						updateSchema = false;
					}
				}
				if( updateSchema )
				{
					LogMessageEditCommand logCommand = new LogMessageEditCommand( AppContainer.Config.ConfigVersion, LogType.SYSTEM, "database schema '" + adapter.Path + "' updated" );
					compositeResultCmd.AddCommand( logCommand );
					// The original composite goes as context so the callback can find which
					// schemas to redisplay.
					AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences( compositeResultCmd, DBSchemaUpdateFinished, Dispatcher.CurrentDispatcher, compositeCmd );
				}
				else
				{
					AppContainer.configWindow.StopBlocking();
				}
			}
			else
			{
				AppContainer.configWindow.StopBlocking();
				AppContainer.ShowMessageBox( "Failed to create schema from enumeration.", "Error" );
			}
		}

		private static void DBSchemaUpdateFinished( CommandResponse response, Command cmd, object contextObj )
		{
			// Released first so every outcome below, including early returns, unblocks the window.
			AppContainer.configWindow.StopBlocking();
			if( response == null )
			{
				AppContainer.ShowMessageBox( "Database schema update failed.", "Error" );
				return;
			}
			if( response.Status != CommandResponse.CommandStatus.Success )
			{
				if( response.Status == CommandResponse.CommandStatus.ObjectAlreadyExists )
				{
					AppContainer.ShowMessageBox( "Database schema update failed because of locked objects.\n"
						+ "Try database schema update again after users have completed their edits.", "Error" );
					return;
				}
				else if( response.Status == CommandResponse.CommandStatus.LockFailed )
				{
					AppContainer.ShowMessageBox( "Database schema update failed because of edits in progress.\n"
						+ "Try database schema update again after users have completed their edits.", "Error" );
					return;
				}
				else if( response.Status == CommandResponse.CommandStatus.SFQNotEmpty )
				{
					SFQNotEmptyResponse responseSFQ = response as SFQNotEmptyResponse;
					if( responseSFQ != null )
					{
						AppContainer.ShowMessageBox( "The database schema update failed because messages are in process for one or more dependent endpoints.",
							"Warning" );
						// Open Dependencies view
						ViewPane depPane = AppContainer.layout.OpenSFQDependenciesPane( 0, 0, System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Top );
						// Fill Dependency list (ListBox) used depPane with paths
						if( ( (ContentControl)depPane ).Content is SFQDependencyContent )
						{
							( ( (ContentControl)depPane ).Content as SFQDependencyContent ).FillSFQDependencyList( responseSFQ.EndpointPaths );
						}
					}
				}
				else
				{
					AppContainer.ShowMessageBox( "Database Schema update failed.", "Error" );
					return;
				}
			}
			else
			{
				// obtain schema used for update
				// reopen database schema view when update of schemas has finished properly
				CompositeEditCommand createSchemaCmd = contextObj as CompositeEditCommand;
				for( int i = 0; i < createSchemaCmd.Count; i++ )
				{
					CreateUISchemaCommand createSchemaSubCmd = createSchemaCmd.GetCommand( i ) as CreateUISchemaCommand;
					if( createSchemaSubCmd != null )
					{
						UISchema updatedSchema = createSchemaSubCmd.Schema;
						string path = updatedSchema.Path;
						// Unlike the check above, this tests whether the project name occurs
						// anywhere in the path before adding the prefix.
						if( !path.Contains( AppContainer.Project.Name ) )
						{
							path = "\\" + AppContainer.Project.Name + updatedSchema.Path;
						}
						string[] paneKeys = new string[] { path };
						IList<ViewPane> existingDbPanes = AppContainer.layout.FindPanes( typeof( DatabaseSchemaContent ), paneKeys );
						if( existingDbPanes != null && existingDbPanes.Count > 0 )
						{
							foreach( ViewPane pane in existingDbPanes )
							{
								DatabaseSchemaContent dbContent = ( (ContentControl)pane ).Content as DatabaseSchemaContent;
								if( dbContent != null )
								{
									dbContent.ClearSchema();
									// Keeps the table the pane was showing; without one it selects
									// the first child, which may be a stored procedure.
									if( dbContent.TableSchema != null )
									{
										dbContent.InitializeContent( path, dbContent.TableSchema.Name );
									}
									else if( updatedSchema.Children != null )
									{
										dbContent.InitializeContent( path, updatedSchema.GetChild( 0 ).Name ); // could be name of StoredProcedure to be shown as selection
									}
									else
									{
										dbContent.InitializeContent( path, null );
									}

								}
							}
						}
						existingDbPanes = AppContainer.layout.FindPanes( typeof( PrototypeContent ), paneKeys );
						if( existingDbPanes != null && existingDbPanes.Count > 0 )
						{
							foreach( ViewPane pane in existingDbPanes )
							{
								PrototypeContent dbContent = ( (ContentControl)pane ).Content as PrototypeContent;
								if( dbContent != null )
								{
									dbContent.ClearSchema();
									// Assumes each open prototype pane has a Prototype set.
									dbContent.InitializeContent( path, dbContent.Prototype.Name );
								}
							}
						}
					}
				}
				AppContainer.ShowMessageBox( "The database schema was successfully updated.", "Notify" );
			}
		}
	}
}

/*
 * Represents one database or application adapter as a selectable entry in a DBAppSelectManager
 * list. Selection goes through the manager: SelectEndpoint asks for confirmation when an endpoint
 * schema is already chosen, then reports this entry's adapter (or null) through
 * SetSelectedEndpoint. NotifyEndpoint clears Selected on the other entries and stores the endpoint
 * text that the tooltip shows. Delete refuses while the adapter is referenced. Otherwise it builds
 * a composite command that removes the adapter and its matching UI schemas, confirms, warns about
 * dependents, executes, and refreshes the manager's list on success.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.UICommands;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.ViewModels {
    public class DBAppSelectViewModel : ConfigObject {
        public DBAppSelectManager dbManager;

        /// <summary>
        /// Icon path, set once in the constructor.
        /// </summary>
        string? imageSource;
        /// <summary>
        /// Endpoint text for this entry; NotifyEndpoint writes it, and it is shown only while
        /// Selected is true.
        /// </summary>
        public string? SelectedEndpoint;
        private bool selected;

        public Adapter Adapter;
        private ICommand? _editEndpointCommand;
        private ICommand? _selectEndpointCommand;
        private ICommand? _deleteCommand;

        public string? ImageSource {
            get {
                return imageSource;
            }
            set {
                imageSource = value;
            }
        }

        /// <summary>
        /// The setter also raises SelectedEndpointTooltip because that property is derived from
        /// selected.
        /// </summary>
        public bool Selected {
            get {
                return selected;
            }
            set {
                selected = value;
                OnPropertyChanged( "Selected" );
                OnPropertyChanged( "SelectedEndpointTooltip" );
            }
        }

        /// <summary>
        /// Returns the empty string, not null, while the entry is unselected.
        /// </summary>
        public string? SelectedEndpointTooltip {
            get {
                if ( selected == true ) {
                    return SelectedEndpoint;
                }
                return "";
            }
        }

        /// <summary>
        /// Name comes from the adapter, and EditEndpoint later passes that Name to the manager.
        /// </summary>
        public DBAppSelectViewModel( Adapter adapter, DBAppSelectManager dbManager ) {
            this.Name = adapter.Name;           
            Adapter = adapter;
            this.dbManager = dbManager;
            ImageSource = "/Images/transfer-lists.png";
        }
        /// <summary>
        /// Created on first access and cached, so bindings share one instance; the command is
        /// always enabled.
        /// </summary>
        public ICommand EditEndpointCommand {
            get {
                if ( _editEndpointCommand == null ) {
                    _editEndpointCommand = new CommandHandler( () => EditEndpoint(), () => CanEditEndpointExecute );
                }
                return _editEndpointCommand;
            }
        }
        public bool CanEditEndpointExecute {
            get { return true; }
        }
        /// <summary>
        /// Same lazy caching as the other commands; CanSelectEndpointExecute is always true.
        /// </summary>
        public ICommand SelectEndpointCommand {
            get {
                if ( _selectEndpointCommand == null ) {
                    _selectEndpointCommand = new CommandHandler( () => SelectEndpoint(), () => CanSelectEndpointExecute );
                }
                return _selectEndpointCommand;
            }
        }
        public bool CanSelectEndpointExecute {
            get { return true; }
        }

        public void SelectEndpoint() {
            // The confirmation appears only once the manager already has an endpoint schema
            // selected; the first selection goes straight to the loop below.
            if ( dbManager.EndpointSchemaSelected ) {
                // Unlike the delete prompts, the default button here is Yes.
                MessageBoxResult answer = AppContainer.ShowMessageBox("Are you sure you want to change the endpoint? All items in the transaction map that are related to this endpoint will be removed and disconnected.",
                                                                       "Confirm Change Endpoint",
                                                                       MessageBoxButton.YesNo,
                                                                       MessageBoxImage.Question,
                                                                       MessageBoxResult.Yes);

                // Any answer other than Yes inverts Selected, which raises both change
                // notifications, and returns without telling the manager.
                if ( answer != MessageBoxResult.Yes ) {
                    // The user said No, so we want to set the select back to what it used to be.
                    // So flip the value.
                    if ( Selected ) {
                        Selected = false;
                    }
                    else {
                        Selected = true;
                    }
                    return;
                }
            }
            // The loop acts only on the entry that is this object, so it works as a membership
            // check: if this entry is not in AdapterList, SetSelectedEndpoint is never called.
            foreach ( var db in dbManager.AdapterList ) {
                if ( db == this ) {
                    if ( Selected == true ) {
                        // We are going to deselect any selected endpoints since we are selecting a new one.
                        dbManager.SetSelectedEndpoint( this.Adapter, this );
                    }
                    else {
                        // A null adapter reports to the manager that this entry was deselected.
                        dbManager.SetSelectedEndpoint( null, this );
                    }
                 }
            }
        }

        /// <summary>
        /// Setting the other entries to false goes through their Selected setter, so each raises
        /// its own notifications; this entry's selected field is not changed here, only its
        /// endpoint text and its two notifications.
        /// </summary>
        public void NotifyEndpoint(string? strEndpoint)
        {
            foreach (var db in dbManager.AdapterList)
            {
                if ((db != this) && (db.Selected == true))
                {
                    // We are going to deselect any selected endpoints since we are selecting a new one.
                    db.Selected = false;
                }
            }
            this.SelectedEndpoint = strEndpoint;
            OnPropertyChanged("Selected");
            OnPropertyChanged("SelectedEndpointTooltip");
        }

        public void EditEndpoint() {
            // The manager receives only this entry's Name, which the constructor copied from the
            // adapter.
            dbManager.EditEndpoint( this.Name );
        }

        public ICommand DeleteCommand {
            get {
                if ( _deleteCommand == null ) {
                    _deleteCommand = new CommandHandler( () => Delete(), () => CanDeleteExecute );
                }
                return _deleteCommand;
            }
        }
        public bool CanDeleteExecute {
            get { return true; }
        }
        public void Delete() {
            // A DbAdapter gets the label "database"; any other adapter falls to default and gets
            // "application". The label appears in every message and pane title of the delete flow.
            switch ( Adapter ) {
                case DbAdapter: {
                    Adapter_Delete("database");
                    break;
                }
                default:
                    Adapter_Delete("application");
                    break;
            }
        }
        private void Adapter_Delete( string typeText ) {
            Adapter adapter = Adapter;

            List<NeedsEditInfo> needsEditList = new List<NeedsEditInfo>();
            // AdapterInUse fills needsEditList with the places in the adapter's project that
            // reference it; when it returns true, nothing is deleted.
            bool inUse = AppContainer.Config.AdapterInUse( adapter.Project.Name, adapter, needsEditList );
            if ( inUse ) {
                AppContainer.ShowMessageBox("The " + typeText + "'" + adapter.Path + "' is currently in use.\nYou must delete all references to the " + typeText + " before you can delete it.",
                                            "Error",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Error,
                                            MessageBoxResult.None);
                // Show a staging window so that the user can jump to the edit location that needs edit.
                string stagingPaneId = "Objects using " + typeText + "'" + adapter.Path + "'";
                // With typeText "database" and path "Orders", the pane id becomes "Objects using
                // database'Orders'"; the pane opens offset from the host by the host's minimum
                // width and height.
                var pane = AppContainer.layout.OpenNeedsEditPane(stagingPaneId, dbManager.Host.XOffset + dbManager.Host.MinWidth, dbManager.Host.YOffset + dbManager.Host.MinHeight, dbManager.Host.HorizontalAlignment, dbManager.Host.VerticalAlignment);
                // The list is filled only when the pane's content is a NeedsEditContent.
                if (pane.Content is NeedsEditContent) {
                    ((NeedsEditContent)pane.Content).FillNeedsEditList(needsEditList );
                }
            }
            else {
                // The composite carries the current config version; the adapter delete is added
                // first, followed by any UI schemas stored under the adapter's name.
                CompositeEditCommand compCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                EditCommand cmd = new UIDeleteAdapterCommand( AppContainer.Config, adapter.Project.Name, adapter );
                compCmd.AddCommand( cmd );
                UISchema uiSchema;
                // The table/view schema and the prototype are looked up separately by adapter
                // name, so either, both or neither may be added.
                if ( adapter.Project.UITablesAndViews.TryGetValue( adapter.Name, out uiSchema ) ) {
                    DeleteUISchemaCommand uiCmd = new DeleteUISchemaCommand( AppContainer.Config, adapter.Project.Name, uiSchema, SchemaGroup.TableOrView );
                    compCmd.AddCommand( uiCmd );
                }
                UISchema uiPrototype;
                if ( adapter.Project.UIPrototypes.TryGetValue( adapter.Name, out uiPrototype ) ) {
                    DeleteUISchemaCommand uiCmd = new DeleteUISchemaCommand( AppContainer.Config, adapter.Project.Name, uiPrototype, SchemaGroup.Prototype );
                    compCmd.AddCommand( uiCmd );
                }
                // A stopCountCheck of 0 means the dependent-object warning is considered whenever
                // the command's stop list has at least one entry.
                PerformDelete( typeText, adapter.Name, compCmd, 0 );
            }
        }

        void PerformDelete( string delType, string? delName, EditCommand cmd, int stopCountCheck ) {
            // The default result is No, so the delete needs an explicit Yes.
            MessageBoxResult answer = AppContainer.ShowMessageBox("Are you sure you want to delete the " + delType + " named '" + delName + "'?",
                                                                  "Confirm Delete",
                                                                  MessageBoxButton.YesNo,
                                                                  MessageBoxImage.Question,
                                                                  MessageBoxResult.No);
            if ( answer == MessageBoxResult.Yes ) {
                bool proceed = true;
                List<StopEntry>? stopList = null;
                // With stopCountCheck 0, a stop list of 2 entries passes (2 > 0), while an empty
                // list goes straight to execution with stopList still null.
                if ( cmd.StopList.Count > stopCountCheck ) {
                    string text = cmd.GetStopTriggersWarningList( AppContainer.Config );
                    // An empty warning text also skips the prompt; stopList then stays null, so
                    // the callback has no stopped objects to list.
                    if ( text != "" ) {
                        stopList = cmd.GetRunningStopEntriesList( AppContainer.Config );
                        MessageBoxResult result = AppContainer.ShowMessageBox(
                        "The " + delType + " you are deleting has dependent objects.\n" +
                        "Do you wish to stop the following objects and delete the " + delType + "?\n" +
                        text,
                        "Warning",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.No);
                        // Declining the dependent-object warning cancels the delete; the earlier
                        // confirmation is not reused.
                        if ( result != MessageBoxResult.Yes ) {
                            proceed = false;
                        }
                    }
                }
                if ( proceed ) {
                    // The busy overlay starts only when the command is actually sent; the callback
                    // clears it before looking at the status.
                    dbManager.GetBusyControl().StartBlocking( "Deleting " + delType + "..." );
                    AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences( cmd, DeleteCompleteCallback, dbManager.Dispatcher, stopList );
                }
            }
        }

        private void DeleteCompleteCallback( CommandResponse response, Command cmd, object? contextObj ) {
            // Clearing the overlay first ensures that every status branch below leaves the manager
            // unblocked.
            dbManager.GetBusyControl().StopBlocking();
            switch ( response.Status ) {
                case CommandResponse.CommandStatus.Success: {
                    // Open the Restart Objects pane, which displays all objects that were stopped as a result of
                    // a command execution for the purpose of allowing command execution.
                    if (cmd is EditCommand editCommand && contextObj is List<StopEntry> objs && objs.Any()) {
                        var stagingPaneId = "Dependent Stopped Objects";
                        var restartPane = AppContainer.layout.OpenRestartPane(stagingPaneId, dbManager.Host.XOffset + dbManager.Host.MinWidth, dbManager.Host.YOffset + dbManager.Host.MinHeight, dbManager.Host.HorizontalAlignment, dbManager.Host.VerticalAlignment);
                        if (restartPane.Content is RestartPaneContent content) {
                            content.FillRestartList(objs);
                        }
                    }
                    // Only the success path refreshes the manager's adapter list; failed deletes
                    // leave the list as it was.
                    dbManager.UpdateAdapterList();
                    break;
                }
                case CommandResponse.CommandStatus.LockFailed: {
                    LockFailedResponse lockFailedResponse = (LockFailedResponse)response;
                    AppContainer.ShowMessageBox("Failed to acquire locks!" + lockFailedResponse.GetDetails(),
                                                "Error",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Warning,
                                                MessageBoxResult.OK);
                    break;
                }
                case CommandResponse.CommandStatus.SFQNotEmpty: {
                    // The pattern check guards the downcast; a response of another type shows
                    // nothing for this status.
                    if (response is SFQNotEmptyResponse sfqNotEmptyResponse) {
                        AppContainer.ShowMessageBox("The delete failed because messages are in process for one or more dependent endpoints.",
                                                    "Warning");

                        var sfqPane = AppContainer.layout.OpenSFQDependenciesPane(dbManager.Host.XOffset + dbManager.Host.MinWidth, dbManager.Host.YOffset + dbManager.Host.MinHeight, dbManager.Host.HorizontalAlignment, dbManager.Host.VerticalAlignment);
                        if (sfqPane.Content is SFQDependencyContent sfqDependencyContent) {
                            // EndpointPaths supplies the dependent endpoints named in the warning,
                            // listed in the dependencies pane.
                            sfqDependencyContent.FillSFQDependencyList(sfqNotEmptyResponse.EndpointPaths);
                        }
                    }
                    break;
                }
                default:
                    // Every status not handled above ends with this generic failure message.
                    AppContainer.ShowMessageBox( "Delete failed!",
                                                "Error",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Warning,
                                                MessageBoxResult.OK);
                    break;

            }
        }
    }
}

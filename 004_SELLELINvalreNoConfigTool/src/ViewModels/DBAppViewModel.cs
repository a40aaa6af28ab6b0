/*
 * Represents one adapter in a DBAppManager view and provides delete and export commands for it.
 * Delete labels the adapter by type. It refuses with a needs-edit pane while the adapter is
 * referenced; otherwise it builds a composite command that removes the adapter and its matching UI
 * schemas, confirms, warns about running dependents, and executes through the shared edit command
 * handler. The view's busy overlay covers the execution and is cleared at the start of
 * DeleteCompleteCallback, which then reports success, lock failure, pending messages or a generic
 * failure. Export passes the adapter to NavigationPaneContent.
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
    public class DBAppViewModel : ConfigObject {
        public DBAppManager view;

        string? imageSource;

        /// <summary>
        /// Set from the constructor's adapter argument; ExportDBApp checks it for null before using
        /// it.
        /// </summary>
        public Adapter? m_Adapter;
        private ICommand? _deleteCommand;
        ICommand? _exportDBAppCommand;

        public string? ImageSource {
            get {
                return imageSource;
            }
            set {
                imageSource = value;
            }
        }

        public DBAppViewModel(Adapter adapter, DBAppManager view) {
            this.Name = adapter.Name;
            this.m_Adapter = adapter;
            this.view = view;
            ImageSource = "/Images/transfer-lists.png";
        }
        /// <summary>
        /// Created on first access and cached so that every binding shares the instance;
        /// CanDeleteExecute always allows it.
        /// </summary>
        public ICommand DeleteCommand {
            get {
                if ( _deleteCommand == null )
                    _deleteCommand = new CommandHandler(() => Delete(), () => CanDeleteExecute);
                return _deleteCommand;
            }
        }
        public bool CanDeleteExecute {
            get { return true; }
        }
        public void Delete() {
            // The type pattern gives "database" for a DbAdapter; every other value reaches default
            // and gets "application".
            switch ( m_Adapter ) {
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
            Adapter adapter = m_Adapter;

            List<NeedsEditInfo> needsEditList = new List<NeedsEditInfo>();
            // A true result means the adapter's project still references it; needsEditList
            // receives those references for the pane opened below.
            bool inUse = AppContainer.Config.AdapterInUse( adapter.Project.Name, adapter, needsEditList );
            if ( inUse ) {
                AppContainer.ShowMessageBox("The " + typeText + "'" + adapter.Path + "' is currently in use.\nYou must delete all references to the " + typeText + " before you can delete it.",
                                            "Error",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Error,
                                            MessageBoxResult.None);
                // Show a staging window so that the user can jump to the edit location that needs edit.
                string stagingPaneId = "Objects using " + typeText + "'" + adapter.Path + "'";
                // The pane is placed at the host offset plus the host's minimum size; a YOffset of
                // 50 with a MinHeight of 200 gives a y position of 250.
                var pane = AppContainer.layout.OpenNeedsEditPane(stagingPaneId, view.Host.XOffset + view.Host.MinWidth, view.Host.YOffset + view.Host.MinHeight, view.Host.HorizontalAlignment, view.Host.VerticalAlignment);
                if (pane.Content is NeedsEditContent) {
                    ((NeedsEditContent)pane.Content).FillNeedsEditList(needsEditList );
                }
            }
            else {
                // Commands run in the order they are added: the adapter delete first, then any UI
                // table/view schema and prototype stored under the adapter's name.
                CompositeEditCommand compCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                EditCommand cmd = new UIDeleteAdapterCommand( AppContainer.Config, adapter.Project.Name, adapter );
                compCmd.AddCommand( cmd );
                UISchema uiSchema;
                // Each UI schema is optional; when the lookup fails, that delete is simply left
                // out of the composite.
                if ( adapter.Project.UITablesAndViews.TryGetValue( adapter.Name, out uiSchema ) ) {
                    DeleteUISchemaCommand uiCmd = new DeleteUISchemaCommand( AppContainer.Config, adapter.Project.Name, uiSchema, SchemaGroup.TableOrView );
                    compCmd.AddCommand( uiCmd );
                }
                UISchema uiPrototype;
                if ( adapter.Project.UIPrototypes.TryGetValue( adapter.Name, out uiPrototype ) ) {
                    DeleteUISchemaCommand uiCmd = new DeleteUISchemaCommand( AppContainer.Config, adapter.Project.Name, uiPrototype, SchemaGroup.Prototype );
                    compCmd.AddCommand( uiCmd );
                }
                // Passing 0 as stopCountCheck makes any non-empty stop list eligible for the
                // dependent-object warning.
                PerformDelete( typeText, adapter.Name, compCmd, 0 );
            }
        }

        void PerformDelete( string delType, string? delName, EditCommand cmd, int stopCountCheck ) {
            // Defaults to No, so only an explicit Yes continues.
            MessageBoxResult answer = AppContainer.ShowMessageBox("Are you sure you want to delete the " + delType + " named '" + delName + "'?",
                                                                  "Confirm Delete",
                                                                  MessageBoxButton.YesNo,
                                                                  MessageBoxImage.Question,
                                                                  MessageBoxResult.No);
            if ( answer == MessageBoxResult.Yes ) {
                bool proceed = true;
                List<StopEntry>? stopList = null;
                // An empty stop list skips the warning, and stopList stays null.
                if ( cmd.StopList.Count > stopCountCheck ) {
                    string text = cmd.GetStopTriggersWarningList( AppContainer.Config );
                    // Running stop entries are collected only when there is warning text, so an
                    // empty text leaves stopList null and no restart pane appears after success.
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
                        // Declining stops here; nothing is executed and the overlay is never
                        // started.
                        if ( result != MessageBoxResult.Yes ) {
                            proceed = false;
                        }
                    }
                }
                if ( proceed ) {
                    // The overlay starts just before the command is sent, and the view's
                    // Dispatcher is passed along with the callback.
                    view.GetBusyControl().StartBlocking( "Deleting " + delType + "..." );
                    AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences( cmd,
                                                                                         DeleteCompleteCallback,
                                                                                         view.Dispatcher,
                                                                                         stopList );
                }
            }
        }

        private void DeleteCompleteCallback( CommandResponse response, Command cmd, object? contextObj ) {
            // Unblocking before the switch covers every status, including those that fall to
            // default.
            view.GetBusyControl().StopBlocking();
            switch ( response.Status ) {
                case CommandResponse.CommandStatus.Success: {
                    // Open the Restart Objects pane, which displays all objects that were stopped as a result of
                    // a command execution for the purpose of allowing command execution.
                    if (cmd is EditCommand editCommand && contextObj is List<StopEntry> objs && objs.Any()) {
                        var stagingPaneId = "Dependent Stopped Objects";
                        var restartPane = AppContainer.layout.OpenRestartPane(stagingPaneId, view.Host.XOffset + view.Host.MinWidth, view.Host.YOffset + view.Host.MinHeight, view.Host.HorizontalAlignment, view.Host.VerticalAlignment);
                        if (restartPane.Content is RestartPaneContent content) {
                            content.FillRestartList(objs);
                        }
                    }
                    break;
                }
                case CommandResponse.CommandStatus.LockFailed: {
                    // The LockFailed status is read as a LockFailedResponse so that its details
                    // can be appended to the message.
                    LockFailedResponse lockFailedResponse = (LockFailedResponse)response;
                    AppContainer.ShowMessageBox("Failed to acquire locks!" + lockFailedResponse.GetDetails(),
                                                "Error",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Warning,
                                                MessageBoxResult.OK);
                    break;
                }
                case CommandResponse.CommandStatus.SFQNotEmpty: {
                    // Only an SFQNotEmptyResponse shows the warning and the dependencies pane; a
                    // different response type shows nothing for this status.
                    if (response is SFQNotEmptyResponse sfqNotEmptyResponse) {
                        AppContainer.ShowMessageBox("The delete failed because messages are in process for one or more dependent endpoints.",
                                                    "Warning");

                        var sfqPane = AppContainer.layout.OpenSFQDependenciesPane(view.Host.XOffset + view.Host.MinWidth, view.Host.YOffset + view.Host.MinHeight, view.Host.HorizontalAlignment, view.Host.VerticalAlignment);
                        if( sfqPane.Content is SFQDependencyContent sfqDependencyContent) {
                            sfqDependencyContent.FillSFQDependencyList(sfqNotEmptyResponse.EndpointPaths);
                        }
                    }
                    break;
                }
                default:
                    // This generic message covers every status not handled above.
                    AppContainer.ShowMessageBox( "Delete failed!",
                                                "Error",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Exclamation,
                                                MessageBoxResult.OK);
                    break;

            }
        }
        /// <summary>
        /// Lazily created and cached like DeleteCommand; CanExportDBAppExecute is always true.
        /// </summary>
        public ICommand ExportDBAppCommand {
            get {
                if( _exportDBAppCommand == null ) {
                    _exportDBAppCommand = new CommandHandler( () => ExportDBApp(), () => CanExportDBAppExecute );
                }
                return _exportDBAppCommand;
            }
        }
        public bool CanExportDBAppExecute {
            get { return true; }
        }

        public void ExportDBApp( ) {
            // The empty property pattern matches any non-null adapter, so a null m_Adapter makes
            // the export do nothing.
            if( m_Adapter is { } ) {
                NavigationPaneContent.ExportAdapter( m_Adapter, false );
            }
        }
    }
}

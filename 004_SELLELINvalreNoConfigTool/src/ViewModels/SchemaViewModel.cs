/*
 * Wraps one UISchema as an entry of a schema list and exposes select, update, export and delete as
 * commands bound from the view. Selection goes through the shared SchemaManager, which also
 * supplies the entry list, the export button to anchor a menu on, the busy overlay and the host
 * pane position. Export dispatches on the schema's runtime type: ASCII and binary roots export
 * directly, and any other schema gets a popup menu whose click handler acts on XML and JSON roots
 * only. Delete checks for references first, then asks for confirmation, blocks the busy control
 * and runs an edit command whose callback unblocks it and reports the outcome.
 */
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.ConfigTool.UICommands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;
using System.ComponentModel;

namespace SELLELIN.valreNo.ConfigTool.ViewModels
{
    public class SchemaViewModel : ConfigObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared owner of the whole schema list, reached by every command here, so it must be set
        /// before any command runs.
        /// </summary>
        public SchemaManager schemaManager = null;
        private bool selected = false;
        /// <summary>
        /// The wrapped schema; its Path is reported on selection and its runtime type decides how
        /// export proceeds.
        /// </summary>
        public UISchema m_UISchema = null;

        /// <summary>
        /// These header texts are both the menu labels and the values compared in
        /// ExportTypeSelectComplete, so changing one changes the match as well.
        /// </summary>
        private const string ExportAsFile = "Export as File";
        private const string ExportAsUDT = "Export as UDT";

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Selected
        {
            get { return selected; }
            // Raises PropertyChanged on every assignment, even when the value does not change.
            set
            {
                selected = value;
                OnPropertyChanged("Selected");
            }
        }

        protected void OnPropertyChanged(string propName)
        {
            // Copying the delegate to a local keeps a concurrent unsubscribe between the null
            // check and the call from causing a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propName));
            }
        }

        public SchemaViewModel(UISchema uiSchema, SchemaManager schemaManager)
        {
            // Name comes from SchemaPath and is later the key used to find this entry's export
            // button.
            Name = uiSchema.SchemaPath;
            this.m_UISchema = uiSchema;
            this.schemaManager = schemaManager;
        }
        private ICommand _selectSchemaCommand;
        public ICommand SelectSchemaCommand
        {
            get
            {
                // The command is created on first access and cached, and its can-execute check
                // always returns true.
                return _selectSchemaCommand ?? (_selectSchemaCommand = new CommandHandler(() => SelectSchema(), () => CanSelectSchemaExecute));
            }
        }

        public bool CanSelectSchemaExecute
        {
            get { return true;  }
        }
        /// <summary>
        /// Clears Selected on every other entry and tells the manager this schema's Path when the
        /// loop reaches this entry; for a list A (selected), B, C, calling this on B clears A and
        /// passes B's path, and B's own Selected flag is not set here.
        /// </summary>
        public void SelectSchema()
        {
            foreach (SchemaViewModel schema in schemaManager.SchemaList)
            {
                if (schema != this && schema.Selected == true)
                {
                    schema.Selected = false;
                }
                if (schema == this)
                {
                    schemaManager.SetSelectedSchema(m_UISchema.Path);
                }
                else if (schema.Selected == true)
                {
                    schema.Selected = false;
                }
            }
        }

        private ICommand _updateSchemaCommand;
        public ICommand UpdateSchemaCommand
        {
            get
            {
                return _updateSchemaCommand ?? (_updateSchemaCommand = new CommandHandler(() => UpdateSchema(), () => CanUpdateSchemaExecute));
            }
        }

        public bool CanUpdateSchemaExecute
        {
            get { return true; }
        }
        /// <summary>
        /// Hands the wrapped schema to ViewManager, which does the update work.
        /// </summary>
        private void UpdateSchema()
        {
            ViewManager.UpdateSchema(m_UISchema);
        }
        private ICommand _exportSchemaCommand;
        public ICommand ExportSchemaCommand
        {
            get
            {
                return _exportSchemaCommand ?? (_exportSchemaCommand = new CommandHandler(() => ExportSchema(), () => CanExportSchemaExecute));
            }
        }

        public bool CanExportSchemaExecute
        {
            get { return true; }
        }
        public void ExportSchema()
        {
            // ASCII is tested before binary, and only a schema that is neither falls through to
            // the menu.
            UISchema uiSchema = m_UISchema;
            UIRootAsciiSchema uiAscii = uiSchema as UIRootAsciiSchema;
            if (uiAscii != null)
            {
                ViewManager.ExportAsciiSchema(uiAscii);
            }
            else
            {
                UIRootBinarySchema uiBinary = uiSchema as UIRootBinarySchema;
                if (uiBinary != null)
                {
                    ViewManager.ExportBinarySchema(uiBinary);
                }
                else
                {
                    ShowExportAsContextMenu(uiSchema);
                }
            }
        }

        /// <summary>
        /// Builds a two-item menu in which both items share one handler and carry the schema in
        /// Tag, so the handler needs no other state to know what to export.
        /// </summary>
        private void ShowExportAsContextMenu(UISchema uiSchema)
        {
            ContextMenu cm = new ContextMenu();
            MenuItem mi = new MenuItem();
            mi.Header = ExportAsFile;
            mi.Tag = uiSchema;
            mi.Click += ExportTypeSelectComplete;
            cm.Items.Add(mi);
            mi = new MenuItem();
            mi.Header = ExportAsUDT;
            mi.Tag = uiSchema;
            mi.Click += ExportTypeSelectComplete;
            cm.Items.Add(mi);

            // Looks up the button by Name; if none is found, the menu is anchored to the list box
            // instead so that it still has a placement target.
            UIElement el = schemaManager.GetExportButton(Name); //use button the right click was on
            if (el == null)
            {
                el = schemaManager.schemaListBox;
            }
            cm.PlacementTarget = el;
            cm.Placement = PlacementMode.Bottom;
            cm.IsOpen = true;
        }

        /// <summary>
        /// Unsubscribes only the clicked item, reads the schema back from Tag and compares the
        /// Header with the file text, so any other header means UDT export.
        /// </summary>
        private void ExportTypeSelectComplete(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            mi.Click -= ExportTypeSelectComplete;
            UISchema uiSchema = mi.Tag as UISchema;
            // A schema that is neither XML nor JSON passes through both checks and nothing is
            // exported.
            UIRootXMLSchema uiXml = uiSchema as UIRootXMLSchema;
            if (uiXml != null)
            {
                if (mi.Header.Equals(ExportAsFile))
                {
                    ViewManager.ExportXmlSchema(uiXml);
                } else
                {
                    ViewManager.ExportXMLSchemaAsUDT(uiXml);
                }
            }
            UIRootJSONSchema uiJson = uiSchema as UIRootJSONSchema;
            if (uiJson != null)
            {
                if (mi.Header.Equals(ExportAsFile))
                {
                    ViewManager.ExportJsonSchema(uiJson);
                }
                else
                {
                    ViewManager.ExportJSONSchemaAsUDT(uiJson);
                }
            }
        }

        private ICommand _deleteSchemaCommand;
        public ICommand DeleteSchemaCommand
        {
            get
            {
                return _deleteSchemaCommand ?? (_deleteSchemaCommand = new CommandHandler(() => DeleteSchema(), () => CanDeleteSchemaExecute));
            }
        }

        public bool CanDeleteSchemaExecute
        {
            get { return true; }
        }
        /// <summary>
        /// With no schema there is nothing to check or delete, so it returns before any dialog is
        /// shown.
        /// </summary>
        public void DeleteSchema()
        {
            UISchema uiSchema = m_UISchema;
            if (uiSchema == null)
            {
                return;
            }

            // InUse fills deps with the objects that reference the schema, and this list then
            // fills the needs-edit pane.
            List<NeedsEditInfo> deps = new List<NeedsEditInfo>();
            if (uiSchema.InUse(AppContainer.Config, deps))
            {
                AppContainer.ShowMessageBox("The schema '" + uiSchema.Path + "' is currently in use.\nYou must delete all references to a schema before you can delete it.", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                string paneTitle = "Objects using schema '" + uiSchema.Path + "'";
                // The pane opens offset from the host by its minimum width and height, and it is
                // filled only when its content is the expected type.
                ViewPane pane = AppContainer.layout.OpenNeedsEditPane(paneTitle, schemaManager.Host.XOffset + schemaManager.Host.MinWidth, schemaManager.Host.YOffset + schemaManager.Host.MinHeight,
                schemaManager.Host.HorizontalAlignment, schemaManager.Host.VerticalAlignment);
                if (pane.Content is NeedsEditContent)
                {
                    (pane.Content as NeedsEditContent).FillNeedsEditList(deps);
                }
            }
            else if (AppContainer.ShowMessageBox("Are you sure you want to delete the schema named '" + uiSchema.Name + "'?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // One delete command inside a composite stamped with the current ConfigVersion is
                // sent to the edit command handler as a unit.
                CompositeEditCommand deleteCmds = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                UIDeleteUISchemaCommand deleteSchema = new UIDeleteUISchemaCommand(AppContainer.Config, uiSchema.Project.Name, uiSchema, SchemaGroup.Schema);
                deleteCmds.AddCommand(deleteSchema);
                // Blocking starts before the asynchronous execute, and DeleteCompleteCallback
                // releases it.
                schemaManager.GetBusyControl().StartBlocking("Deleting " + uiSchema.Name + "...");
                // The callback is invoked through the manager's Dispatcher.
                AppContainer.editCommandHandler.ExecuteCommand(deleteCmds, (response, cmd, contextObj) => DeleteCompleteCallback(response, cmd, contextObj), schemaManager.Dispatcher, null);
            }
        }

        /// <summary>
        /// Stops the busy overlay first, so the UI is unblocked whatever the outcome, and then
        /// handles each response status in turn.
        /// </summary>
        private void DeleteCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            schemaManager.GetBusyControl().StopBlocking();
            switch (response.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    EditCommand executedCmd = cmd as EditCommand;
                    // On success, a non-empty list of stopped objects in the context opens a
                    // restart pane listing them.
                    List<StopEntry> stopList = contextObj as List<StopEntry>;
                    if (executedCmd != null)
                    {
                        if (stopList != null && stopList.Any())
                        {
                            string paneTitle = "Dependent Stopped Objects";
                            ViewPane pane = AppContainer.layout.OpenRestartPane(paneTitle, schemaManager.Host.XOffset + schemaManager.Host.MinWidth, schemaManager.Host.YOffset + schemaManager.Host.MinHeight, schemaManager.Host.HorizontalAlignment, schemaManager.Host.VerticalAlignment);
                            if (pane.Content is RestartPaneContent)
                            {
                                (pane.Content as RestartPaneContent).FillRestartList(stopList);
                            }
                        }
                    }
                    // The list is refreshed on every success, whether or not a restart pane was
                    // shown.
                    schemaManager.UpdateSchemaList();
                    break;
                case CommandResponse.CommandStatus.LockFailed:
                    // The LockFailed status is expected to come with a LockFailedResponse, whose
                    // details are appended to the message.
                    LockFailedResponse lockResponse = response as LockFailedResponse;
                    AppContainer.ShowMessageBox("Failed to acquire locks!" + lockResponse.GetDetails(), "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    break;
                case CommandResponse.CommandStatus.SFQNotEmpty:
                    SFQNotEmptyResponse sfqResponse = response as SFQNotEmptyResponse;
                    // The endpoint paths from the response fill the dependency pane, which is
                    // opened only when the response has the expected type.
                    if (sfqResponse != null)
                    {
                        AppContainer.ShowMessageBox("The delete failed because messages are in process for one or more dependent endpoints.", "Warning");
                        ViewPane dependencyPane = AppContainer.layout.OpenSFQDependenciesPane(schemaManager.Host.XOffset + schemaManager.Host.MinWidth, schemaManager.Host.YOffset + schemaManager.Host.MinHeight, schemaManager.Host.HorizontalAlignment, schemaManager.Host.VerticalAlignment);
                        if (dependencyPane.Content is SFQDependencyContent)
                        {
                            (dependencyPane.Content as SFQDependencyContent).FillSFQDependencyList(sfqResponse.EndpointPaths);
                        }
                    }
                    break;
                default:
                    // Any other status gets a generic failure message, and the schema list is not
                    // refreshed.
                    AppContainer.ShowMessageBox("Delete failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    break;
            }
        }
    }
}

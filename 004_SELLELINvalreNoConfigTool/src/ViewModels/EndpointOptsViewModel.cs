/*
 * Wraps one Endpoint as a list item owned by an EndpointOptsManager and exposes select, delete,
 * duplicate and export commands for it. Selection clears the other items in the manager's list and
 * reports this endpoint's short path, or an "Unselected" marker, to the manager. Delete runs
 * checks and asks for confirmation before it sends a delete command. Both delete and duplicate
 * send edit commands asynchronously: they block the manager's busy control first, and their
 * callbacks, run on the manager's dispatcher, release it, report the outcome and refresh the
 * manager's endpoint list on success.
 */
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.ConfigTool.UICommands;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.ConfigTool.ViewModels
{
    public class EndpointOptsViewModel : ConfigObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Sent to the manager in place of a short path when this item ends up not selected.
        /// </summary>
        private const string Unselected = "Unselected";

        public EndpointOptsManager endpointOptsManager;
        private bool selected;
        private bool showSelect;

        /// <summary>
        /// The endpoint this item represents. Delete, Duplicate and ExportEndpointOpts all work on
        /// it and do nothing harmful when it is null.
        /// </summary>
        public Endpoint m_EndpointOpts;

        private ICommand _selectEndpointCommand = null;
        private ICommand _deleteCommand = null;
        private ICommand _duplicateCommand = null;
        private ICommand _exportEndpointOptsCommand = null;

        public event PropertyChangedEventHandler PropertyChanged = null;
        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                OnPropertyChanged("Selected");
            }
        }
        public bool ShowSelect
        {
            get { return showSelect; }
            set
            {
                showSelect = value;
                OnPropertyChanged("ShowSelect");
            }
        }
        protected void OnPropertyChanged(string propName)
        {
            // The handler is copied into a local first, so a subscriber that detaches between the
            // check and the call cannot turn the invocation into a null call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propName));
        }

        #region EndpointOptsViewModel Constructor
        /// <summary>
        /// endpoint must not be null, because its ShortPath becomes the item's Name. ShowSelect is
        /// set through the property, so listeners hear about it only if they subscribed before
        /// construction.
        /// </summary>
        public EndpointOptsViewModel(Endpoint endpoint, EndpointOptsManager endpointOptsManager, bool showSelect)
        {
            base.Name = endpoint.ShortPath;
            this.ShowSelect = showSelect;
            m_EndpointOpts = endpoint;
            this.endpointOptsManager = endpointOptsManager;
        }
        #endregion


        #region SelectEndpointCommand
        public ICommand SelectEndpointCommand
        {
            get
            {
                // The command is built on first access and cached, so bindings always get the same
                // instance. Its can-execute delegate reads CanSelectEndpointExecute, which is
                // always true.
                return _selectEndpointCommand ?? (_selectEndpointCommand = new CommandHandler(() => SelectEndpoint(),
                                                                                        () => CanSelectEndpointExecute));
            }
        }

        public bool CanSelectEndpointExecute
        {
            get { return true; }
        }

        public void SelectEndpoint()
        {
            // Other items still marked selected are cleared. For this item, the manager gets its
            // short path if its own Selected flag is true, and "Unselected" otherwise. The loop
            // never changes this item's flag, so the outcome depends on the value the flag already
            // holds.
            foreach (EndpointOptsViewModel vm in endpointOptsManager.EndpointOptsList)
            {
                if (vm != this && vm.Selected == true)
                {
                    vm.Selected = false;
                }
                if (vm == this)
                {
                    if (Selected)
                    {
                        endpointOptsManager.SetSelectedEndpoint(m_EndpointOpts.ShortPath);
                    }
                    else
                    {
                        endpointOptsManager.SetSelectedEndpoint(Unselected);
                    }
                }
            }
        }

        #endregion


        #region DeleteCommand
        public ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (_deleteCommand = new CommandHandler(() => Delete(), () => CanDeleteExecute));
            }
        }
        public bool CanDeleteExecute
        {
            get { return true; }
        }

        public void Delete()
        {
            Endpoint ep = m_EndpointOpts;
            // A missing adapter is treated as malformed, because every later step reads the
            // adapter's endpoints, project, name or path.
            if (ep == null || ep.Adapter == null)
            {
                AppContainer.ShowMessageBox("The endpoint '" + (ep != null ? ep.Path : "") + "' is internally malformed.", "Error",
                                            MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
                return;
            }

            // Strategy:  Check for inverse references (dependencies) for the endpoint.
            //            If there are none, issue a UIDeleteEndpoint command with the SFQ flag set if required to delete the endpoint and (maybe) it's SFQ settings.

            if (ep.Adapter.Endpoints != null && ep.Adapter.Endpoints.Count() <= 1)
            {
                // cannot delete the only/last endpoint for an adapter
                AppContainer.ShowMessageBox("The endpoint '" + ep.Path + "' may not be deleted.\nThere must be at least one endpoint available for the database '" 
                    + ep.Adapter.Name + "'.", "Error", 
                    MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
                return;
            }

            List<NeedsEditInfo> editList = new List<NeedsEditInfo>();
            // EndpointInUse fills editList with the objects that reference this endpoint. Those
            // entries are then shown in a needs-edit pane placed to the right of and below the
            // manager's host.
            if (AppContainer.Config.EndpointInUse(ep.Adapter.Project.Name, ep.Path, editList))
            {
                AppContainer.ShowMessageBox("The endpoint '" + ep.Path + "' is currently in use.\nYou must delete all references to an endpoint before you can delete it.", "Error",
                                            MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);

                string str = "Objects using endpoint '" + ep.Path + "'";
                ViewPane p = AppContainer.layout.OpenNeedsEditPane(str, (endpointOptsManager.Host.XOffset + endpointOptsManager.Host.MinWidth), (endpointOptsManager.Host.YOffset + endpointOptsManager.Host.MinHeight), endpointOptsManager.Host.HorizontalAlignment, endpointOptsManager.Host.VerticalAlignment);
                if (p.Content is NeedsEditContent)
                {
                    (p.Content as NeedsEditContent).FillNeedsEditList(editList);
                }
                return;
            }

            bool clearSFQ;
            MessageBoxResult result;
            // With no store-and-forward settings there is nothing to ask about, so clearSFQ is set
            // to true without a prompt. Otherwise the answer decides: Yes means clear, No (the
            // default button) means keep, and Cancel stops the whole delete.
            if (ep.SFQSettings == null)
            {
                clearSFQ = true;
            }
            else
            {
                result = AppContainer.ShowMessageBox("Should the store and forward queue for this endpoint be cleared?", "Clear S & F", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.No);
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }
                clearSFQ = (result == MessageBoxResult.Yes);
            }

            UIDeleteEndpointCommand cmd = new UIDeleteEndpointCommand(AppContainer.Config.ConfigVersion, ep.Adapter.Path, ep.Name, clearSFQ);
            // The stop threshold is 1, so PerformDelete warns about dependent objects only when
            // the command's StopList has two or more entries.
            PerformDelete("endpoint", ep.Path, cmd, 1);
        }

        /// <summary>
        /// Asks the user to confirm, and may ask again about stopping dependents, before it sends
        /// cmd. delType and delName are used only in message text. stopCountCheck is the StopList
        /// size that must be exceeded before any stop warning appears.
        /// </summary>
        private void PerformDelete(string delType, string delName, EditCommand cmd, int stopCountCheck)
        {
            if (AppContainer.ShowMessageBox("Are you sure you want to delete the " + delType + " named '" + delName + "'?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                == MessageBoxResult.Yes)
            {
                bool doDelete = true;
                List<StopEntry> runningList = null;

                // only warn if the stop count is greater than the threshold
                if (cmd.StopList.Count > stopCountCheck)
                {
                    // An empty warning string means no dependents need stopping. In that case no
                    // second prompt appears and runningList stays null.
                    string stopWarnings = cmd.GetStopTriggersWarningList(AppContainer.Config);
                    if (stopWarnings != "")
                    {
                        // The running stop entries are collected before the command executes. They
                        // are passed on as the callback's context object so that the objects can
                        // be offered for restart afterwards.
                        runningList = cmd.GetRunningStopEntriesList(AppContainer.Config);
                        if (AppContainer.ShowMessageBox("The " + delType + " you are deleting has dependent objects.\nDo you wish to stop the following objects and delete the " + delType + "?\n" + stopWarnings, "Warning", 
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                        {
                            doDelete = false;
                        }
                    }
                }

                if (doDelete)
                {
                    // The busy control is blocked before execution, and only
                    // DeleteCompleteCallback releases it. Any path that starts a delete must
                    // therefore end in that callback.
                    endpointOptsManager.GetBusyControl().StartBlocking("Deleting " + delType + "...");
                    AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd, new EditCommandCallback(DeleteCompleteCallback), endpointOptsManager.Dispatcher, runningList);
                }
            }
        }

        private void DeleteCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            // The busy control is released first, so it is freed whatever the response status is.
            endpointOptsManager.GetBusyControl().StopBlocking();

            switch (response.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    EditCommand editCmd = cmd as EditCommand;
                    List<StopEntry> runningList = contextObj as List<StopEntry>;
                    // The restart pane opens only when a stop list was sent as context and it is
                    // not empty. A delete that stopped nothing goes straight to refreshing the
                    // list.
                    if (editCmd != null && runningList != null && runningList.Any())
                    {
                        string str = "Dependent Stopped Objects";
                        ViewPane p = AppContainer.layout.OpenRestartPane(str, (endpointOptsManager.Host.XOffset + endpointOptsManager.Host.MinWidth), (endpointOptsManager.Host.YOffset + endpointOptsManager.Host.MinHeight), endpointOptsManager.Host.HorizontalAlignment, endpointOptsManager.Host.VerticalAlignment);
                        if (p.Content is RestartPaneContent)
                        {
                            (p.Content as RestartPaneContent).FillRestartList(runningList);
                        }
                    }

                    // The manager rebuilds its endpoint list so that the deleted endpoint
                    // disappears.
                    endpointOptsManager.UpdateEndpointOptsList();
                    break;
                case CommandResponse.CommandStatus.LockFailed:
                    LockFailedResponse resp = response as LockFailedResponse;
                    AppContainer.ShowMessageBox("Failed to acquire locks!" + resp.GetDetails(), "Error",
                                                MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    break;
                case CommandResponse.CommandStatus.SFQNotEmpty:
                    // The pane listing the blocking endpoints opens only if the response really is
                    // an SFQNotEmptyResponse that carries EndpointPaths.
                    SFQNotEmptyResponse sfqResp = response as SFQNotEmptyResponse;
                    if (sfqResp != null)
                    {
                        AppContainer.ShowMessageBox("The delete failed because messages are in process for one or more dependent endpoints.", "Warning");

                        ViewPane p = AppContainer.layout.OpenSFQDependenciesPane((endpointOptsManager.Host.XOffset + endpointOptsManager.Host.MinWidth), (endpointOptsManager.Host.YOffset + endpointOptsManager.Host.MinHeight), endpointOptsManager.Host.HorizontalAlignment, endpointOptsManager.Host.VerticalAlignment);
                        if (p.Content is SFQDependencyContent)
                        {
                            (p.Content as SFQDependencyContent).FillSFQDependencyList(sfqResp.EndpointPaths);
                        }
                    }
                    break;
                default:
                    AppContainer.ShowMessageBox("Delete failed!", "Error",
                                                MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    break;
            }
        }
        #endregion


        #region DuplicateCommand
        public ICommand DuplicateCommand
        {
            get
            {
                return _duplicateCommand ?? (_duplicateCommand = new CommandHandler(() => Duplicate(), () => CanDuplicateExecute));
            }
        }

        public bool CanDuplicateExecute
        {
            get { return true; }
        }

        private void Duplicate()
        {
            // The copy is made by exporting the source into a new XmlDocument and building a new
            // endpoint from that element under the same adapter. The original endpoint object is
            // never changed.
            Endpoint sourceEndpoint = m_EndpointOpts;
            if (sourceEndpoint != null)
            {
                // create a copy of the source edpoint
                XmlDocument doc = new XmlDocument();
                XmlElement newElement = sourceEndpoint.Export(doc);
                UIConfigObjectFactory factory = new UIConfigObjectFactory();
                ConfigObject clonedEndpoint = factory.CreateEndpoint(sourceEndpoint.Adapter, newElement);

                // rename the endpoint copy
                Adapter copyParent = sourceEndpoint.Adapter;
                Endpoint theEndpoint = clonedEndpoint as Endpoint;
                if (theEndpoint != null)
                {
                    // Endpoints are counted across the whole configuration, not just this adapter.
                    // If the count is already at or above SystemLimits' MaxEndpoints, the
                    // duplicate is refused before any blocking or command starts.
                    ConfigObjectCountVisitor visitor = new ConfigObjectCountVisitor();
                    AppContainer.Config.accept(visitor);
                    int maxEndpoints = SystemLimits.Instance.MaxEndpoints;
                    if (visitor.EndpointCount >= maxEndpoints)
                    {
                        string str = "Maximum number of endpoints has been reached for this appliance.\nYou cannot create a new endpoint.";
                        AppContainer.ShowMessageBox(str, "Error");
                        return;
                    }
                    
                    // The unique name is derived from the source name and checked against the
                    // parent adapter's existing endpoint names. It is set on the copy before the
                    // create command is built.
                    string uniqueName = StringUtility.GetUniqueName(sourceEndpoint.Name, new StringUtility.CheckForNameUsed(copyParent.CheckForEndpointNameUsed));
                    theEndpoint.Name = uniqueName;

                    endpointOptsManager.GetBusyControl().StartBlocking("Duplicating endpoint...");

                    CreateEndpointCommand cmd = new CreateEndpointCommand(AppContainer.Config.ConfigVersion, copyParent.Path, theEndpoint);
                    // A null context object is passed because the duplicate callback needs no
                    // extra data.
                    AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd, new EditCommandCallback(DuplicateEndpointCompleteCallback), endpointOptsManager.Dispatcher, null);
                }
            }
        }

        private void DuplicateEndpointCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            // The busy control blocked in Duplicate is released here before the status is
            // examined.
            endpointOptsManager.GetBusyControl().StopBlocking();
            switch (response.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    // On success the list is rebuilt, so the new endpoint appears under its unique
                    // name.
                    endpointOptsManager.UpdateEndpointOptsList();
                    break;
                case CommandResponse.CommandStatus.ObjectAlreadyExists:
                    AppContainer.ShowMessageBox("Endpoint already exists! Try paste again.", "Error",
                                                MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    break;
                default:
                    AppContainer.ShowMessageBox("Paste Endpoint failed!",  "Error", 
                                                MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    break;
            }
        }
        #endregion


        #region ExportEndpointOptsCommand
        public ICommand ExportEndpointOptsCommand
        {
            get
            {
                return _exportEndpointOptsCommand ?? (_exportEndpointOptsCommand = new CommandHandler(() => ExportEndpointOpts(), () => CanExportEndpointOptsExecute));
            }
        }

        public bool CanExportEndpointOptsExecute
        {
            get { return true; }
        }

        /// <summary>
        /// Nothing happens when no endpoint is attached. Otherwise the endpoint is handed to
        /// NavigationPaneContent's export with a false flag.
        /// </summary>
        public void ExportEndpointOpts()
        {
            Endpoint ep = m_EndpointOpts;
            if (ep != null)
            {
                NavigationPaneContent.ExportEndpointOpts(ep, false);
            }

        }
        #endregion

    }
}

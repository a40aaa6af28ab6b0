/*
 * Presents one message path (transaction) in the transaction list and runs the actions a user can
 * take on it: duplicate, export, delete and open the object behind its alert. The constructor
 * derives the display data once, from the path and the compatibility flag: the alert text, the
 * invalid flag and reason, the type label and the direction icon. Duplicate and Delete each build
 * a composite edit command and start the owning view's busy overlay. They then pass the command to
 * the shared edit command handler. A completion callback stops the overlay and reacts to the
 * response status. All actions read the wrapped path in m_Transaction and global state on
 * AppContainer.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.UICommands;
using SELLELIN.Tools;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.ViewModels
{
    /// <summary>
    /// One instance per listed path. The public command properties are what the list's context menu
    /// and buttons bind to.
    /// </summary>
    public class TransactionViewModel : ConfigObject
    {
        #region Fields
        /// <summary>
        /// Owning view. It supplies the busy control, the Dispatcher passed to the edit command
        /// handler, the list refresh after a duplicate, and the host position used to place panes
        /// after a delete.
        /// </summary>
        public TransactionManager view;

        /// <summary>
        /// Set only by the constructor and read through a getter-only property, so the
        /// compatibility shown for an instance cannot change after creation.
        /// </summary>
        private bool ui50Compatible;
        private bool transactionAlertEnabled;
        private string transactionAlert;
        private bool isInvalid;
        private string invalidReason;
        private string type;
        private string imageSource;

        /// <summary>
        /// The path this row wraps. The constructor sets it, and duplicate, delete, export and
        /// alert editing all work from it.
        /// </summary>
        public MessagePath m_Transaction;
        #endregion

        #region Properties
        /// <summary>
        /// No setter. A change in compatibility means building a new instance, because the alert
        /// text is derived from this flag at construction time.
        /// </summary>
        public bool UI50Compatible
        {
            get { return ui50Compatible; }
        }

        public bool TransactionAlertEnabled
        {
            get { return transactionAlertEnabled; }
            set { transactionAlertEnabled = value; }
        }

        public string TransactionAlert
        {
            get { return transactionAlert; }
            set { transactionAlert = value; }
        }

        public bool IsInvalid
        {
            get { return isInvalid; }
            set { isInvalid = value; }
        }

        public string InvalidReason
        {
            get { return invalidReason; }
            set { invalidReason = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public string ImageSource
        {
            get { return imageSource; }
            set { imageSource = value; }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Derives all display state in one pass, so the getters below only return stored fields.
        /// The path must not be null, because Name is read from it first.
        /// </summary>
        public TransactionViewModel(MessagePath path, TransactionManager view, bool ui50Compatible)
        {
            Name = path.Name;
            m_Transaction = path;
            this.view = view;
            this.ui50Compatible = ui50Compatible;
            this.transactionAlertEnabled = true;

            // Incompatibility takes priority over invalidity for the alert text. An incompatible
            // path that is also invalid shows the compatibility message, although isInvalid below
            // is still set from the path.
            if (!ui50Compatible)
            {
                this.transactionAlert = "This transaction is not compatible with the tManager 5.0+ Style UI. Double-click this" +
                    "\ntransaction to obtain more information on how-to achieve transaction compatibility.";
                this.transactionAlertEnabled = true;
            }
            else if (!path.IsValid)
            {
                // For example, when the alert type is ReturnEndpoint and ReasonInvalid is "not
                // found", the alert reads "Return Endpoint error: not found".
                string alertTypeText = GetAlertTypeText();
                this.transactionAlert = alertTypeText + " error: " + path.ReasonInvalid;
                this.transactionAlertEnabled = true;
            }
            else
            {
                this.transactionAlertEnabled = false;
            }

            // Invalidity is checked on its own, not in the chain above, so invalidReason is filled
            // even when the alert shows the compatibility message instead.
            if (!path.IsValid)
            {
                this.isInvalid = true;
                string alertTypeText = GetAlertTypeText();
                // With alert type Trigger and reason R, this gives "Trigger error: R", a line
                // break, then "Press to edit Trigger".
                invalidReason = alertTypeText + " error: " + path.ReasonInvalid + "\nPress to edit " + alertTypeText;
            }
            else
            {
                this.isInvalid = false;
            }
            
            // GetMessagePathTypeText reads m_Transaction, so it must run after the field has been
            // assigned above.
            this.type = GetMessagePathTypeText();

            // Icon by data direction. Writes out are the SQL insert and update paths, reads in are
            // select and get-data, and both directions are bidirectional and function-call. A type
            // not listed here leaves ImageSource null.
            switch (path.Type)
            {
                case MessagePathType.SQLInsert:
                case MessagePathType.SQLUpdate:
                    this.ImageSource = "/Images/OutArrow.png";
                    break;
                case MessagePathType.SQLSelect:
                case MessagePathType.GetData:
                    this.ImageSource = "/Images/InArrow.png";
                    break;
                case MessagePathType.BiDirectional:
                case MessagePathType.FunctionCall:
                    this.ImageSource = "/Images/InOutArrow.png";
                    break;
                case MessagePathType.UniDirectional:
                    // A unidirectional path is drawn as inbound when its destination is a PLC
                    // endpoint, and as outbound otherwise. GetMessagePathTypeText uses the same
                    // test for its Inbound and Outbound labels.
                    this.ImageSource = path.DestEndpoint is PLCEndpoint ? "/Images/InArrow.png" : "/Images/OutArrow.png";
                    break;
            }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Turns the alert type that the path computes against the current config into a label used
        /// as the prefix of both alert strings.
        /// </summary>
        private string GetAlertTypeText()
        {
            switch (m_Transaction.GetAlertType(AppContainer.Config))
            {
                case MessagePath.TransactionAlertType.DestinationEndpoint:
                    return "Destination Endpoint";
                case MessagePath.TransactionAlertType.ReturnEndpoint:
                    return "Return Endpoint";
                case MessagePath.TransactionAlertType.Trigger:
                    return "Trigger";
                // Map, ReturnMap, Transaction and any other alert type all share the generic
                // "Transaction" label.
                default:
                    return "Transaction";
            }
        }

        #endregion

        #region Duplicate Functions
        private ICommand _duplicateCommand;
        /// <summary>
        /// Created lazily on first access and cached, so bindings always get the same command
        /// instance. The can-execute delegate reads a property that returns true, so the command is
        /// always enabled.
        /// </summary>
        public ICommand DuplicateCommand
        {
            get
            {
                return _duplicateCommand ?? (_duplicateCommand = new CommandHandler(() => Duplicate(),
                () => CanDuplicateExecute));
            }
        }

        public bool CanDuplicateExecute
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Builds a copy of the path and of the map or maps it owns, each under a fresh unused
        /// name. It queues their creation in one composite command and runs that through the edit
        /// command handler. Any exception while the copy is being built is caught by the outer
        /// handler below. In that case nothing is sent and no message is shown.
        /// </summary>
        public void Duplicate()
        {
            try
            {
                MessagePath path = m_Transaction;
                if (path != null)
                {
                    // When either project limit is reached, the method returns before any clone is
                    // made. No message is shown here.
                    if (AppContainer.MaxMapLimitReached() || AppContainer.MaxPathLimitReached())
                        return;

                    Map map = null;
                    Map returnMap = null;
                    CompoundMap compoundMap = null;

                    MessagePath newPath = null;
                    string uniqueName = null;
                    // Collects the map creations and then the path creation, so the handler runs
                    // them as one unit, with the maps ahead of the path that refers to them.
                    CompositeEditCommand editCommand = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                    switch (path.Type)
                    {
                        // These types carry only a forward map, so only that map is cloned and
                        // renamed.
                        case MessagePathType.SQLInsert:
                        case MessagePathType.SQLUpdate:
                        case MessagePathType.UniDirectional:
                            map = (Map)path.Map.Clone();
                            // GetUniqueName is handed the project's map-name check, so the clone
                            // gets a name not yet used by any map in the project.
                            uniqueName = StringUtility.GetUniqueName(map.Name, new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForMapNameUsed));
                            map.Name = uniqueName;
                            // A clone whose references cannot be resolved is kept but marked
                            // invalid, so the duplicate is still created and shows up as invalid
                            // instead of stopping the operation.
                            try
                            {
                                map.ResolveReferences(AppContainer.Config, false);
                            }
                            catch (Exception)
                            {
                                map.IsValid = false;
                            }

                            // Path names are checked against message paths, not maps, so the
                            // path's unique name can differ from the map's unique name.
                            newPath = (MessagePath)path.Clone();
                            uniqueName = StringUtility.GetUniqueName(newPath.Name, new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForMessagePathNameUsed));
                            newPath.Name = uniqueName;
                            newPath.Map = map;
                            // The display map path is given the path's unique name, not the map's
                            // name. The bidirectional case below uses map.Name instead.
                            newPath.DisplayMapPath = uniqueName;
                            if (newPath.Operation != null)
                                newPath.Operation.Name = uniqueName;

                            // Only the map creation is queued here. The path creation is added
                            // after the switch, once the references of newPath have been tried.
                            editCommand.AddCommand(new CreateMapCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, map));
                            break;
                        // Read-type paths carry only a return map. It goes through the same clone,
                        // rename and resolve steps as the forward map above.
                        case MessagePathType.SQLSelect:
                        case MessagePathType.GetData:
                            returnMap = (Map)path.ReturnMap.Clone();
                            uniqueName = StringUtility.GetUniqueName(returnMap.Name, new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForMapNameUsed));
                            returnMap.Name = uniqueName;
                            try
                            {
                                returnMap.ResolveReferences(AppContainer.Config, false);
                            }
                            catch (Exception)
                            {
                                returnMap.IsValid = false;
                            }

                            newPath = (MessagePath)path.Clone();
                            uniqueName = StringUtility.GetUniqueName(newPath.Name, new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForMessagePathNameUsed));
                            newPath.Name = uniqueName;
                            newPath.ReturnMap = returnMap;
                            newPath.DisplayReturnMapPath = uniqueName;
                            if (newPath.Operation != null)
                                newPath.Operation.Name = uniqueName;

                            editCommand.AddCommand(new CreateMapCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, returnMap));
                            break;
                        // Both maps are cloned. Only the forward map's name goes through the
                        // uniqueness check.
                        case MessagePathType.BiDirectional:
                            map = (Map)path.Map.Clone();
                            uniqueName = StringUtility.GetUniqueName(map.Name, new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForMapNameUsed));
                            map.Name = uniqueName;
                            try
                            {
                                map.ResolveReferences(AppContainer.Config, false);
                            }
                            catch (Exception)
                            {
                                map.IsValid = false;
                            }

                            returnMap = (Map)path.ReturnMap.Clone();
                            // The return map name is built from the forward map's already-unique
                            // name. For example, "OrderMap2" gives "OrderMap2Return".
                            string uniqueReturnName = map.Name + "Return";
                            returnMap.Name = uniqueReturnName;
                            try
                            {
                                returnMap.ResolveReferences(AppContainer.Config, false);
                            }
                            catch (Exception)
                            {
                                returnMap.IsValid = false;
                            }

                            newPath = (MessagePath)path.Clone();
                            uniqueName = StringUtility.GetUniqueName(newPath.Name, new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForMessagePathNameUsed));
                            newPath.Name = uniqueName;
                            newPath.Map = map;
                            // The display paths use the two map names, unlike the single-map cases
                            // above, which use the path's unique name.
                            newPath.DisplayMapPath = map.Name;
                            newPath.ReturnMap = returnMap;
                            newPath.DisplayReturnMapPath = uniqueReturnName;
                            if (newPath.Operation != null)
                                newPath.Operation.Name = uniqueName;

                            // Two separate map creations are queued, forward first, both ahead of
                            // the path creation added later.
                            editCommand.AddCommand(new CreateMapCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, map));
                            editCommand.AddCommand(new CreateMapCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, returnMap));

                            break;
                        // A function-call path has its two maps grouped under one compound map.
                        // That compound map is named after the new path's unique name, and only
                        // the compound map is queued for creation.
                        case MessagePathType.FunctionCall:
                            newPath = (MessagePath)path.Clone();
                            uniqueName = StringUtility.GetUniqueName(newPath.Name, new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForMessagePathNameUsed));

                            map = (Map)path.Map.Clone();
                            returnMap = (Map)path.ReturnMap.Clone();

                            // Giving the compound map the path's name is what lets Delete find it
                            // again later, by comparing the project's map names with the path
                            // name.
                            compoundMap = new CompoundMap(AppContainer.Project, uniqueName);
                            compoundMap.OutgoingMap = map;
                            compoundMap.ReturnMap = returnMap;

                            newPath.Name = uniqueName;
                            newPath.DisplayMapPath = uniqueName;
                            if (newPath.Operation != null)
                                newPath.Operation.Name = uniqueName;

                            // The map paths nest under the compound map. With project "Plant",
                            // unique path name "Proc2" and map "OutMap", the result is
                            // \Plant\Proc2\OutMap.
                            newPath.MapPath = @"\" + AppContainer.Project.Name + @"\" + uniqueName + @"\" + map.Name;
                            newPath.ReturnMapPath = @"\" + AppContainer.Project.Name + @"\" + uniqueName + @"\" + returnMap.Name;

                            editCommand.AddCommand(new CreateMapCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, compoundMap));

                            break;
                    }

                    try
                    {
                        // attempt to resolve new path's references, will throw if not possible
                        newPath.ResolveReferences(AppContainer.Config);
                    }
                    catch (Exception)
                    {
                        // invalid newly created path
                        newPath.IsValid = false;
                    }
                    // Added last, so the path is created only after every map it points to within
                    // the same composite command.
                    editCommand.AddCommand(new CreateMessagePathCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, newPath));

                    // The busy overlay blocks the view until PastePathCompleteCallback stops it.
                    // newPath is passed as the context object, but the callback does not read it.
                    view.GetBusyControl().StartBlocking("Duplicating transaction...");
                    AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(editCommand,
                        new EditCommandCallback(PastePathCompleteCallback),
                        view.Dispatcher,
                        newPath);
                }
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        /// <summary>
        /// Runs when the duplicate command finishes. It clears the overlay first, so the view is
        /// unblocked on every status.
        /// </summary>
        private void PastePathCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            view.GetBusyControl().StopBlocking();
            switch (response.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    // The list is rebuilt only on success, and that is how the new row appears. On
                    // other statuses the list is left unchanged.
                    view.UpdateTransactionList();
                    break;
                // A name clash found at execution time is reported separately, and the user is
                // asked to try again. A second attempt asks GetUniqueName for names again.
                case CommandResponse.CommandStatus.ObjectAlreadyExists:
                    AppContainer.ShowMessageBox("Transaction already exists! Try paste again.", "Error",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    break;
                case CommandResponse.CommandStatus.Failure:
                default:
                    AppContainer.ShowMessageBox("Transaction duplication failed!", "Error",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    break;
            }
        }
        #endregion

        #region Export Functions
        private ICommand _exportTransactionCommand;
        /// <summary>
        /// Created lazily and cached like the other commands. The action is handed to
        /// NavigationPaneContent together with the wrapped path.
        /// </summary>
        public ICommand ExportTransactionCommand
        {
            get
            {
                return _exportTransactionCommand ?? (_exportTransactionCommand = new CommandHandler(() => ExportTransaction(),
                () => CanExportTransactionExecute));
            }
        }

        public bool CanExportTransactionExecute
        {
            get
            {
                return true;
            }
        }

        public void ExportTransaction()
        {
            NavigationPaneContent.ExportTransaction(m_Transaction);
        }
        #endregion

        #region Delete Functions
        private ICommand _deleteCommand;
        /// <summary>
        /// Created lazily and cached. The user sees the confirmation dialog in PerformDelete before
        /// anything is removed.
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (_deleteCommand = new CommandHandler(() => Delete(),
                () => CanDeleteExecute));
            }
        }

        public bool CanDeleteExecute
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Builds the delete command for this path. If triggers refer to the path, it wraps the
        /// delete with trigger edits, then hands over to PerformDelete for confirmation and
        /// execution. If m_Transaction is null, nothing happens.
        /// </summary>
        public void Delete()
        {
            String delPath;
            MessagePath path = m_Transaction;
            if (path != null)
            {
                delPath = path.Path;
                ObsConfigObjCollection<Trigger> triggers;
                // Removes references to this path from the config, and returns through the out
                // parameter the triggers it affected. Count is read below without a null check, so
                // the call is expected to always assign the collection.
                AppContainer.Config.RemovePathReferences(delPath, out triggers);
                EditCommand cmd = new UIDeleteMessagePathCommand(AppContainer.Config, path.Project.Name, path);
                if (triggers.Count > 0)
                {
                    CompositeEditCommand startPathCommand = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                    foreach (Trigger trigger in triggers)
                    {
                        // Looks up the trigger of the same name on the same adapter. Each edit
                        // command is then built from that config trigger and the returned trigger.
                        Trigger configTrigger = trigger.Adapter.Triggers[trigger.Name];
                        EditCommand editTriggerCommand = new EditTriggerCommand(AppContainer.Config.ConfigVersion,
                            trigger.Adapter.Path,
                            configTrigger,
                            trigger);
                        startPathCommand.AddCommand(editTriggerCommand);
                    }
                    // The trigger edits are queued ahead of the path delete, so the triggers are
                    // updated before the path they referred to is removed.
                    startPathCommand.AddCommand(cmd);
                    cmd = startPathCommand;
                }
                // A stopCountCheck of 0 means any entry in the command's stop list leads to the
                // dependency warning check in PerformDelete.
                PerformDelete("transaction", delPath, cmd, 0);
            }
        }
        /// <summary>
        /// Asks for confirmation and, if needed, for permission to stop dependent objects. It then
        /// adds the deletion of the path's maps to cmd and runs the whole command. The list of
        /// objects stopped as a result travels to the callback as the context object.
        /// </summary>
        private void PerformDelete(string delType, string delName, EditCommand cmd, int stopCountCheck)
        {
            // The default button is No, so dismissing the dialog with the default keeps the
            // transaction.
            if (AppContainer.ShowMessageBox("Are you sure you want to delete the " + delType + " named '" + delName + "'?",
                "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                bool deleteOkay = true;

                List<StopEntry> restartList = null;
                // The warning applies only when the command's stop list has more entries than
                // stopCountCheck.
                if (cmd.StopList.Count > stopCountCheck)
                {
                    string confirmMessage = cmd.GetStopTriggersWarningList(AppContainer.Config);
                    // An empty warning list means no dependent object needs stopping, so no second
                    // prompt is shown and restartList stays null.
                    if (confirmMessage != "")
                    {
                        // The running stop entries are captured before the delete stops them, so
                        // the callback can later offer to restart exactly those objects.
                        restartList = cmd.GetRunningStopEntriesList(AppContainer.Config);
                        if (AppContainer.ShowMessageBox("The " + delType + " you are deleting has dependent objects." +
                            "\nDo you wish to stop the following objects and delete the " + delType + "?" +
                            "\n" + confirmMessage,
                             "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                        {
                            deleteOkay = false;
                        }
                    }
                }

                if (deleteOkay)
                {
                    MessagePath path = m_Transaction;
                    if (path != null)
                    {
                        EditCommand old_command;
                        EditCommand undoCommand = null;
                        CompositeEditCommand tempCommandPtr;
                        Map map = null;
                        Map returnMap = null;

                        // undoCommand is set only when the path's maps are found. For a type not
                        // listed, or a null map, it stays null and cmd alone is handed to the
                        // handler.
                        switch (path.Type)
                        {
                            case MessagePathType.SQLInsert:
                            case MessagePathType.SQLUpdate:
                            case MessagePathType.UniDirectional:
                                if (path.Map != null)
                                {
                                    // The clone is used only to read the map's project and name
                                    // for the delete command. The map itself is not changed.
                                    map = (Map)path.Map.Clone();
                                    if (map != null)
                                    {
                                        tempCommandPtr = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                                        // The path delete is queued ahead of the map delete, so
                                        // the path is gone before the map it uses is removed.
                                        tempCommandPtr.AddCommand(cmd);
                                        old_command = new UIDeleteMapCommand(AppContainer.Config.ConfigVersion, map.Project.Name, map.Name);
                                        tempCommandPtr.AddCommand(old_command);
                                        undoCommand = tempCommandPtr;
                                    }
                                }
                                break;
                            case MessagePathType.SQLSelect:
                            case MessagePathType.GetData:
                                if (path.ReturnMap != null)
                                {
                                    returnMap = (Map)path.ReturnMap.Clone();
                                    if (returnMap != null)
                                    {
                                        tempCommandPtr = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                                        tempCommandPtr.AddCommand(cmd);
                                        old_command = new UIDeleteMapCommand(AppContainer.Config.ConfigVersion, returnMap.Project.Name, returnMap.Name);
                                        tempCommandPtr.AddCommand(old_command);
                                        undoCommand = tempCommandPtr;
                                    }
                                }
                                break;
                            // A bidirectional path needs both maps. If either is null, no map
                            // deletion is added and only cmd runs.
                            case MessagePathType.BiDirectional:
                                if (path.Map != null && path.ReturnMap != null)
                                {
                                    map = (Map)path.Map.Clone();
                                    returnMap = (Map)path.ReturnMap.Clone();
                                    if (map != null && returnMap != null)
                                    {
                                        tempCommandPtr = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                                        tempCommandPtr.AddCommand(cmd);
                                        old_command = new UIDeleteMapCommand(AppContainer.Config.ConfigVersion, map.Project.Name, map.Name);
                                        tempCommandPtr.AddCommand(old_command);
                                        old_command = new UIDeleteMapCommand(AppContainer.Config.ConfigVersion, returnMap.Project.Name, returnMap.Name);
                                        tempCommandPtr.AddCommand(old_command);
                                        undoCommand = tempCommandPtr;
                                    }
                                }
                                break;
                            // A function-call path's maps sit under a compound map named after the
                            // path, as Duplicate creates them. The compound map is found by name
                            // and deleted, not the two inner maps.
                            case MessagePathType.FunctionCall:
                                if (path.Map != null && path.ReturnMap != null)
                                {
                                    tempCommandPtr = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                                    tempCommandPtr.AddCommand(cmd);
                                    bool compoundMapFound = false;
                                    // Only the first map whose name equals the path name is queued
                                    // for deletion.
                                    foreach (Map compundMap in AppContainer.Project.Maps)
                                    {
                                        if (compundMap.Name.Equals(path.Name))
                                        {
                                            old_command = new UIDeleteMapCommand(AppContainer.Config.ConfigVersion, compundMap.Project.Name, compundMap.Name);
                                            tempCommandPtr.AddCommand(old_command);
                                            compoundMapFound = true;
                                            break;
                                        }
                                    }
                                    // With no matching compound map, the method returns before the
                                    // busy overlay starts and before any command runs, so the path
                                    // is not deleted either.
                                    if (!compoundMapFound)
                                    {
                                        return;
                                    }
                                    undoCommand = tempCommandPtr;
                                }
                                break;
                        }

                        // Started only after all prompts have been answered, and stopped again by
                        // DeletePathCompleteCallback.
                        view.GetBusyControl().StartBlocking("Deleting " + delType + "...");
                        // Runs the composite command that includes the map deletions when one was
                        // built, and otherwise only cmd.
                        AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(undoCommand ?? cmd,
                            new EditCommandCallback(DeletePathCompleteCallback),
                            view.Dispatcher,
                            restartList);
                    }
                }
            }
        }
        /// <summary>
        /// Handles the result of a delete. It clears the overlay, then on success offers to restart
        /// the stopped objects, or explains a lock or queue failure.
        /// </summary>
        private void DeletePathCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            view.GetBusyControl().StopBlocking();
            switch (response.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    EditCommand editCmd = cmd as EditCommand;
                    List<StopEntry> restartList = contextObj as List<StopEntry>;
                    // The restart pane opens only when the delete actually stopped objects. A null
                    // or empty restartList, meaning no warning was needed, skips it.
                    if (editCmd != null && restartList != null && restartList.Any())
                    {
                        string paneName = "Dependent Stopped Objects";
                        // The pane opens offset from the host view by the host's minimum size, so
                        // it appears beside the list rather than on top of it.
                        ViewPane pane = AppContainer.layout.OpenRestartPane(paneName, view.Host.XOffset + view.Host.MinWidth, view.Host.YOffset + view.Host.MinHeight,
                            view.Host.HorizontalAlignment, view.Host.VerticalAlignment);
                        if (pane.Content is RestartPaneContent)
                            (pane.Content as RestartPaneContent).FillRestartList(restartList);
                    }
                    break;
                // The response is cast to the lock-specific type so the details of the locks that
                // could not be acquired can be added to the message.
                case CommandResponse.CommandStatus.LockFailed:
                    LockFailedResponse lockedResponse = response as LockFailedResponse;
                    AppContainer.ShowMessageBox("Failed to acquire locks!" + lockedResponse.GetDetails(),
                        "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    break;
                // A delete is refused while messages for dependent endpoints are still being
                // processed. The message is followed by a pane listing those endpoint paths,
                // placed beside the host like the restart pane.
                case CommandResponse.CommandStatus.SFQNotEmpty:
                    SFQNotEmptyResponse sfqResponse = response as SFQNotEmptyResponse;
                    if (sfqResponse != null)
                    {
                        AppContainer.ShowMessageBox("The delete failed because messages are in process for one or more dependent endpoints.",
                            "Warning");
                        ViewPane pane = AppContainer.layout.OpenSFQDependenciesPane(view.Host.XOffset + view.Host.MinWidth,
                            view.Host.YOffset + view.Host.MinHeight, view.Host.HorizontalAlignment, view.Host.VerticalAlignment);
                        if (pane.Content is SFQDependencyContent)
                            (pane.Content as SFQDependencyContent).FillSFQDependencyList(sfqResponse.EndpointPaths);
                    }
                    break;
                case CommandResponse.CommandStatus.Failure:
                default:
                    AppContainer.ShowMessageBox("Transaction delete failed!",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    break;
            }
        }

        #endregion

        #region Private Helper Functions

        /// <summary>
        /// Label for the Type column. It is derived from the same path type that picks the icon in
        /// the constructor.
        /// </summary>
        private string GetMessagePathTypeText()
        {
            switch (m_Transaction.Type)
            {
                case MessagePathType.SQLInsert:
                    return "DB Insert";
                case MessagePathType.SQLUpdate:
                    return "DB Update";
                case MessagePathType.SQLSelect:
                    return "DB Select";
                case MessagePathType.UniDirectional:
                    // Inbound means the destination is a PLC endpoint, matching the InArrow icon
                    // chosen in the constructor.
                    return m_Transaction.DestEndpoint is PLCEndpoint ? "Inbound" : "Outbound";
                case MessagePathType.BiDirectional:
                    return "Bi-Direction";
                case MessagePathType.FunctionCall:
                    return "Procedure";
                case MessagePathType.GetData:
                    return "Get Data";
                // An unrecognised type gives an empty label, not an exception.
                default:
                    return "";
            }
        }
        #endregion

        #region Edit Alerts Functions
        private ICommand _editAlertCommand;
        /// <summary>
        /// Created lazily and cached. Bindings use it to open the editor for whatever object the
        /// path's alert refers to.
        /// </summary>
        public ICommand EditAlertCommand
        {
            get
            {
                return _editAlertCommand ?? (_editAlertCommand = new CommandHandler(() => EditAlert(),
                () => CanEditAlertExecute));
            }
        }

        public bool CanEditAlertExecute
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Asks the path again for its current alert type against the config, then opens the
        /// matching editor. Endpoints open in the endpoint pane, triggers in a trigger pane, and
        /// map or transaction problems in the transaction editor. Other alert types do nothing.
        /// </summary>
        public void EditAlert()
        {
            switch (m_Transaction.GetAlertType(AppContainer.Config))
            {
                case MessagePath.TransactionAlertType.DestinationEndpoint:
                    {
                        if (m_Transaction.DestEndpoint != null)
                            AppContainer.layout.OpenEndpointPane(m_Transaction.DestEndpoint, true, true);
                        break;
                    }
                case MessagePath.TransactionAlertType.ReturnEndpoint:
                    {
                        if (m_Transaction.ReturnEndpoint != null)
                            AppContainer.layout.OpenEndpointPane(m_Transaction.ReturnEndpoint, true, false);
                        break;
                    }
                case MessagePath.TransactionAlertType.Trigger:
                    {
                        EditTriggerAlert();
                        break;
                    }
                // Map and return map alerts are edited through the transaction itself, because the
                // maps are opened from the transaction editor.
                case MessagePath.TransactionAlertType.Map:
                case MessagePath.TransactionAlertType.Transaction:
                case MessagePath.TransactionAlertType.ReturnMap:
                    {
                        TransactionManager.OpenTransaction(this);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Opens an editor for the first trigger of this path that is invalid. PLC triggers are
        /// opened by path in their own pane, and other triggers by object. When none is invalid,
        /// nothing opens.
        /// </summary>
        private void EditTriggerAlert()
        {
            // The triggers are fetched fresh from the config for this project and path, so the
            // check reflects the current state and not the state at construction.
            foreach (KeyValuePair<string, Trigger> entry in AppContainer.Config.GetMessagePathTriggers(new UIConfigObjectFactory(),
         m_Transaction.Project.Name, m_Transaction.Path, m_Transaction))
            {
                if (!entry.Value.IsValid)
                {
                    if (entry.Value is PLCTrigger)
                    {
                        AppContainer.layout.OpenPLCTriggerEditPane(entry.Value.Path, true);
                    }
                    else
                    {
                        AppContainer.layout.OpenTriggerEditPane(entry.Value, true, true);
                    }
                    // Stops after the first invalid trigger, so at most one edit pane opens per
                    // request.
                    return;
                }
            }
        }
        #endregion
    }
}

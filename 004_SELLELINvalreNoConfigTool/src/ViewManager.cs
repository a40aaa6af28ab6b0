/*
 * Coordinates three kinds of user-driven work in the configuration UI: refreshing database, device
 * tag list and file-based schemas; importing XML, JSON, ASCII and binary schemas from files; and
 * exporting them to files. A tag list refresh runs as a chain of steps. PrepareTagListUpdate locks
 * the project and backs up the tag file on the appliance, device enumeration calls back into
 * UpdateFinished, and two background threads compute edits against a cloned UIConfig. Each thread
 * hands its results back to the UI dispatcher, and AutomationSchemaUpdatePart2Finished reports the
 * outcome. Every exit from that chain has to call FinalizeTagListUpdate so the project lock is
 * released, and rollbacks call UndoTagListUpdate before it. Schema imports go from an open-file
 * dialog to a NameDialog whose callback either creates a new schema or edits an existing one
 * through the private UpdateSchema overload, which does a trial run on a cloned configuration
 * before sending anything.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.UICommands;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Util = SELLELIN.valreNo.InterfaceControls.Util;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Holds no fields of its own. The state it shares across the asynchronous steps lives in
    /// AppContainer and in the static UIDevSchema.BackupTagList.
    /// </summary>
    public static class ViewManager
    {
        /// <summary>
        /// Tells the UI whether UpdateSchema can act on this schema. Database schemas and prototype
        /// groups qualify only when their host adapter is a DbAdapter. Root XML, ASCII, binary and
        /// JSON schemas always qualify. A device schema qualifies only while the current appliance
        /// is connected, and every other schema type returns false.
        /// </summary>
        public static bool CanUpdateSchema(UISchema schema)
        {
            if (schema is UIDBSchema || schema is UIPrototypeGroup)
                return schema.HostAdapter is DbAdapter;
            
            if (schema is UIRootXMLSchema || schema is UIRootAsciiSchema || schema is UIRootBinarySchema ||
                schema is UIRootJSONSchema)
                return true;

            if (schema is UIDevSchema)
                return AppContainer.CurAppliance.IsConnected;

            return false;
        }
        
        /// <summary>
        /// Sends each schema type to its own refresh path. The four file-based branches start the
        /// blocking UI before a file dialog is shown, so each of those paths must call StopBlocking
        /// itself, including when the dialog is cancelled. The database branches block only inside
        /// UpdateAdapterSchemas, and the device branch blocks inside UpdateTagList.
        /// </summary>
        public static void UpdateSchema(UISchema schema)
        {
            if (schema is UIDBSchema)
            {
                // A database schema and its prototype group are stored in two project collections
                // under the adapter's name. Each branch looks up the missing half so both are
                // enumerated again together.
                UIDBSchema dbSchema = schema as UIDBSchema;
                DbAdapter dbAdapter = schema.HostAdapter as DbAdapter;
                UIPrototypeGroup dbGroup = null;
                // If the lookup throws, for example because dbAdapter is null and dbAdapter.Name
                // fails, dbGroup stays null and only the table side is requested.
                try
                {
                    dbGroup = AppContainer.Project.UIPrototypes[dbAdapter.Name] as UIPrototypeGroup;
                }
                catch (Exception ex)
                {
                }

                // Passes both halves so that refreshing the tables also re-requests the stored
                // procedures, and the reverse.
                UpdateAdapterSchemas(dbAdapter, dbSchema, dbGroup);
            }
            else if (schema is UIPrototypeGroup)
            {
                UIPrototypeGroup prototypeGroup = schema as UIPrototypeGroup;
                DbAdapter dbAdapter = schema.HostAdapter as DbAdapter;
                UIDBSchema dbSchema = null;
                try
                {
                    // Mirror of the lookup above: a failure leaves dbSchema null, so only the
                    // prototypes are re-requested.
                    dbSchema = AppContainer.Project.UITablesAndViews[dbAdapter.Name] as UIDBSchema;
                }
                catch (Exception ex)
                {
                }

                UpdateAdapterSchemas(dbAdapter, dbSchema, prototypeGroup);
            }
            else if (schema is UIRootXMLSchema)
            {
                // The blocking message is shown before the file dialog opens. The cancel branch of
                // the matching Create method stops it again.
                AppContainer.configWindow.StartBlocking("Updating XML schema...");
                UpdateXMLSchema(schema as UIRootXMLSchema);
            }
            else if (schema is UIRootJSONSchema)
            {
                AppContainer.configWindow.StartBlocking("Updating JSON schema...");
                UpdateJSONSchema(schema as UIRootJSONSchema);
            }
            else if (schema is UIRootAsciiSchema)
            {
                AppContainer.configWindow.StartBlocking("Updating Ascii schema...");
                UpdateAsciiSchema(schema as UIRootAsciiSchema);
            }
            else if (schema is UIRootBinarySchema)
            {
                AppContainer.configWindow.StartBlocking("Updating binary schema...");
                UpdateBinarySchema(schema as UIRootBinarySchema);
            }
            else if (schema is UIDevSchema)
            {
                // Device schemas are refreshed by name. UpdateTagList does its own locking and
                // blocking.
                UpdateTagList((schema as UIDevSchema).Name);
            }
        }

        /// <summary>
        /// Builds one request list from the current tables and prototypes and hands it to
        /// DatabaseEnumeration. Tables keep their own TableType. Each prototype is sent as type
        /// "PROCEDURE" together with the text of PrototypeDisplay before its first space. For
        /// example, a display of "INT GetCount(...)" sends "INT". A null schema or group, or one
        /// with null Children, simply adds nothing to the list.
        /// </summary>
        private static void UpdateAdapterSchemas(DbAdapter dbAdapter, UIDBSchema dbSchema, UIPrototypeGroup dbGroup)
        {
            IList<DBTableInfo> requestList = new List<DBTableInfo>();

            if (dbSchema != null && dbSchema.Children != null)
            {
                foreach (UITableSchema child in dbSchema.Children)
                {
                    requestList.Add(new DBTableInfo(child.SchemaName, child.ObjectName, child.TableType,
                        "", ""));
                }
            }

            if (dbGroup != null && dbGroup.Children != null)
            {
                foreach (UIPrototypeSchema child in dbGroup.Children)
                {
                    requestList.Add(new DBTableInfo(child.SchemaName, child.ObjectName, "PROCEDURE",
                        child.PrototypeDisplay.Substring(0, child.PrototypeDisplay.IndexOf(' ')), ""));
                }
            }

            // With no DbAdapter nothing is sent and the UI is never blocked, so no StopBlocking is
            // needed on this path.
            if (dbAdapter != null)
            {
                AppContainer.configWindow.StartBlocking("Updating database schema...");
                // Passes the calling thread's dispatcher together with the list, which lets the
                // enumeration deliver its results on the UI thread.
                DatabaseEnumeration.ContinueEnum(dbAdapter, requestList, Dispatcher.CurrentDispatcher);
            }
        }

        /// <summary>
        /// Sends a single composite command to the appliance: take the project lock, copy the tag
        /// file to the backup file, and log the start of the update. It returns false only when the
        /// first response in the composite, which is the lock, reports LockFailed. Any other
        /// failure still returns true and lets the update go ahead. For a device named "PLC1" the
        /// copied file is "EnumTagsPLC1.xml".
        /// </summary>
        private static bool PrepareTagListUpdate(string devName)
        {
            CompositeCommand cmd = new CompositeCommand();

            LockCommand lockCmd = new LockCommand();
            // The lock is keyed by the backup file name. FinalizeTagListUpdate unlocks with
            // exactly the same LockType and name, so the two strings must stay identical.
            EditModel.EditCommands.Lock globalGroupLock = new EditModel.EditCommands.Lock(LockType.Project, "TagEnumBackup.bak");
            lockCmd.Locks.Add(globalGroupLock);
            cmd.AddCommand(lockCmd);

            // Backups of the tag file are only made when VersionLessThan(1, 0, 16) is false.
            // UndoTagListUpdate and FinalizeTagListUpdate apply the same check, so restore and
            // delete happen only where a backup exists.
            if (!AppContainer.CurAppliance.VersionLessThan(1, 0, 16))
            {
                CopyFileCommand backupFileCmd = new CopyFileCommand("EnumTags" + devName + ".xml", "TagEnumBackup.bak", true);
                cmd.AddCommand(backupFileCmd);
            }

            cmd.AddCommand(new LogMessageCommand(LogType.TX_TRIGGER, "Begin tag list update."));

            // SendCommand returns the response directly, so the method knows the outcome before
            // enumeration starts.
            CommandResponse cmdResponse = AppContainer.commClient.SendCommand(cmd);
            // Responses[0] belongs to the lock command because the lock was added to the composite
            // first. Reordering the AddCommand calls would break this check.
            if (cmdResponse.Status == CommandResponse.CommandStatus.Success)
                return true; // success
            else if (cmdResponse is CompositeCommandResponse compResponse && compResponse.Responses[0].Status == CommandResponse.CommandStatus.LockFailed)
            {
                AppContainer.ShowMessageBox("Tag list update failed. Another user is updating a tag list", "Error");
            }
            else
                return true; // failure is handled later

            return false;
        }

        /// <summary>
        /// Closing step for every path of a tag list update, whether it succeeded or was rolled
        /// back. It refreshes the open tag list pane and the schema's writable state, resolves tag
        /// references in the tag status pane again, then deletes the backup file and releases the
        /// project lock in one composite command. Because the lock is released here, any new exit
        /// from the update chain must also call this method.
        /// </summary>
        private static void FinalizeTagListUpdate(string devName)
        {
            ViewPane tagListPane = AppContainer.layout.GetTagListPane(devName);
            if (tagListPane != null)
            {
                UIDevSchema schema;
                if (AppContainer.Config.TagLists.TryGetValue(devName, out schema))
                {
                    // UpdateWritable runs only when the config still has a tag list for this
                    // device. After a rollback that list may be the one restored from
                    // BackupTagList.
                    schema.UpdateWritable();
                }

                TagListContent content = tagListPane.Content as TagListContent;
                content?.InitializeContent(devName);
            }

            TagStatusContent tagStatusContent = AppContainer.layout.GetTagStatusPane()?.Content as TagStatusContent;
            // Tag status entries can point at tags that were added or removed, so their references
            // are resolved against the current lists.
            tagStatusContent?.ResolveTagReferences();

            // The delete comes before the unlock in the same composite, so the backup is gone
            // before another user can take the lock. The response is not checked.
            CompositeCommand cmd = new CompositeCommand();

            if (!AppContainer.CurAppliance.VersionLessThan(1, 0, 16))
            {
                DeleteFileCommand deleteFileCmd = new DeleteFileCommand("TagEnumBackup.bak");
                cmd.AddCommand(deleteFileCmd);
            }

            UnlockCommand unlockCmd = new UnlockCommand();
            EditModel.EditCommands.Lock globalGroupLock = new EditModel.EditCommands.Lock(LockType.Project, "TagEnumBackup.bak");
            unlockCmd.Locks.Add(globalGroupLock);
            cmd.AddCommand(unlockCmd);

            AppContainer.commClient.SendCommand(cmd);
        }

        /// <summary>
        /// Rolls back the tag list on appliances where a backup was made. It copies the backup file
        /// over the device's tag file, overwriting it, then puts the BackupTagList saved by
        /// UpdateTagList back into the configuration in place of whatever list is there now. On
        /// older appliances it changes nothing. It must run before FinalizeTagListUpdate, which
        /// deletes the backup file this method reads.
        /// </summary>
        private static void UndoTagListUpdate(string devName)
        {
            if (!AppContainer.CurAppliance.VersionLessThan(1, 0, 16))
            {
                CopyFileCommand copyFileCmd =
                    new CopyFileCommand("TagEnumBackup.bak", "EnumTags" + devName + ".xml", true);
                AppContainer.commClient.SendCommand(copyFileCmd);

                // if the tag list was removed from the config, add it back in to the config
                if (AppContainer.Config.TagLists.Contains(devName))
                    AppContainer.Config.RemoveTagList(devName);

                // BackupTagList is cleared after being restored, so a second rollback for the same
                // update cannot add the list again.
                if (UIDevSchema.BackupTagList != null)
                {
                    AppContainer.Config.AddTagList(UIDevSchema.BackupTagList);
                    UIDevSchema.BackupTagList = null;
                }
            }
        }

        /// <summary>
        /// Entry point for refreshing one device's tag list. It locks and backs up through
        /// PrepareTagListUpdate, saves the current list in BackupTagList, clears the open pane and
        /// asks the online handler to enumerate the device, with UpdateFinished as the callback. If
        /// the appliance is not connected or the name does not resolve to a DevInst, it rolls back
        /// at once.
        /// </summary>
        public static void UpdateTagList(string devName)
        {
            // A lock conflict has already been reported to the user. Nothing is blocked or locked
            // yet, so there is nothing to undo.
            if (!PrepareTagListUpdate(devName))
                return;

            if (!AppContainer.CurAppliance.VersionLessThan(1, 0, 16))
            {
                // Keeps the current tag list in the static field. UndoTagListUpdate uses it to
                // restore the configuration after a failure.
                AppContainer.Config.TagLists.TryGetValue(devName, out UIDevSchema.BackupTagList);
            }

            AppContainer.configWindow.StartBlocking("Enumerating tag list for " + devName + "...");

            TagListContent tagListContent = (AppContainer.layout.GetTagListPane(devName)?.Content as TagListContent);
                
            // Empties the open pane and realizes all its children before enumeration, so the pane
            // no longer shows the old list while the update runs.
            tagListContent?.ClearSchema();
            tagListContent?.RealizeAllChildren();

            // When the appliance is not connected or the device does not resolve, the blocking UI
            // is stopped and the update is rolled back and finalized below.
            if (AppContainer.CurAppliance.IsConnected)
            {
                DevInst devInst = AppContainer.Config.ResolvePath(devName) as DevInst;
                if (devInst != null)
                {
                    // The UI copy of the device is found by DevicePath. Clearing the
                    // hardware-mismatch flag and setting bDeviceUpdateInProgress marks it as being
                    // refreshed.
                    DevInst clonedDevInst =
                        AppContainer.Config.ResolveUIDevicePath(devInst.DevicePath) as DevInst;
                    if (clonedDevInst != null)
                    {
                        if (clonedDevInst.bHWMismatch)
                            clonedDevInst.SetHWMismatch(false);

                        clonedDevInst.bDeviceUpdateInProgress = true;
                    }

                    // Asynchronous. The method returns here with the UI still blocked, and
                    // UpdateFinished is responsible for ending the block and for finalizing.
                    AppContainer.onlineCommandHandler.EnumerateDevice(devInst, Dispatcher.CurrentDispatcher, true,
                        UpdateFinished, false);
                    return;
                }
            }

            // Reached only when enumeration was never started. The order matters: unblock, restore
            // the backup, then delete the backup and release the lock.
            AppContainer.configWindow.StopBlocking();
            UndoTagListUpdate(devName);
            FinalizeTagListUpdate(devName);
        }

        /// <summary>
        /// Callback from device enumeration. On failure it rolls back, then reports either that no
        /// program is loaded in the controller, if the UI copy of the device says so, or the
        /// generic failure with the given reason. On success it keeps the UI blocked, switches to a
        /// busy progress bar and starts a background thread that computes the tag and structure
        /// edits.
        /// </summary>
        static void UpdateFinished(string devName, bool bSuccess, string reason)
        {
            // The rollback runs before any message box, so the lock is already released while the
            // user reads the error.
            if (!bSuccess)
            {
                AppContainer.configWindow.StopBlocking();

                UndoTagListUpdate(devName);
                FinalizeTagListUpdate(devName);

                DevInst devInst = AppContainer.Config.ResolvePath(devName) as DevInst;
                if (devInst != null)
                {
                    DevInst clonedDevInst =
                        AppContainer.Config.ResolveUIDevicePath(devInst.DevicePath) as DevInst;
                    if (clonedDevInst != null)
                    {
                        if (clonedDevInst.NoProgramLoaded)
                        {
                            AppContainer.ShowMessageBox("No program loaded in controller.", "Error");
                            return;
                        }
                    }
                }

                AppContainer.ShowMessageBox("Tag list enumeration failed.\n" + reason, "Error");
                return;
            }

            AppContainer.configWindow.UpdateBlockingMessage("Updating tag list for " + devName + "...");
            AppContainer.configWindow.ShowBusyProgressBar();

            // A value-type bundle passed through Thread.Start(object). It is boxed there and
            // unboxed in UpdateAutomationSchemaChanges.
            UpdateAutomationSchemaData threadParameters;
            threadParameters.devName = devName;
            threadParameters.dispatcher = AppContainer.configWindow.Dispatcher;

            // IsBackground keeps this worker from holding the process open if the application
            // closes during an update.
            Thread thread =
                new Thread(UpdateAutomationSchemaChanges) {IsBackground = true};
            thread.Start(threadParameters);
        }

        /// <summary>
        /// Parameters for the first worker thread. The dispatcher is the config window's
        /// dispatcher, used to send the results back to the UI thread.
        /// </summary>
        private struct UpdateAutomationSchemaData
        {
            public string devName;
            public Dispatcher dispatcher;
        }

        /// <summary>
        /// First worker step. It collects the tag and structure-definition changes for the device
        /// as edit commands, builds a cloned UIConfig from an XML export of the live one, and
        /// trial-runs the cleaned and wrapped edits on that clone. The response, clone, command and
        /// changed tags are then posted to AutomationSchemaUpdatePart1Finished on the UI thread.
        /// ChangedStructDefs is filled here but not passed on.
        /// </summary>
        static void UpdateAutomationSchemaChanges(object parameter)
        {
            UpdateAutomationSchemaData threadPassedData = (UpdateAutomationSchemaData) parameter;

            string devName = threadPassedData.devName;

            // Progress callbacks go through the config window's dispatcher, because this method
            // runs off the UI thread.
            UIConfig.UpdateProgressBarData updateProgressbarData = new UIConfig.UpdateProgressBarData();
            updateProgressbarData.dispatcher = AppContainer.configWindow.Dispatcher;
            updateProgressbarData.initProgressBarDelegate = AppContainer.configWindow.InitProgressBar;
            updateProgressbarData.updateProgressBarDelgate = AppContainer.configWindow.UpdateProgressBar;

            Dictionary<string, TagInst> ChangedTags;
            Dictionary<string, StructDef> ChangedStructDefs;

            // The composite is stamped with the live config's current version.
            // GetTagAndStructDefChangeEdits appends its edits to it and fills the two
            // dictionaries.
            CompositeEditCommand tagUpdatesCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
            AppContainer.Config.GetTagAndStructDefChangeEdits(devName, tagUpdatesCmd, AppContainer.Config, out ChangedTags, out ChangedStructDefs, updateProgressbarData);

            // create a clone of the UIConfig because we need to do clean command with AutomationSchema's factory,
            // which is a UIConfigObjectFactory
            XmlDocument doc = new XmlDocument();
            // Exporting to XML and loading it with a new UIConfigObjectFactory gives a separate
            // object graph, so the trial run below does not change the live configuration's
            // objects.
            AppContainer.Config.Export(doc);
            UIConfigObjectFactory factory = new UIConfigObjectFactory();
            UICommandFactory commandFactory = new UICommandFactory(factory);
            UIConfig clonedConfig = new UIConfig(doc.DocumentElement, factory);
            // AutomationSchema and TagLists are assigned from the live configuration rather than
            // rebuilt from the export, so the clone works on those same objects.
            clonedConfig.AutomationSchema = AppContainer.Config.AutomationSchema;
            clonedConfig.TagLists = AppContainer.Config.TagLists;

            // need to do clean command here because user may have left the temp edit of the tag list pane 

            // if the tag list edit includes adding an array tag only, the tagUpdatesCmd will have just 1 command. the
            // redundant combine command will include its child commands into its parent command 
            // (executeCommandWithResolveRefs gets rid of redundant combine commands 
            // before execution and before callback), since the child commands of the combine command are
            // objects of different types, it will prevent these objects otherwise to be created when the
            // executeCommandWithResolveRefs is executed on the client.
            // as a result, the client will see the missing objects in its config when it does Fill. To fix
            // the problem and avoid such redundant combined command circumstance from happening, we can simply
            // wrap the previous CompositeEidtCommand with another CompositeEditCommand before executing the edit
            // command on the client side.
            CommandResponse response;
            if (tagUpdatesCmd.Count > 0)
            {
                CompositeEditCommand wrapperCommand = EditCommandHandler.CreateResolveReferencesWrapperCommand(
                    ((Command) tagUpdatesCmd.CleanCommand(commandFactory)) as EditCommand);
                // Trial execution on the clone only. A non-success status here stops the update
                // before anything is sent to the appliance.
                response = clonedConfig.ExecuteCommand("user", wrapperCommand);

                // Takes one step back on the clone's ConfigVersion after the trial run. Later
                // commands are built from clonedConfig.ConfigVersion and sent against the live
                // configuration.
                clonedConfig.ConfigVersion--;
            }
            else
            {
                // but in the case where tag list edits have no impact to automation schema or other objects, we set the response here
                // and don't need to execute the edit command (because there is no edit command to execute)
                response = new CommandResponse(0, CommandResponse.CommandStatus.Success);
            }

            // Background priority lets the UI finish pending work before the next step runs. The
            // arguments must match UpdateAutomationSchemaCallback in order and type.
            threadPassedData.dispatcher.BeginInvoke(DispatcherPriority.Background,
                new UpdateAutomationSchemaCallback(AutomationSchemaUpdatePart1Finished), response, clonedConfig, tagUpdatesCmd, ChangedTags, devName);
        }

        private delegate void UpdateAutomationSchemaCallback(CommandResponse response, UIConfig clonedConfig, CompositeEditCommand cmd, Dictionary<string, TagInst> ChangedTags, string devName);

        /// <summary>
        /// Runs on the UI thread with the trial result. A null response or any non-success status
        /// rolls the update back and shows an error, using the lock-specific wording for
        /// LockFailed. On success the UI stays blocked and the dependency stage begins.
        /// </summary>
        static void AutomationSchemaUpdatePart1Finished(CommandResponse response, UIConfig clonedConfig, CompositeEditCommand cmd, Dictionary<string, TagInst> ChangedTags, string devName)
        {
            if (response == null)
            {
                AppContainer.configWindow.StopBlocking();
                UndoTagListUpdate(devName);
                FinalizeTagListUpdate(devName);
                AppContainer.ShowMessageBox("Tag list update failed.", "Error");
                return;
            }

            if (response.Status == CommandResponse.CommandStatus.Success)
            {
                // The edits and the clone are carried forward, so the second worker can compute
                // dependency edits on the state after the trial run.
                UpdateTagListDependencies(devName, cmd, clonedConfig, ChangedTags);
            }
            else
            {
                AppContainer.configWindow.StopBlocking();

                UndoTagListUpdate(devName);
                FinalizeTagListUpdate(devName);

                if (response.Status == CommandResponse.CommandStatus.LockFailed)
                {
                    AppContainer.ShowMessageBox(
                        "Tag list update failed because of locked objects.\nTry tag list update again after users have completed their edits.",
                        "Error");
                }
                else if (response.Status == CommandResponse.CommandStatus.LockFailed)
                {
                    AppContainer.ShowMessageBox(
                        "Tag list update failed because of edits in progress.\nTry tag list update again after users have completed their edits.",
                        "Error");
                }
                else
                {
                    AppContainer.ShowMessageBox("Tag list update failed.", "Error");
                }
            }
        }

        /// <summary>
        /// Signature used to send the dependency results back from DoUpdateTagListDependencies to
        /// UpdateTagListDependenciesFinished.
        /// </summary>
        private delegate void UpdateTagListDependenciesFinishedDelegate(string devName, CompositeEditCommand tagUpdatesEditCmd, UIConfig clonedConfig, CompositeEditCommand tagDependenciesEditCmd);

        /// <summary>
        /// Parameters for the second worker thread, boxed through Thread.Start(object) like the
        /// first stage's struct.
        /// </summary>
        struct UpdateTagListDependenciesData
        {
            public Dispatcher dispatcher;
            public string devName;
            public CompositeEditCommand tagUpdatesEditCmd;
            public UIConfig clonedConfig;
            public Dictionary<string, TagInst> changedTags;
        }

        /// <summary>
        /// Second stage, started on the UI thread. It updates the blocking message and starts a
        /// background thread that works out which automation schema objects depend on the changed
        /// tags.
        /// </summary>
        static void UpdateTagListDependencies(string devName, CompositeEditCommand tagUpdatesEditCmd,
            UIConfig clonedConfig, Dictionary<string, TagInst> changedTags)
        {
            AppContainer.configWindow.UpdateBlockingMessage("Updating tag list dependencies for " + devName + "...");
            AppContainer.configWindow.ShowBusyProgressBar();

            UpdateTagListDependenciesData threadParameters;
            threadParameters.dispatcher = AppContainer.configWindow.Dispatcher;
            threadParameters.devName = devName;
            threadParameters.tagUpdatesEditCmd = tagUpdatesEditCmd;
            threadParameters.clonedConfig = clonedConfig;
            threadParameters.changedTags = changedTags;

            Thread thread =
                new Thread(DoUpdateTagListDependencies) {IsBackground = true};
            thread.Start(threadParameters);
        }

        /// <summary>
        /// Computes the automation schema edits needed for the changed tags by calling
        /// GetSchemaUpdateEdits on the clone, with progress reported through the config window's
        /// dispatcher. It then posts the tag edits, the clone and the dependency edits to
        /// UpdateTagListDependenciesFinished.
        /// </summary>
        static void DoUpdateTagListDependencies(object parameter)
        {
            UpdateTagListDependenciesData threadPassedData = (UpdateTagListDependenciesData) parameter;

            UIConfig clonedConfig = threadPassedData.clonedConfig;

            UIConfig.UpdateProgressBarData updateProgressbarData = new UIConfig.UpdateProgressBarData();
            updateProgressbarData.dispatcher = AppContainer.configWindow.Dispatcher;
            updateProgressbarData.initProgressBarDelegate = AppContainer.configWindow.InitProgressBar;
            updateProgressbarData.updateProgressBarDelgate = AppContainer.configWindow.UpdateProgressBar;

            CompositeEditCommand tagDependenciesEditCmd = new CompositeEditCommand(clonedConfig.ConfigVersion);
            tagDependenciesEditCmd =
                clonedConfig.AutomationSchema.GetSchemaUpdateEdits(clonedConfig, threadPassedData.changedTags, updateProgressbarData);

            threadPassedData.dispatcher.BeginInvoke(DispatcherPriority.Background,
                new UpdateTagListDependenciesFinishedDelegate(UpdateTagListDependenciesFinished), threadPassedData.devName, threadPassedData.tagUpdatesEditCmd, clonedConfig, tagDependenciesEditCmd);
        }

        /// <summary>
        /// Builds the command that actually goes to the appliance. It adds the tag edits and the
        /// dependency edits, each only if it is non-empty. If both are empty, nothing was edited in
        /// the configuration, so the method only unblocks and finalizes, without undo. Otherwise it
        /// asks for confirmation when running objects would be stopped, adds an audit log entry,
        /// and sends everything with AutomationSchemaUpdatePart2Finished as the callback.
        /// </summary>
        static void UpdateTagListDependenciesFinished(string devName, CompositeEditCommand tagUpdateEditsCmd, UIConfig clonedConfig, CompositeEditCommand tagDependenciesEditCmd)
        {
            AppContainer.configWindow.HideBusyProgressBar();
            AppContainer.configWindow.UpdateBlockingMessage("Sending tag list edits for " + devName + " to appliance...");

            // Stamped with the clone's version, which was stepped back after the trial run.
            CompositeEditCommand finalTagListUpdateCmd = new CompositeEditCommand(clonedConfig.ConfigVersion);

            if (tagUpdateEditsCmd.Count > 0)
                finalTagListUpdateCmd.AddCommand(tagUpdateEditsCmd);

            if (tagDependenciesEditCmd.Count > 0)
                finalTagListUpdateCmd.AddCommand(tagDependenciesEditCmd);

            if (finalTagListUpdateCmd.Count > 0)
            {
                bool DoTagListUpdate = true;

                // Dependent objects that are running would be stopped by these edits. The prompt
                // lists them and defaults to No, so dismissing it cancels the update.
                if (finalTagListUpdateCmd.AnyRunningStopEntries(AppContainer.Config))
                {
                    if (AppContainer.ShowMessageBox("Tag list has dependent objects.\nDo you wish to stop the following objects and update the tag list?\n" + finalTagListUpdateCmd.GetStopTriggersWarningList(AppContainer.Config), "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                        DoTagListUpdate = false;
                }

                if (DoTagListUpdate)
                {
                    // The audit entry is added last, so it is only part of the command when the
                    // user has agreed to the update.
                    LogMessageEditCommand msgCmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion,
                        LogType.AUDIT, "tag list '" + devName + "' updated");
                    finalTagListUpdateCmd.AddCommand(msgCmd);

                    // devName travels as the context object. The callback needs it to roll back or
                    // finalize the right device.
                    AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(finalTagListUpdateCmd,
                        AutomationSchemaUpdatePart2Finished, Dispatcher.CurrentDispatcher, devName);
                }
                else
                {
                    // The user declined, so the backup is restored and the lock is released just
                    // as after a failure.
                    AppContainer.configWindow.StopBlocking();

                    UndoTagListUpdate(devName);
                    FinalizeTagListUpdate(devName);
                }
            }
            else
            {
                AppContainer.configWindow.StopBlocking();

                FinalizeTagListUpdate(devName);
            }
        }

        /// <summary>
        /// Final callback once the appliance has executed the combined edits. A null response or
        /// any failure status rolls back and reports the error. SFQNotEmpty also opens a pane that
        /// lists the endpoints whose queues still hold messages. Success only finalizes, which
        /// deletes the backup and unlocks, and then confirms to the user.
        /// </summary>
        static void AutomationSchemaUpdatePart2Finished(CommandResponse response, Command cmd, object contextObj)
        {
            // While a fatal error is displayed, the method returns before doing anything else,
            // including StopBlocking and FinalizeTagListUpdate.
            if (AppContainer.configWindow.FatalErrorDisplay)
                return;

            // The context was set to devName in UpdateTagListDependenciesFinished.
            string devName = contextObj as string;

            AppContainer.configWindow.StopBlocking();

            if (response == null)
            {
                UndoTagListUpdate(devName);
                FinalizeTagListUpdate(devName);
                AppContainer.ShowMessageBox("Tag list update failed.", "Error");
            }
            else if (response.Status != CommandResponse.CommandStatus.Success)
            {
                UndoTagListUpdate(devName);
                FinalizeTagListUpdate(devName);
                if (response.Status == CommandResponse.CommandStatus.LockFailed)
                {
                    AppContainer.ShowMessageBox(
                        "Tag list update failed because of locked objects.\nTry tag list update again after users have completed their edits.",
                        "Error");
                }
                else if (response.Status == CommandResponse.CommandStatus.LockFailed)
                {
                    AppContainer.ShowMessageBox(
                        "Tag list update failed because of edits in progress.\nTry tag list update again after users have completed their edits.",
                        "Error");
                }
                else if (response.Status == CommandResponse.CommandStatus.SFQNotEmpty)
                {
                    // The endpoint list is available only when the response is an
                    // SFQNotEmptyResponse. For any other response with this status, no message or
                    // pane is shown.
                    SFQNotEmptyResponse resp = response as SFQNotEmptyResponse;
                    if (resp != null)
                    {
                        AppContainer.ShowMessageBox(
                            "The tag list update failed because messages are in process for one or more " +
                            "dependent endpoints.", "Warning");

                        // These zero sizes and the left/top alignment are passed as they are to
                        // OpenSFQDependenciesPane.
                        double heightGiven = 0.0;
                        double widthGiven = 0.0;

                        // open status pane to display properties for this object
                        ViewPane pane = AppContainer.layout.OpenSFQDependenciesPane(widthGiven, heightGiven,
                            System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Top);

                        SFQDependencyContent content = pane.Content as SFQDependencyContent;
                        if (content != null)
                        {
                            content.FillSFQDependencyList(resp.EndpointPaths);
                        }
                    }
                }
                else
                {
                    AppContainer.ShowMessageBox("Tag list update failed.", "Error");
                }
            }
            else
            {
                // On success there is no undo. Finalizing deletes the backup, refreshes the panes
                // and releases the lock.
                FinalizeTagListUpdate(devName);
                AppContainer.ShowMessageBox("The tag list for " + devName + " was successfully updated.", "Notify");
            }
        }

        /// <summary>
        /// Suggests a schema name taken from a file path and shows a name dialog. The extension is
        /// cut at the last dot, then everything up to the last backslash is removed. For example,
        /// "C:\Files\orders.v2.xsd" becomes "orders.v2". Unlike CreateXMLSchema, the suggested name
        /// is not made unique, so the user can keep an existing name and have
        /// XMLSchemaNameComplete2 update that schema.
        /// </summary>
        public static void ImportXMLSchemaFromFile(string fileName)
        {
            string xmlSchemaName;
            int index;
            index = fileName.LastIndexOf('.');
            if (index != -1)
                xmlSchemaName = fileName.Substring(0, index);
            else
                xmlSchemaName = fileName;

            index = xmlSchemaName.LastIndexOf('\\');
            if (index != -1)
            {
                index++;
                xmlSchemaName = xmlSchemaName.Substring(index, xmlSchemaName.Length - index);
            }

            // The file path is the dialog's context object and comes back to the completion
            // callback as contextObj.
            NameDialog nameDialog = new NameDialog(xmlSchemaName, XMLSchemaNameComplete2, AppContainer.Config.IsNameValid, null, fileName);

            ViewPane viewPane = new ViewPane();
            viewPane.Title = "XML Schema Name";
            viewPane.HorizontalAlignment = HorizontalAlignment.Center;
            viewPane.VerticalAlignment = VerticalAlignment.Center;
            viewPane.Content = nameDialog;
            nameDialog.Host = viewPane;

            // The dialog is hosted in a new centered ViewPane. The completion callback runs only
            // when the user closes it.
            AppContainer.layout.AddPaneWithoutPositioning(viewPane);
        }

        /// <summary>
        /// Completion of the name dialog from ImportXMLSchemaFromFile. If the chosen name is
        /// already used by a root XML schema, that schema is updated from the file. If the name is
        /// free, or used by another kind of schema, a new schema is created. Nothing happens when
        /// the dialog was cancelled or the appliance is inactive.
        /// </summary>
        static void XMLSchemaNameComplete2(bool OK, string strXMLSchemaName, object contextObj)
        {
            if (!OK)
                return;

            if (!AppContainer.CurAppliance.IsActive)
                return;

            string fileName = contextObj as string;

            UISchema oldSchema;
            if (AppContainer.Project.CheckForUISchemaNameUsed(strXMLSchemaName) && AppContainer.Project.UISchemas.TryGetValue(strXMLSchemaName, out oldSchema))
            {
                UIRootXMLSchema oldRootSchema;
                if ((oldRootSchema = oldSchema as UIRootXMLSchema) != null) {
                    EditXMLSchema(fileName, oldRootSchema);
                    return;
                }
            }

            CreateXMLSchema(fileName, strXMLSchemaName);
        }

        /// <summary>
        /// Passing null makes CreateXMLSchema create a new schema after asking for a name.
        /// </summary>
        public static void ImportXMLSchema()
        {
            CreateXMLSchema(null);
        }

        /// <summary>
        /// Passing the schema makes CreateXMLSchema update it in place once the user has chosen a
        /// file.
        /// </summary>
        public static void UpdateXMLSchema(UIRootXMLSchema schema)
        {
            CreateXMLSchema(schema);
        }

        /// <summary>
        /// Shows the XSD open dialog and then either updates the given schema or asks for a name
        /// for a new one. A name is taken from the path only when it has both a backslash and a dot
        /// after it. "C:\Files\orders.xsd" gives "orders", while "C:\dir.v1\orders" or a bare
        /// "orders.xsd" keeps the whole string. The suggestion is made unique through
        /// CheckForUISchemaNameUsed.
        /// </summary>
        static void CreateXMLSchema(UIRootXMLSchema schema)
        {
            string fileName = Util.ShowOpenFileDialog(new FileDlgProperties()
            {
                Title = "Import XML Schema",
                CheckFileExists = false,
                InitialDirectory = Util.GetBaseUserFolder() + "Files\\",
                Filter = "XML Schema Definition Files(*.xsd)|*.XSD|All files (*.*)|*.*",
                DefaultExt = "*.xsd"
            });

            if (!string.IsNullOrEmpty(fileName))
            {
                if (schema != null)
                {
                    // Update path: the blocking started by UpdateSchema stays on and is ended by
                    // EditXMLSchema or by the final schema update callback.
                    EditXMLSchema(fileName, schema);
                    return;
                }

                string xmlSchemaName;
                int index;
                index = fileName.LastIndexOf('.');
                int index2 = fileName.LastIndexOf('\\');
                if (index != -1 && index2 != -1 && index > index2)
                    xmlSchemaName = fileName.Substring(index2 + 1, index - index2 - 1);
                else
                    xmlSchemaName = fileName;

                NameDialog nameDialog = new NameDialog(StringUtility.GetUniqueName(xmlSchemaName, AppContainer.Project.CheckForUISchemaNameUsed), XMLSchemaNameComplete, AppContainer.Project.ValidateSchemaName, null, fileName);

                ViewPane viewPane = new ViewPane();
                viewPane.Title = "New XML Schema";
                viewPane.HorizontalAlignment = HorizontalAlignment.Center;
                viewPane.VerticalAlignment = VerticalAlignment.Center;
                viewPane.Content = nameDialog;
                nameDialog.Host = viewPane;

                AppContainer.layout.AddPaneWithoutPositioning(viewPane);
            }
            else // CANCEL case
            {
                // Unblocks after a cancel in both modes. For a new import nothing was blocked, and
                // the call is made anyway.
                AppContainer.configWindow.StopBlocking();
            }
        }

        /// <summary>
        /// Completion of the new-schema name dialog. It blocks the UI before reading and parsing
        /// the file, and the result callback or an error path unblocks it again. A cancel or an
        /// inactive appliance returns without blocking.
        /// </summary>
        static void XMLSchemaNameComplete(bool OK, string strXMLSchemaName, object contextObj)
        {
            if (!OK)
                return;

            if (!AppContainer.CurAppliance.IsActive)
                return;

            string fileName = contextObj as string;

            AppContainer.configWindow.StartBlocking("Importing XML Schema...");

            CreateXMLSchema(fileName, strXMLSchemaName);
        }

        /// <summary>
        /// Creates a new root XML schema from an XSD file. It reads the whole file as text, parses
        /// it into a UIRootXMLSchema with the chosen name, and sends a CreateUISchemaCommand
        /// through ExecuteCommandWithResolveReferences. If the file cannot be opened or parsed, the
        /// method unblocks and shows the exception message.
        /// </summary>
        static void CreateXMLSchema(string fileName, string strXMLSchemaName)
        {
            FileStream fs = null;
            try
            {
                fs = File.Open(fileName, FileMode.Open);
            }
            catch (Exception ex)
            {
                AppContainer.configWindow.StopBlocking();
                AppContainer.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            string xmlSchema;
            // The using block disposes the stream once the text has been read. The StreamReader
            // itself is not disposed separately.
            using (fs)
            {
                xmlSchema = new StreamReader(fs).ReadToEnd();
            }

            try
            {
                UIRootXMLSchema rootXMLSchema = new UIRootXMLSchema(AppContainer.Project, strXMLSchemaName);
                // Parsing is done against the new schema's own Path. Any exception here is treated
                // as a file format problem.
                rootXMLSchema.LoadFromXSD(rootXMLSchema.Path, xmlSchema);

                CreateUISchemaCommand cmd = new CreateUISchemaCommand(AppContainer.Config,
                    AppContainer.Project.Name, SchemaGroup.Schema, rootXMLSchema);
                // The command is its own context object, so the result callback can read the
                // schema name from it.
                AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd,
                    NewXMLSchemaResult, Dispatcher.CurrentDispatcher, cmd);
            }
            catch (Exception ex)
            {
                AppContainer.configWindow.StopBlocking();
                AppContainer.ShowMessageBox("Exception occurred - " + ex.Message + "\nYour file is not in the correct format.",
                    "Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Unblocks first, then reports success or failure using the name of the schema carried in
        /// the create command.
        /// </summary>
        static void NewXMLSchemaResult(CommandResponse response, Command cmd, object contextObj)
        {
            AppContainer.configWindow.StopBlocking();

            if (response.Status == CommandResponse.CommandStatus.Success)
            {
                CreateUISchemaCommand createCmd = contextObj as CreateUISchemaCommand;
                AppContainer.ShowMessageBox(
                    string.Format("XML schema imported as '{0}'.", createCmd.Schema.Name),
                    "Import Schema Succeeded", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
            else
            {
                CreateUISchemaCommand createCmd = contextObj as CreateUISchemaCommand;
                AppContainer.ShowMessageBox(
                    string.Format("Failed to create XML schema '{0}'.",
                        createCmd.Schema.Name),
                    "Failed to Create Schema", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                    MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Carries the schema and the chosen file path through the NameDialog's context object to
        /// UDTNameComplete.
        /// </summary>
        private class ExportXMLSchemaInfo
        {
            public string filename;
            public UIXMLSchema xmlSchema;
            public ExportXMLSchemaInfo(UIXMLSchema xmlSchema, string filename)
            {
                this.xmlSchema = xmlSchema;
                this.filename = filename;
            }
        }
        /// <summary>
        /// Updates an existing root XML schema from a file. The file is read and parsed into a new
        /// UIRootXMLSchema with the existing schema's name. Only when parsing succeeds, which is
        /// what retVal records, does it go on to the private UpdateSchema with a log line that
        /// names the schema path. On any read or parse error it unblocks and shows the message.
        /// </summary>
        static void EditXMLSchema(string xmlFileName, UIRootXMLSchema schema)
        {
            string xmlSchema;
            FileStream fs = null;
            try
            {
                using (fs = File.Open(xmlFileName, FileMode.Open))
                {
                    xmlSchema = new StreamReader(fs).ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                AppContainer.configWindow.StopBlocking();
                AppContainer.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            bool retVal = false;
            UIRootXMLSchema rootXMLSchema = null;
            try
            {
                rootXMLSchema = new UIRootXMLSchema(AppContainer.Project, schema.Name);
                rootXMLSchema.LoadFromXSD(rootXMLSchema.Path, xmlSchema);
                retVal = true;
            }
            catch (Exception ex)
            {
                AppContainer.configWindow.StopBlocking();
                AppContainer.ShowMessageBox("Exception occurred - " + ex.Message + "\nYour file is not in the correct format.",
                    "Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            if (retVal)
            {
                UpdateSchema(schema, rootXMLSchema, "Begin update of XML schema: " + schema.Path);
            }
        }

        /// <summary>
        /// Saves the schema to an XSD file the user picks. The base Files folder is created first,
        /// so the dialog's initial directory exists. A null file name means the dialog was
        /// cancelled, and nothing is written.
        /// </summary>
        public static void ExportXmlSchema(UIRootXMLSchema xmlSchema)
        {
            FileDlgProperties fdp = new FileDlgProperties()
            {
                CheckFileExists = false
            };
            string initialDir = Util.GetBaseUserFolder() + "Files\\";
            fdp.InitialDirectory = initialDir;
            Directory.CreateDirectory(fdp.InitialDirectory);
            fdp.Filter = "XML Schema Export Files(*.xsd)|*.xsd";
            fdp.DefaultExt = "*.xsd";
            fdp.Title = "Save exported schema";
            fdp.FileName = xmlSchema.Name + ".xsd";

            string filename = Util.ShowSaveFileDialog(fdp);
            if (filename != null)
            {
                xmlSchema.SaveToXSDFile(filename);
            }
        }

        /// <summary>
        /// Exports an XML schema in the L5X UDT format. It asks for the target file first, then for
        /// the UDT name, and the actual write happens in UDTNameComplete. The name dialog has no
        /// validator and suggests the schema's own name.
        /// </summary>
        public static void ExportXMLSchemaAsUDT(UIXMLSchema xmlSchema)
        {
            FileDlgProperties fdp = new FileDlgProperties()
            {
                CheckFileExists = false,
                InitialDirectory = Util.GetBaseUserFolder() + "Files\\"
            };

            Directory.CreateDirectory(fdp.InitialDirectory);
            fdp.Filter = "UDT Export Files(*.L5X)|*.L5X";
            fdp.DefaultExt = "*.L5X";
            fdp.Title = "Save exported UDT";
            fdp.FileName = xmlSchema.Name + ".L5X";

            string filename = Util.ShowSaveFileDialog(fdp);
            if (filename != null)
            {
                NameDialog nameDialog = new NameDialog(xmlSchema.Name, UDTNameComplete, null, null,
                    new ExportXMLSchemaInfo(xmlSchema, filename));

                ViewPane viewPane = new ViewPane();
                viewPane.Title = "Enter name for RS Logix UDT";
                viewPane.HorizontalAlignment = HorizontalAlignment.Center;
                viewPane.VerticalAlignment = VerticalAlignment.Center;
                viewPane.Content = nameDialog;
                nameDialog.Host = viewPane;

                AppContainer.layout.AddPaneWithoutPositioning(viewPane);
            }
        }
        
        /// <summary>
        /// Builds structure definitions from the root XSD definition under the chosen UDT name,
        /// then writes them to the file picked earlier. A cancelled name dialog writes nothing.
        /// </summary>
        static void UDTNameComplete(bool OK, string strUDTName, object contextObj)
        {
            if (!OK)
                return;

            ExportXMLSchemaInfo info = contextObj as ExportXMLSchemaInfo;

            List<StructDef> udts =
                XMLSchema.UDTsFromXSD(strUDTName, info.xmlSchema.Root.XSDDefinition);

            RSUDTExporter.ExportUDTs(info.filename, udts);
        }

        /// <summary>
        /// Plays the same role as ExportXMLSchemaInfo, but for a JSON schema passed to
        /// JSONtoUDTNameComplete.
        /// </summary>
        class ExportJSONSchemaInfo
        {
            public string filename;
            public UIJSONSchema jsonSchema;
            public ExportJSONSchemaInfo(UIJSONSchema jsonSchema, string filename)
            {
                this.jsonSchema = jsonSchema;
                this.filename = filename;
            }
        }
        
        
        /// <summary>
        /// Derives the suggested name the same way as ImportXMLSchemaFromFile: cut at the last dot,
        /// then after the last backslash. This variant makes the name unique and completes with
        /// JSONSchemaNameComplete, so it always creates a new schema.
        /// </summary>
        public static void ImportJSONSchemaFromFile(string fileName)
        {
            string jsonSchemaName;
            int index;
            index = fileName.LastIndexOf('.');
            if (index != -1)
                jsonSchemaName = fileName.Substring(0, index);
            else
                jsonSchemaName = fileName;

            index = jsonSchemaName.LastIndexOf('\\');
            if (index != -1)
            {
                index++;
                jsonSchemaName = jsonSchemaName.Substring(index, jsonSchemaName.Length - index);
            }

            NameDialog nameDialog = new NameDialog(StringUtility.GetUniqueName(jsonSchemaName, AppContainer.Project.CheckForUISchemaNameUsed), JSONSchemaNameComplete, AppContainer.Project.ValidateSchemaName,
                null, fileName);

            ViewPane viewPane = new ViewPane();
            viewPane.Title = "XML Schema Name";
            viewPane.HorizontalAlignment = HorizontalAlignment.Center;
            viewPane.VerticalAlignment = VerticalAlignment.Center;
            viewPane.Content = nameDialog;
            nameDialog.Host = viewPane;

            AppContainer.layout.AddPaneWithoutPositioning(viewPane);
        }

        /// <summary>
        /// JSON counterpart of XMLSchemaNameComplete2. A name already used by a root JSON schema
        /// updates that schema from the file, and any other name creates a new schema. A cancelled
        /// dialog or an inactive appliance does nothing.
        /// </summary>
        static void JSONSchemaNameComplete2(bool OK, string strJSONSchemaName, object contextObj)
        {
            if (!OK)
                return;

            if (!AppContainer.CurAppliance.IsActive)
                return;

            string fileName = contextObj as string;

            UISchema oldSchema;
            if (AppContainer.Project.CheckForUISchemaNameUsed(strJSONSchemaName) && AppContainer.Project.UISchemas.TryGetValue(strJSONSchemaName, out oldSchema))
            {
                UIRootJSONSchema oldRootSchema;
                if ((oldRootSchema = oldSchema as UIRootJSONSchema) != null)
                {
                    EditJSONSchema(fileName, oldRootSchema);
                    return;
                }
            }

            CreateJSONSchema(fileName, strJSONSchemaName);
            
        }

        /// <summary>
        /// Saves the schema to a .json file in the same way as ExportXmlSchema, creating the base
        /// Files folder first. A cancelled dialog writes nothing.
        /// </summary>
        public static void ExportJsonSchema(UIRootJSONSchema jsonSchema)
        {
            FileDlgProperties fdp = new FileDlgProperties()
            {
                CheckFileExists = false
            };
            string initialDir = Util.GetBaseUserFolder() + "Files\\";
            fdp.InitialDirectory = initialDir;
            Directory.CreateDirectory(fdp.InitialDirectory);
            fdp.Filter = "JSON Schema Export Files(*.json)|*.json";
            fdp.DefaultExt = "*.json";
            fdp.Title = "Save exported schema";
            fdp.FileName = jsonSchema.Name + ".json";

            string filename = Util.ShowSaveFileDialog(fdp);
            if (filename != null)
            {
                jsonSchema.SaveToJSONFile(filename);
            }
        }
        
        /// <summary>
        /// JSON counterpart of ExportXMLSchemaAsUDT. It picks the L5X target first, then asks for
        /// the UDT name and hands both to JSONtoUDTNameComplete.
        /// </summary>
        public static void ExportJSONSchemaAsUDT(UIJSONSchema jsonSchema)
        {
            FileDlgProperties fdp = new FileDlgProperties()
            {
                CheckFileExists = false,
                InitialDirectory = Util.GetBaseUserFolder() + "Files\\"
            };

            Directory.CreateDirectory(fdp.InitialDirectory);
            fdp.Filter = "UDT Export Files(*.L5X)|*.L5X";
            fdp.DefaultExt = "*.L5X";
            fdp.Title = "Save exported UDT";
            fdp.FileName = jsonSchema.Name + ".L5X";

            string filename = Util.ShowSaveFileDialog(fdp);
            if (filename != null)
            {
                NameDialog nameDialog = new NameDialog(jsonSchema.Name, JSONtoUDTNameComplete, null, null,
                    new ExportJSONSchemaInfo(jsonSchema, filename));

                ViewPane viewPane = new ViewPane();
                viewPane.Title = "Enter name for RS Logix UDT";
                viewPane.HorizontalAlignment = HorizontalAlignment.Center;
                viewPane.VerticalAlignment = VerticalAlignment.Center;
                viewPane.Content = nameDialog;
                nameDialog.Host = viewPane;

                AppContainer.layout.AddPaneWithoutPositioning(viewPane);
            }
        }
        
        /// <summary>
        /// Builds structure definitions from the root JSON definition under the chosen name and
        /// writes them to the chosen L5X file.
        /// </summary>
        static void JSONtoUDTNameComplete(bool OK, string strUDTName, object contextObj)
        {
            if (!OK)
                return;

            ExportJSONSchemaInfo info = contextObj as ExportJSONSchemaInfo;

            List<StructDef> udts =
                JSONSchema.UDTsFromJSON(strUDTName, info.jsonSchema.Root.JSONDefinition);

            RSUDTExporter.ExportUDTs(info.filename, udts);
        }
        
        /// <summary>
        /// A null schema means a new JSON schema is created after the name dialog.
        /// </summary>
        public static void ImportJSONSchema()
        {
            CreateJSONSchema(null);
        }
        
        /// <summary>
        /// A non-null schema is updated from the chosen file without asking for a name.
        /// </summary>
        public static void UpdateJSONSchema(UIRootJSONSchema schema)
        {
            CreateJSONSchema(schema);
        }

        /// <summary>
        /// Same flow and name derivation as the XML version of CreateXMLSchema, with a JSON file
        /// filter. Cancelling the dialog unblocks the UI.
        /// </summary>
        static void CreateJSONSchema(UIRootJSONSchema schema)
        {
            string fileName = Util.ShowOpenFileDialog(new FileDlgProperties()
            {
                Title = "Import JSON Schema",
                CheckFileExists = false,
                InitialDirectory = Util.GetBaseUserFolder() + "Files\\",
                Filter = "JSON Schema Definition Files(*.json)|*.JSON|All files (*.*)|*.*",
                DefaultExt = "*.json"
            });

            if (!string.IsNullOrEmpty(fileName))
            {
                if (schema != null)
                {
                    EditJSONSchema(fileName, schema);
                    return;
                }

                string jsonSchemaName;
                int index;
                index = fileName.LastIndexOf('.');
                int index2 = fileName.LastIndexOf('\\');
                if (index != -1 && index2 != -1 && index > index2)
                    jsonSchemaName = fileName.Substring(index2 + 1, index - index2 - 1);
                else
                    jsonSchemaName = fileName;

                NameDialog nameDialog = new NameDialog(StringUtility.GetUniqueName(jsonSchemaName, AppContainer.Project.CheckForUISchemaNameUsed), JSONSchemaNameComplete,
                    AppContainer.Project.ValidateSchemaName, null, fileName);

                ViewPane viewPane = new ViewPane();
                viewPane.Title = "New JSON Schema";
                viewPane.HorizontalAlignment = HorizontalAlignment.Center;
                viewPane.VerticalAlignment = VerticalAlignment.Center;
                viewPane.Content = nameDialog;
                nameDialog.Host = viewPane;

                AppContainer.layout.AddPaneWithoutPositioning(viewPane);
            }
            else // CANCEL case
            {
                AppContainer.configWindow.StopBlocking();
            }
        }

        /// <summary>
        /// Blocks the UI and creates the JSON schema. A cancel or an inactive appliance returns
        /// without blocking.
        /// </summary>
        static void JSONSchemaNameComplete(bool OK, string strJSONSchemaName, object contextObj)
        {
            if (!OK)
                return;

            if (!AppContainer.CurAppliance.IsActive)
                return;

            string fileName = contextObj as string;

            AppContainer.configWindow.StartBlocking("Importing JSON Schema...");

            CreateJSONSchema(fileName, strJSONSchemaName);
        }

        /// <summary>
        /// Reads the whole JSON file, parses it into a new UIRootJSONSchema and sends a create
        /// command whose result goes to NewJSONSchemaResult. Open or parse errors unblock the UI
        /// and show the exception message.
        /// </summary>
        static void CreateJSONSchema(string fileName, string strJSONSchemaName)
        {
            FileStream fs = null;
            try
            {
                fs = File.Open(fileName, FileMode.Open);
            }
            catch (Exception ex)
            {
                AppContainer.configWindow.StopBlocking();
                AppContainer.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            string jsonSchema;
            using (fs)
            {
                jsonSchema = new StreamReader(fs).ReadToEnd();
            }

            try
            {
                UIRootJSONSchema rootJSONSchema = new UIRootJSONSchema(AppContainer.Project, strJSONSchemaName);
                rootJSONSchema.LoadFromJSON(rootJSONSchema.Path, jsonSchema);

                CreateUISchemaCommand cmd = new CreateUISchemaCommand(AppContainer.Config,
                    AppContainer.Project.Name, SchemaGroup.Schema, rootJSONSchema);
                // The command doubles as the context, so NewJSONSchemaResult can name the schema
                // in its message.
                AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd,
                    NewJSONSchemaResult, Dispatcher.CurrentDispatcher, cmd);
            }
            catch (Exception ex)
            {
                AppContainer.configWindow.StopBlocking();
                AppContainer.ShowMessageBox("Exception occurred - " + ex.Message + "\nYour file is not in the correct format.",
                    "Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Unblocks and reports success or failure with the schema name taken from the create
        /// command.
        /// </summary>
        static void NewJSONSchemaResult(CommandResponse response, Command cmd, object contextObj)
        {
            AppContainer.configWindow.StopBlocking();

            if (response.Status == CommandResponse.CommandStatus.Success)
            {
                CreateUISchemaCommand createCmd = contextObj as CreateUISchemaCommand;
                AppContainer.ShowMessageBox(
                    string.Format("JSON schema imported as '{0}'.", createCmd.Schema.Name),
                    "Import Schema Succeeded", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
            else
            {
                CreateUISchemaCommand createCmd = contextObj as CreateUISchemaCommand;
                AppContainer.ShowMessageBox(
                    string.Format("Failed to create JSON schema '{0}'.",
                        createCmd.Schema.Name),
                    "Failed to Create Schema", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                    MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Reads the file as text and passes it on to EditJSONSchema2. If the file cannot be
        /// opened, the method unblocks and shows the error.
        /// </summary>
        static void EditJSONSchema(string jsonFileName, UIRootJSONSchema schema)
        {
            string jsonSchema;
            FileStream fs = null;
            try
            {
                using (fs = File.Open(jsonFileName, FileMode.Open))
                {
                    jsonSchema = new StreamReader(fs).ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                AppContainer.configWindow.StopBlocking();
                AppContainer.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            EditJSONSchema2(jsonSchema, schema);
        }

        /// <summary>
        /// Parses JSON text into a new UIRootJSONSchema with the existing schema's name, then sends
        /// it through the private UpdateSchema. Because it takes the text rather than a path, it
        /// can be called with JSON that did not come from a file. A parse failure unblocks and
        /// reports the error, and no update is sent.
        /// </summary>
        public static void EditJSONSchema2(string strJsonSchema, UIRootJSONSchema schema)
        {
            bool retVal = false;
            UIRootJSONSchema rootJSONSchema = null;
            try
            {
                rootJSONSchema = new UIRootJSONSchema(AppContainer.Project, schema.Name);
                rootJSONSchema.LoadFromJSON(rootJSONSchema.Path, strJsonSchema);
                retVal = true;
            }
            catch (Exception ex)
            {
                AppContainer.configWindow.StopBlocking();
                AppContainer.ShowMessageBox("Exception occurred - " + ex.Message + "\nJSON is not in the correct format.",
                    "Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            if (retVal)
            {
                UpdateSchema(schema, rootJSONSchema, "Begin update of JSON schema: " + schema.Path);
            }
        }

        /// <summary>
        /// A null schema means a new ASCII schema is created.
        /// </summary>
        public static void ImportAsciiSchema()
        {
            CreateAsciiSchema(null);
        }

        /// <summary>
        /// A non-null schema is updated from the chosen file.
        /// </summary>
        public static void UpdateAsciiSchema(UIRootAsciiSchema schema)
        {
            CreateAsciiSchema(schema);
        }

        /// <summary>
        /// Same flow as the XML and JSON versions. The filter offers .txt, .xls and .xlsx files and
        /// sets no default extension.
        /// </summary>
        static void CreateAsciiSchema(UIRootAsciiSchema schema)
        {
            string fileName = SELLELIN.valreNo.InterfaceControls.Util.ShowOpenFileDialog(new FileDlgProperties()
            {
                Title = "Import Ascii Schema",
                CheckFileExists = false,
                InitialDirectory = Util.GetBaseUserFolder() + "Files\\",
                Filter = "Ascii Schema Definition Files(*.txt, *.xls, *.xlsx)|*.TXT;*.XLS;*.XLSX|All files (*.*)|*.*"
            });

            if (!string.IsNullOrEmpty(fileName))
            {
                if (schema != null)
                {
                    EditAsciiSchema(fileName, schema);
                    return;
                }

                string asciiSchemaName;
                int index;
                index = fileName.LastIndexOf('.');
                int index2 = fileName.LastIndexOf('\\');
                if (index != -1 && index2 != -1 && index > index2)
                    asciiSchemaName = fileName.Substring(index2 + 1, index - index2 - 1);
                else
                    asciiSchemaName = fileName;

                NameDialog nameDialog =
                    new NameDialog(StringUtility.GetUniqueName(asciiSchemaName, AppContainer.Project.CheckForUISchemaNameUsed), AsciiSchemaNameComplete,
                        AppContainer.Project.ValidateSchemaName, null, fileName);

                ViewPane viewPane = new ViewPane();
                viewPane.Title = "New Ascii Schema";
                viewPane.HorizontalAlignment = HorizontalAlignment.Center;
                viewPane.VerticalAlignment = VerticalAlignment.Center;
                viewPane.Content = nameDialog;
                nameDialog.Host = viewPane;

                AppContainer.layout.AddPaneWithoutPositioning(viewPane);
            }
            else // CANCEL case
            {
                AppContainer.configWindow.StopBlocking();
            }
        }

        /// <summary>
        /// Blocks the UI, loads the file into a new UIRootAsciiSchema and sends a create command.
        /// StartBlocking is inside the try, so any exception from loading or sending unblocks the
        /// UI and shows the message. A cancel or an inactive appliance does nothing.
        /// </summary>
        static void AsciiSchemaNameComplete(bool OK, string strAsciiSchemaName, object contextObj)
        {
            if (!OK)
                return;

            if (!AppContainer.CurAppliance.IsActive)
                return;

            string fileName = contextObj as string;

            try
            {
                AppContainer.configWindow.StartBlocking("Importing ASCII Schema...");

                UIRootAsciiSchema asciiSchema = new UIRootAsciiSchema(AppContainer.Project, strAsciiSchemaName);
                // LoadFromFile takes the schema name and the file path. The file type decides how
                // it is read.
                asciiSchema.LoadFromFile(strAsciiSchemaName, fileName);

                CreateUISchemaCommand cmd = new CreateUISchemaCommand(AppContainer.Config,
                    AppContainer.Project.Name, SchemaGroup.Schema, asciiSchema);
                AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd,
                    NewAsciiSchemaResult, Dispatcher.CurrentDispatcher, cmd);
            }
            catch (Exception ex)
            {
                AppContainer.configWindow.StopBlocking();
                AppContainer.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Unblocks and reports success or failure with the schema name from the create command.
        /// </summary>
        static void NewAsciiSchemaResult(CommandResponse response, Command cmd, object contextObj)
        {
            AppContainer.configWindow.StopBlocking();

            if (response.Status == CommandResponse.CommandStatus.Success)
            {
                CreateUISchemaCommand createCmd = contextObj as CreateUISchemaCommand;
                AppContainer.ShowMessageBox(
                    string.Format("Ascii schema imported as '{0}'.", createCmd.Schema.Name),
                    "Import Schema Succeeded", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
            else
            {
                CreateUISchemaCommand createCmd = contextObj as CreateUISchemaCommand;
                AppContainer.ShowMessageBox(
                    string.Format("Failed to create Ascii schema '{0}'.",
                        createCmd.Schema.Name),
                    "Failed to Create Schema", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                    MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Loads the file into a new ASCII schema with the existing name and sends it through the
        /// private UpdateSchema. Any exception unblocks the UI and shows the message.
        /// </summary>
        static void EditAsciiSchema(string fileName, UIRootAsciiSchema schema)
        {
            try
            {
                UIRootAsciiSchema asciiSchema = new UIRootAsciiSchema(AppContainer.Project, schema.Name);
                asciiSchema.LoadFromFile(schema.Name, fileName);

                UpdateSchema(schema, asciiSchema, "Begin update of ASCII schema: " + schema.Path);
            }
            catch (Exception ex)
            {
                AppContainer.configWindow.StopBlocking();
                AppContainer.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Template-format schemas are saved as text. Every other format type is saved as an .xls
        /// workbook.
        /// </summary>
        public static void ExportAsciiSchema(UIRootAsciiSchema asciiSchema)
        {
            if (asciiSchema.FormatType == AsciiSchemaType.Template)
                ExportFormattedAsciiSchema(asciiSchema);
            else
                ExportXLSAsciiSchema(asciiSchema);
        }

        /// <summary>
        /// Writes the schema as a .txt file chosen by the user, creating the base Files folder
        /// first. A cancelled dialog writes nothing.
        /// </summary>
        public static void ExportFormattedAsciiSchema(UIRootAsciiSchema asciiSchema)
        {
            FileDlgProperties fdp = new FileDlgProperties()
            {
                CheckFileExists = false
            };
            string initialDir = Util.GetBaseUserFolder() + "Files\\";
            fdp.InitialDirectory = initialDir;
            Directory.CreateDirectory(fdp.InitialDirectory);
            fdp.Filter = "Ascii Schema Export Files(*.txt)|*.txt";
            fdp.DefaultExt = "*.txt";
            fdp.Title = "Save exported schema";
            fdp.FileName = asciiSchema.Name + ".txt";

            string filename = SELLELIN.valreNo.InterfaceControls.Util.ShowSaveFileDialog(fdp);
            if (filename != null)
            {
                asciiSchema.SaveToTXTFile(filename);
            }
        }

        /// <summary>
        /// Writes the schema as an .xls file. SaveToXLSFile also receives the base Files folder
        /// along with the target path.
        /// </summary>
        public static void ExportXLSAsciiSchema(UIRootAsciiSchema asciiSchema)
        {
            FileDlgProperties fdp = new FileDlgProperties()
            {
                CheckFileExists = false
            };
            string initialDir = Util.GetBaseUserFolder() + "Files\\";
            fdp.InitialDirectory = initialDir;
            Directory.CreateDirectory(fdp.InitialDirectory);
            fdp.Filter = "Ascii Schema Export Files(*.xls)|*.xls";
            fdp.DefaultExt = "*.xls";
            fdp.Title = "Save exported schema";
            fdp.FileName = asciiSchema.Name + ".xls";

            string filename = SELLELIN.valreNo.InterfaceControls.Util.ShowSaveFileDialog(fdp);
            if (filename != null)
            {
                asciiSchema.SaveToXLSFile(filename, initialDir);
            }
        }

        /// <summary>
        /// A null schema means a new binary schema is created.
        /// </summary>
        public static void ImportBinarySchema()
        {
            CreateBinarySchema(null);
        }

        /// <summary>
        /// A non-null schema is updated from the chosen workbook.
        /// </summary>
        public static void UpdateBinarySchema(UIRootBinarySchema schema)
        {
            CreateBinarySchema(schema);
        }

        /// <summary>
        /// Same flow as the other schema types. The filter offers .xls and .xlsx workbooks,
        /// defaulting to .xls.
        /// </summary>
        static void CreateBinarySchema(UIRootBinarySchema schema)
        {
            string fileName = SELLELIN.valreNo.InterfaceControls.Util.ShowOpenFileDialog(new FileDlgProperties()
            {
                Title = "Import Binary Schema",
                CheckFileExists = false,
                InitialDirectory = Util.GetBaseUserFolder() + "Files\\",
                Filter = "Binary Schema Definition Files(*.xls, *.xlsx)|*.XLS;*.XLSX|All files (*.*)|*.*",
                DefaultExt = "*.xls"
            });

            if (!string.IsNullOrEmpty(fileName))
            {
                if (schema != null)
                {
                    EditBinarySchema(fileName, schema);
                    return;
                }

                string binarySchemaName;
                int index;
                index = fileName.LastIndexOf('.');
                int index2 = fileName.LastIndexOf('\\');
                if (index != -1 && index2 != -1 && index > index2)
                    binarySchemaName = fileName.Substring(index2 + 1, index - index2 - 1);
                else
                    binarySchemaName = fileName;

                NameDialog nameDialog =
                    new NameDialog(StringUtility.GetUniqueName(binarySchemaName, AppContainer.Project.CheckForUISchemaNameUsed), BinarySchemaNameComplete,
                        AppContainer.Project.ValidateSchemaName, null, fileName);

                ViewPane viewPane = new ViewPane();
                viewPane.Title = "New Binary Schema";
                viewPane.HorizontalAlignment = HorizontalAlignment.Center;
                viewPane.VerticalAlignment = VerticalAlignment.Center;
                viewPane.Content = nameDialog;
                nameDialog.Host = viewPane;

                AppContainer.layout.AddPaneWithoutPositioning(viewPane);
            }
            else // CANCEL case
            {
                AppContainer.configWindow.StopBlocking();
            }
        }

        /// <summary>
        /// Blocks the UI, loads the workbook into a new UIRootBinarySchema and sends a create
        /// command. OleDbException is caught before the general Exception, as C# requires for a
        /// more specific type, so workbook access errors get their own message. Both handlers
        /// unblock the UI.
        /// </summary>
        static void BinarySchemaNameComplete(bool OK, string strBinarySchemaName, object contextObj)
        {
            if (!OK)
                return;

            if (!AppContainer.CurAppliance.IsActive)
                return;

            string fileName = contextObj as string;

            try
            {
                AppContainer.configWindow.StartBlocking("Importing Binary Schema...");

                UIRootBinarySchema binarySchema = new UIRootBinarySchema(AppContainer.Project, strBinarySchemaName);
                binarySchema.LoadFromXLS(strBinarySchemaName, fileName);

                CreateUISchemaCommand cmd = new CreateUISchemaCommand(AppContainer.Config,
                    AppContainer.Project.Name, SchemaGroup.Schema, binarySchema);
                AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd,
                    NewBinarySchemaResult, Dispatcher.CurrentDispatcher, cmd);
            }
            catch (OleDbException oleEx)
            {
                AppContainer.configWindow.StopBlocking();
                AppContainer.ShowMessageBox("OleDbException occurred - " + oleEx.Message +
                                            "\nEither your file is not in the correct format or\nyou may need to install or repair Microsoft Office 2007",
                    "OleDbException", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception ex)
            {
                AppContainer.configWindow.StopBlocking();
                AppContainer.ShowMessageBox("Exception occurred - " + ex.Message +
                                            "\nEither your file is not in the correct format or\n you may need to repair Microsoft .NET Framework",
                    "Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Unblocks and reports success or failure with the schema name from the create command.
        /// </summary>
        static void NewBinarySchemaResult(CommandResponse response, Command cmd, object contextObj)
        {
            AppContainer.configWindow.StopBlocking();

            if (response.Status == CommandResponse.CommandStatus.Success)
            {
                CreateUISchemaCommand createCmd = contextObj as CreateUISchemaCommand;
                AppContainer.ShowMessageBox(
                    string.Format("Binary schema imported as '{0}'.", createCmd.Schema.Name),
                    "Import Schema Succeeded", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
            else
            {
                CreateUISchemaCommand createCmd = contextObj as CreateUISchemaCommand;
                AppContainer.ShowMessageBox(
                    string.Format("Failed to create Binary schema '{0}'.",
                        createCmd.Schema.Name),
                    "Failed to Create Schema", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                    MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Loads the workbook into a new binary schema with the existing name and sends it through
        /// the private UpdateSchema. Read errors unblock the UI and are reported through the two
        /// handlers described for BinarySchemaNameComplete.
        /// </summary>
        static void EditBinarySchema(string fileName, UIRootBinarySchema schema)
        {
            try
            {
                UIRootBinarySchema binarySchema = new UIRootBinarySchema(AppContainer.Project, schema.Name);
                binarySchema.LoadFromXLS(schema.Name, fileName);

                UpdateSchema(schema, binarySchema, "Begin update of Binary schema: " + schema.Path);
            }
            catch (OleDbException oleEx)
            {
                AppContainer.configWindow.StopBlocking();
                AppContainer.ShowMessageBox("OleDbException occurred - " + oleEx.Message +
                                            "\nEither your file is not in the correct format or\nyou may need to install or repair Microsoft Office 2007",
                    "OleDbException", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception ex)
            {
                AppContainer.configWindow.StopBlocking();
                AppContainer.ShowMessageBox("Exception occurred - " + ex.Message +
                                            "\nEither your file is not in the correct format or\n you may need to repair Microsoft .NET Framework",
                    "Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Saves the schema as an .xls file the user picks, passing the base Files folder as well.
        /// A cancelled dialog writes nothing.
        /// </summary>
        public static void ExportBinarySchema(UIRootBinarySchema binarySchema)
        {
            FileDlgProperties fdp = new FileDlgProperties()
            {
                CheckFileExists = false
            };
            string initialDir = Util.GetBaseUserFolder() + "Files\\";
            fdp.InitialDirectory = initialDir;
            Directory.CreateDirectory(fdp.InitialDirectory);
            fdp.Filter = "Binary Schema Export Files(*.xls)|*.xls";
            fdp.DefaultExt = "*.xls";
            fdp.Title = "Save exported schema";
            fdp.FileName = binarySchema.Name + ".xls";

            string filename = SELLELIN.valreNo.InterfaceControls.Util.ShowSaveFileDialog(fdp);
            if (filename != null)
            {
                binarySchema.SaveToXLSFile(filename, initialDir);
            }
        }

        /// <summary>
        /// Shared update path for every file-based schema edit. It builds an EditUISchemaCommand
        /// from the old and new schema, then clones the live configuration through XML export,
        /// reusing the same AutomationSchema and TagLists references. It trial-runs the cleaned,
        /// wrapped command on the clone, steps the clone's version back by one, and hands the
        /// result to EditSchemaResult on the same thread.
        /// </summary>
        static void UpdateSchema(UISchema originalSchema, UISchema newSchema, string logMsg)
        {
            EditUISchemaCommand cmd = new EditUISchemaCommand(AppContainer.Config,
                AppContainer.Project.Name, SchemaGroup.Schema, originalSchema, newSchema);

            XmlDocument doc = new XmlDocument();
            AppContainer.Config.Export(doc);
            UIConfigObjectFactory factory = new UIConfigObjectFactory();
            UICommandFactory commandFactory = new UICommandFactory(factory);
            UIConfig clonedConfig = new UIConfig(doc.DocumentElement, factory);
            clonedConfig.AutomationSchema = AppContainer.Config.AutomationSchema;
            clonedConfig.TagLists = AppContainer.Config.TagLists;

            // Clean and wrap just as in the tag list trial, so the clone executes the same form of
            // command that ExecuteCommandWithResolveReferences uses.
            CompositeEditCommand wrapperCommand = EditCommandHandler.CreateResolveReferencesWrapperCommand(
                (EditCommand) ((Command) cmd).CleanCommand(commandFactory));
            CommandResponse response = clonedConfig.ExecuteCommand("user",
                wrapperCommand);

            // The clone's ConfigVersion is used below to stamp the final command sent to the live
            // configuration, so the trial run's step is taken back.
            clonedConfig.ConfigVersion--;

            EditSchemaResult(response, clonedConfig, cmd, logMsg);
        }

        /// <summary>
        /// Turns a successful trial run into the real update. Open schema panes for the old schema
        /// are cleared first. The command sent is a TX_TRIGGER log entry, the edit itself, and any
        /// dependent edits the new schema produces against the clone, plus an audit log entry. If
        /// running objects would be stopped, the user must confirm. A failed trial unblocks and
        /// reports the failure without sending anything.
        /// </summary>
        static void EditSchemaResult(CommandResponse response, UIConfig clonedConfig, EditUISchemaCommand editCmd,
            string logMsg)
        {
            if (response == null || response.Status != CommandResponse.CommandStatus.Success)
            {
                AppContainer.configWindow.StopBlocking();
                AppContainer.ShowMessageBox("Failed to update schema.", "Error", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation, MessageBoxResult.OK);
                return;
            }

            UISchema oldSchema = editCmd.OldSettings;

            // Pane context paths include the project name. If the schema path does not contain it
            // anywhere as a substring, it is prefixed. With project "Plant" and path "\Orders",
            // the lookup uses "\Plant\Orders".
            string path = oldSchema.Path;
            if (!path.Contains(AppContainer.Project.Name))
                path = "\\" + AppContainer.Project.Name + oldSchema.Path;
            string[] contextValue = {path};
            IList<ViewPane> viewList = AppContainer.layout.FindPanes(typeof(StandardSchemaContent), contextValue);
            if (viewList != null && viewList.Count > 0)
            {
                foreach (ViewPane pane in viewList)
                {
                    StandardSchemaContent content = pane.Content as StandardSchemaContent;
                    // The open views are cleared before the edit runs, and SchemaUpdateFinished
                    // fills them again from the same path after a success.
                    content.ClearSchema();
                }
            }

            CompositeEditCommand finalCmd = new CompositeEditCommand(clonedConfig.ConfigVersion);
            finalCmd.AddCommand(new LogMessageEditCommand(AppContainer.Config.ConfigVersion,
                LogType.TX_TRIGGER, logMsg));
            finalCmd.AddCommand(editCmd);

            // Dependent edits are computed against the clone, which already holds the new schema
            // from the trial run. They are added only when non-empty.
            CompositeEditCommand clonedConfigChanges = editCmd.NewSettings.GetSchemaUpdateEdits(clonedConfig);

            if (clonedConfigChanges.Count > 0)
                finalCmd.AddCommand(clonedConfigChanges);

            bool DoSchemaUpdate = true;

            // The prompt defaults to No. Declining only unblocks, since nothing has been sent yet.
            if (finalCmd.AnyRunningStopEntries(AppContainer.Config))
            {
                if (AppContainer.ShowMessageBox(
                        "Schema has dependent objects.\nDo you wish to stop the following objects and update the schema?\n" +
                        finalCmd.GetStopTriggersWarningList(AppContainer.Config), "Warning", MessageBoxButton.YesNo,
                        MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                    DoSchemaUpdate = false;
            }

            if (DoSchemaUpdate)
            {
                LogMessageEditCommand msgCmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion,
                    LogType.AUDIT, "schema '" + oldSchema.Path + "' updated");
                finalCmd.AddCommand(msgCmd);

                // The old schema is passed as context, so the callback can find and reload the
                // panes that show it.
                AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(finalCmd,
                    SchemaUpdateFinished, Dispatcher.CurrentDispatcher, oldSchema);
            }
            else
            {
                AppContainer.configWindow.StopBlocking();
            }
        }

        /// <summary>
        /// Last step of a schema update. It always unblocks first. A null or failed response shows
        /// an error, with lock-specific wording for LockFailed. SFQNotEmpty also opens a pane
        /// listing the affected endpoint paths. On success every open schema pane matching the old
        /// schema's path is initialized again, and the user is told the update succeeded.
        /// </summary>
        static void SchemaUpdateFinished(CommandResponse response, Command cmd, object contextObj)
        {
            AppContainer.configWindow.StopBlocking();

            if (response == null)
            {
                AppContainer.ShowMessageBox("Schema update failed.", "Error", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
            else if (response.Status != CommandResponse.CommandStatus.Success)
            {
                if (response.Status == CommandResponse.CommandStatus.LockFailed)
                {
                    AppContainer.ShowMessageBox(
                        "Schema update failed because of locked objects.\nTry the schema update again after users have completed their edits.",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }
                else if (response.Status == CommandResponse.CommandStatus.LockFailed)
                {
                    AppContainer.ShowMessageBox(
                        "Schema update failed because of edits in progress.\nTry the schema update again after users have completed their edits.",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }
                else if (response.Status == CommandResponse.CommandStatus.SFQNotEmpty)
                {
                    // Only an SFQNotEmptyResponse carries endpoint paths. For any other response
                    // with this status, no message or pane is shown.
                    SFQNotEmptyResponse resp = response as SFQNotEmptyResponse;
                    if (resp != null)
                    {
                        AppContainer.ShowMessageBox(
                            "The schema update failed because messages are in process for one or more " +
                            "dependent endpoints.", "Warning");

                        double heightGiven = 0.0;
                        double widthGiven = 0.0;

                        //open status pane to display properties for this object
                        ViewPane pane = AppContainer.layout.OpenSFQDependenciesPane(widthGiven, heightGiven,
                            System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Top);

                        SFQDependencyContent content = pane.Content as SFQDependencyContent;
                        if (content != null)
                        {
                            content.FillSFQDependencyList(resp.EndpointPaths);
                        }
                    }
                }
                else
                {
                    AppContainer.ShowMessageBox("Schema update failed.", "Error", MessageBoxButton.OK,
                        MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }
            }
            else
            {
                UISchema oldSchema = contextObj as UISchema;
                if (oldSchema != null)
                {
                    string path = oldSchema.Path;
                    // Applies the same project-name prefix rule as EditSchemaResult, so the same
                    // panes are found again.
                    if (!path.Contains(AppContainer.Project.Name))
                        path = "\\" + AppContainer.Project.Name + oldSchema.Path;
                    string[] contextValue = {path};

                    IList<ViewPane> viewList =
                        AppContainer.layout.FindPanes(typeof(StandardSchemaContent), contextValue);
                    if (viewList != null && viewList.Count > 0)
                    {
                        foreach (ViewPane pane in viewList)
                        {
                            StandardSchemaContent content = pane.Content as StandardSchemaContent;
                            // Reloads each open view from the updated configuration using the full
                            // path. These views were cleared in EditSchemaResult.
                            content.InitializeContent(path);
                        }
                    }
                }

                AppContainer.ShowMessageBox("The schema was successfully updated.", "Notify");
            }
        }
    }
}

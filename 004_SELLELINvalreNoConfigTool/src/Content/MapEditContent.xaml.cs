using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.ComponentModel;

using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for MapEditContent.xaml
    /// </summary>
    public partial class MapEditContent : ConfigToolContent, IEditableContent, IConfigToolCommand, IKeyContent, SELLELIN.Tools.IXMLConvertable
    {
        public string MapPath
        {
            get { return this.m_mapPath; }
        }

        public string MapName
        {
            get
            {
                if (this.m_map == null)
                    return null;
                return this.m_map.Name;
            }
        }

        private string m_mapPath;
        private Map m_map;
        private MapViewModel m_editMap;
        private List<Lock> m_locks;
        private bool m_readonly = true;
        private ViewPane m_host;

        public MapEditContent()
        {
            // Map editing is offered in both offline and online projects.
            this.DisplayScope = Layout.ProjectType.BF_OFFLINE | Layout.ProjectType.BF_ONLINE;
            this.InitializeComponent();
        }

        /// <summary>
        /// Starts an unsaved map with no path; m_mapPath stays null, so ApplyChanges produces a
        /// create command rather than an edit.
        /// </summary>
        public void InitializeNewContent(MapType type)
        {
            // Create new map & edit map and initialize
            if (type == MapType.FUNCTION_MAP)
            {
                CompoundMap newFunctionMap = new CompoundMap(AppContainer.Project);

                newFunctionMap.OutgoingMap = new Map(AppContainer.Project, "OutgoingMap");
                newFunctionMap.ReturnMap = new Map(AppContainer.Project, "ReturnMap");
                this.m_map = newFunctionMap;
                
                m_editMap = new FunctionMapVM(AppContainer.Config);
            }
            else
            {
                this.m_map = new Map(AppContainer.Project);
                this.m_editMap = new UniDirMapVM(AppContainer.Config);
            }
            // Picks a name like "Map" that the project does not already use.
            this.m_map.Name = StringUtility.GetUniqueName("Map", AppContainer.Project.CheckForMapNameUsed);
            this.m_editMap.Dispatcher = this.Dispatcher;
            this.m_editMap.Appliance = AppContainer.CurAppliance;
            this.m_editMap.NotifyBehavior.Notify += new EventHandler<NotifyEventArgs>(MessageBoxQueryService.NotifyService);
            this.m_editMap.QueryBehavior.QueryService = MessageBoxQueryService.GetService();
            this.m_editMap.Load(this.m_map);
            this.mapArea.Content = this.m_editMap;
        }

        /// <summary>
        /// Opens an existing map by path; throws ArgumentException if the path does not resolve.
        /// </summary>
        public void InitializeContent(string path)
        {
            this.m_mapPath = path;
            this.m_map = AppContainer.Config.ResolveMap(path);
            // Create edit map accordingly
            if (this.m_map == null)
                throw new ArgumentException("No map exists with specified path.");
            else if (this.m_map is CompoundMap)
                this.m_editMap = new FunctionMapVM(AppContainer.Config);
            else
                this.m_editMap = new UniDirMapVM(AppContainer.Config);

            this.m_editMap.Dispatcher = this.Dispatcher;
            this.m_editMap.Appliance = AppContainer.CurAppliance;
            // Scope is set only for existing maps; new maps get it in ApplyChangesComplete once
            // they have a path.
            this.m_editMap.Scope = path;
            this.m_editMap.NotifyBehavior.Notify += new EventHandler<NotifyEventArgs>(MessageBoxQueryService.NotifyService);
            this.m_editMap.QueryBehavior.QueryService = MessageBoxQueryService.GetService();
            this.m_editMap.Load(this.m_map);
            this.mapArea.Content = this.m_editMap;
        }

        public void BringItemIntoView(string path)
        {
            MapItemViewModel itemViewModel = null;

            foreach(MapItemViewModel item in this.m_editMap.Children)
            {
                MapElementViewModel mapElemVM = item as MapElementViewModel;
                if (mapElemVM != null && mapElemVM.Name == path)
                    itemViewModel = item;
            }
            if (itemViewModel != null)
                this.m_editMap.OnRequestBringIntoView(itemViewModel);
        }

        #region IYCEditInterface Members

        /// <summary>
        /// Unsubscribes from the old host before subscribing to the new one, so OnHostClosed is not
        /// attached twice.
        /// </summary>
        public ViewPane Host
        {
            get { return this.m_host; }
            set 
            {
                if (this.m_host != value)
                {
                    if (this.m_host != null)
                        this.m_host.Closed -= new RoutedEventHandler(this.OnHostClosed);
                    this.m_host = value;
                    if (this.m_host != null)
                        this.m_host.Closed += new RoutedEventHandler(this.OnHostClosed);
                }
            }
        }

        private void OnHostClosed(object sender, RoutedEventArgs e)
        {
            // Release any event handlers added where this class is the listener
            this.m_editMap.Dispose();
        }

        public bool ReadOnly
        {
            get { return this.m_readonly; }
            // Only the switch to editable starts an edit; going back to read-only does not end or
            // cancel it.
            set 
            {
                if (this.m_readonly != value)
                {
                    this.m_readonly = value;
                    if (!this.m_readonly)
                    {
                        this.m_editMap.EditBehavior.BeginEdit();
                    }
                }
            }
        }

        /// <summary>
        /// Locks only the map path; for a new map the path is null. ApplyChanges passes m_locks[0]
        /// on to the edit command.
        /// </summary>
        public List<Lock> AcquireLocks()
        {
            this.m_locks = new List<Lock>();
            this.m_locks.Add(new Lock(LockType.Map, this.m_mapPath));
            return this.m_locks;
        }

        /// <summary>
        /// Warnings the user rejects and validation errors both throw before any command is built,
        /// and nothing is created or changed.
        /// </summary>
        public EditCommand ApplyChanges()
        {
            if (!this.m_editMap.ValidationBehavior.DisplayWarnings())
            {
                throw new ValidationException("Validation warnings failed") { WarningFailed = true };
            }

            // Validate
            string validationError = this.m_editMap.ValidationBehavior.Error;
            if (validationError != null)
            {
                throw new ValidationException(validationError);
            }
            // Marked valid only after both checks pass.
            m_editMap.IsValid = true;

            // Extract map
            Map newMap = this.m_editMap.CreateEditedMap();

            // Package as edit command (create or edit)
            EditCommand cmd;
            // A null or empty path means the map was never saved, so this is a create.
            if (string.IsNullOrEmpty(this.m_mapPath))
                cmd = new CreateMapCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, newMap);
            else
            {
                cmd = new EditMapCommand(AppContainer.Config.ConfigVersion, this.m_map.Project.Name, m_map, newMap);
                if (this.m_locks != null)
                    cmd.MoveLockToUIManagedLocks(m_locks[0]);
            }

            return CreateEditCommand(cmd, newMap);
        }


        /// <summary>
        /// Wraps the map command in one composite so the map and the trigger, message path and
        /// TagInst changes it needs are applied together. Dependent commands are added first and
        /// the map command last.
        /// </summary>
        private EditCommand CreateEditCommand(EditCommand cmd, Map newMap)
        {
            CompositeEditCommand singleCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);

            if (string.IsNullOrEmpty(this.m_mapPath))
            {
                // TagInstSchemaProviderData is produced, if TagInst is defined.
                // The commands required to create these schemas will be created
                // and added to the command.
                Dictionary<string, TagInst> tagInsts = new Dictionary<string, TagInst>();
                Dictionary<string, StructDef> structDefs = new Dictionary<string, StructDef>();
                newMap.GetTagInstCommands(singleCmd, AppContainer.Config, tagInsts, structDefs);
            }
            else
            {
                // Notify any object that uses path
                // We need to work on a copy of each message path we edit.  The message path can either
                // be edited from this context or from the Config context.  If the config context adds
                // an edit command and the edit struct goes away, any changes made here will be lost.
                // It is critical that the only reference to the messagepath as it exists still come from
                // the original message path, or all that is gained is collisions.
                Dictionary<string, MessagePath> messagePaths = new Dictionary<string, MessagePath>();
                // Fills messagePaths with edited copies of the message paths that use this map,
                // keyed by path, rebuilt against newMap.
                AppContainer.Config.GenerateDependentMessagePathSchemas(this.m_editMap.Project.Name, this.m_mapPath, newMap, messagePaths, true);

                // Validate any MessagePaths 
                foreach (KeyValuePair<string, MessagePath> messagePath in messagePaths)
                {
                    messagePath.Value.ValidateDbRequiredColumns(AppContainer.Config, AppContainer.Project.Name);    
                }

                // For all the messagePaths that are being changed, create changed copies of the triggers that use them, WITH schemas
                // Store these changed copies TEMPORARILY in triggers
                Dictionary<string, Trigger> triggers = new Dictionary<string, Trigger>();
                foreach (KeyValuePair<string, MessagePath> messagePath in messagePaths)
                {
                    // if this messagepath is used by a trigger, edit the trigger
                    foreach (KeyValuePair<string, Trigger> trigger in AppContainer.Config.GetMessagePathTriggers(new UIConfigObjectFactory(), this.m_editMap.Project.Name, messagePath.Value.Path, messagePath.Value))
                    {
                        // Skip any triggers that have already been changed
                        if (triggers.ContainsKey(trigger.Key))
                        {
                            // Trigger already in list, but still need to remove old messagepath       
                            // and replace it with the new one.
                            triggers[trigger.Key].ReplaceMessagePathReference(messagePath.Value.Path, messagePath.Value);
                            
                            continue;
                        }
                        // Create a copy of the selected trigger and replace the selected message path
                        // with the edited message path (that includes the schema copy)
                        Trigger editedTrigger = AppContainer.Config.UIObjectFactory.CreateTrigger(trigger.Value.Adapter, trigger.Value.GetTriggerType());
                        editedTrigger.CopySettings(trigger.Value);
                        editedTrigger.ReplaceMessagePathReference(messagePath.Value.Path, messagePath.Value);
                        triggers.Add(editedTrigger.Path, editedTrigger);
                    }
                }

                // Create the the new schemas for the edited triggers
                foreach (KeyValuePair<string, Trigger> trigger in triggers)
                {
                    // Create the schema, too.
                    try
                    {
                        // A schema failure is only reported; the trigger is still included in the
                        // edit commands below.
                        trigger.Value.CreateSchema(AppContainer.Config);
                    }
                    catch (ValidationException exception)
                    {
                        AppContainer.ShowMessageBox("Error while validating creation of trigger schema:\n" + exception.Message, "Validation Error");
                    }
                }

                // Include TagInst commands for any TagInsts that were changed while editing the MessagePaths
                // TagInstSchemaProviderData is produced, if TagInst is defined.
                // The commands required to create these schemas will be created
                // and added to the command.
                Dictionary<string, TagInst> tagInsts = new Dictionary<string, TagInst>();
                Dictionary<string, StructDef> structDefs = new Dictionary<string, StructDef>();
                newMap.GetTagInstCommands(singleCmd, AppContainer.Config, tagInsts, structDefs);

                // Now create the EditTrigger commands for each of the triggers that were changed
                foreach (KeyValuePair<string, Trigger> trigger in triggers)
                {
                    // The old trigger is looked up by name on its adapter to serve as the before
                    // state of the edit.
                    Trigger oldTrigger = trigger.Value.Adapter.Triggers[trigger.Value.Name];
                    EditTriggerCommand triggerCmd = new EditTriggerCommand(AppContainer.Config.ConfigVersion, trigger.Value.Adapter.Path, oldTrigger, trigger.Value);
                    singleCmd.AddCommand(triggerCmd);
                }

                // Create EditMessagePath commands for each of the messagepaths changed.
                foreach (KeyValuePair<string, MessagePath> messagePath in messagePaths)
                {
                    // The old message path is looked up by name in the current project, though the
                    // copy came from the edit map's project.
                    MessagePath oldMessagePath = AppContainer.Project.MessagePaths[messagePath.Value.Name];
                    EditMessagePathCommand messagePathCmd = new EditMessagePathCommand(AppContainer.Config, oldMessagePath.Project.Name, oldMessagePath, messagePath.Value);
                    singleCmd.AddCommand(messagePathCmd);
                }
            }

            // Add the new command to the single command
            singleCmd.AddCommand(cmd);

            // Return the single command
            return singleCmd;
        }

        /// <summary>
        /// After a successful apply the new map has a path, so the title, scope and key now follow
        /// it; the locks are returned for release.
        /// </summary>
        public List<Lock> ApplyChangesComplete()
        {
            this.m_editMap.EditBehavior.EndEdit();
            this.m_mapPath = this.m_editMap.Path;
            this.m_editMap.Scope = this.m_mapPath;
            if (this.Host != null)
                this.Host.Title = "Map: " + this.m_mapPath;

            return this.m_locks;
        }

        /// <summary>
        /// Cancelling throws away the edits and redraws the view model; the locks are returned for
        /// release.
        /// </summary>
        public List<Lock> CancelChanges()
        {
            this.m_editMap.EditBehavior.CancelEdit();
            this.m_editMap.OnRequestUpdate();
            return this.m_locks;
        }

        #endregion

        #region ConfigToolContent methods

        public override void RefreshContents()
        {
            // Refreshed only while read-only, so outside changes do not overwrite an edit in
            // progress.
            if (this.m_readonly)
            {
                this.m_map = AppContainer.Config.ResolveMap(this.m_mapPath);
                this.m_editMap.Load(this.m_map);
                this.m_editMap.OnRequestUpdate();
            }
        }

        #endregion

        #region IConfigToolCommand Members

        public void GetObjectFocus()
        {
            this.mapArea.Focus();
        }

        public int GetContextHelpID()
        {
            // Function maps and plain maps open different help pages.
            if (m_map is CompoundMap)
            {
                return SELLELIN.HelpInterface.ContextIDs.Function_Map;
            }
            else 
            {
                return SELLELIN.HelpInterface.ContextIDs.Unidirectional_Map;
            }
        }

        #endregion

        #region IXMLExportable Members

        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            // Exports the map as currently edited, including changes not yet applied.
            return this.m_editMap.CreateEditedMap().Export(xmlDoc);
        }
 
        #endregion

        #region IKeyContent Members

        public string[] GetKeyContent()
        {
            return new string[] { this.m_mapPath };
        }

        public static string[] CreateKeyContent(string map)
        {
            return new string[] { map };
        }


        #endregion

        #region IXMLConvertable Members

        /// <summary>
        /// Only the map path is saved; Import reopens the map from it, so an unsaved new map cannot
        /// be restored.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement mec = doc.CreateElement("MapEditContent");
            XmlAttribute name = doc.CreateAttribute("Map");
            name.Value = this.m_mapPath;
            mec.Attributes.Append(name);
            return mec;
        }

        public void Import(XmlElement elem)
        {
            // Any failure, whether a missing attribute or an unresolved path, comes back as an
            // XmlException with the cause kept as the inner exception.
            try
            {
                this.InitializeContent(elem.Attributes.GetNamedItem("Map").Value);
            }
            catch (Exception e)
            {
                throw new XmlException("Unexpected XML format at MapEditContent.Import(XmlElement)", e);
            }
        }
        #endregion
    }
}

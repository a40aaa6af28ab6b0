/*
 * Edits an outbound, one-directional message path: a map whose input side is the automation schema
 * for new content, a chosen destination schema, a destination endpoint and the linked triggers.
 * InitializeContent, InitializeNewContent or Import loads the content read-only and builds the map
 * view and view model in CommonInit. Clearing ReadOnly clones or creates the MessagePath and
 * begins map editing. Picker windows call back into SetTrigger, SetEndpoint and SetSchema, which
 * update the path or map and the Selected* properties behind the red/green indicators.
 * ApplyChanges validates and bundles map edits, trigger edits and an edit-or-create command into
 * one composite command, and ApplyChangesComplete or CancelChanges then rereads the path from
 * config.
 */
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.ComponentModel;
using System.Xml;
using System.Windows.Input;
using SELLELIN.valreNo.ConfigTool.ViewModels;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using SELLELIN.Controls;
using SELLELIN.valreNo.ConfigTool.Mapper.MapActions;
#nullable enable
namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for AppOutboundTransactionContent.xaml
    /// </summary>
    public partial class AppOutboundTransactionContent : ConfigToolContent, IEditableContent, ITransaction, INotifyPropertyChanged
    {
        /// <summary>
        /// Sentinel for "nothing chosen". The selection setters and UserControl_Loaded paint an
        /// indicator red when its value is null, empty or equal to this text, and green otherwise.
        /// </summary>
        public const string Unselected = "Unselected";
        /// <summary>
        /// SetTrigger shows this when more than one trigger is linked. It differs from Unselected,
        /// so the trigger indicator turns green.
        /// </summary>
        public const string Multiple = "Multiple";

        /// <summary>
        /// A non-empty value means the path already exists in config. ApplyChanges then issues an
        /// edit command instead of a create command, and ValidateEntries lets an unchanged name
        /// pass its duplicate check.
        /// </summary>
        private string? m_pathName; //path name (last tag)
        /// <summary>
        /// Used as the lock key, the map view model scope, the key content and the exported
        /// Transaction attribute. CancelChanges and ApplyChangesComplete reread the path from
        /// config by this value.
        /// </summary>
        private string? m_pathPath; //path name with path information
        /// <summary>
        /// In edit mode this holds the result of Clone() or a new MessagePath. ApplyChangesComplete
        /// and CancelChanges replace it with whatever config resolves for m_pathPath.
        /// </summary>
        private MessagePath? m_editPath; //message path being edited

        private Map? m_map; //the map being edited
        private UniDirMapVM? m_mapVM; //the map view model
        private MapView? m_mapView; //the map view

        /// <summary>
        /// AcquireLocks fills this with a single message-path lock. ApplyChanges hands entry 0 to
        /// the edit command.
        /// </summary>
        private List<Lock>? m_locks;
        /// <summary>
        /// Recreated whenever the edited path object changes: in InitializeContent, on entering
        /// edit mode and in CancelChanges. Its CurrentTriggerDict feeds SetTrigger, and its edits
        /// go into the composite command.
        /// </summary>
        private TriggerEditHelper m_triggerEditHelper;

        public event PropertyChangedEventHandler? PropertyChanged;

        // schema profile
        private MessagePathType m_mpType = MessagePathType.UniDirectional;
        /// <summary>
        /// An empty string means no destination schema is chosen, which makes IsSchemaSelected
        /// false.
        /// </summary>
        private string selectedSchemaPath = "";

        public MessagePath? Path
        {
            get { return m_editPath; }
        }

        public UniDirMapVM? MapViewModel
        {
            get { return m_mapVM; }
        }

        public MapView? MapView
        {
            get { return m_mapView; }
        }
        private string selectedTrigger;
        /// <summary>
        /// Holds a trigger key, Unselected or Multiple. The setter recolors the trigger indicator
        /// only once the XAML element exists.
        /// </summary>
        public string SelectedTrigger
        {
            get
            {
                return this.selectedTrigger;
            }
            set
            {
                this.selectedTrigger = value;
                if (this.triggerSelectState != null)
                {
                    this.triggerSelectState.Foreground = string.IsNullOrEmpty(this.selectedTrigger) || this.selectedTrigger.Equals(Unselected) 
                        ? Brushes.Red
                        : Brushes.Green;
                }
                this.OnPropertyChanged(nameof(SelectedTrigger));
            }
        }
        private string selectedEndpoint;

        /// <summary>
        /// Holds the short endpoint text picked in the selector, not the absolute path stored on
        /// the MessagePath.
        /// </summary>
        public string SelectedEndpoint
        {
            get
            {
                return this.selectedEndpoint;
            }
            set
            {
                this.selectedEndpoint = value;
                if (this.endpointSelectState != null)
                {
                    this.endpointSelectState.Foreground = string.IsNullOrEmpty(this.selectedEndpoint) || this.selectedEndpoint.Equals(Unselected) 
                        ? Brushes.Red
                        : Brushes.Green;
                }
                this.OnPropertyChanged(nameof(SelectedEndpoint));
                // The "IsEndpointSelected" binding depends on both SelectedEndpoint and SelectedEndpoint.Split()
                this.OnPropertyChanged(nameof(IsEndpointSelected));
            }
        }
        /// <summary>
        /// Starts true, so a freshly loaded content shows disabled buttons until the ReadOnly
        /// setter is called with false.
        /// </summary>
        private bool m_readonly = true; //is this content readonly

        /// <summary>
        /// Always false while read-only. Otherwise it requires at least one backslash: "A\E" splits
        /// into 2 parts and gives true, while "Unselected" splits into 1 part and gives false.
        /// </summary>
        public bool IsEndpointSelected
        {
            get
            {
                if (this.m_readonly)
                    return false;
                return this.selectedEndpoint.Split('\\').Length > 1;
            }
        }

        /// <summary>
        /// The setter raises only IsSchemaSelected, so bindings on SelectedSchemaPath itself are
        /// not refreshed.
        /// </summary>
        public string SelectedSchemaPath
        {
            get
            {
                return this.selectedSchemaPath;
            }
            set
            {
                this.selectedSchemaPath = value;
                this.OnPropertyChanged(nameof(IsSchemaSelected));
            }
        }

        public bool IsSchemaSelected
        {
            get
            {
                return !string.IsNullOrEmpty(this.selectedSchemaPath);
            }
        }

        /// <summary>
        /// The pane hosting this content; its title is updated after a successful apply.
        /// </summary>
        private ViewPane? m_host;
        /// <summary>
        /// Each manager field is non-null only while its picker window is open. Clicks then refocus
        /// the existing window, and the Notify*Closed callbacks or pane_Closed reset the field.
        /// </summary>
        private DBAppSelectManager? m_dbAppSelectManager;
        private TriggerManager? m_triggerManager;
        private SchemaManager? m_schemaManager;
        private ViewPane? m_schemaPane;

        /// <summary>
        /// The selections are set before InitializeComponent, so the indicator elements are still
        /// null and are skipped. UserControl_Loaded colors them later.
        /// </summary>
        public AppOutboundTransactionContent() : base()
        {
            SelectedEndpoint = Unselected;
            SelectedTrigger = Unselected;
            InitializeComponent();
        }

        /// <summary>
        /// Prepares a map for a path that does not exist yet. The MessagePath itself is only
        /// created when ReadOnly is cleared.
        /// </summary>
        public void InitializeNewContent() //new map
        {
            m_pathName = null;
            m_pathPath = null;
            m_editPath = null;

            m_map = new Map(AppContainer.Project);

            CommonInit();
            // This must follow CommonInit because m_mapVM is created there. The input schema's
            // path and type are copied back onto the map so that ValidateSchemas can resolve the
            // source schema later.
            SetSchemaAction sa = new SetSchemaAction(m_mapVM, AppContainer.Config.AutomationSchema, m_mapVM.InputItemsCol);
            sa.Do();
            m_map.SrcSchemaPath = m_mapVM.InputSchema.Path;
            m_map.SrcSchemaType = m_mapVM.InputSchema.SchemaType;
        }

        /// <summary>
        /// If the path does not resolve, the content falls back to an empty map with no name,
        /// endpoint or schema selection.
        /// </summary>
        public void InitializeContent(string? path) //edit a message path
        {
            m_pathPath = path;
            m_editPath = AppContainer.Config.ResolveMessagePath(path);
            if (m_editPath != null)
            {
                m_pathName = m_editPath.Name;
                m_map = AppContainer.Config.ResolveMap(m_editPath.MapPath);
                SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
                SelectedSchemaPath = m_editPath.Map.DestSchemaPath;
            }
            else
            {
                m_pathName = null;
                m_map = new Map(AppContainer.Project);
            }
            // The helper is built with isNew false, even when m_editPath is null. SetTrigger then
            // shows Unselected, the single key or Multiple.
            m_triggerEditHelper = new TriggerEditHelper(this.m_editPath, false);
            // Link trigger to transaction
            SetTrigger(m_triggerEditHelper.CurrentTriggerDict);

            // Runs last so that the view model loads the map resolved above.
            CommonInit();
        }

        //some reusable initialization code
        private void CommonInit()
        {
            //create map view and view model
            m_mapView = new MapView();
            // CommonInit creates a fresh view and view model on every call and wires the
            // dispatcher, appliance, scope and notify/query services before Load. For new content
            // the Scope is null because m_pathPath is null.
            m_mapVM = new UniDirMapVM(AppContainer.Config);
            m_mapVM.SchemaUndefinedDrop = false;
            m_mapView.SetDataContext(m_mapVM);
            m_mapVM.Dispatcher = this.Dispatcher;
            m_mapVM.Appliance = AppContainer.CurAppliance;
            m_mapVM.Scope = m_pathPath;

            m_mapVM.NotifyBehavior.Notify += new EventHandler<NotifyEventArgs>(MessageBoxQueryService.NotifyService);
            m_mapVM.QueryBehavior.QueryService = MessageBoxQueryService.GetService();
            // Load happens after all the wiring above, so the view model has its services when it
            // processes the map.
            m_mapVM.Load(m_map);
            map.Content = m_mapView;
            // Binds the XAML to this object's Selected* and Is* properties.
            this.DataContext = this;
        }

        /// <summary>
        /// Repeats the setters' coloring, because the constructor assigned the selections before
        /// these elements existed.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.triggerSelectState != null)
            {
                this.triggerSelectState.Foreground = string.IsNullOrEmpty(this.selectedTrigger) || this.selectedTrigger.Equals(Unselected) 
                    ? Brushes.Red
                    : Brushes.Green;
            }
            if (this.endpointSelectState != null)
            {
                this.endpointSelectState.Foreground = string.IsNullOrEmpty(this.selectedEndpoint) || this.selectedEndpoint.Equals(Unselected)
                    ? Brushes.Red
                    : Brushes.Green;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Called back by the app/endpoint picker. Unselected clears the destination. Otherwise an
        /// absolute path is built: project "P" with "A\E" gives "\P\A\E", which is then resolved to
        /// an endpoint object.
        /// </summary>
        public void SetEndpoint(string selectedEndpointOpts, TransactionManager.TFilter filterType)
        {
            if (selectedEndpointOpts.Equals(AppOutboundTransactionContent.Unselected))
            {
                this.m_editPath.DestEndpointPath = "";
                this.m_editPath.DestEndpoint = null;
            }
            else
            {
                this.m_editPath.DestEndpointPath = "\\" + AppContainer.Project.Name + "\\" + selectedEndpointOpts;
                this.m_editPath.DestEndpoint = AppContainer.Config.ResolveEndpoint(this.m_editPath.DestEndpointPath);
            }

            // Stores the short form as picked, which also refreshes IsEndpointSelected and the
            // indicator.
            this.SelectedEndpoint = selectedEndpointOpts;
        }

        /// <summary>
        /// Maps the linked-trigger dictionary to display text: 0 entries give Unselected, 1 entry
        /// gives its key, and more give Multiple.
        /// </summary>
        public void SetTrigger(Dictionary<string, string> triggerDict)
        {
            if (triggerDict.Count == 0)
            {
                this.SelectedTrigger = AppOutboundTransactionContent.Unselected;
            }
            else if (triggerDict.Count == 1)
            {
                // With exactly one entry, the first MoveNext yields it.
                using var e = triggerDict.GetEnumerator();
                e.MoveNext();
                var current = e.Current;
                this.SelectedTrigger = current.Key;
            }
            else
            {
                this.SelectedTrigger = AppOutboundTransactionContent.Multiple;
            }
        }

        /// <summary>
        /// Called back by the schema picker. A path that does not resolve is silently ignored,
        /// leaving the previous selection in place.
        /// </summary>
        public void SetSchema(string schemaPath, TransactionManager.SType type)
        {
            var schema = AppContainer.Config.ResolveUISchema(schemaPath);
            if(schema != null)
            {
                var sa = new SetSchemaAction(this.m_mapVM, schema, this.m_mapVM.OutputItemsCol);
                sa.Do();
                this.SelectedSchemaPath = schemaPath;
                // Copies the output schema onto the map so that LogicBtn_Click's output macros and
                // ValidateSchemas see the new destination.
                this.m_map.DestSchemaPath = this.m_mapVM.OutputSchema.Path;
                this.m_map.DestSchemaType = this.m_mapVM.OutputSchema.SchemaType;
            }
        }

        public ViewPane? Host
        { 
            get
            {
                return this.m_host;
            }
            set
            {
                this.m_host = value;
                // Every assignment adds a subscription; pane_Closed removes one when the pane
                // closes.
                this.m_host.Closed += new RoutedEventHandler(pane_Closed);
            }
        }
        /// <summary>
        /// Unsubscribes, closes the trigger link editor, closes every open picker window, then
        /// closes the shared functoid, tag-list and schema panes.
        /// </summary>
        private void pane_Closed(object sender, RoutedEventArgs e)
        {  
            this.m_host.Closed -= new RoutedEventHandler(pane_Closed);
            this.m_triggerEditHelper.CloseTriggerLinkEdit();
            if (this.m_dbAppSelectManager != null)
            {
                this.m_dbAppSelectManager.Host.Close();
                this.m_dbAppSelectManager = null;
            }
            if (this.m_triggerManager != null)
            {
                this.m_triggerManager.Host.Close();
                this.m_triggerManager = null;
            }
            if (this.m_schemaManager != null)
            {
                this.m_schemaManager.Host.Close();
                this.m_schemaManager = null;
            }
            AppContainer.layout.CloseFunctoidToolbox();
            AppContainer.layout.CloseTagLists();
            AppContainer.layout.CloseSchemaPanes();
        }

        /// <summary>
        /// Setting false enables the inputs and switches into edit mode. Setting true only disables
        /// the inputs and does not end the map edit.
        /// </summary>
        public bool ReadOnly
        {
            get { return m_readonly; }

            //set content to editable
            set
            {
                m_readonly = value;
                PathName.IsEnabled = !m_readonly;
                appButton.IsEnabled = !m_readonly;
                tagsButton.IsEnabled = !m_readonly;
                triggerButton.IsEnabled = !m_readonly;
                showSchemaButton.IsEnabled = !m_readonly;
                removeSchemaButton.IsEnabled = !m_readonly;

                if (!m_readonly)
                {
                    //create a new path if we are not editing an existing path
                    bool isNew;
                    if (m_editPath != null)
                    {
                        // An existing path is edited through its Clone() result; the endpoint text
                        // is refreshed from it.
                        m_editPath = m_editPath.Clone() as MessagePath;
                        SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
                        isNew = false;
                    }
                    else
                    {
                        m_editPath = new MessagePath(AppContainer.Project);
                        m_editPath.Type = m_mpType;
                        // GetUniqueName derives a name from "AppOutbound", using the project's
                        // name-used check to avoid collisions.
                        m_editPath.Name = StringUtility.GetUniqueName("AppOutbound",
                            new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForMessagePathNameUsed));
                        // Gives the map the same name as the new path.
                        this.m_map!.Name = this.m_editPath.Name;
                        this.SelectedEndpoint = AppOutboundTransactionContent.Unselected;
                    isNew = true;
                    }
                    // Raised because m_editPath now refers to a different object.
                    this.OnPropertyChanged("Path");
                    // isNew tells the helper whether the path is new or an existing one.
                    this.m_triggerEditHelper = new TriggerEditHelper(this.m_editPath, isNew);                    
                    // Link trigger to transaction
                    SetTrigger(this.m_triggerEditHelper.CurrentTriggerDict);
                    // Pairs with EndEdit in ApplyChangesComplete or CancelEdit in CancelChanges.
                    this.m_mapVM.EditBehavior.BeginEdit();

                    this.DataContext = this; //notify bindings of changes
                }
            }
        }

        /// <summary>
        /// Replaces the lock list on each call. The lock key is m_pathPath, which is null for
        /// content that has never been saved.
        /// </summary>
        public List<Lock>? AcquireLocks()
        {
            m_locks = new List<Lock>();
            m_locks.Add(new Lock(LockType.MessagePath, m_pathPath));
            return m_locks;
        }

        //validate the path being edited
        private void ValidateSchemas()
        {
            // ValidateSchemas requires both the source and the destination schema to resolve with
            // their stored types, and throws on the first one that does not.
            if (AppContainer.Config.ResolveUISchema(m_editPath.Map.SrcSchemaPath, m_editPath.Map.SrcSchemaType) == null)
                throw new ValidationException("The source schema for the map does not exist.");
            if (AppContainer.Config.ResolveUISchema(m_editPath.Map.DestSchemaPath, m_editPath.Map.DestSchemaType) == null)
                throw new ValidationException("The destination schema for the map does not exist.");
        }
        /// <summary>
        /// Checks run in order and throw on the first failure. A name is rejected as a duplicate
        /// only if it changed and another path already resolves at the new Path. IsBidirectional is
        /// set only after every check passes.
        /// </summary>
        private void ValidateEntries()
        {
            if (String.IsNullOrEmpty(m_editPath.Name))
                throw new MissingNameException("No message path name specified.");
            if (m_editPath.Name != m_pathName && AppContainer.Config.ResolveMessagePath(m_editPath.Path) != null)
                throw new ItemExistsException("A message path with the specified name already exists.");
            if (String.IsNullOrEmpty(m_editPath.DestEndpointPath))
                throw new ItemExistsException("No endpoint has been specified for this message path.");
            if (AppContainer.Config.ResolveEndpoint(m_editPath.DestEndpointPath) == null)
                throw new ItemExistsException("The specified destination endpoint does not exist.");
            if (string.IsNullOrEmpty(m_editPath.MapPath))
                throw new ItemExistsException("No map has been specified for this message path.");
            m_editPath.IsBidirectional = false;
        }

        //get the UI Edit command associated with the changes made to this path
        public EditCommand ApplyChanges()
        {
            // Validation and data building below can throw before any command is built. In that
            // case nothing is returned and the map edit stays open.
            m_triggerEditHelper.TriggerLinksChanged = false;
            CreateEditPathData();

            // A known saved name means an edit command against the config's current copy, which
            // takes over the lock taken in AcquireLocks. Otherwise a create command is built.
            if (!String.IsNullOrEmpty(m_pathName))
            {
                MessagePath savePath = AppContainer.Config.ResolveMessagePath(m_pathPath);
                m_editPath.IsValid = true;
                EditMessagePathCommand editCommand = new EditMessagePathCommand(AppContainer.Config, savePath.Project.Name, savePath, m_editPath);
                if (m_locks != null)
                    editCommand.MoveLockToUIManagedLocks(m_locks[0]);
                return CreateEditCommand(editCommand, false);
            }
            else
            {
                CreateMessagePathCommand createCommand = new CreateMessagePathCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, m_editPath);
                return CreateEditCommand(createCommand, true);
            }
        }

        //create the edit path using all the pertinent data for the path
        private void CreateEditPathData()
        {
            // CreateEditPathData fails first on a binding error in the name box. It then pulls the
            // edited map, with the path's name pushed into the view model first, links the map and
            // endpoint, validates entries and schemas, and only then generates the output schema
            // and operation.
            string msg;
            if (IsInvalidFields(out msg))
                throw new ValidationException(msg);

            m_mapVM.Name = m_editPath.Name;
            m_map = m_mapVM.GetEditedMap();
            m_editPath.Map = m_map;

            // The map's path is taken from the path's own Path, so the two share one location.
            m_editPath.MapPath = m_editPath.Path;
            m_editPath.DestEndpoint = AppContainer.Config.ResolveEndpoint(m_editPath.DestEndpointPath);
            m_map.Name = m_editPath.Name;

            ValidateEntries();
            ValidateSchemas();
            m_editPath.ZipDocument = false;
            int tid = 0;
            m_editPath.CreateOutputSchema(tid, AppContainer.Config, true);
            m_editPath.CreateOperation();
        }

        //given the created edit path, create a bidirectional path replace command
        private EditCommand CreateEditCommand(EditCommand cmd, bool bNewPath)
        {
            // The composite runs map edits first, then trigger edits, then the path create/edit
            // command. bNewPath tells GetMapEdits whether the map is new.
            CompositeEditCommand ce = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
            ce.AddCommand(m_mapVM.GetMapEdits(m_map, bNewPath));
            ce.AddCommand(m_triggerEditHelper.AddTriggerEdits());
            ce.AddCommand(cmd);
            return ce;
        }

        /// <summary>
        /// Records the saved name and path so the next ApplyChanges issues an edit. It then rereads
        /// the path from config, ends the map edit and retitles the host as "Transaction: " plus
        /// the path.
        /// </summary>
        public List<Lock>? ApplyChangesComplete()
        {
            m_triggerEditHelper.TriggerLinksChanged = false;
            m_pathName = m_editPath.Name;
            m_pathPath = m_editPath.Path;
            m_mapVM.Scope = m_pathPath;

            m_editPath = AppContainer.Config.ResolveMessagePath(m_pathPath);
            this.DataContext = this;

            this.m_mapVM.EditBehavior.EndEdit();

            if (m_host != null)
                m_host.Title = "Transaction: " + m_pathPath;

            return m_locks;
        }

        //reset the control back to the path given in path
        public List<Lock>? CancelChanges()
        {
            // Discards map and trigger-link edits and rereads the path. If nothing resolves, for
            // example for never-saved content, all selections are reset.
            m_triggerEditHelper.TriggerLinksChanged = false;
            m_mapVM.EditBehavior.CancelEdit();
            m_mapVM.OnRequestUpdate();
            m_editPath = AppContainer.Config.ResolveMessagePath(m_pathPath);
            OnPropertyChanged("Path");
            if (m_editPath != null)
            {
                SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
                SelectedSchemaPath = m_editPath.Map.DestSchemaPath;
                m_triggerEditHelper = new TriggerEditHelper(m_editPath, false);
                SetTrigger(m_triggerEditHelper.CurrentTriggerDict);
            }
            else
            {
                SelectedEndpoint = Unselected;
                SelectedSchemaPath = "";
                SelectedTrigger = Unselected;
            }
            this.DataContext = this;
            return m_locks;
        }

        /// <summary>
        /// Only reloads while read-only and bound to a path, so an open edit is never overwritten.
        /// </summary>
        public override void RefreshContents()
        {
            // reread map from config because the config object may 
            // have been changed by a rename or endpoint change 
            if (m_readonly && m_editPath != null)
            {
                m_map = AppContainer.Config.ResolveMap(m_editPath.MapPath);
                m_mapVM.Load(m_map);
                m_mapVM.OnRequestUpdate();
            }
        }

        public void GetObjectFocus()
        {
            PathName.Focus();
            PathName.SelectAll();
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.Outbound_Transaction; // see help context ids.doc
        }

        //Export any transaction content to Xml for the clipboard
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            // If trigger links changed since the last apply or cancel, returns a bare "Changed"
            // element and clears the flag, so the next call exports fully. Otherwise it returns
            // the map export followed by the path export.
            if (m_triggerEditHelper.TriggerLinksChanged)
            {
                m_triggerEditHelper.TriggerLinksChanged = false;
                return xmlDoc.CreateElement("Changed");
            }
            XmlElement openElem = xmlDoc.CreateElement("AppOutboundTransaction");
            openElem.SetAttribute("Name", this.Name);
            openElem.AppendChild(this.m_editPath.Map.Export(xmlDoc));
            openElem.AppendChild(this.m_editPath.Export(xmlDoc));

            return openElem;
        }

        /// <summary>
        /// Only the PathName text binding is checked. On error the box is focused and the binding's
        /// error content becomes the message. The success message is not used by the caller.
        /// </summary>
        private bool IsInvalidFields(out string msg)
        {
            BindingExpression pathNameTextBinding;
            pathNameTextBinding = PathName.GetBindingExpression(TextBox.TextProperty);
            if (pathNameTextBinding.HasError)
            {
                PathName.Focus();
                msg = pathNameTextBinding.ValidationError.ErrorContent.ToString();
                return true;
            }
            msg = "Validation successful.";
            return false;
        }

        /// <summary>
        /// A one-element key holding the path; it is null for content that has never been saved.
        /// </summary>
        public string[] GetKeyContent()
        {
            return new string[] { this.m_pathPath };
        }

        /// <summary>
        /// Builds the same one-element shape as GetKeyContent from a given path.
        /// </summary>
        public static string[] CreateKeyContent(string path)
        {
            return new string[] { path };
        }

        //create an xml element representing this content
        public override XmlElement Export(XmlDocument doc)
        {
            // Only the path is recorded; Import passes it back to InitializeContent.
            XmlElement elem = doc.CreateElement("AppOutboundTransactionContent");
            elem.SetAttribute("Transaction", m_pathPath);
            return elem;
        }

        //set up this content based on xml data
        public void Import(XmlElement elem)
        {
            // Any failure, including a missing Transaction attribute, surfaces as an XmlException
            // wrapping the cause.
            try
            {
                this.InitializeContent(elem.Attributes.GetNamedItem("Transaction").Value);
            }
            catch (System.Exception ex)
            {
                throw new XmlException("An error occured while parsing an AppOutboundTransactionContent object.", ex);
            }
        }

        //display the list of tags that may be used when editing the path
        //also needed to allow tag drag
        private void Tags_Click(object? sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenPositionedTagList(tagsButton, this.Host);
        }

        //a child window has closed
        private void NotifyDBAppSelectManagerClosed()
        {
            // Registered with RegisterNotifyClosed so that the next button click opens a new
            // window instead of focusing a closed one.
            this.m_dbAppSelectManager = null;
        }
        //a child window has closed
        private void NotifyTriggerManagerClosed()
        {
            this.m_triggerManager = null;
        }

        //a child window has closed
        private void NotifySchemaManagerClosed()
        {
            this.m_schemaManager = null;
        }

        #region UI Actions

        //associate trigger with transaction
        private void Trigger_Click(object? sender, RoutedEventArgs e)
        {
            // An open trigger manager is refocused and given the current helper, since the helper
            // may have been recreated since the window opened.
            if (this.m_triggerManager != null)
            {
                this.m_triggerManager.Host.Focus();
                this.m_triggerManager.SetTriggerHelper(this.m_triggerEditHelper);
            }
            else
            {
                this.m_triggerManager = AppContainer.layout.OpenPositionedTriggerManager(triggerButton, 
                    this, TransactionManager.TFilter.Auto, this.m_triggerEditHelper);
                this.m_triggerManager.RegisterNotifyClosed(NotifyTriggerManagerClosed);
            }
        }

        //associate destination database/application with transaction
        private void App_Click(object? sender, RoutedEventArgs e)
        {
            // The picker opens with the IT filter and the current destination endpoint path.
            if (this.m_dbAppSelectManager != null)
            {
                this.m_dbAppSelectManager.Host.Focus();
            }
            else
            {
                this.m_dbAppSelectManager = AppContainer.layout.OpenPositionedDBAppSelectManager(appButton,
                    this, TransactionManager.TFilter.IT, m_editPath.DestEndpointPath, false);
                this.m_dbAppSelectManager.RegisterNotifyClosed(NotifyDBAppSelectManagerClosed);
            }
        }

        //associate a schema with the destination of the transaction
        private void Schema_Click(object? sender, RoutedEventArgs e)
        {
            // The picker opens for outgoing schemas with any filter; its choice comes back through
            // SetSchema.
            if (this.m_schemaManager != null)
            {
                this.m_schemaManager.Host.Focus();
            }
            else
            {
                this.m_schemaManager = AppContainer.layout.OpenPositionedSchemaManager(schemaButton,
                    this, TransactionManager.SFilter.ANY, TransactionManager.SType.OUTGOING);
                this.m_schemaManager.RegisterNotifyClosed(NotifySchemaManagerClosed);
            }
        }

        //show the associated schema
        private void ShowSchema_Click(object? sender, RoutedEventArgs e)
        {
            // Opens a read view of the selected destination schema; the pane reference is kept so
            // RemoveSchema_Click can close it.
            if (string.IsNullOrEmpty(this.SelectedSchemaPath))
            {
                AppContainer.ShowMessageBox("No schema selected.", "Information");
                return;
            }
            this.m_schemaPane = AppContainer.layout.OpenPositionedSchemaPane(this.SelectedSchemaPath, this.Host);
        }

        //remove the associated schema
        private void RemoveSchema_Click(object? sender, RoutedEventArgs e)
        {
            // On Yes, clears the output side through the view model, empties the selection, clears
            // the undo/redo history, and closes the schema picker and schema pane if they are
            // open.
            if (AppContainer.ShowMessageBox("Are you sure you want to remove the schema associated with this transaction? "
                + "All items in the transaction that are related to this schema will be removed and disconnected.",
                "Confirm Remove Schema", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {

                var sa = new ClearSchemaAction(this.m_mapVM, this.m_mapVM.OutputItemsCol);
                this.m_mapVM.Execute(sa);
                this.SelectedSchemaPath = "";
                this.m_mapVM.ClearUndoRedo();
                if (this.m_schemaManager != null)
                {
                    this.m_schemaManager.Host.Close();
                    this.m_schemaManager = null;
                }
                if (m_schemaPane != null)
                {
                    this.m_schemaPane.Close();
                    this.m_schemaPane = null;
                }
            }
        }

        //drop a macro or constant into the middle 
        private void LogicBtn_Click(object? sender, RoutedEventArgs e)
        {
            // The menu is rebuilt on each click: Constant, a separator, Functoid, then the
            // automation schema's input macros and the destination schema's output macros. Each
            // macro group gets a separator only when it is non-empty. Fixed items carry string
            // tags and macros carry their MacroEntry.
            ContextMenu cm = new ContextMenu();

            //constant menu item
            MenuItem mi = new MenuItem();
            mi.Header = "Constant";
            mi.Tag = "Constant";
            mi.Click += new RoutedEventHandler(LogicSelectComplete);
            cm.Items.Add(mi);

            //separator
            cm.Items.Add(new Separator());

            //functoid menu item
            mi = new MenuItem();
            mi.Header = "Functoid";
            mi.Tag = "Functoid";
            mi.Click += new RoutedEventHandler(LogicSelectComplete);
            cm.Items.Add(mi);

            UISchema? sch = AppContainer.Config.AutomationSchema;

            //input macro mi's
            if (sch != null) //input
            {
                System.Collections.ObjectModel.Collection<MacroEntry> coll = sch.GetInputMacros();
                if (coll.Count > 0)
                    cm.Items.Add(new Separator());
                foreach (MacroEntry me in coll)
                {
                    mi = new MenuItem();
                    mi.Header = me.Name;
                    mi.Tag = me;
                    mi.Click += new RoutedEventHandler(LogicSelectComplete);
                    cm.Items.Add(mi);
                }
            }


            UISchema? sch2 = AppContainer.Config.ResolveUISchema(m_map.DestSchemaPath, m_map.DestSchemaType);

            //output macro mi's
            if (sch2 != null) //output
            {
                System.Collections.ObjectModel.Collection<MacroEntry> coll = sch2.GetOutputMacros();
                if (coll.Count > 0)
                    cm.Items.Add(new Separator());
                foreach (MacroEntry me in coll)
                {
                    mi = new MenuItem();
                    mi.Header = me.Name;
                    mi.Tag = me;
                    mi.Click += new RoutedEventHandler(LogicSelectComplete);
                    cm.Items.Add(mi);
                }
            }
            cm.PlacementTarget = LogicBtn;
            cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            cm.IsOpen = true;
        }

        //logic button menu item selected
        private void LogicSelectComplete(object? sender, RoutedEventArgs e) //for logic button
        {
            // The handler unsubscribes from the clicked item. The string tags select the toolbox
            // or constant mode, and a MacroEntry tag arms the mapper with that macro's name. A
            // pending constant or macro can be cancelled with Escape in OnKeyDown.
            MenuItem mi = sender as MenuItem;
            mi.Click -= new RoutedEventHandler(LogicSelectComplete);
            string str = mi.Tag as string;
            if (str == "Functoid")
            {
                AppContainer.layout.OpenFunctoidToolbox();
            }
            else if (str == "Constant")
            {
                m_mapView.Mapper.AddMacro = "";
                m_mapView.Mapper.AddConstant = true;
            }
            else if (mi.Tag is MacroEntry me)
            {
                m_mapView.Mapper.AddMacro = me.Name;
                m_mapView.Mapper.AddConstant = false;
            }
        }

        //start the debugger
        private void Debug_Checked(object? sender, RoutedEventArgs e)
        {
            // Requests the debugger only if it is not already showing.
            var m = this.MapViewModel;
            if (!m.ShowingDebug)
                m.RequestDebug();
        }

        //shutdown the debugger
        private void Debug_Unchecked(object? sender, RoutedEventArgs e)
        {
            this.MapViewModel.ClearDebug();
        }

        #endregion

        #region Support Routines

        protected void OnPropertyChanged(string? propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #endregion

        #region Overridden Methods

        //override keydown to handle escape key
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape is first offered to the map view to cancel a pending constant or macro drop;
            // only when there is nothing to cancel does the base class handle it.
            if (e.Key == Key.Escape)
            {
                //cancel dragging a macro or constant
                if (m_mapView.CancelLogicClick())
                    e.Handled = true;
                else
                    base.OnKeyDown(e);
            }
            else
            {
                base.OnKeyDown(e);                
            }
        }
        #endregion

        #region Pop-up Panel Routines

        private void transactionManagementButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens both status panes and preselects this transaction's triggers and endpoint in
            // them.
            ViewPane triggerPane = AppContainer.layout.OpenTriggersStatusPane();
            ViewPane endpointPane = AppContainer.layout.OpenEndpointsStatusPane();

            this.SelectTriggers(triggerPane);
            this.SelectEndpoints(endpointPane);
        }

        private void SelectTriggers(ViewPane triggerPane)
        {
            // Walks every adapter's triggers and selects those whose ShortPath is a key in the
            // helper's current trigger dictionary.
            List<object> selectedTriggers = new List<object>();
            TriggersStatusContent triggersStatusContent = triggerPane.Content as TriggersStatusContent;
            //get current selected trigger paths
            foreach (var adapter in AppContainer.Project.Adapters)
            {
                foreach (var trigger in adapter.Triggers)
                {
                    if (m_triggerEditHelper.CurrentTriggerDict.ContainsKey(trigger.ShortPath))
                        selectedTriggers.Add(trigger);
                }
            }
            triggersStatusContent.SelectTriggers(selectedTriggers);
        }

        private void SelectEndpoints(ViewPane endpointPane)
        {
            List<object> selectedEndpoints = new List<object>();
            // Parses the indicator's displayed text with empty parts removed, so "A\E" gives
            // ["A","E"] and "Unselected" gives one part, which selects nothing. If the named
            // adapter has exactly one endpoint, that endpoint is selected without comparing names.
            // Otherwise the endpoint whose ShortPath equals the whole displayed text is selected.
            string displayEndpointName = this.endpointSelectState.Text;
            string [] parts = displayEndpointName.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 1) //format is adapter\endpoint
            {
                AppContainer.Project.Adapters.TryGetValue(parts[0], out Adapter adapter);
                if (adapter?.Endpoints.Count == 1)
                {
                    selectedEndpoints.Add(adapter.Endpoints[0]);
                }
                else if (adapter != null)
                {
                    foreach (Endpoint endpoint in adapter.Endpoints)
                    {
                        if (endpoint.ShortPath == displayEndpointName)
                        {
                            selectedEndpoints.Add(endpoint);
                            break;
                        }
                    }
                }//if
            }//if
            (endpointPane.Content as EndpointsStatusContent)?.SelectEndpoints(selectedEndpoints);
        }
        #endregion //Pop-up Panel Routines
    }
}

/*
 * Provides the WPF editor pane for one inbound message path and its unidirectional map, and turns
 * the user's edits into one undoable config command. InitializeContent or InitializeNewContent
 * must run first: each sets m_map and m_pathPath, and CommonInit then builds the UniDirMapVM and
 * MapView from them. Setting ReadOnly to false starts editing on a cloned or newly created
 * MessagePath and opens a map edit. Either ApplyChanges followed by ApplyChangesComplete, or
 * CancelChanges, ends the edit. Trigger, endpoint and schema choices come back from popup manager
 * panes through SetTrigger, SetEndpoint and SetSchema, and those popups are closed when the host
 * pane closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.UISchemas;

using SELLELIN.valreNo.ConfigTool.Mapper.MapActions;
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;

using SELLELIN.Controls.ViewPaneLibrary;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;
using MacroCol = SELLELIN.valreNo.EditModel.ObsConfigObjCollection<SELLELIN.valreNo.EditModel.Schemas.MacroEntry>;


namespace SELLELIN.valreNo.ConfigTool.Content
{
  /// <summary>
  /// Interaction logic for AppInboundTransactionContent.xaml
  /// </summary>
  public partial class AppInboundTransactionContent : ConfigToolContent, IEditableContent, ITransaction, INotifyPropertyChanged
  {
    /// <summary>
    /// Sentinel meaning "nothing chosen"; the SelectedTrigger and SelectedEndpoint setters treat
    /// it, like null or empty, as unset and colour the status text red.
    /// </summary>
    public const string Unselected = "Unselected";
    /// <summary>
    /// Display value set by SetTrigger when the trigger dictionary holds two or more entries.
    /// </summary>
    public const string Multiple = "Multiple";

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Name of the path as last loaded or saved, null for a path not yet saved; ApplyChanges uses
    /// it to choose between edit and create, and ValidateEntries uses it to allow an unchanged
    /// name.
    /// </summary>
    private string m_pathName;
    /// <summary>
    /// Config key of the path, used for the lock, key content, XML export and to resolve the path
    /// again after apply or cancel.
    /// </summary>
    private string m_pathPath;
    /// <summary>
    /// While read-only this holds the path resolved from config; switching to editable replaces it
    /// with the result of Clone() or with a new MessagePath, and ApplyChanges treats it as the
    /// edited version.
    /// </summary>
    private MessagePath m_editPath;
    private MessagePathType m_mpType = MessagePathType.UniDirectional;

    private Map m_map;
    private UniDirMapVM m_mapVM;
    private MapView m_mapView;
    /// <summary>
    /// Null until AcquireLocks runs; ApplyChangesComplete and CancelChanges hand the same list
    /// back.
    /// </summary>
    private List<Lock> m_locks;
    /// <summary>
    /// Rebuilt on every initialize, on the switch to editable and on cancel, so any open trigger
    /// manager must be given the current instance again.
    /// </summary>
    private ViewModels.TriggerEditHelper m_triggerEditHelper;
    private string selectedTrigger;
    private string selectedEndpoint;
    private string selectedSchemaPath = "";
    private ViewPane m_host;
    /// <summary>
    /// Starts true, so the pane opens read-only until the ReadOnly setter turns editing on.
    /// </summary>
    private bool m_readonly = true;

    /// <summary>
    /// Each manager field is non-null only while its popup is open; the matching Notify*Closed
    /// callback or pane_Closed sets it back to null.
    /// </summary>
    private DBAppSelectManager m_dbAppSelectManager;
    private TriggerManager m_triggerManager;
    private SchemaManager m_schemaManager;
    private EndpointOptsManager m_endpointManager;
    /// <summary>
    /// Set by ShowSchema_Click and closed and cleared by RemoveSchema_Click.
    /// </summary>
    private ViewPane m_schemaPane;

    public AppInboundTransactionContent()
    {
      // These run before InitializeComponent, so the named status elements are still null and the
      // setters skip colouring; UserControl_Loaded applies the colours later.
      SelectedTrigger = Unselected;
      SelectedEndpoint = Unselected;
      this.InitializeComponent();
    }

    //
    // Properties
    //
    public MessagePath Path
    {
      get { return m_editPath; }
    }

    public UniDirMapVM MapViewModel
    {
      get { return m_mapVM; }
    }

    public MapView MapView
    {
      get { return m_mapView; }
    }

    public string SelectedTrigger
    {
      get { return selectedTrigger; }

      set
      {
        selectedTrigger = value;

        // Guards against the setter running before the XAML elements exist.
        if (triggerSelectState != null)
        {
          triggerSelectState.Foreground = string.IsNullOrEmpty(selectedTrigger) || selectedTrigger.Equals(Unselected)
                                          ? Brushes.Red
                                          : Brushes.Green;
        }

        OnPropertyChanged("SelectedTrigger");
      }
    }

    public string SelectedEndpoint
    {
      get { return selectedEndpoint; }

      set
      {
        selectedEndpoint = value;

        if (endpointSelectState != null)
        {
          endpointSelectState.Foreground = string.IsNullOrEmpty(selectedEndpoint) || selectedEndpoint.Equals(Unselected)
                                           ? Brushes.Red
                                           : Brushes.Green;
        }

        OnPropertyChanged("SelectedEndpoint");
      }
    }

    /// <summary>
    /// True only in edit mode when the endpoint display path has more than one backslash-separated
    /// part, e.g. "A\\B" splits into 2 parts and gives true, while "Unselected" gives 1 part and
    /// false.
    /// </summary>
    public bool IsReturnEndpointSelected
    {
      get
      {
        if (m_readonly)
        {
          return false;
        }
        return selectedEndpoint.Split('\\').Length > 1;
      }
    }

    public string SelectedSchemaPath
    {
      get { return selectedSchemaPath; }

      set
      {
        selectedSchemaPath = value;
        // Only IsSchemaSelected is notified here, because that flag is derived from this value.
        this.OnPropertyChanged("IsSchemaSelected");
      }
    }

    public bool IsSchemaSelected
    {
      get { return (!String.IsNullOrEmpty(selectedSchemaPath)); }
    }

    /// <summary>
    /// Fresh content has no name or key, gets a new Map in the current project, and has the
    /// automation schema applied before any user choice.
    /// </summary>
    public void InitializeNewContent()
    {
      this.m_pathName = null;
      this.m_pathPath = null;

      this.m_editPath = null;
      this.m_map = new Map(AppContainer.Project);

      this.CommonInit();

      // Set the schema to the default and treat it as if it were selected
      new SetSchemaAction(this.m_mapVM, AppContainer.Config.AutomationSchema, this.m_mapVM.OutputItemsCol).Do();
      // The output side's schema path and type are copied into the map's source schema fields.
      this.m_map.SrcSchemaPath = this.m_mapVM.OutputSchema.Path;
      this.m_map.SrcSchemaType = this.m_mapVM.OutputSchema.SchemaType;
    }

    /// <summary>
    /// If the path does not resolve, the pane falls back to the same blank state as new content;
    /// the trigger helper is still built, with a possibly null path.
    /// </summary>
    public void InitializeContent(string path)
    {
      m_pathPath = path;
      m_editPath = AppContainer.Config.ResolveMessagePath(path);

      if (m_editPath != null)
      {
        this.m_pathName = m_editPath.Name;
        this.m_map = AppContainer.Config.ResolveMap(m_editPath.MapPath);

        this.SelectedSchemaPath = this.m_editPath.Map.SrcSchemaPath;
        this.SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
      }
      else
      {
        this.m_pathName = null;
        this.m_map = new Map(AppContainer.Project);
      }

      this.m_triggerEditHelper = new ViewModels.TriggerEditHelper(m_editPath, false);
      // SetTrigger turns the helper's current trigger dictionary into the display value.
      this.SetTrigger(this.m_triggerEditHelper.CurrentTriggerDict);

      // CommonInit comes last because it reads m_map and m_pathPath, which are both set above.
      this.CommonInit();

    }

    /// <summary>
    /// Each call creates a new view and view model, wires the dispatcher, appliance, scope and
    /// message services, and only then loads m_map so the loaded map sees the finished setup.
    /// </summary>
    private void CommonInit()
    {
      this.m_mapView = new MapView();

      m_mapVM = new UniDirMapVM(AppContainer.Config, true, false) { SchemaUndefinedDrop = false };
      this.m_mapView.SetDataContext(m_mapVM);
      m_mapVM.Dispatcher = this.Dispatcher;
      m_mapVM.Appliance = AppContainer.CurAppliance;

      m_mapVM.Scope = m_pathPath;
      m_mapVM.NotifyBehavior.Notify += Tools.Services.MessageBoxQueryService.NotifyService;
      m_mapVM.QueryBehavior.QueryService = Tools.Services.MessageBoxQueryService.GetService();

      this.m_mapVM.Load(this.m_map);

      this.map.Content = this.m_mapView;
      // Bindings in the XAML resolve against this control's own properties.
      this.DataContext = this;
    }

    //
    // Event Handlers
    //
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Repeats the setters' colouring now that the status elements exist.
      if (triggerSelectState != null)
      {
        triggerSelectState.Foreground = string.IsNullOrEmpty(selectedTrigger) || selectedTrigger.Equals(Unselected)
                                          ? Brushes.Red
                                          : Brushes.Green;
      }

      if (endpointSelectState != null)
      {
        endpointSelectState.Foreground = string.IsNullOrEmpty(selectedEndpoint) || selectedEndpoint.Equals(Unselected)
                                         ? Brushes.Red
                                         : Brushes.Green;
      }
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
    }

    //
    // Event Methods
    //
    public void SetEndpoint(string selectedEndpointOpts, TransactionManager.TFilter filterType)
    {
      // Needs m_editPath to be non-null, so it is only valid in edit mode. Unselected clears both
      // the endpoint path and the object; otherwise the short path is expanded to a full path and
      // resolved, while SelectedEndpoint keeps the short form.
      if (selectedEndpointOpts.Equals(Unselected))
      {
        m_editPath.DestEndpointPath = "";
        m_editPath.DestEndpoint = null;
      }
      else
      {
        string fullEndpointPath = AppContainer.GetFullPath(selectedEndpointOpts);
        m_editPath.DestEndpointPath = fullEndpointPath;
        m_editPath.DestEndpoint = AppContainer.Config.ResolveEndpoint(fullEndpointPath);
      }

      SelectedEndpoint = selectedEndpointOpts;
    }

    public void SetTrigger(Dictionary<string, string> triggerDict)
    {
      // Only keys are used: 0 entries gives Unselected, 1 entry gives its key (e.g. {"A\\T1": ...}
      // gives "A\\T1"), and 2 or more give Multiple.
      if (triggerDict.Count == 0)
      {
        this.SelectedTrigger = ConfigTool.Content.AppInboundTransactionContent.Unselected;
        return;
      }
      if (triggerDict.Count == 1)
      {
        // The enumerator is the way the single entry is read here.
        Dictionary<string, string>.Enumerator e = triggerDict.GetEnumerator();
        e.MoveNext();
        KeyValuePair<string, string> kvp = e.Current;
        this.SelectedTrigger = kvp.Key;
        return;
      }

      this.SelectedTrigger = ConfigTool.Content.AppInboundTransactionContent.Multiple;
    }

    public void SetSchema(string schemaPath, TransactionManager.SType type)
    {
      // A path that does not resolve leaves the map and the selection unchanged.
      UISchema newSchema = AppContainer.Config.ResolveUISchema(schemaPath);

      if (newSchema != null)
      {
        new SetSchemaAction(this.m_mapVM, newSchema, this.m_mapVM.InputItemsCol).Do();
        this.SelectedSchemaPath = schemaPath;
        // After the action, the map's source schema fields are taken from the view model's input
        // schema rather than from schemaPath directly.
        this.m_map.SrcSchemaPath = this.m_mapVM.InputSchema.Path;
        this.m_map.SrcSchemaType = this.m_mapVM.InputSchema.SchemaType;
      }

    }

    public ViewPane Host
    {
      get { return m_host; }

      set
      {
        m_host = value;
        // The handler removes itself when the pane closes.
        m_host.Closed += pane_Closed;
      }
    }

    /// <summary>
    /// Closes, in order, the trigger link editor, each open manager popup, and the shared functoid
    /// toolbox, tag lists and schema panes opened from this pane.
    /// </summary>
    private void pane_Closed(object sender, RoutedEventArgs e)
    {
      m_host.Closed -= pane_Closed;

      m_triggerEditHelper.CloseTriggerLinkEdit();

      if (m_dbAppSelectManager != null)
      {
        m_dbAppSelectManager.Host.Close();
        m_dbAppSelectManager = null;
      }

      if (m_triggerManager != null)
      {
        m_triggerManager.Host.Close();
        m_triggerManager = null;
      }

      if (m_endpointManager != null)
      {
        m_endpointManager.Host.Close();
        m_endpointManager = null;
      }

      if (m_schemaManager != null)
      {
        m_schemaManager.Host.Close();
        m_schemaManager = null;
      }

      AppContainer.layout.CloseFunctoidToolbox();
      AppContainer.layout.CloseTagLists();
      AppContainer.layout.CloseSchemaPanes();
      
    }

    public bool ReadOnly
    {
      get { return m_readonly; }

      set
      {
        // Turning editing off only disables controls; the map edit is ended or cancelled by
        // ApplyChangesComplete or CancelChanges, not here.
        m_readonly = value;
        PathName.IsEnabled = !m_readonly;
        endpointButton.IsEnabled = !m_readonly;
        tagsButton.IsEnabled = !m_readonly;

        triggerButton.IsEnabled = !m_readonly;

        schemaButton.IsEnabled = !m_readonly;
        showSchemaButton.IsEnabled = !m_readonly;
        removeSchemaButton.IsEnabled = !m_readonly;

        if (!m_readonly) // We want to switch to read-write mode
        {
          bool bNew = false;

          if (m_editPath != null) // We are editing an existing entry
          {
            // From here edits go to the cloned object; ApplyChanges resolves the original again by
            // m_pathPath and passes both to EditMessagePathCommand.
            m_editPath = m_editPath.Clone() as MessagePath;

            SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
          }
          else // This is a new message path, so create the config object.
          {
            m_editPath = new MessagePath(AppContainer.Project);

            m_editPath.Type = m_mpType;
            // Base name "AppInbound" is made unique through the project's name-used check, and the
            // map takes the same name.
            m_editPath.Name = Tools.StringUtility.GetUniqueName("AppInbound",  new Tools.StringUtility.CheckForNameUsed( AppContainer.Project.CheckForMessagePathNameUsed) );
            this.m_map.Name = m_editPath.Name;


            // select a default endpoint
            Adapter adapter = AppContainer.Config.ResolveAdapter(AppContainer.GetFullPath("Automation"));

            // The default endpoint is the first endpoint of the adapter resolved from the full
            // path of "Automation"; with no such adapter or no endpoints the endpoint stays
            // Unselected.
            if(adapter != null && adapter?.Endpoints.Count>0)
            {
              SelectedEndpoint = adapter.Endpoints[0].ShortPath;

              string fullEndpointPath = AppContainer.GetFullPath(SelectedEndpoint);
              m_editPath.DestEndpointPath = fullEndpointPath;
              m_editPath.DestEndpoint = AppContainer.Config.ResolveEndpoint(fullEndpointPath);
            }
            else
            SelectedEndpoint = Unselected;

            // Tells the trigger helper that this path does not yet exist in config.
            bNew = true;
          }

          // Path now refers to a different object, so bindings are told to read it again.
          this.OnPropertyChanged("Path");

          m_triggerEditHelper = new ViewModels.TriggerEditHelper(m_editPath, bNew);
          this.SetTrigger(m_triggerEditHelper.CurrentTriggerDict);

          // The map edit starts only after the path, endpoint and triggers are set up.
          this.m_mapVM.EditBehavior.BeginEdit();
          this.DataContext = this;
        }
      }
    }

    /// <summary>
    /// A single lock is taken, on the message path keyed by m_pathPath; ApplyChanges moves element
    /// 0 into the edit command.
    /// </summary>
    public List<Lock> AcquireLocks()
    {
      m_locks = new List<Lock>();
      m_locks.Add(new Lock(LockType.MessagePath, m_pathPath));

      return m_locks;
    }

    /// <summary>
    /// The map's source and destination schemas must both resolve with their stored path and type,
    /// or the apply is aborted with ValidationException.
    /// </summary>
    private void ValidateSchemas()
    {
      if (AppContainer.Config.ResolveUISchema(m_editPath.Map.SrcSchemaPath, m_editPath.Map.SrcSchemaType) == null)
        throw new ValidationException("The source schema for the map does not exist.");

      if (AppContainer.Config.ResolveUISchema(m_editPath.Map.DestSchemaPath, m_editPath.Map.DestSchemaType) == null)
        throw new ValidationException("The destination schema for the map does not exist.");
    }

    /// <summary>
    /// Checks run in order and the first failure throws: name present, name free unless unchanged,
    /// endpoint path present and resolvable, map path present. Only when all pass is the path
    /// marked as not bidirectional.
    /// </summary>
    private void ValidateEntries()
    {
      if (String.IsNullOrEmpty(this.m_editPath.Name))
        throw new MissingNameException("No message path name specified.");

      // Example: a path loaded as "Orders" and renamed "Orders2" throws if "Orders2" already
      // resolves; for an unsaved path m_pathName is null, so any existing match throws.
      if (this.m_editPath.Name != this.m_pathName && AppContainer.Config.ResolveMessagePath(this.m_editPath.Path) != null)
        throw new ItemExistsException("A message path with the specified name already exists.");

      if (String.IsNullOrEmpty(m_editPath.DestEndpointPath))
        throw new ItemExistsException("No endpoint has been specified for this message path.");

      if (AppContainer.Config.ResolveEndpoint(m_editPath.DestEndpointPath) == null)
        throw new ItemExistsException("The specified destination endpoint does not exist.");

      if (String.IsNullOrEmpty(m_editPath.MapPath))
        throw new ItemExistsException("No map has been specified for this message path.");

      m_editPath.IsBidirectional = false;
    }

    public EditCommand ApplyChanges()
    {
      // Cleared first so a failed apply does not leave the trigger-changed flag set for
      // ExportEditableObject.
      m_triggerEditHelper.TriggerLinksChanged = false;
      // Throws on validation failure before any command is built, so nothing reaches the config.
      this.CreateEditPathData();

      if (!String.IsNullOrEmpty(m_pathName)) // Existing transaction
      {
        // The original is resolved fresh from config by the key the pane was opened with.
        MessagePath origPath = AppContainer.Config.ResolveMessagePath(m_pathPath);
        m_editPath.IsValid = true;

        EditMessagePathCommand cmd = new EditMessagePathCommand(AppContainer.Config, origPath.Project.Name, origPath, m_editPath);

        // When locks were acquired, the message path lock is handed to the command.
        if( this.m_locks != null)
          cmd.MoveLockToUIManagedLocks(this.m_locks[0]);

        return CreateEditCommand(cmd, false); // (Composite( AppPath, Map, Triggers) )
      }

      // brand new transaction
      CreateMessagePathCommand cmdCreate = new CreateMessagePathCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, m_editPath);
      return CreateEditCommand(cmdCreate, true);
    }

    /// <summary>
    /// Binding validation runs first, then the edited map is taken from the view model and
    /// attached, then entries and schemas are validated; the output schema and operation are built
    /// only after validation passes.
    /// </summary>
    private void CreateEditPathData()
    {
      string msg;
      if (this.IsInvalidFields(out msg))
        throw new ValidationException(msg);

      m_mapVM.Name = m_editPath.Name;
      m_map = m_mapVM.GetEditedMap();

      m_editPath.Map = m_map;
      // The map is stored under the path's own Path, so the map-path check in ValidateEntries
      // depends on that Path being non-empty.
      m_editPath.MapPath = m_editPath.Path;
      m_editPath.DestEndpoint = AppContainer.Config.ResolveEndpoint(m_editPath.DestEndpointPath);
      m_map.Name = m_editPath.Name;

      ValidateEntries();
      ValidateSchemas();

      int len = 0;
      m_editPath.CreateOutputSchema(len, AppContainer.Config, true);

      m_editPath.CreateOperation();
    }

    /// <summary>
    /// Composite order is map edits, then trigger edits, then the path command; bNewPath tells
    /// GetMapEdits whether the map is new.
    /// </summary>
    private EditCommand CreateEditCommand(EditCommand cmd, bool bNewPath)
    {
      CompositeEditCommand cmdGlobal = new CompositeEditCommand(AppContainer.Config.ConfigVersion);

      cmdGlobal.AddCommand(this.m_mapVM.GetMapEdits(this.m_map, bNewPath));
      cmdGlobal.AddCommand(this.m_triggerEditHelper.AddTriggerEdits());
      cmdGlobal.AddCommand(cmd);
      return cmdGlobal;
    }

    /// <summary>
    /// After a commit the saved name and path become the pane's identity, scope and title (e.g.
    /// "Transaction: " plus the path), and m_editPath is resolved again from config before the map
    /// edit ends.
    /// </summary>
    public List<Lock> ApplyChangesComplete()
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

      return this.m_locks;
        
    }

    /// <summary>
    /// Cancels the map edit, refreshes the view model and reloads the path from config. If the path
    /// exists its schema, endpoint and triggers are restored; if it was never saved, all selections
    /// are reset to empty or Unselected.
    /// </summary>
    public List<Lock> CancelChanges()
    {
      m_triggerEditHelper.TriggerLinksChanged = false;
      this.m_mapVM.EditBehavior.CancelEdit();
      this.m_mapVM.OnRequestUpdate();

      m_editPath = AppContainer.Config.ResolveMessagePath(m_pathPath);
      OnPropertyChanged("Path");
      if (m_editPath != null)
      {
        this.SelectedSchemaPath = this.m_editPath.Map.SrcSchemaPath;
        this.SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
        this.m_triggerEditHelper = new ViewModels.TriggerEditHelper(m_editPath, false);
        this.SetTrigger(this.m_triggerEditHelper.CurrentTriggerDict);
      }
      else
      {
        this.SelectedSchemaPath = "";
        this.SelectedEndpoint = Unselected;
        this.SelectedTrigger = Unselected;
      }

      this.DataContext = this;

      return this.m_locks;
    }

    public override void RefreshContents()
    {
      // Reloads only when read-only with an existing path, so an edit in progress is not
      // overwritten.
      if (this.m_readonly && this.m_editPath != null)
      {
        m_map = AppContainer.Config.ResolveMap(m_editPath.MapPath);
        m_mapVM.Load(this.m_map);
        m_mapVM.OnRequestUpdate();
      }
    }

    public void GetObjectFocus()
    {
      this.PathName.Focus();
      this.PathName.SelectAll();
    }

    public int GetContextHelpID()
    {
      return (SELLELIN.HelpInterface.ContextIDs.Inbound_Transaction);
    }

    /// <summary>
    /// If trigger links changed, a bare "Changed" element is returned and the flag is reset;
    /// otherwise the map and path are exported under one element, which needs m_editPath to be
    /// non-null.
    /// </summary>
    public XmlElement ExportEditableObject(XmlDocument xmlDoc)
    {
      if (m_triggerEditHelper.TriggerLinksChanged)
      {
        m_triggerEditHelper.TriggerLinksChanged = false;

        return xmlDoc.CreateElement("Changed");
      }

      XmlElement elem = xmlDoc.CreateElement("AppInboundTransaction");

      elem.SetAttribute("Name", Name);
      elem.AppendChild(m_editPath.Map.Export(xmlDoc));
      elem.AppendChild(m_editPath.Export(xmlDoc));

      return elem;
    }

    /// <summary>
    /// Reads the validation state of the PathName text binding; on error it focuses the box and
    /// returns the binding's error text as msg.
    /// </summary>
    private bool IsInvalidFields(out string msg)
    {
      BindingExpression be = this.PathName.GetBindingExpression(TextBox.TextProperty);
      if (be.HasError)
      {
        PathName.Focus();
        msg = be.ValidationError.ErrorContent.ToString();
        return true;
      }

      msg = "Validation successful.";
      return false;
    }

    public string[] GetKeyContent()
    {
      return new[] { m_pathPath };
    }

    /// <summary>
    /// Builds the same one-element shape as GetKeyContent for a given path.
    /// </summary>
    public static string[] CreateKeyContent(string path)
    {
      return new[] { path };
    }
 
    #region IXMLConvertable implementation

    /// <summary>
    /// Only the path key is written; Import rebuilds the whole pane from it.
    /// </summary>
    public override XmlElement Export(XmlDocument doc)
    {
      XmlElement element = doc.CreateElement("AppInboundTransactionContent");

      element.SetAttribute("Transaction", m_pathPath);

      return element;
    }

    /// <summary>
    /// Any failure, including a missing Transaction attribute where GetNamedItem returns null, is
    /// rethrown as XmlException with the original as inner exception.
    /// </summary>
    public void Import(XmlElement elem)
    {
      try
      {
        this.InitializeContent(elem.Attributes.GetNamedItem("Transaction").Value);
      }
      catch (Exception e)
      {
        throw new XmlException("An error occured while parsing an AppInboundTransactionContent object.", e);
      }
    }

    #endregion

    //
    // Event handlers
    //
    private void Tags_Click(object sender, RoutedEventArgs e)
    {
      AppContainer.layout.OpenPositionedTagList(this.tagsButton, this.Host);
    }

    //
    // Event Methods
    //
    private void NotifyDBAppSelectManagerClosed()
    {
      m_dbAppSelectManager = null;
    }

    private void NotifyTriggerManagerClosed()
    {
      m_triggerManager = null;
    }

    private void NotifySchemaManagerClosed()
    {
      m_schemaManager = null;
    }

    private void NotifyEndpointManagerClosed(string adapter)
    {
      m_endpointManager = null;
    }

    /// <summary>
    /// An already open trigger manager is focused and given the current helper, because
    /// m_triggerEditHelper may have been replaced since it opened. Otherwise a new one is opened at
    /// the button and registers a close callback that clears the field.
    /// </summary>
    private void Trigger_Click(object sender, RoutedEventArgs e)
    {
      if (m_triggerManager != null)
      {
        m_triggerManager.Host.Focus();
        m_triggerManager.SetTriggerHelper(m_triggerEditHelper);
        return;
      }

      m_triggerManager = AppContainer.layout.OpenPositionedTriggerManager(triggerButton, this, TransactionManager.TFilter.IT, m_triggerEditHelper) as TriggerManager;
      m_triggerManager.RegisterNotifyClosed(NotifyTriggerManagerClosed);
    }

    /// <summary>
    /// Reuses an open endpoint manager; otherwise opens one seeded with the current destination
    /// endpoint path, which needs m_editPath to be set.
    /// </summary>
    private void Endpoint_Click(object sender, RoutedEventArgs e)
    {
      if (m_endpointManager != null)
      {
        m_endpointManager.Host.Focus();
        return;
      }

      m_endpointManager = AppContainer.layout.OpenPositionedEndpointManager(endpointButton, this, TransactionManager.TFilter.Auto, m_editPath.DestEndpointPath, null) as EndpointOptsManager;
      m_endpointManager.RegisterNotifyClosed(NotifyEndpointManagerClosed);
    }


    /// <summary>
    /// Same reuse-or-open pattern as the other managers, for schema selection.
    /// </summary>
    private void Schema_Click(object sender, RoutedEventArgs e)
    {
      if (m_schemaManager != null)
      {
        m_schemaManager.Host.Focus();
        return;
      }

      m_schemaManager = AppContainer.layout.OpenPositionedSchemaManager(this.schemaButton, this, TransactionManager.SFilter.ANY, TransactionManager.SType.RETURN) as SchemaManager;
      m_schemaManager.RegisterNotifyClosed(NotifySchemaManagerClosed);
    }

    private void ShowSchema_Click(object sender, RoutedEventArgs e)
    {
      // Nothing is opened without a selected schema; the user gets an information message instead.
      if (String.IsNullOrEmpty(this.SelectedSchemaPath))
      {
        AppContainer.ShowMessageBox("No schema selected.", "Information");
        return;
      }
      m_schemaPane = AppContainer.layout.OpenPositionedSchemaPane(this.SelectedSchemaPath, this.Host);
    }

    private void RemoveSchema_Click(object sender, RoutedEventArgs e)
    {
      // Proceeds only on Yes; the default result is Yes.
      if (AppContainer.ShowMessageBox("Are you sure you want to remove the schema associated with this transaction? All items in the transaction that are related to this schema will be removed and disconnected.", "Confirm Remove Schema", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
      {
        ClearSchemaAction action = new ClearSchemaAction(this.m_mapVM, this.m_mapVM.InputItemsCol);
        this.m_mapVM.Execute(action);
        this.SelectedSchemaPath = "";
        // Runs after the clear, so the removal itself cannot be undone from the map's undo
        // history.
        this.m_mapVM.ClearUndoRedo();

        if (m_schemaManager != null)
        {
          m_schemaManager.Host.Close();
          m_schemaManager = null;
        }
        if(m_schemaPane != null)
        {
          m_schemaPane.Close();
          m_schemaPane = null;
        }
      }
    }


    /// <summary>
    /// Builds the menu as Constant, separator, Functoid, then input macros of the map's source
    /// schema and output macros of the automation schema. Each macro group gets a leading separator
    /// only when it is non-empty, and each item's Tag is either a string or a MacroEntry for
    /// LogicSelectComplete.
    /// </summary>
    private void LogicBtn_Click(object sender, RoutedEventArgs e)
    {
      ContextMenu cm = new ContextMenu();

      MenuItem mi = new MenuItem();
      mi.Header = "Constant";
      mi.Tag = "Constant";
      mi.Click += LogicSelectComplete;
      cm.Items.Add(mi as object);

      cm.Items.Add(new Separator() as object);

      mi = new MenuItem();
      mi.Header = "Functoid";
      mi.Tag = "Functoid";
      mi.Click += LogicSelectComplete;
      cm.Items.Add(mi as object);

      UISchema inputSchema = AppContainer.Config.ResolveUISchema(m_map.SrcSchemaPath, m_map.SrcSchemaType);
      if (inputSchema != null)
      {
        MacroCol inCol = inputSchema.GetInputMacros();
        if (inCol.Count > 0)
          cm.Items.Add(new Separator() as object);

        foreach (MacroEntry me in inCol)
        {
          mi = new MenuItem();
          mi.Header = me.Name;
          mi.Tag = me;
          mi.Click += LogicSelectComplete;
          cm.Items.Add(mi as object);
        }
      }

      UISchema outputSchema = AppContainer.Config.AutomationSchema;
      if(outputSchema != null)
      { 
      MacroCol outCol = outputSchema.GetOutputMacros();
      if (outCol.Count > 0)
        cm.Items.Add(new Separator() as object);

      foreach (MacroEntry me in outCol)
      {
        mi = new MenuItem();
        mi.Header = me.Name;
        mi.Tag = me;
        mi.Click += LogicSelectComplete;
        cm.Items.Add(mi as object);
      }
      }

      cm.PlacementTarget = this.LogicBtn;
      cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
      cm.IsOpen = true;
    }

    private void LogicSelectComplete(object sender, RoutedEventArgs e)
    {
      // Only the clicked item detaches its handler; the other items keep theirs.
      MenuItem mi = sender as MenuItem;
      mi.Click -= LogicSelectComplete;

      // For macro items the Tag is a MacroEntry, so tagStr is null and both string checks fall
      // through.
      string tagStr = mi.Tag as string;
      if(tagStr == "Functoid")
      {
        AppContainer.layout.OpenFunctoidToolbox();
        return;
      }

      if(tagStr == "Constant")
      {
        // Constant mode clears any pending macro name before turning on constant insertion.
        this.m_mapView.Mapper.AddMacro = "";
        this.m_mapView.Mapper.AddConstant = true;
        return;
      }

      MacroEntry macEntry = mi.Tag as MacroEntry;
      if (macEntry != null)
      {
        this.m_mapView.Mapper.AddMacro = macEntry.Name;
        this.m_mapView.Mapper.AddConstant = false;
        return;
      }
    }

    private void Debug_Checked(object sender, RoutedEventArgs e)
    {
      UniDirMapVM uniDir = this.MapViewModel;
      // Debug output is requested only when it is not already showing.
      if (uniDir.ShowingDebug == false)
        uniDir.RequestDebug();
    }

    private void Debug_Unchecked(object sender, RoutedEventArgs e)
    {
      this.MapViewModel.ClearDebug();
    }

    protected void OnPropertyChanged(string propName)
    {
      if (this.PropertyChanged != null)
        this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Escape first goes to the map view; if it cancels a pending logic click the key is
      // consumed, otherwise normal handling continues.
      if(e.Key == Key.Escape)
      {
          if(m_mapView.CancelLogicClick())
          {
          e.Handled = true;
          return;
          }

        base.OnKeyDown(e);
        return;
      }

      base.OnKeyDown(e);
    }

    /// <summary>
    /// Opens the trigger and endpoint status panes and preselects this transaction's triggers and
    /// endpoint in them.
    /// </summary>
    private void transactionManagementButton_Click(object sender, RoutedEventArgs e)
    {
      ViewPane triggerPane = AppContainer.layout.OpenTriggersStatusPane();
      ViewPane endpointPane = AppContainer.layout.OpenEndpointsStatusPane();

      SelectTriggers(triggerPane);
      SelectEndpoints(endpointPane);
    }

    private void SelectTriggers(ViewPane triggerPane)
    {
      List<object> triggersToSelect = new List<object>();
      TriggersStatusContent triggersStatus = triggerPane.Content as TriggersStatusContent;
      // Every trigger of every project adapter whose ShortPath is a key of the current trigger
      // dictionary is selected.
      foreach (Adapter adapter in AppContainer.Project.Adapters)
      {
        XmlDocument doc = new XmlDocument();
        adapter.Export(doc).GetAttribute("Type");
        foreach (Trigger trigger in adapter.Triggers)
        {
          if (m_triggerEditHelper.CurrentTriggerDict.ContainsKey(trigger.ShortPath))
            triggersToSelect.Add(trigger);
        }
      }
      triggersStatus.SelectTriggers(triggersToSelect);
    }

    private void SelectEndpoints(ViewPane endpointPane)
    {
      List<object> selectList = new List<object>();
      // Works from the displayed endpoint text; after splitting on backslashes with empty parts
      // removed, at least 2 parts are needed and the first names the adapter. "Unselected" gives 1
      // part, so an empty list is passed on.
      string path = endpointSelectState.Text;
      string[] segs = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

      if (segs.Length > 1)
      {
        // A missing adapter leaves the variable null, and nothing is selected.
        AppContainer.Project.Adapters.TryGetValue(segs[0], out Adapter adapter);

        // is it a return endpoint?
        if (adapter?.Endpoints.Count == 1)
        { 
          // return endpoint only
          selectList.Add(adapter.Endpoints[0]);
        }
        else if (adapter != null)
        {
          // inbound endpoint
          foreach (Endpoint endpoint in adapter.Endpoints)
          {
            // Among several endpoints, only one whose ShortPath equals the whole displayed text is
            // selected.
            if (endpoint.ShortPath == path)
            {
              selectList.Add(endpoint);
              break;
            }
          }
        }
      }
      (endpointPane.Content as EndpointsStatusContent)?.SelectEndpoints(selectList);
    }
  }

}

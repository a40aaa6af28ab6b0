/*
 * Lists the configuration objects that still need editing, one list entry per distinct object,
 * each showing a type icon and the object's path. Opening an entry, through the edit command or a
 * double-click, opens the matching edit pane and hooks that pane's dialog so that applying its
 * changes removes the matching entry. When the list becomes empty, the host pane is closed. Each
 * entry keeps its NeedsEditInfo in the item's Tag, and lookup, duplicate checks and removal all
 * read it from there. The list is filled at most once per instance, and closing the host pane
 * empties it.
 */
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using Adapters = SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Content listing the objects that need to be edited
    /// </summary>
    public partial class NeedsEditContent : ConfigToolContent, IPaneContent
    {
        #region Init

        /// <summary>
        /// DisplayScope is set before InitializeComponent, so it already holds BF_ONLINE while the
        /// XAML is being loaded.
        /// </summary>
        public NeedsEditContent()
        {
            DisplayScope = ProjectType.BF_ONLINE;
            InitializeComponent();
        }

        #endregion Init


        #region Members

        /// <summary>
        /// Set by the first fill that passes its guard; every later fill call is then ignored, even
        /// if it brings new entries.
        /// </summary>
        bool bInitialized = false;

        /// <summary>
        /// The pane hosting this content. Its Closing event clears the list, and it is the pane
        /// passed to PaneManager.ClosePane once the list runs empty.
        /// </summary>
        ViewPane m_host;

        #endregion Members

        #region Properties

        /// <summary>
        /// Gets and sets the View pane.
        /// </summary>
        public ViewPane Host
        {
            get { return m_host; }
            set
            {
                // Detaches from a previous, different host first, so closing the old pane no
                // longer clears this list.
                if (m_host != null && value != m_host)
                {
                    m_host.Closing -= Closing;
                }

                m_host = value;
                m_host.Closing += Closing;
            }
        }

        #endregion Properties

        #region Eventhandling

        /// <summary>
        /// Empties the list when the host pane closes by removing the first item until none are
        /// left.
        /// </summary>
        void Closing(object sender, ClosingEventArgs e)
        {
            while (NeedsEditList.Items.Count > 0)
            {
                NeedsEditList.Items.RemoveAt(0);
            }
        }
        /// <summary>
        /// Gives the list keyboard focus once the content is loaded.
        /// </summary>
        void NeedsEdit_Loaded(object sender, RoutedEventArgs e)
        {
            NeedsEditList.Focus();
        }

        #endregion Eventhandling

        #region Methods

        /// <summary>
        /// Fills the list without hooking any open dialog, so entries leave only through panes
        /// opened later from this list.
        /// </summary>
        public void FillNeedsEditList(IList<NeedsEditInfo> needsEditList)
        {
            FillNeedsEditListImpl(needsEditList);
        }

        /// <summary>
        /// Subscribes before filling, so the dialog hook is made even when the fill itself is
        /// skipped because the list was already filled.
        /// </summary>
        public void FillNeedsEditList(IList<NeedsEditInfo> needsEditList, EditDialog dlg, Lock activeLock)
        {
            SubscribeToApplyEventOfActiveDialog(needsEditList, dlg, activeLock);
            FillNeedsEditListImpl(needsEditList);
        }

        public void FillNeedsEditListImpl(IList<NeedsEditInfo> needsEditList)
        {
            // Nothing is shown while AppContainer.onlineCommandHandler is null, and in that case
            // bInitialized stays false, so a later call can still fill the list.
            if (bInitialized || AppContainer.onlineCommandHandler == null)
            {
                return; // the content must be filled only once
            }

            bInitialized = true;

            // Entries equal under isEqualTo are added only once; for example, an input with two
            // equal entries yields a single list item.
            foreach (NeedsEditInfo curObject in needsEditList)
            {
                if (!IsObjectInList(curObject))
                {
                    NeedsEditList.Items.Add(CreateListItem(curObject));
                }
            }

           // An empty result, including an empty input list, closes the host pane right away.
           if ( 0 == NeedsEditList.Items.Count){
                PaneManager.ClosePane(Host);
                
            }

        }

        /// <summary>
        /// For each entry whose object type matches the lock type and whose Path equals the lock's
        /// Name, RemoveObject is attached to dlg.ChangesApplied. Each matching entry adds its own
        /// subscription. Enumeration and UISchema locks attach nothing.
        /// </summary>
        public void SubscribeToApplyEventOfActiveDialog(IList<NeedsEditInfo> needsEditList, EditDialog dlg, Lock activeLock)
        {
            foreach (NeedsEditInfo curObject in needsEditList)
            {
                switch (activeLock.Type)
                {
                    case LockType.Endpoint:
                        if ((curObject.Object is Adapters.Endpoint) &&
                            (activeLock.Name == (curObject.Object as Adapters.Endpoint).Path))
                        {
                            dlg.ChangesApplied += RemoveObject;
                        }
                        break;
                    case LockType.Map:
                        if ((curObject.Object is Map) &&
                            (activeLock.Name == (curObject.Object as Map).Path))
                        {
                            dlg.ChangesApplied += RemoveObject;
                        }
                        break;
                    case LockType.MessagePath:
                        if ((curObject.Object is MessagePath) &&
                            (activeLock.Name == (curObject.Object as MessagePath).Path))
                        {
                            dlg.ChangesApplied += RemoveObject;
                        }
                        break;
                    case LockType.Trigger:
                        if ((curObject.Object is Trigger) &&
                            (activeLock.Name == (curObject.Object as Trigger).Path))
                        {
                            dlg.ChangesApplied += RemoveObject;
                        }
                        break;
                    case LockType.Enumeration:
                        break;
                    case LockType.UISchema:
                        break;
                }
            }   
        }

        /// <summary>
        /// Linear scan over the current items; items whose Tag holds no NeedsEditInfo are passed
        /// over.
        /// </summary>
        bool IsObjectInList(NeedsEditInfo needsEditObject)
        {
            for (int i = 0; i < NeedsEditList.Items.Count; i++)
            {
                NeedsEditInfo curObjectInList = GetObjectFromListItem(NeedsEditList.Items[i] as ListBoxItem);

                if (curObjectInList != null && curObjectInList.isEqualTo(needsEditObject))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs when an edit dialog applies its changes. It builds a fresh object of the type that
        /// the dialog's content edits, together with that content's path, and removes the list
        /// entries that isEqualTo reports as matching this pair. The pane is closed when no entries
        /// remain.
        /// </summary>
        void RemoveObject(object sender, EventArgs e)
        {
            ConfigObject configObject = null;
            string contentPath = null;
            EditDialog editDialog = sender as EditDialog;
            // The handler unhooks itself on its first call; opening the entry again through
            // OpenEditPane hooks it anew.
            editDialog.ChangesApplied -= RemoveObject;    

            if (editDialog != null)
            {
                if (editDialog.EditableContent is SupervisoryControllerEditContent)
                {
                    // The supervisory controller settings have no path, so they are matched by
                    // type with an empty path.
                    configObject = new ControlStatus();
                    contentPath = "";
                }
                else if (editDialog.EditableContent is MapEditContent)
                {
                    configObject = new Map(null);
                    contentPath = (editDialog.EditableContent as MapEditContent).MapPath;
                }
                else if (editDialog.EditableContent is MessagePathContent)
                {
                    configObject = new MessagePath(null);
                    // The path is rebuilt from the project name and the name field; for example,
                    // project "P" with name "M" gives "\P\M".
                    contentPath = "\\" + AppContainer.Project.Name + "\\" + (editDialog.EditableContent as MessagePathContent).PathName.Text;
                }
                else if (editDialog.EditableContent is SELLELIN.valreNo.ConfigTool.Content.AdapterControls.TriggerEditContent)
                {
                    configObject = new EditModel.Trigger(null);
                    contentPath = (editDialog.EditableContent as SELLELIN.valreNo.ConfigTool.Content.AdapterControls.TriggerEditContent).TriggerPath;
                }
                else if (editDialog.EditableContent is PLCTriggerEditContent)
                {
                    configObject = new EditModel.Trigger(null);
                    contentPath = (editDialog.EditableContent as PLCTriggerEditContent).TriggerPath;
                }
                else if (editDialog.EditableContent is SELLELIN.valreNo.ConfigTool.Content.AdapterControls.EndpointContent)
                {
                    // Endpoint content is matched as a PLCEndpoint with the content's endpoint
                    // path.
                    configObject = new EditModel.Adapters.PLCEndpoint(null);
                    contentPath = (editDialog.EditableContent as SELLELIN.valreNo.ConfigTool.Content.AdapterControls.EndpointContent).EndpointPath;
                }
                else if (editDialog.EditableContent is DatabaseSchemaContent)
                {
                    configObject = new UIColumnSchema();
                    contentPath = (editDialog.EditableContent as DatabaseSchemaContent).Schema.Path;
                }
                    
            }
            
            // Each item whose stored info matches the type and path built above is removed.
            for (int i = 0; i < NeedsEditList.Items.Count; i++)
            {
                NeedsEditInfo curObjectInList  = GetObjectFromListItem(NeedsEditList.Items[i] as ListBoxItem);
                if (curObjectInList != null && curObjectInList.isEqualTo(configObject, contentPath))
                {
                    NeedsEditList.Items.RemoveAt(i);
                }
            }

            if (0 == NeedsEditList.Items.Count)
            {
                PaneManager.ClosePane(Host);
                
            }

        }

        /// <summary>
        /// Builds a horizontal panel holding an image, styled from a resource chosen by the
        /// object's type, and a text of " " followed by the object's path. An object of none of the
        /// listed types gets an unstyled image and the text " ". The info goes into both Tag, which
        /// GetObjectFromListItem reads, and DataContext.
        /// </summary>
        ListBoxItem CreateListItem(NeedsEditInfo needsEditObject)
        {
            ListBoxItem item = new ListBoxItem();
            
            StackPanel items = new StackPanel();
            items.Orientation = Orientation.Horizontal;
            Image editImage = new Image();
            TextBlock editPath = new TextBlock();
            editPath.Text = " ";
            
            if (needsEditObject.Object is ControlStatus)
            {
                editImage.Style = FindResource("supervisoryControllerImageStyle") as Style;
                editPath.Text += "Supervisory Controller settings";
            }
            else if (needsEditObject.Object is Endpoint)
            {
                editImage.Style = FindResource("endpointImageStyle") as Style;
                editPath.Text += (needsEditObject.Object as Endpoint).Path;    
            }
            else if (needsEditObject.Object is Trigger)
            {
                editImage.Style = FindResource("triggerImageStyle") as Style;
                editPath.Text += (needsEditObject.Object as Trigger).Path;
                
            }
            else if (needsEditObject.Object is Map)
            {
                editImage.Style = FindResource("mapImageStyle") as Style;
                editPath.Text += (needsEditObject.Object as Map).Path;   
            }
            else if (needsEditObject.Object is MessagePath)
            {
                editImage.Style = FindResource("messagePathImageStyle") as Style;
                editPath.Text += (needsEditObject.Object as MessagePath).Path;   
            }
            else if (needsEditObject.Object is UIColumnSchema)
            {
                editImage.Style = FindResource("databaseSchemaImageStyle") as Style;
                editPath.Text += (needsEditObject.Object as UIColumnSchema).Path;   
            }
            items.Children.Add(editImage);
            items.Background = Brushes.Transparent;
            // The list background is set again each time an item is built.
            NeedsEditList.Background = FindResource("MetalGradientV1") as Brush;
            items.Children.Add(editPath);
            item.Content = items;
            item.Tag = needsEditObject;
            item.ToolTip = FindResource("listToolTip") as ToolTip;
            item.DataContext = needsEditObject;
            return item;
        }

        /// <summary>
        /// Returns null for a null item or for a Tag that is not a NeedsEditInfo.
        /// </summary>
        static NeedsEditInfo GetObjectFromListItem(ListBoxItem item)
        {
            if (item != null)
                return item.Tag as NeedsEditInfo;
            return null;
        }

        /// <summary>
        /// Opens the edit pane for the selected entry; nothing happens when no entry is selected.
        /// </summary>
        void OnEdit(object sender, RoutedEventArgs e)
        {
            ListBoxItem selectedItem = NeedsEditList.SelectedItem as ListBoxItem;
            if (selectedItem != null)
                OpenEditPane(selectedItem.Tag as NeedsEditInfo);
        }

        /// <summary>
        /// Walks up from the clicked element to its enclosing ListBoxItem, so a double-click
        /// outside any entry opens nothing.
        /// </summary>
        void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem gc = VisualUtility.FindVisualParent<ListBoxItem>(e.OriginalSource as DependencyObject);
            if(gc != null)
            OpenEditPane(gc.Tag as NeedsEditInfo);
        }

        /// <summary>
        /// Picks the pane opener by the object's type. PLCTrigger is tested before Trigger, so an
        /// object that matches both gets the PLC trigger pane. When a pane is opened and its
        /// content is an EditDialog, RemoveObject is hooked to it.
        /// </summary>
        public void OpenEditPane(NeedsEditInfo curObject)
        {
            ViewPane editableContentPane = null;
            if (curObject.Object is ControlStatus)
            {
                editableContentPane = AppContainer.layout.OpenSupervisoryControllerEditPane(true);
            }
            else if (curObject.Object is Endpoint)
            {
                editableContentPane = AppContainer.layout.OpenEndpointPane(curObject.Object as Endpoint, true, false);
            }
            else if (curObject.Object is PLCTrigger)
            {
                editableContentPane = AppContainer.layout.OpenPLCTriggerEditPane((curObject.Object as PLCTrigger).Path, true);
            }
            else if (curObject.Object is Trigger)
            {
                editableContentPane = AppContainer.layout.OpenTriggerEditPane(curObject.Object as Trigger, true, false);
            }
            else if (curObject.Object is Map)
            {
                editableContentPane = AppContainer.layout.OpenMapperPane((curObject.Object as Map).Path, true);
            }
            else if (curObject.Object is MessagePath)
            {
                editableContentPane = AppContainer.layout.OpenMessagePathPane((curObject.Object as MessagePath).Path, true);
            }
            else if (curObject.Object is UIColumnSchema)
            {
                // The schema path is split from the end: "\A\B\Db\S" drops "S", then "Db" becomes
                // dbName and "\A\B" becomes datapath. A path with fewer than two backslashes opens
                // no pane.
                string path = (curObject.Object as UIColumnSchema).Path;
                int lastIndex = path.LastIndexOf('\\');
                if (lastIndex != -1)
                {
                    string name = path.Substring(0, lastIndex);
                    lastIndex = name.LastIndexOf('\\');
                    if (lastIndex != -1)
                    {
                        string dbName = name.Substring(lastIndex + 1);
                        string datapath = name.Substring(0, lastIndex);
                        editableContentPane = AppContainer.layout.OpenDatabaseSchemaPane(datapath, dbName);
                    }
                }
            }

            // Only a pane whose content is an EditDialog is hooked; any other pane leaves its
            // entry in the list.
            if (editableContentPane != null)
            {
                EditDialog dlg = editableContentPane.Content as EditDialog;

                if(dlg != null)
                    dlg.ChangesApplied += RemoveObject;
            }
        }

        #endregion Methods

    }
}

/*
 * Shows one group of procedure/function prototypes as a list of prototypes plus a tree grid of the
 * selected prototype's parameters, and lets the user add, delete, edit and reorder recordset
 * returns and their column entries. Each edit follows the same path: clone m_prototypeGroup,
 * change the clone, send an EditUISchemaCommand comparing original and clone (usually with a log
 * command in a CompositeEditCommand), and on success let a completion callback repeat the change
 * on the live local schema. State such as m_recordsetEntry, m_recordsetEditIndex, m_requiredEdits
 * and m_newPrototypeGroup is written by a command handler and read back by its callback, so one
 * edit has to complete before the next begins. The grid is also a drag source of the prototype's
 * parameters and a drop target that attaches XML schemas to xml-typed parameters. Export, Import
 * and the key content carry the group path and the selected prototype name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.ConfigTool;
using SELLELIN.valreNo.ConfigTool.UICommands;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using static SELLELIN.Tools.DragDropUtility;
using SELLELIN.HelpInterface;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for PrototypeContent.xaml
    /// </summary>
    public partial class PrototypeContent : ConfigToolContent, IKeyContent
    {
        /// <summary>
        /// Pane of the new-entry dialog opened by AddRecordsetDataCmd_Executed; ExpandRecordset
        /// gives it focus again after the grid has been rebuilt.
        /// </summary>
        private ViewPane m_schemaEntryPane = null;  // added for recordset
        /// <summary>
        /// Group whose prototypes are listed; every edit clones it and sends original and clone in
        /// one EditUISchemaCommand. It is replaced by a freshly resolved group when a recordset
        /// gains its first column or loses its last one.
        /// </summary>
        private UISchema m_prototypeGroup;
        /// <summary>
        /// Selected prototype; only set when the list selection is a UIPrototypeSchema, so
        /// selecting anything else leaves the previous value in place.
        /// </summary>
        private UISchema m_prototype;

        // added for xml support
        private bool m_dynamicRecordset = false;
        /// <summary>
        /// XML schema from the latest accepted drop, read again by MakeEditsToLocalSchema once the
        /// server reports success.
        /// </summary>
        private UIRootXMLSchema m_xmlSchema = null;
        /// <summary>
        /// Live entry (from m_prototypeGroup, not the clone) that receives m_xmlSchema on success;
        /// reset to null after it is updated.
        /// </summary>
        private UIPrototypeSchemaEntry m_xmlSchemaEdit = null;

        // added for recordset
        private int m_recordsetEditIndex = -1;
        /// <summary>
        /// Grid row index selected when a move started; the move callbacks select the row one above
        /// or one below it.
        /// </summary>
        private int m_selectIndex = -1;
        /// <summary>
        /// Clone carrying the pending edit; set back to null after a successful response and left
        /// as is after a failed one.
        /// </summary>
        private UIPrototypeGroup m_newPrototypeGroup = null;
        /// <summary>
        /// Entries the success callbacks replay on the live schema: the removed entries for
        /// deletes, or the single new entry for add and edit of a column.
        /// </summary>
        private ObsConfigObjCollection<UIPrototypeSchemaEntry> m_requiredEdits = null;
        /// <summary>
        /// Recordset whose columns are being changed; after AddRecordset it refers to the newly
        /// created recordset entry.
        /// </summary>
        private UIPrototypeSchemaEntry m_recordsetEntry = null;
        /// <summary>
        /// Name used to find the recordset again after the group is re-resolved, so ExpandRecordset
        /// can expand its row.
        /// </summary>
        private string m_recordsetEntryName = null;

        // host reference
        private ViewPane m_host;

        public UISchema PrototypeGroup
        {
            get { return m_prototypeGroup; }
            set
            {
                m_prototypeGroup = value;
            }
        }

        public UISchema Prototype
        {
            get
            {
                return m_prototype;
            }

            set
            {
                m_prototype = value;
            }
        }

        public PrototypeContent()
        {
            // The content is offered for both offline and online projects; the two flags are
            // combined bitwise.
            DisplayScope = ProjectType.BF_OFFLINE | ProjectType.BF_ONLINE;

            InitializeComponent();
        }

        /// <summary>
        /// Registers paramGrid with the drag-drop manager as a drop target for UISchema objects
        /// (AllowSchemaDrop decides the effect, OnSchemaDrop applies it) and as a drag source whose
        /// payload comes from CreatePrototypeData. The IsTypeDropSubscribed check keeps a repeated
        /// Loaded event from subscribing the grid a second time.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Setup drag and drop XML schemas for prototype parameters
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(paramGrid, typeof(UISchema)))
            {
                AppContainer.dragDropManager.SubscribeDrop(paramGrid, typeof(UISchema),
                        OnSchemaDrop, AllowSchemaDrop);

                AppContainer.dragDropManager.SubscribeDrag(paramGrid, CreatePrototypeData);
            }

            // Focus goes to the grid so key input and the routed recordset commands start from it.
            paramGrid.Focus();
        }

        /// <summary>
        /// Removes both registrations when the control leaves the tree; Loaded registers them again
        /// if it comes back, since the drop subscription check then fails.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // clean up
            AppContainer.dragDropManager.UnsubscribeDrop(paramGrid);
            AppContainer.dragDropManager.UnsubscribeDrag(paramGrid);
        }

        /// <summary>
        /// Resolves the prototype group and its adapter from path, makes sure prototypes of
        /// non-dynamic adapters that need a recordset parent each own one recordset entry, binds
        /// the prototype list and selects either the first prototype or the one named by
        /// prototypeName. Called directly and by Import.
        /// </summary>
        public void InitializeContent(string path, string prototypeName)
        {
            // May be null for a path that doesn't resolve; the list is only bound further down
            // when a group was found.
            m_prototypeGroup = AppContainer.Config.ResolveUIPrototype(path);

            // added for recordset
            Adapter adapter = AppContainer.Config.ResolveAdapter(path);
            if (adapter != null)
            {
                // Kept for ContextMenu_Opened, which decides from it whether the delete-recordset
                // menu item can be shown.
                m_dynamicRecordset = adapter.DynamicRecordset;

                if (!adapter.DynamicRecordset)
                {
                    addRecordsetMenuItem.Visibility = Visibility.Collapsed;        // prevent adding recordset
                }

                // For each prototype the direct children are scanned for an entry flagged
                // RecordSet; nested entries are not looked at.
                if (adapter.NeedsRecordsetParent())
                {
                    foreach (UISchema uiPrototypeSchema in m_prototypeGroup.Children)
                    {
                        if (!adapter.DynamicRecordset)
                        {
                            bool foundRecordset = false;
                            foreach (UISchema child in uiPrototypeSchema.Children)
                            {
                                UIPrototypeSchemaEntry uiPrototypeEntry = child as UIPrototypeSchemaEntry;
                                // The as-cast skips children that are not UIPrototypeSchemaEntry
                                // instead of failing on them.
                                if (uiPrototypeEntry != null && uiPrototypeEntry.RecordSet)
                                {
                                    foundRecordset = true;
                                    break;
                                }
                            }

                            if (!foundRecordset)
                            {
                                string recordsetName = GetRecordsetName(uiPrototypeSchema);
                                // A missing recordset is created on the live group with
                                // adapter-supplied data and added unsorted; no edit command is
                                // sent for it.
                                UIPrototypeSchemaEntry recordsetEntry = uiPrototypeSchema.CreateChild("Recordset") as UIPrototypeSchemaEntry;
                                recordsetEntry.RecordSet = true;
                                recordsetEntry.Data = adapter.CreateRecordsetParent();
                                uiPrototypeSchema.AddChildUnsorted(recordsetEntry);  // added unsorted
                            }
                        }
                    }
                }
            }

            if (m_prototypeGroup != null)
            {
                // The list shows the group's children; the parameter grid is filled by
                // prototypes_SelectionChanged, not here.
                prototypes.ItemsSource = m_prototypeGroup.Children;

                if (m_prototypeGroup.Children == null)
                {
                    paramGrid.HierarchalItemsSource = null;
                }

                // Selecting the first prototype raises prototypes_SelectionChanged, which sets
                // m_prototype and binds the grid.
                prototypes.SelectedIndex = 0;

                // A non-empty name replaces the first-row default; SelectPrototype leaves the
                // selection unchanged when the name doesn't match a prototype.
                if (!String.IsNullOrEmpty(prototypeName))
                {
                    SelectPrototype(prototypeName);
                }
            }
        }

        // added for recordset
        public ViewPane Host
        {
            // Must be set before any recordset dialog opens: those dialogs are positioned from
            // this pane's offsets and opened as its modal children.
            get { return m_host; }
            set { m_host = value; }
        }

        /// <summary>
        /// Returns "Recordset" when no direct child has that name, otherwise tries "Recordset0",
        /// "Recordset1" and so on until one is free. Example: with children "Recordset" and
        /// "Recordset0" the first attempt fails, suffix becomes 1 and "Recordset1" is returned.
        /// </summary>
        private string GetRecordsetName(UISchema uiPrototypeSchema)
        {
            string name = "Recordset";
            if (RecordsetNameIsUnique(name, uiPrototypeSchema))
            {
                return name;
            }

            // Counting starts at 0, so the first fallback name is "Recordset0", not "Recordset1".
            int suffix = 0;
            string nameAttempt;
            do
            {
                nameAttempt = name + suffix.ToString();
                ++suffix;

            } while (!RecordsetNameIsUnique(nameAttempt, uiPrototypeSchema));

            return nameAttempt;
        }

        /// <summary>
        /// Compares with string ==, which is ordinal and case-sensitive, against direct children
        /// only; "recordset" does not clash with "Recordset".
        /// </summary>
        private bool RecordsetNameIsUnique(string name, UISchema uiPrototypeSchema)
        {
            foreach (UISchema child in uiPrototypeSchema.Children)
            {
                if (child.Name == name)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unbinds the list and the grid; m_prototypeGroup and m_prototype keep their values, so
        /// GetKeyContent and Export still report them.
        /// </summary>
        public void ClearSchema()
        {
            prototypes.ItemsSource = null;
            paramGrid.HierarchalItemsSource = null;
        }

        /// <summary>
        /// Builds the drag payload for the selected prototype. The drag only starts from inside a
        /// grid row; the parameters are then ordered as plain parameters in child order, the return
        /// value, and finally each recordset's columns followed by its ROWCOUNT entry. Returns
        /// false with no data and DragDropEffects.None when no row was hit or no prototype is
        /// selected.
        /// </summary>
        private bool CreatePrototypeData(DragDropUtility.DragArgs args,
                    out System.Windows.DataObject data,
                    out System.Windows.DragDropEffects effects)
        {
            // dig up the parent list
            DependencyObject parent = args.HitItem;
            // Walks up the visual tree from the hit element until a TreeListViewItem row is found.
            while (!(parent is TreeListViewItem))
            {
                // Couldn't find a list, abort
                if (parent == null || parent is TreeListView || parent is TreeExpander)
                {
                    data = null;
                    effects = System.Windows.DragDropEffects.None;
                    return false;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            List<SchemaEntry> entries = new List<SchemaEntry>();
            if (m_prototype != null)
            {
                // Holds at most one return value; if several children have ReturnValue direction,
                // the last one seen wins.
                UIPrototypeSchemaEntry retval = null;
                List<UIPrototypeSchemaEntry> recordsetEntries = new List<UIPrototypeSchemaEntry>();

                if (m_prototype.Children != null)
                {
                    // The foreach casts each child, so every child of the prototype has to be a
                    // UIPrototypeSchemaEntry here.
                    foreach (UIPrototypeSchemaEntry entry in m_prototype.Children)
                    {
                        // Make sure the entries have data
                        if (entry.Data != null)
                        {
                            // Recordsets are set aside so their columns come after the scalar
                            // parameters and the return value.
                            if (entry.RecordSet)
                            {
                                recordsetEntries.Add(entry);
                                continue;
                            }
                            else if (entry.Data.Direction == ParameterDirection.ReturnValue)
                            {
                                retval = entry;
                                continue;
                            }
                            else
                            {
                                // The payload carries the results of Clone on each Data object,
                                // not the Data objects held by the schema.
                                entries.Add(entry.Data.Clone() as SchemaEntry);
                            }
                        }
                        else
                        {
                            // A recordset entry without data of its own still contributes its
                            // columns.
                            if (entry.RecordSet)
                            {
                                recordsetEntries.Add(entry);
                                continue;
                            }
                        }
                    }
                }

                // always return the return value last
                if (retval != null)
                {
                    // Added after all plain parameters but before any recordset columns.
                    entries.Add(retval.Data.Clone() as SchemaEntry);
                }

                foreach (UIPrototypeSchemaEntry recordsetEntry in recordsetEntries)
                {
                    // Example: recordset "Orders" with columns Id and Qty adds the two columns as
                    // one-dimensional arrays, then an "Orders\ROWCOUNT" entry.
                    foreach (UISchema child in recordsetEntry.Children)
                    {
                        SchemaEntry se = child.Data.Clone() as SchemaEntry;
                        // Each column is marked as an array with one dimension of length 1.
                        se.Type.ArrayDims = new int[1] { 1 };
                        entries.Add(se);
                    }

                    // The ROWCOUNT entry is only added for recordsets that have at least one
                    // column.
                    if (recordsetEntry.GetChildCount() > 0)
                    {
                        // The name is the recordset name plus a backslash and ROWCOUNT; -1 goes
                        // where columns receive their 0-based position, and the entry is an INT32
                        // output flagged AutomaticEntry.
                        SchemaEntry rowCountEntry = new RecordSetEntry(recordsetEntry.Name + "\\ROWCOUNT", -1, new DataType(Config.BaseType.INT32));
                        rowCountEntry.Direction = ParameterDirection.Output;
                        rowCountEntry.AutomaticEntry = true;
                        entries.Add(rowCountEntry);
                    }
                }

                // The payload names m_prototype as the parent schema of the dragged entries.
                SchemaDragObj dragObj = new SchemaDragObj();
                dragObj.ParentSchema = m_prototype;
                dragObj.Entries = entries.ToArray();
                data = new DataObject(typeof(SchemaDragObj), dragObj);
                // Offered as a copy, so the source prototype is not changed by the drop.
                effects = DragDropEffects.Copy;
                return true;
            }

            // No prototype selected: the drag is refused.
            data = null;
            effects = DragDropEffects.None;
            return false;
        }

        private void prototypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue may be the group or another non-prototype schema as well as a
            // prototype.
            UISchema uiSchema = prototypes.SelectedValue as UISchema;

            UIPrototypeSchema uiPrototypeSchema = uiSchema as UIPrototypeSchema;
            if (uiPrototypeSchema != null)
            {
                m_prototype = uiPrototypeSchema;
            }

            // NOTE: ignore selection of prototype group - just clobbers out data
            if (uiSchema != null)
            {
                // The grid is bound to FilteredChildren here, while the recordset refresh paths
                // rebind it to Children.
                paramGrid.HierarchalItemsSource = uiSchema.FilteredChildren;
            }
        }

        /// <summary>
        /// Looks the name up with FindChild on the current group and selects it only when it is a
        /// UIPrototypeSchema; the selection change then updates m_prototype and the grid. Requires
        /// m_prototypeGroup to be set.
        /// </summary>
        public void SelectPrototype(string prototypeName)
        {
            UISchema prototype = m_prototypeGroup.FindChild(prototypeName);
            if (prototype is UIPrototypeSchema)
            {
                prototypes.SelectedItem = prototype;
            }
        }

        /// <summary>
        /// Shared by AllowSchemaDrop and OnSchemaDrop so that feedback and drop use the same rules:
        /// the dragged data must be a UIRootXMLSchema, the hit row must belong to paramGrid, the
        /// row must map to a TreeListBoxInfo, and the parameter's type display must read xml or
        /// xmltype. On success it hands back the schema and the target entry.
        /// </summary>
        private bool CheckSchemaDrop(DragDropUtility.DropArgs args, out UIRootXMLSchema schema,
                    out UIPrototypeSchemaEntry prototypeEntry)
        {
            prototypeEntry = null;

            schema = args.Data as UIRootXMLSchema;
            if (schema == null)
            {
                return false;
            }

            // The row containing the hit element; rows of other grids are rejected by the
            // ContainsItem check.
            TreeListViewItem control = VisualUtility.FindVisualParent<TreeListViewItem>(args.HitItem);
            if (!VisualUtility.ContainsItem(paramGrid, control))
            {
                return false;
            }

            // Maps the row container back to its item so the bound entry can be reached.
            TreeListBoxInfo info = paramGrid.ItemContainerGenerator.ItemFromContainer(control) as TreeListBoxInfo;
            if (info == null)
            {
                return false;
            }

            prototypeEntry = info.DataItem as UIPrototypeSchemaEntry;
            // ToLower makes the check case-insensitive, so "XML" and "XmlType" are accepted as
            // well.
            string typeDisplay = prototypeEntry.TypeDisplay.ToLower();
            if (typeDisplay != "xml" && typeDisplay != "xmltype")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Drag-over feedback: Copy only for users with EDIT permission over an xml-typed parameter
        /// row of this grid, None everywhere else.
        /// </summary>
        private DragDropEffects AllowSchemaDrop(DropArgs e)
        {
            if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                return DragDropEffects.None;
            }

            UIRootXMLSchema schema;
            UIPrototypeSchemaEntry prototypeEntry;

            if (!CheckSchemaDrop(e, out schema, out prototypeEntry))
            {
                return DragDropEffects.None;
            }

            return DragDropEffects.Copy;
        }

        /// <summary>
        /// Runs the same checks for the row actually dropped on and passes the target parameter and
        /// schema to EditXmlSchemaPath.
        /// </summary>
        private void OnSchemaDrop(DropArgs args)
        {
            UIRootXMLSchema schema;
            UIPrototypeSchemaEntry prototypeEntry;

            if (!CheckSchemaDrop(args, out schema, out prototypeEntry))
            {
                return;
            }

            EditXmlSchemaPath(prototypeEntry, schema);
        }

        /// <summary>
        /// Attaches a dropped XML schema to one parameter. It finds the prototype owning the entry,
        /// clones the group, sets the schema and its path on the clone's copy of the entry,
        /// remembers the live entry in m_xmlSchemaEdit and sends an EditUISchemaCommand;
        /// EditUISchemaCompleteCallback applies the same change locally on success.
        /// </summary>
        private void EditXmlSchemaPath(UIPrototypeSchemaEntry uiPrototypeEntry, UIRootXMLSchema xmlSchema)
        {
            UIPrototypeSchema uiPrototypeSchema = uiPrototypeEntry.Parent as UIPrototypeSchema;
            if (uiPrototypeSchema == null)
            {
                UIPrototypeSchemaEntry uiPrototypeSchemaEntry = uiPrototypeEntry;
                // Climbs through entry parents until a prototype is reached. Example: column E
                // under recordset R under prototype P; E.Parent is R, so the loop moves to R and
                // finds P as R.Parent.
                while (uiPrototypeSchema == null && uiPrototypeSchemaEntry.Parent != null)
                {
                    uiPrototypeSchemaEntry = uiPrototypeSchemaEntry.Parent as UIPrototypeSchemaEntry;
                    // A parent that is neither a prototype nor an entry ends the search and
                    // nothing is sent.
                    if (uiPrototypeSchemaEntry == null)
                    {
                        return;
                    }
                    uiPrototypeSchema = uiPrototypeSchemaEntry.Parent as UIPrototypeSchema;
                }
            }
            m_newPrototypeGroup = m_prototypeGroup.Clone() as UIPrototypeGroup;
            m_xmlSchema = xmlSchema;

            bool xmlSchemaChangeRequired = false;
            // The prototype is looked up by name in both groups because the clone holds different
            // objects from the original.
            UISchema newUIPrototypeSchema = m_newPrototypeGroup.FindChild(uiPrototypeSchema.Name);
            UISchema origUIPrototypeSchema = m_prototypeGroup.FindChild(uiPrototypeSchema.Name);
            if (newUIPrototypeSchema != null && origUIPrototypeSchema != null)
            {
                // The entry is located through its Data name in each group, not through the
                // entry's own Name.
                UIPrototypeSchemaEntry newUIPrototypeEntry = newUIPrototypeSchema.ParseChild(uiPrototypeEntry.Data.Name) as UIPrototypeSchemaEntry;
                UIPrototypeSchemaEntry origUIPrototypeEntry = origUIPrototypeSchema.ParseChild(uiPrototypeEntry.Data.Name) as UIPrototypeSchemaEntry;
                if (origUIPrototypeEntry != null && newUIPrototypeEntry != null)
                {
                    // Only the clone is changed here; the live entry waits for the server
                    // response.
                    SchemaEntry se = newUIPrototypeEntry.Data;
                    se.Type.XmlSchema = m_xmlSchema;
                    se.Type.XmlSchemaPath = m_xmlSchema.Path;
                    newUIPrototypeEntry.XmlSchemaPath = m_xmlSchema.Path;
                    xmlSchemaChangeRequired = true;
                    // The live entry is stored so the callback can repeat the change on it.
                    m_xmlSchemaEdit = origUIPrototypeEntry;
                }
            }

            // When either lookup fails no command is sent and the busy indicator is not started.
            if (xmlSchemaChangeRequired)
            {
                // Blocks the UI until EditUISchemaCompleteCallback calls StopBlocking.
                busy.StartBlocking("Saving procedure/function changes...");

                EditUISchemaCommand editCommand = new EditUISchemaCommand(AppContainer.Config, m_prototypeGroup.Project.Name,
                    SchemaGroup.Prototype, m_prototypeGroup, m_newPrototypeGroup);
                AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(editCommand, EditUISchemaCompleteCallback, Dispatcher, null);   // NO longer just execute, must check with server to make sure prototype is not in use
            }
        }

        // recordset support
        private void AddRecordsetCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Without EDIT permission CanExecute keeps its default of false and the event stays
            // unhandled.
            if (AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Opens a "New Recordset Return" dialog whose RecordsetNameContent calls AddRecordset with
        /// the entered name. The dialog is placed beside the grid and opened as a modal child of
        /// m_host.
        /// </summary>
        private void AddRecordsetCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                return;
            }

            // Nothing happens when no VirtualizingStackPanel is found under the grid.
            VirtualizingStackPanel stackPanel = VisualUtility.FindVisualChild<VirtualizingStackPanel>(paramGrid);
            if (stackPanel == null)
            {
                return;
            }

            ViewPane recordsetNamePane = new ViewPane();
            recordsetNamePane.Title = "New Recordset Return";
            // Serialization is turned off for this short-lived dialog pane.
            recordsetNamePane.Serialize = false;

            RecordsetNameContent content = new RecordsetNameContent(AddRecordset);

            recordsetNamePane.Content = content;

            content.InitializeContent();

            content.Host = recordsetNamePane;

            // Measuring with unlimited space fills DesiredSize, whose height is used to centre the
            // dialog below.
            recordsetNamePane.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // offset is the grid's position within the host; only its Y part is used.
            Vector offset = VisualUtility.GetOffset(m_host, paramGrid);
            // The dialog's left edge is moved left of the host by the grid's width.
            recordsetNamePane.XOffset = m_host.XOffset - paramGrid.ActualWidth;
            // Centres the dialog vertically on the grid. Example: host Y 100, grid offset Y 40,
            // grid height 300, dialog height 120 gives 100 + 40 - 60 + 150 = 230.
            recordsetNamePane.YOffset = m_host.YOffset + offset.Y - recordsetNamePane.DesiredSize.Height / 2 + paramGrid.ActualHeight / 2;
            recordsetNamePane.HorizontalAlignment = m_host.HorizontalAlignment;

            AppContainer.layout.AddPaneWithoutPositioning(recordsetNamePane);
            m_host.OpenModalChild(recordsetNamePane);
        }

        /// <summary>
        /// Called by the name dialog. A name already used by any direct child of m_prototype,
        /// parameters included, is refused with "Duplicate name." Otherwise a REFCURSOR output
        /// entry is added to the prototype inside a clone and the change is sent with a log
        /// message. A true result only means the request was sent; the outcome reaches the dialog
        /// through recordsetNameComplete.
        /// </summary>
        private bool AddRecordset(string name, out string err, RecordsetNameContent.RecordsetNameCompleteDelegate recordsetNameComplete)
        {
            err = "";

            if (IsRecordsetNameDuplicate(name))
            {
                err = "Duplicate name.";
                return false;
            }

            m_newPrototypeGroup = m_prototypeGroup.Clone() as UIPrototypeGroup;
            UISchema newUIPrototypeSchema = m_newPrototypeGroup.FindChild(m_prototype.Name);
            // The new entry is created under the clone's prototype; after success this same object
            // is added to the live m_prototype by AddRecordsetToLocalSchema.
            m_recordsetEntry = newUIPrototypeSchema.CreateChild(name) as UIPrototypeSchemaEntry;
            m_recordsetEntry.RecordSet = true;

            // PostgreSQL adapters get a PostgreSqlStoredProcSchemaEntry; every other adapter gets
            // an MSSQLStoredProcSchemaEntry, both as REFCURSOR output parameters.
            if (AppContainer.Config.ResolveAdapter(m_newPrototypeGroup.Path) is PostgreSqlAdapter)
            {
                m_recordsetEntry.Data = new PostgreSqlStoredProcSchemaEntry(name, new DataType(Config.BaseType.REFCURSOR), ParameterDirection.Output);
            }
            else 
            {
                m_recordsetEntry.Data = new MSSQLStoredProcSchemaEntry(name, new DataType(Config.BaseType.REFCURSOR), ParameterDirection.Output);
            }

            // Added unsorted, the same way InitializeContent adds its default recordset.
            newUIPrototypeSchema.AddChildUnsorted(m_recordsetEntry);

            CompositeEditCommand comEditCommand = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
            EditUISchemaCommand editCommand = new EditUISchemaCommand(AppContainer.Config, m_prototypeGroup.Project.Name,
                        SchemaGroup.Prototype, m_prototypeGroup, m_newPrototypeGroup);
            comEditCommand.AddCommand(editCommand);

            // Example text for name Orders on prototype path P: "added recordset return  'Orders'
            // to P".
            LogMessageEditCommand logMsgEditCommand = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, "added recordset return  '" + name + "' to " + m_prototype.Path);
            comEditCommand.AddCommand(logMsgEditCommand);

            // No busy indicator is started; recordsetNameComplete travels as the context object so
            // the callback can report back to the dialog.
            AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(comEditCommand, AddRecordsetCompleteCallback, Dispatcher, recordsetNameComplete);   // NO longer just execute, must check with server to make sure adapter/prototype is not in use

            return true;
        }

        /// <summary>
        /// Maps the server response onto recordsetNameComplete: success adds the recordset locally;
        /// a lock failure reports the lock details; a non-empty SFQ reports the affected endpoint
        /// paths; anything else reports a generic failure. If an SFQNotEmpty status arrives on a
        /// different response type, the dialog is not called at all.
        /// </summary>
        private void AddRecordsetCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            RecordsetNameContent.RecordsetNameCompleteDelegate recordsetNameComplete = contextObj as RecordsetNameContent.RecordsetNameCompleteDelegate;
            switch (response.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    {
                        AddRecordsetToLocalSchema(recordsetNameComplete);
                        // Only a successful edit clears the clone; after a failure it remains
                        // until the next edit replaces it.
                        m_newPrototypeGroup = null;
                        break;
                    }
                case CommandResponse.CommandStatus.LockFailed:
                    {
                        LockFailedResponse resp = response as LockFailedResponse;
                        recordsetNameComplete(false, "Failed to acquire locks!" + resp.GetDetails(), null);
                        break;
                    }
                case CommandResponse.CommandStatus.SFQNotEmpty:
                    {
                        SFQNotEmptyResponse resp = response as SFQNotEmptyResponse;
                        if (resp != null)
                        {
                            string msg = "The schema edit failed because messages are in process for one or more dependent endpoints.";
                            recordsetNameComplete(false, msg, resp.EndpointPaths);
                        }
                        break;
                    }
                default:
                    {
                        recordsetNameComplete(false, "Edit schema failed!", null);
                        break;
                    }
            }
        }

        /// <summary>
        /// Checks names with ordinal, case-sensitive comparison against every direct child of the
        /// prototype, so a recordset cannot take the name of an ordinary parameter either.
        /// </summary>
        private bool IsRecordsetNameDuplicate(string name)
        {
            foreach (UISchema child in m_prototype.Children)
            {
                if (child.Name == name)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the entry built by AddRecordset to the live prototype and tells the dialog it
        /// succeeded; m_recordsetEntry keeps pointing at the new recordset afterwards.
        /// </summary>
        private void AddRecordsetToLocalSchema(RecordsetNameContent.RecordsetNameCompleteDelegate recordsetNameComplete)
        {
            if (m_recordsetEntry != null)
            {
                m_prototype.AddChildUnsorted(m_recordsetEntry);
            }

            recordsetNameComplete(true, "", null);
        }

        // note: only deletes recordsets at root/schema level
        private void DeleteRecordsetCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only with EDIT permission and at least one selected row, and only when every
            // selected row is a writable recordset entry; a single other row disables the command.
            if (paramGrid.SelectedItem != null && paramGrid.SelectedItems.Count > 0 && AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                bool selectionIsGood = true;
                // The foreach casts each selected item, so the grid's selection has to consist of
                // TreeListBoxInfo items.
                foreach (TreeListBoxInfo info in paramGrid.SelectedItems)
                {
                    UIPrototypeSchemaEntry uiPrototypeEntry = info.DataItem as UIPrototypeSchemaEntry;
                    if (uiPrototypeEntry == null || (!uiPrototypeEntry.RecordSet || uiPrototypeEntry.RecordSetReadOnly))
                    {
                        selectionIsGood = false;
                        break;
                    }
                }

                if (selectionIsGood)
                {
                    e.CanExecute = true;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// After confirmation (No is the default button), removes every selected recordset by name
        /// from the clone's prototype, records the live entries in m_requiredEdits, blocks the UI
        /// and sends the edit with a log message. DeleteRecordsetCompleteCallback removes the same
        /// names locally on success.
        /// </summary>
        private void DeleteRecordsetCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (AppContainer.ShowMessageBox("Would you like to delete the selected record return(s)?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return;
            }
            m_newPrototypeGroup = m_prototypeGroup.Clone() as UIPrototypeGroup;
            UISchema newUIPrototypeSchema = m_newPrototypeGroup.FindChild(m_prototype.Name);
            m_requiredEdits = new ObsConfigObjCollection<UIPrototypeSchemaEntry>();

            // Builds a comma-separated list for the log. Example: selecting A and B gives "deleted
            // recordset returns: A, B from P"; one selection gives "deleted recordset entry: A
            // from P".
            string names = "";
            bool firstName = true; 
            foreach (TreeListBoxInfo info in paramGrid.SelectedItems)
            {
                UIPrototypeSchemaEntry uiPrototypeEntry = info.DataItem as UIPrototypeSchemaEntry;
                newUIPrototypeSchema.RemoveChild(uiPrototypeEntry.Name);

                m_requiredEdits.Add(uiPrototypeEntry);

                if (firstName)
                {
                    firstName = false;
                }
                else
                {
                    names += ", ";
                }
                names += uiPrototypeEntry.Name;             
            }

            // Blocks the UI until DeleteRecordsetCompleteCallback calls StopBlocking.
            busy.StartBlocking("Saving schema changes...");

            CompositeEditCommand comEditCommand = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
            EditUISchemaCommand editCommand = new EditUISchemaCommand(AppContainer.Config, m_prototypeGroup.Project.Name,
                        SchemaGroup.Prototype, m_prototypeGroup, m_newPrototypeGroup);
            comEditCommand.AddCommand(editCommand);

            string deleteMsg;

            if (m_requiredEdits.Count > 1)
            {
                deleteMsg = "deleted recordset returns: ";
            }
            else
            {
                deleteMsg = "deleted recordset entry: ";
            }

            LogMessageEditCommand logMsgEditCommand = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, deleteMsg + names + " from " + m_prototype.Path);
            comEditCommand.AddCommand(logMsgEditCommand);

            AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(comEditCommand, DeleteRecordsetCompleteCallback, Dispatcher, null);   // NO longer just execute, must check with server to make sure prototype is not in use
        }

        /// <summary>
        /// Unblocks the UI first, whatever the outcome. Success removes the recordsets from the
        /// live schema; failures are shown in message boxes, and for a non-empty SFQ a dependencies
        /// pane listing the affected endpoints is opened as well.
        /// </summary>
        private void DeleteRecordsetCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            busy.StopBlocking();

            switch (response.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    {
                        DeleteRecordsetFromLocalSchema();
                        m_newPrototypeGroup = null;
                        break;
                    }
                case CommandResponse.CommandStatus.LockFailed:
                    {
                        LockFailedResponse resp = response as LockFailedResponse;
                        AppContainer.ShowMessageBox("Failed to acquire locks!" + resp.GetDetails(), "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        break;
                    }
                case CommandResponse.CommandStatus.SFQNotEmpty:
                    {
                        SFQNotEmptyResponse resp = response as SFQNotEmptyResponse;
                        if (resp != null)
                        {
                            AppContainer.ShowMessageBox("The schema edit failed because messages are in process for one or more dependent endpoints.", "Warning");
                            // The dependencies pane is opened at offset 0,0 aligned top-left.
                            ViewPane pane = AppContainer.layout.OpenSFQDependenciesPane(0, 0, HorizontalAlignment.Left, VerticalAlignment.Top);
                            if (pane.Content is SFQDependencyContent)
                            {
                                (pane.Content as SFQDependencyContent).FillSFQDependencyList(resp.EndpointPaths);
                            }
                        }
                        break;
                    }
                default:
                    {
                        AppContainer.ShowMessageBox("Edit schema failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        break;
                    }
            }
        }

        /// <summary>
        /// Removes the recorded names from the live prototype, then clears both the pending list
        /// and m_recordsetEntry; it does nothing when no delete is pending.
        /// </summary>
        private void DeleteRecordsetFromLocalSchema()
        {
            if (m_requiredEdits != null)
            {
                foreach (UIPrototypeSchemaEntry se in m_requiredEdits)
                {
                    m_prototype.RemoveChild(se.Name);
                }
                m_requiredEdits = null;
                m_recordsetEntry = null;
            }
        }

        private void AddRecordsetDataCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled for exactly one selected row that is either a writable recordset or a column
            // whose parent recordset is writable.
            if (paramGrid.SelectedItem != null && paramGrid.SelectedItems.Count == 1 && AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                TreeListBoxInfo info = paramGrid.SelectedItem as TreeListBoxInfo;
                UIPrototypeSchemaEntry uiPrototypeEntry = info.DataItem as UIPrototypeSchemaEntry;
                if (uiPrototypeEntry != null)
                {
                    UIPrototypeSchemaEntry parent = uiPrototypeEntry.Parent as UIPrototypeSchemaEntry;

                    if ((uiPrototypeEntry.RecordSet && !uiPrototypeEntry.RecordSetReadOnly) ||
                        (parent != null && parent.RecordSet && !parent.RecordSetReadOnly))   // parent must be recordset
                    {
                        e.CanExecute = true;
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Works out where a new column goes and opens the "New Recordset Entry" dialog, whose
        /// SchemaEntryContent calls AddRecordsetData. A selected recordset appends at the end; a
        /// selected column inserts before it. Example: columns A, B, C with B selected give
        /// m_recordsetEditIndex 1, so the new entry lands at 1 and B moves to 2.
        /// </summary>
        private void AddRecordsetDataCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                return;
            }

            if (paramGrid.SelectedItems.Count != 1)
            {
                return;
            }

            VirtualizingStackPanel stackPanel = VisualUtility.FindVisualChild<VirtualizingStackPanel>(paramGrid);
            if (stackPanel == null)
            {
                return;
            }

            TreeListBoxInfo info = paramGrid.SelectedItem as TreeListBoxInfo;
            UIPrototypeSchemaEntry uiPrototypeEntry = info.DataItem as UIPrototypeSchemaEntry;
            if (uiPrototypeEntry == null)
            {
                return;
            }
            if (uiPrototypeEntry.RecordSet)
            {
                // Selecting the recordset itself appends: the index equals its current child
                // count.
                m_recordsetEditIndex = uiPrototypeEntry.GetChildCount();
                m_recordsetEntry = uiPrototypeEntry;
            }
            else 
            {
                UIPrototypeSchemaEntry parent = uiPrototypeEntry.Parent as UIPrototypeSchemaEntry;
                if (parent == null || !parent.RecordSet)
                {
                    return;
                }
                m_recordsetEntry = parent;
                // Starts at the end as a fallback in case the selected column is not found by name
                // below.
                m_recordsetEditIndex = parent.GetChildCount();

                // Names are compared with ==, so the first column with an identical name decides
                // the index.
                for (int i = 0; i < parent.GetChildCount(); ++i)
                {
                    if (parent.GetChild(i).Name == uiPrototypeEntry.Name)
                    {
                        m_recordsetEditIndex = i;
                        break;
                    }
                }
            }

            ViewPane newSchemaEntryPane = new ViewPane();
            newSchemaEntryPane.Title = "New Recordset Entry";
            newSchemaEntryPane.Serialize = false;

            SchemaEntryContent content = new SchemaEntryContent(AddRecordsetData);

            newSchemaEntryPane.Content = content;

            content.InitializeNewContent();

            content.Host = newSchemaEntryPane;

            // Kept so ExpandRecordset can give this dialog focus back after a grid rebuild.
            m_schemaEntryPane = newSchemaEntryPane;

            newSchemaEntryPane.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            Vector offset = VisualUtility.GetOffset(m_host, paramGrid);
            // Same placement as the recordset-name dialog: left of the host by the grid's width
            // and centred vertically on the grid.
            newSchemaEntryPane.XOffset = m_host.XOffset - paramGrid.ActualWidth;
            newSchemaEntryPane.YOffset = m_host.YOffset + offset.Y - newSchemaEntryPane.DesiredSize.Height / 2 + paramGrid.ActualHeight / 2;
            newSchemaEntryPane.HorizontalAlignment = m_host.HorizontalAlignment;

            AppContainer.layout.AddPaneWithoutPositioning(newSchemaEntryPane);
            m_host.OpenModalChild(newSchemaEntryPane);
        }

        /// <summary>
        /// Validates the column name, builds the new RecordSetEntry and inserts it at
        /// m_recordsetEditIndex in the clone's copy of the recordset, then sends the edit with a
        /// log message. The entry is also stored in m_requiredEdits so
        /// AddRecordsetDataToLocalSchema can insert it into the live recordset after success.
        /// Returns false with err on invalid names, true once the request is sent.
        /// </summary>
        private bool AddRecordsetData(string name, Config.BaseType type, out string err, SchemaEntryContent.EditSchemaEntryCompleteDelegate editSchemaEntryComplete)
        {
            err = "";

            // Reserved because CreatePrototypeData appends "<recordset>\ROWCOUNT" itself; a column
            // named ROWCOUNT would produce that same name. The check is case-sensitive, so
            // "rowcount" passes.
            if (name == "ROWCOUNT")
            {
                err = "ROWCOUNT is not allowed as a recordset entry name.";
                return false;
            }

            // Compared against the direct children of the recordset being edited.
            if (IsNameDuplicate(m_recordsetEntry, name))
            {
                err = "Duplicate name.";
                return false;
            }

            m_newPrototypeGroup = m_prototypeGroup.Clone() as UIPrototypeGroup;
            // Created from the live recordset but not inserted here; the live insertion happens
            // only in AddRecordsetDataToLocalSchema.
            UIPrototypeSchemaEntry newRSEntry = m_recordsetEntry.CreateChild(name) as UIPrototypeSchemaEntry;
            // The data name joins recordset and column with a backslash, e.g. "Orders\Qty"; the
            // position argument is the insert index and is renumbered anyway by
            // UpdateRecordsetEntryPositions.
            newRSEntry.Data = new RecordSetEntry(m_recordsetEntry.Name + "\\" + name, m_recordsetEditIndex, new DataType(type));
            newRSEntry.Data.Direction = ParameterDirection.Output;
            // Columns are one-dimensional arrays with dims {1}, matching what CreatePrototypeData
            // puts in the drag payload.
            newRSEntry.Data.Type.ArrayDims = new int[1] { 1 };

            m_requiredEdits = new ObsConfigObjCollection<UIPrototypeSchemaEntry>();
            m_requiredEdits.Add(newRSEntry);

            UISchema newUIPrototypeSchema = m_newPrototypeGroup.FindChild(m_prototype.Name);
            // The recordset is found by name inside the clone's copy of the prototype, since the
            // clone holds its own objects.
            UISchema newRSParent = newUIPrototypeSchema.FindChild(m_recordsetEntry.Name);
            UISchema addedRSEntry = newRSParent.CreateChild(newRSEntry);

            // Inserts into the clone and renumbers every column's position there.
            AddRecordsetEntryToSchema(newRSParent, addedRSEntry, m_recordsetEditIndex);

            CompositeEditCommand comEditCommand = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
            EditUISchemaCommand editCommand = new EditUISchemaCommand(AppContainer.Config, m_prototypeGroup.Project.Name,
                        SchemaGroup.Prototype, m_prototypeGroup, m_newPrototypeGroup);
            comEditCommand.AddCommand(editCommand);

            LogMessageEditCommand logMsgEditCommand = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, "added recordset entry  '" + newRSEntry.Name + "' to " + m_recordsetEntry.Path);
            comEditCommand.AddCommand(logMsgEditCommand);

            // The dialog's completion delegate travels as the context object; no busy indicator is
            // started for this path.
            AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(comEditCommand, AddRecordsetDataCompleteCallback, Dispatcher, editSchemaEntryComplete);   // NO longer just execute, must check with server to make sure prototype is not in use

            return true;
        }

        /// <summary>
        /// Inserts newRSEntry at index and then renumbers all children. Add, edit and both moves
        /// use it on the clone as well as on the live schema.
        /// </summary>
        private void AddRecordsetEntryToSchema(UISchema prototypeRSEntry, UISchema newRSEntry, int index)
        {
            prototypeRSEntry.InsertChild(newRSEntry, index);
            UpdateRecordsetEntryPositions(prototypeRSEntry);
        }

        /// <summary>
        /// Writes each child's index into its RecordSetEntry Position. Example: inserting X at 1
        /// into [A, B] gives [A, X, B] with positions 0, 1, 2.
        /// </summary>
        private void UpdateRecordsetEntryPositions(UISchema prototypeRSEntry)
        {
            for (int i = 0; i < prototypeRSEntry.GetChildCount(); ++i)
            {
                UIPrototypeSchemaEntry child = prototypeRSEntry.GetChild(i) as UIPrototypeSchemaEntry;
                if (child != null)
                {
                    // Position is written on the object returned by Clone, which replaces the
                    // entry's previous Data; children whose data is not a RecordSetEntry still get
                    // the replacement but keep their position.
                    child.Data = child.Data.Clone() as SchemaEntry;
                    RecordSetEntry rse = child.Data as RecordSetEntry;
                    if (rse != null)
                    {
                        rse.Position = i;
                    }
                }
            }
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison against direct children only.
        /// </summary>
        private bool IsNameDuplicate(UISchema prototypeRSEntry, string name)
        {
            foreach (UISchema child in prototypeRSEntry.Children)
            {
                if (child.Name == name)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same mapping as AddRecordsetCompleteCallback, reported through the new-entry dialog's
        /// delegate: success inserts the column locally, failures pass their message and, for a
        /// non-empty SFQ, the endpoint paths.
        /// </summary>
        private void AddRecordsetDataCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            SchemaEntryContent.EditSchemaEntryCompleteDelegate editSchemaEntryComplete = contextObj as SchemaEntryContent.EditSchemaEntryCompleteDelegate;

            switch (response.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    {
                        AddRecordsetDataToLocalSchema(editSchemaEntryComplete);
                        m_newPrototypeGroup = null;
                        break;
                    }
                case CommandResponse.CommandStatus.LockFailed:
                    {
                        LockFailedResponse resp = response as LockFailedResponse;
                        editSchemaEntryComplete(false, "Failed to acquire locks!" + resp.GetDetails(), null);
                        break;
                    }
                case CommandResponse.CommandStatus.SFQNotEmpty:
                    {
                        SFQNotEmptyResponse resp = response as SFQNotEmptyResponse;
                        if (resp != null)
                        {
                            string msg = "The schema edit failed because messages are in process for one or more dependent endpoints.";
                            editSchemaEntryComplete(false, msg, resp.EndpointPaths);
                        }
                        break;
                    }
                default:
                    {
                        editSchemaEntryComplete(false, "Edit schema failed!", null);
                        break;
                    }
            }
        }

        /// <summary>
        /// Repeats a successful column add on the live schema, then reports success to the dialog.
        /// A recordset that had no columns is handled by re-resolving the whole group and rebinding
        /// the grid, with its row expanded once containers exist; otherwise the new column is
        /// inserted at m_recordsetEditIndex.
        /// </summary>
        private void AddRecordsetDataToLocalSchema(SchemaEntryContent.EditSchemaEntryCompleteDelegate editSchemaEntryComplete)
        {
            if (m_requiredEdits != null && m_recordsetEntry != null)
            {
                // First column of this recordset: the group is rebuilt from the configuration
                // instead of inserting locally.
                if (m_recordsetEntry.GetChildCount() == 0)
                {
                    m_recordsetEntryName = m_recordsetEntry.Name;
                    // Attached before the grid is rebound, so the container generation started by
                    // the new items source triggers ExpandRecordset.
                    paramGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
                    string prototypeName = m_prototype.Name;
                    // The fresh group replaces m_prototypeGroup, and m_prototype is looked up
                    // again by name in it.
                    UISchema newGroup = AppContainer.Config.ResolveUIPrototype(m_prototypeGroup.Path);
                    m_prototypeGroup = newGroup;
                    m_prototype = m_prototypeGroup.FindChild(prototypeName);
                    paramGrid.HierarchalItemsSource = m_prototype.Children;

                    foreach (UISchema child in m_prototype.Children)
                    {
                        UIPrototypeSchemaEntry rsEntry = child as UIPrototypeSchemaEntry;
                        // m_recordsetEntry is switched to the matching recordset of the fresh
                        // group; if none matches it keeps the old object.
                        if (rsEntry != null && rsEntry.Name == m_recordsetEntryName && rsEntry.RecordSet)
                        {
                            m_recordsetEntry = child as UIPrototypeSchemaEntry;
                            break;
                        }
                    }

                    // Further adds now append at the end of the refreshed recordset.
                    m_recordsetEditIndex = m_recordsetEntry.GetChildCount();
                }
                else
                {
                    // Built from the entry prepared in AddRecordsetData, then inserted at the
                    // stored index with positions renumbered.
                    UIPrototypeSchemaEntry addedEntry = m_recordsetEntry.CreateChild(m_requiredEdits[0]) as UIPrototypeSchemaEntry;
                    AddRecordsetEntryToSchema(m_recordsetEntry, addedEntry, m_recordsetEditIndex);

                    // Moves the index past the inserted column so a further add goes after it.
                    // Example: index 1 in [A, B, C] inserts X to give [A, X, B, C] and the index
                    // becomes 2, so Y then gives [A, X, Y, B, C].
                    ++m_recordsetEditIndex;
                }
            }

            editSchemaEntryComplete(true, "", null);
        }

        // note: only deletes recordset entries at recordset level
        private void DeleteRecordsetDataCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled with EDIT permission when every selected row is a column whose parent is a
            // writable recordset; one row failing the test disables it.
            if (paramGrid.SelectedItem != null && paramGrid.SelectedItems.Count > 0 && AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                bool selectionIsGood = true;
                foreach (TreeListBoxInfo info in paramGrid.SelectedItems)
                {
                    UIPrototypeSchemaEntry child = info.DataItem as UIPrototypeSchemaEntry;
                    if (child == null)
                    {
                        selectionIsGood = false;
                        break;
                    }
                    UIPrototypeSchemaEntry parent = child.Parent as UIPrototypeSchemaEntry;
                    if (parent == null || !parent.RecordSet || parent.RecordSetReadOnly)
                    {
                        selectionIsGood = false;
                        break;
                    }
                }

                if (selectionIsGood)
                {
                    e.CanExecute = true;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// After confirmation, removes every selected column by name from the clone's copy of one
        /// recordset, renumbers the remaining positions, blocks the UI and sends the edit with a
        /// log message. The recordset is taken from the parent of the grid's SelectedItem.
        /// </summary>
        private void DeleteRecordsetDataCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (AppContainer.ShowMessageBox("Would you like to delete the selected recordset entries?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return;
            }

            VirtualizingStackPanel stackPanel = VisualUtility.FindVisualChild<VirtualizingStackPanel>(paramGrid);
            if (stackPanel == null)
            {
                return;
            }

            TreeListBoxInfo info = paramGrid.SelectedItem as TreeListBoxInfo;
            UIPrototypeSchemaEntry uiPrototypeEntry = info.DataItem as UIPrototypeSchemaEntry;
            UIPrototypeSchemaEntry parent = uiPrototypeEntry.Parent as UIPrototypeSchemaEntry;
            // Remembered for the log text and for DeleteRecordsetDataFromLocalSchema.
            m_recordsetEntry = parent;

            m_newPrototypeGroup = m_prototypeGroup.Clone() as UIPrototypeGroup;
            UISchema newUIPrototypeSchema = m_newPrototypeGroup.FindChild(m_prototype.Name);
            UISchema newRSEntry = newUIPrototypeSchema.FindChild(parent.Name);
            m_requiredEdits = new ObsConfigObjCollection<UIPrototypeSchemaEntry>();

            string names = "";
            bool firstName = true; 
            foreach (TreeListBoxInfo tinfo in paramGrid.SelectedItems)
            {
                UIPrototypeSchemaEntry child = tinfo.DataItem as UIPrototypeSchemaEntry;
                // Removal is by name from the clone's copy of the recordset.
                newRSEntry.RemoveChild(child.Name);
                m_requiredEdits.Add(child);

                if (firstName)
                {
                    firstName = false;
                }
                else
                {
                    names += ", ";
                }
                names += child.Name;        

            }

            // Renumbers after the removals. Example: removing B from [A, B, C] leaves [A, C] with
            // positions 0 and 1.
            UpdateRecordsetEntryPositions(newRSEntry);

            // Blocks the UI until DeleteRecordsetDataCompleteCallback calls StopBlocking.
            busy.StartBlocking("Saving schema changes...");

            CompositeEditCommand comEditCommand = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
            EditUISchemaCommand editCommand = new EditUISchemaCommand(AppContainer.Config, m_prototypeGroup.Project.Name,
                        SchemaGroup.Prototype, m_prototypeGroup, m_newPrototypeGroup);
            comEditCommand.AddCommand(editCommand);

            string deleteMsg;

            if (m_requiredEdits.Count > 1)
            {
                deleteMsg = "deleted recordset entries: ";
            }
            else
            {
                deleteMsg = "deleted recordset entry: ";
            }


            LogMessageEditCommand logMsgEditCommand = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, deleteMsg + names + " from " + m_recordsetEntry.Path);
            comEditCommand.AddCommand(logMsgEditCommand);
            AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(comEditCommand, DeleteRecordsetDataCompleteCallback, Dispatcher, null);   // NO longer just execute, must check with server to make sure prototype is not in use
        }

        /// <summary>
        /// Unblocks the UI, then on success repeats the removal locally; failures are shown in
        /// message boxes, with the dependencies pane opened for a non-empty SFQ.
        /// </summary>
        private void DeleteRecordsetDataCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            busy.StopBlocking();

            switch (response.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    {
                        DeleteRecordsetDataFromLocalSchema();
                        m_newPrototypeGroup = null;
                        break;
                    }
                case CommandResponse.CommandStatus.LockFailed:
                    {
                        LockFailedResponse resp = response as LockFailedResponse;
                        AppContainer.ShowMessageBox("Failed to acquire locks!" + resp.GetDetails(), "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        break;
                    }
                case CommandResponse.CommandStatus.SFQNotEmpty:
                    {
                        SFQNotEmptyResponse resp = response as SFQNotEmptyResponse;
                        if (resp != null)
                        {
                            AppContainer.ShowMessageBox("The schema edit failed because messages are in process for one or more dependent endpoints.", "Warning");
                            ViewPane pane = AppContainer.layout.OpenSFQDependenciesPane(0, 0, HorizontalAlignment.Left, VerticalAlignment.Top);
                            if (pane.Content is SFQDependencyContent)
                            {
                                (pane.Content as SFQDependencyContent).FillSFQDependencyList(resp.EndpointPaths);
                            }
                        }
                        break;
                    }
                default:
                    {
                        AppContainer.ShowMessageBox("Edit schema failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        break;
                    }
            }
        }

        /// <summary>
        /// Removes the deleted columns from the live recordset, then tries to keep the grid
        /// selection at the same row index. An emptied recordset causes the group to be re-resolved
        /// and the grid rebound; otherwise the remaining columns are renumbered.
        /// </summary>
        private void DeleteRecordsetDataFromLocalSchema()
        {
            if (m_requiredEdits != null && m_recordsetEntry != null)
            {
                // Read before the removal, while the selected row still exists.
                int editIndex = paramGrid.SelectedIndex;

                foreach (UIPrototypeSchemaEntry se in m_requiredEdits)
                {
                    m_recordsetEntry.RemoveChild(se.Name);
                }

                // No columns left: the group is reloaded from the configuration and the grid
                // rebound to the fresh prototype's children.
                if (m_recordsetEntry.GetChildCount() == 0)
                {
                    string prototypeName = m_prototype.Name;
                    UISchema newGroup = AppContainer.Config.ResolveUIPrototype(m_prototypeGroup.Path);
                    m_prototypeGroup = newGroup;
                    m_prototype = m_prototypeGroup.FindChild(prototypeName);
                    paramGrid.HierarchalItemsSource = m_prototype.Children;
                }
                else
                {
                    UpdateRecordsetEntryPositions(m_recordsetEntry);
                }

                // Keeps the same row index when it still exists, otherwise selects the last row.
                // Example: row 4 of 5 selected and two rows removed leaves 3 rows, so row 2 is
                // selected.
                if (editIndex < paramGrid.Items.Count)
                {
                    paramGrid.SelectedIndex = editIndex;
                }
                else
                {
                    paramGrid.SelectedIndex = paramGrid.Items.Count - 1;
                }

                m_requiredEdits = null;
                m_recordsetEntry = null;
            }
        }

        private void EditRecordsetDataCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled for exactly one selected column (not a recordset) whose parent recordset is
            // writable.
            if (paramGrid.SelectedItem != null && paramGrid.SelectedItems.Count == 1 && AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                TreeListBoxInfo info = paramGrid.SelectedItem as TreeListBoxInfo;
                UIPrototypeSchemaEntry uiPrototypeEntry = info.DataItem as UIPrototypeSchemaEntry;
                if (uiPrototypeEntry != null && !uiPrototypeEntry.RecordSet)
                {
                    UIPrototypeSchemaEntry parent = uiPrototypeEntry.Parent as UIPrototypeSchemaEntry;
                    if (parent != null && parent.RecordSet && !parent.RecordSetReadOnly)
                    {
                        e.CanExecute = true;
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the selected column's index in its recordset and opens the "Edit Recordset Entry"
        /// dialog filled with the column's current name and type; the dialog's SchemaEntryContent
        /// calls EditRecordsetData. The double-click handler also calls this directly with null
        /// arguments, which are not used.
        /// </summary>
        private void EditRecordsetDataCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                return;
            }

            if (paramGrid.SelectedItems.Count != 1)
            {
                return;
            }

            TreeListBoxInfo info = paramGrid.SelectedItem as TreeListBoxInfo;
            UIPrototypeSchemaEntry uiPrototypeEntry = info.DataItem as UIPrototypeSchemaEntry;
            if (uiPrototypeEntry == null || uiPrototypeEntry.RecordSet)
            {
                return;
            }
            UIPrototypeSchemaEntry parent = uiPrototypeEntry.Parent as UIPrototypeSchemaEntry;
            if (parent == null || !parent.RecordSet || parent.RecordSetReadOnly)
            {
                return;
            }

            m_recordsetEntry = parent;

            m_recordsetEditIndex = -1;

            for (int i = 0; i < parent.GetChildCount(); ++i)
            {
                if (parent.GetChild(i).Name == uiPrototypeEntry.Name)
                {
                    m_recordsetEditIndex = i;
                    break;
                }
            }

            // Couldn't find recordset entry
            if (m_recordsetEditIndex == -1)
            {
                return;
            }

            ViewPane selectedEntryPane = new ViewPane();
            selectedEntryPane.Title = "Edit Recordset Entry";
            selectedEntryPane.Serialize = false;

            SchemaEntryContent content = new SchemaEntryContent(EditRecordsetData);

            selectedEntryPane.Content = content;

            content.InitializeContent(uiPrototypeEntry.Name, uiPrototypeEntry.Data.Type);

            content.Host = selectedEntryPane;

            selectedEntryPane.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            Vector offset = VisualUtility.GetOffset(m_host, paramGrid);
            selectedEntryPane.XOffset = m_host.XOffset - paramGrid.ActualWidth;
            selectedEntryPane.YOffset = m_host.YOffset + offset.Y - selectedEntryPane.DesiredSize.Height / 2 + paramGrid.ActualHeight / 2;
            // Unlike the add dialogs, this one is aligned right rather than taking the host's
            // alignment.
            selectedEntryPane.HorizontalAlignment = HorizontalAlignment.Right;

            AppContainer.layout.AddPaneWithoutPositioning(selectedEntryPane);
            m_host.OpenModalChild(selectedEntryPane);
        }

        /// <summary>
        /// Validates the new name, builds a replacement RecordSetEntry at the same index, swaps it
        /// into the clone's copy of the recordset and sends the edit together with any schema
        /// update commands of dependent objects. When running dependents would have to stop, the
        /// user is asked first. Returns false with err on a validation or update failure, or with
        /// an empty err when the user declines.
        /// </summary>
        private bool EditRecordsetData(string name, Config.BaseType type, out string err, SchemaEntryContent.EditSchemaEntryCompleteDelegate editSchemaEntryComplete)
        {
            err = "";

            if (name == "ROWCOUNT")
            {
                err = "ROWCOUNT is not allowed as a recordset entry name.";
                return false;
            }

            UISchema uiPrototypeEntry = m_recordsetEntry.GetChild(m_recordsetEditIndex);
            // The duplicate check only runs when the name changes. Example: keeping "Id" and
            // changing only its type passes; renaming "Id" to an existing "Qty" fails with
            // "Duplicate name."
            if (name != uiPrototypeEntry.Name && IsNameDuplicate(m_recordsetEntry, name))
            {
                err = "Duplicate name.";
                return false;
            }

            m_newPrototypeGroup = m_prototypeGroup.Clone() as UIPrototypeGroup;
            // Created from the live recordset but not inserted; the live replacement happens in
            // EditRecordsetDataInLocalSchema.
            UIPrototypeSchemaEntry newRSEntry = m_recordsetEntry.CreateChild(name) as UIPrototypeSchemaEntry;
            newRSEntry.Data = new RecordSetEntry(m_recordsetEntry.Name + "\\" + name, m_recordsetEditIndex, new DataType(type));
            newRSEntry.Data.Direction = ParameterDirection.Output;
            newRSEntry.Data.Type.ArrayDims = new int[1] { 1 };

            m_requiredEdits = new ObsConfigObjCollection<UIPrototypeSchemaEntry>();
            m_requiredEdits.Add(newRSEntry);

            UISchema newUIPrototypeSchema = m_newPrototypeGroup.FindChild(m_prototype.Name);
            UISchema newRSParent = newUIPrototypeSchema.FindChild(m_recordsetEntry.Name);
            UISchema addedRSEntry = newRSParent.CreateChild(newRSEntry);
            // The old column is removed first and the replacement inserted at the same index, so
            // column order is kept.
            newRSParent.RemoveChild(m_recordsetEditIndex);

            AddRecordsetEntryToSchema(newRSParent, addedRSEntry, m_recordsetEditIndex);

            CompositeEditCommand comEditCommand = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
            EditUISchemaCommand editCommand = new EditUISchemaCommand(AppContainer.Config, m_prototypeGroup.Project.Name,
                        SchemaGroup.Prototype, m_prototypeGroup, m_newPrototypeGroup);
            comEditCommand.AddCommand(editCommand);

            var dragDropCommandFactory = new UICommandFactory(new UIConfigObjectFactory());
            // Unlike add, delete and move, an edit asks the clone for further schema update
            // commands for the same composite command; if that fails, its err goes back to the
            // dialog.
            if (!m_newPrototypeGroup.GetSchemaUpdateCommands(AppContainer.Config, dragDropCommandFactory, comEditCommand, out err))
            {
                return false;
            }

            // The prompt only appears when running stop entries exist; any answer other than Yes
            // cancels with an empty error.
            if (comEditCommand.AnyRunningStopEntries(AppContainer.Config) &&
                AppContainer.ShowMessageBox("Schema has dependent objects.\nDo you wish to stop the following objects and update the schema?\n" + comEditCommand.GetStopTriggersWarningList(AppContainer.Config),
                    "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                err = "";
                return false;
            }

            LogMessageEditCommand logMsgEditCommand = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, "edited recordset entry  '" + newRSEntry.Name + "' in " + m_recordsetEntry.Path);
            comEditCommand.AddCommand(logMsgEditCommand);

            AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(comEditCommand, EditRecordsetDataCompleteCallback, Dispatcher, editSchemaEntryComplete);   // NO longer just execute, must check with server to make sure prototype is not in use

            return true;
        }

        /// <summary>
        /// Same mapping as AddRecordsetDataCompleteCallback, but success replaces the column in the
        /// live schema.
        /// </summary>
        private void EditRecordsetDataCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            SchemaEntryContent.EditSchemaEntryCompleteDelegate editSchemaEntryComplete = contextObj as SchemaEntryContent.EditSchemaEntryCompleteDelegate;

            switch (response.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    {
                        EditRecordsetDataInLocalSchema(editSchemaEntryComplete);
                        m_newPrototypeGroup = null;
                        break;
                    }
                case CommandResponse.CommandStatus.LockFailed:
                    {
                        LockFailedResponse resp = response as LockFailedResponse;
                        editSchemaEntryComplete(false, "Failed to acquire locks!" + resp.GetDetails(), null);
                        break;
                    }
                case CommandResponse.CommandStatus.SFQNotEmpty:
                    {
                        SFQNotEmptyResponse resp = response as SFQNotEmptyResponse;
                        if (resp != null)
                        {
                            string msg = "The schema edit failed because messages are in process for one or more dependent endpoints.";
                            editSchemaEntryComplete(false, msg, resp.EndpointPaths);
                        }
                        break;
                    }
                default:
                    {
                        editSchemaEntryComplete(false, "Edit schema failed!", null);
                        break;
                    }
            }
        }

        /// <summary>
        /// Swaps the live column at m_recordsetEditIndex for one built from the prepared entry,
        /// renumbers positions, restores the grid's row selection and reports success to the
        /// dialog.
        /// </summary>
        private void EditRecordsetDataInLocalSchema(SchemaEntryContent.EditSchemaEntryCompleteDelegate editSchemaEntryComplete)
        {
            if (m_requiredEdits != null && m_recordsetEntry != null)
            {
                // Read before the swap so the same grid row can be selected again afterwards.
                int editIndex = paramGrid.SelectedIndex;
                m_recordsetEntry.RemoveChild(m_recordsetEditIndex);
                UIPrototypeSchemaEntry addedEntry = m_recordsetEntry.CreateChild(m_requiredEdits[0]) as UIPrototypeSchemaEntry;
                AddRecordsetEntryToSchema(m_recordsetEntry, addedEntry, m_recordsetEditIndex);

                paramGrid.SelectedIndex = editIndex;
                m_requiredEdits = null;
                m_recordsetEntry = null;
            }

            editSchemaEntryComplete(true, "", null);
        }

        private void MoveRecordsetDataUpCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled for one selected column of a writable recordset that is not already first;
            // index stays -1 when the name isn't found, which also disables it.
            if (paramGrid.SelectedItem != null && paramGrid.SelectedItems.Count == 1 && AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                TreeListBoxInfo info = paramGrid.SelectedItem as TreeListBoxInfo;
                UIPrototypeSchemaEntry uiPrototypeEntry = info.DataItem as UIPrototypeSchemaEntry;
                if (uiPrototypeEntry != null && !uiPrototypeEntry.RecordSet)
                {
                    UIPrototypeSchemaEntry parent = uiPrototypeEntry.Parent as UIPrototypeSchemaEntry;
                    if (parent != null && parent.RecordSet && !parent.RecordSetReadOnly)
                    {
                        int index = -1;

                        for (int i = 0; i < parent.GetChildCount(); ++i)
                        {
                            if (parent.GetChild(i).Name == uiPrototypeEntry.Name)
                            {
                                index = i;
                                break;
                            }
                        }

                        if (index > 0)
                        {
                            e.CanExecute = true;
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selected column one place up: it is removed from the clone's copy of the
        /// recordset and re-inserted one index lower, then the edit is sent with a log message.
        /// MoveRecordsetDataUpInLocalSchema repeats the move locally on success.
        /// </summary>
        private void MoveRecordsetDataUpCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                return;
            }

            if (paramGrid.SelectedItems.Count != 1)
            {
                return;
            }

            VirtualizingStackPanel stackPanel = VisualUtility.FindVisualChild<VirtualizingStackPanel>(paramGrid);
            if (stackPanel == null)
            {
                return;
            }

            TreeListBoxInfo info = paramGrid.SelectedItem as TreeListBoxInfo;
            UIPrototypeSchemaEntry uiPrototypeEntry = info.DataItem as UIPrototypeSchemaEntry;
            if (uiPrototypeEntry == null || uiPrototypeEntry.RecordSet)
            {
                return;
            }
            UIPrototypeSchemaEntry parent = uiPrototypeEntry.Parent as UIPrototypeSchemaEntry;
            if (parent == null || !parent.RecordSet)
            {
                return;
            }

            m_recordsetEntry = parent;

            m_recordsetEditIndex = -1;

            for (int i = 0; i < parent.GetChildCount(); ++i)
            {
                if (parent.GetChild(i).Name == uiPrototypeEntry.Name)
                {
                    m_recordsetEditIndex = i;
                    break;
                }
            }

            // Couldn't find recordset entry or is at top of list
            if (m_recordsetEditIndex <= 0)
            {
                return;
            }

            // Saved so the callback can select the row the column moves to.
            m_selectIndex = paramGrid.SelectedIndex;

            m_newPrototypeGroup = m_prototypeGroup.Clone() as UIPrototypeGroup;
            UISchema newUIPrototypeSchema = m_newPrototypeGroup.FindChild(m_prototype.Name);
            UISchema newRSEntry = newUIPrototypeSchema.FindChild(parent.Name);
            UISchema movedRSEntry = newRSEntry.GetChild(m_recordsetEditIndex);
            newRSEntry.RemoveChild(m_recordsetEditIndex);

            // Example: [A, B, C] with B at 1 becomes [A, C] after the removal and [B, A, C] after
            // inserting at 0, positions renumbered.
            AddRecordsetEntryToSchema(newRSEntry, movedRSEntry, m_recordsetEditIndex - 1);

            // Blocks the UI until MoveRecordsetDataUpCompleteCallback calls StopBlocking.
            busy.StartBlocking("Saving schema changes...");

            CompositeEditCommand comEditCommand = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
            EditUISchemaCommand editCommand = new EditUISchemaCommand(AppContainer.Config, m_prototypeGroup.Project.Name,
                        SchemaGroup.Prototype, m_prototypeGroup, m_newPrototypeGroup);
            comEditCommand.AddCommand(editCommand);

            LogMessageEditCommand logMsgEditCommand = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, "moved recordset entry  '" + movedRSEntry.Name + "' in " + m_recordsetEntry.Path);
            comEditCommand.AddCommand(logMsgEditCommand);

            AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(comEditCommand, MoveRecordsetDataUpCompleteCallback, Dispatcher, null);   // NO longer just execute, must check with server to make sure prototype is not in use
        }

        /// <summary>
        /// Unblocks the UI, then on success applies the move locally; failures are shown in message
        /// boxes, with the dependencies pane opened for a non-empty SFQ.
        /// </summary>
        private void MoveRecordsetDataUpCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            busy.StopBlocking();

            switch (response.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    {
                        MoveRecordsetDataUpInLocalSchema();
                        m_newPrototypeGroup = null;
                        break;
                    }
                case CommandResponse.CommandStatus.LockFailed:
                    {
                        LockFailedResponse resp = response as LockFailedResponse;
                        AppContainer.ShowMessageBox("Failed to acquire locks!" + resp.GetDetails(), "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        break;
                    }
                case CommandResponse.CommandStatus.SFQNotEmpty:
                    {
                        SFQNotEmptyResponse resp = response as SFQNotEmptyResponse;
                        if (resp != null)
                        {
                            AppContainer.ShowMessageBox("The schema edit failed because messages are in process for one or more dependent endpoints.", "Warning");
                            ViewPane pane = AppContainer.layout.OpenSFQDependenciesPane(0, 0, HorizontalAlignment.Left, VerticalAlignment.Top);
                            if (pane.Content is SFQDependencyContent)
                            {
                                (pane.Content as SFQDependencyContent).FillSFQDependencyList(resp.EndpointPaths);
                            }
                        }
                        break;
                    }
                default:
                    {
                        AppContainer.ShowMessageBox("Edit schema failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        break;
                    }
            }
        }

        /// <summary>
        /// Performs the same removal and re-insertion on the live recordset and selects the grid
        /// row one above the row selected when the move started.
        /// </summary>
        private void MoveRecordsetDataUpInLocalSchema()
        {
            if (m_recordsetEntry != null)
            {
                UISchema movedEntry = m_recordsetEntry.GetChild(m_recordsetEditIndex);
                m_recordsetEntry.RemoveChild(m_recordsetEditIndex);
                AddRecordsetEntryToSchema(m_recordsetEntry, movedEntry, m_recordsetEditIndex - 1);
                paramGrid.SelectedIndex = m_selectIndex - 1;
                m_recordsetEntry = null;
            }
        }

        private void MoveRecordsetDataDownCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled for one selected column of a writable recordset that is found and is not
            // last. Example: with three columns only indices 0 and 1 qualify.
            if (paramGrid.SelectedItem != null && paramGrid.SelectedItems.Count == 1 && AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                TreeListBoxInfo info = paramGrid.SelectedItem as TreeListBoxInfo;
                UIPrototypeSchemaEntry uiPrototypeEntry = info.DataItem as UIPrototypeSchemaEntry;
                if (uiPrototypeEntry != null && !uiPrototypeEntry.RecordSet)
                {
                    UIPrototypeSchemaEntry parent = uiPrototypeEntry.Parent as UIPrototypeSchemaEntry;
                    if (parent != null && parent.RecordSet && !parent.RecordSetReadOnly)
                    {
                        int index = -1;

                        for (int i = 0; i < parent.GetChildCount(); ++i)
                        {
                            if (parent.GetChild(i).Name == uiPrototypeEntry.Name)
                            {
                                index = i;
                                break;
                            }
                        }

                        if (index != -1 && index < parent.GetChildCount() - 1)
                        {
                            e.CanExecute = true;
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of the move-up command: the column is removed from the clone's copy and
        /// re-inserted one index higher, then the edit is sent; MoveRecordsetDataDownInLocalSchema
        /// repeats it on success.
        /// </summary>
        private void MoveRecordsetDataDownCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                return;
            }

            if (paramGrid.SelectedItems.Count != 1)
            {
                return;
            }

            VirtualizingStackPanel stackPanel = VisualUtility.FindVisualChild<VirtualizingStackPanel>(paramGrid);
            if (stackPanel == null)
            {
                return;
            }

            TreeListBoxInfo info = paramGrid.SelectedItem as TreeListBoxInfo;
            UIPrototypeSchemaEntry uiPrototypeEntry = info.DataItem as UIPrototypeSchemaEntry;
            if (uiPrototypeEntry == null || uiPrototypeEntry.RecordSet)
            {
                return;
            }
            UIPrototypeSchemaEntry parent = uiPrototypeEntry.Parent as UIPrototypeSchemaEntry;
            if (parent == null || !parent.RecordSet)
            {
                return;
            }

            m_recordsetEntry = parent;

            m_recordsetEditIndex = -1;

            for (int i = 0; i < parent.GetChildCount(); ++i)
            {
                if (parent.GetChild(i).Name == uiPrototypeEntry.Name)
                {
                    m_recordsetEditIndex = i;
                    break;
                }
            }

            // Couldn't find recordset entry or is at bottom of list
            if (m_recordsetEditIndex == -1 || m_recordsetEditIndex >= parent.GetChildCount() - 1)
            {
                return;
            }

            m_selectIndex = paramGrid.SelectedIndex;

            m_newPrototypeGroup = m_prototypeGroup.Clone() as UIPrototypeGroup;
            UISchema newUIPrototypeSchema = m_newPrototypeGroup.FindChild(m_prototype.Name);
            UISchema newRSEntry = newUIPrototypeSchema.FindChild(parent.Name);
            UISchema movedRSEntry = newRSEntry.GetChild(m_recordsetEditIndex);
            newRSEntry.RemoveChild(m_recordsetEditIndex);

            // Example: [A, B, C] with B at 1 becomes [A, C] after the removal and [A, C, B] after
            // inserting at 2.
            AddRecordsetEntryToSchema(newRSEntry, movedRSEntry, m_recordsetEditIndex + 1);

            busy.StartBlocking("Saving schema changes...");

            CompositeEditCommand comEditCommand = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
            EditUISchemaCommand editCommand = new EditUISchemaCommand(AppContainer.Config, m_prototypeGroup.Project.Name,
                        SchemaGroup.Prototype, m_prototypeGroup, m_newPrototypeGroup);
            comEditCommand.AddCommand(editCommand);

            LogMessageEditCommand logMsgEditCommand = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, "moved recordset entry  '" + movedRSEntry.Name + "' in " + m_recordsetEntry.Path);
            comEditCommand.AddCommand(logMsgEditCommand);

            AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(comEditCommand, MoveRecordsetDataDownCompleteCallback, Dispatcher, null);   // NO longer just execute, must check with server to make sure prototype is not in use
        }

        /// <summary>
        /// Unblocks the UI, then on success applies the move locally; failures are shown in message
        /// boxes, with the dependencies pane opened for a non-empty SFQ.
        /// </summary>
        private void MoveRecordsetDataDownCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            busy.StopBlocking();

            switch (response.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    {
                        MoveRecordsetDataDownInLocalSchema();
                        m_newPrototypeGroup = null;
                        break;
                    }
                case CommandResponse.CommandStatus.LockFailed:
                    {
                        LockFailedResponse resp = response as LockFailedResponse;
                        AppContainer.ShowMessageBox("Failed to acquire locks!" + resp.GetDetails(), "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        break;
                    }
                case CommandResponse.CommandStatus.SFQNotEmpty:
                    {
                        SFQNotEmptyResponse resp = response as SFQNotEmptyResponse;
                        if (resp != null)
                        {
                            AppContainer.ShowMessageBox("The schema edit failed because messages are in process for one or more dependent endpoints.", "Warning");
                            ViewPane pane = AppContainer.layout.OpenSFQDependenciesPane(0, 0, HorizontalAlignment.Left, VerticalAlignment.Top);
                            if (pane.Content is SFQDependencyContent)
                            {
                                (pane.Content as SFQDependencyContent).FillSFQDependencyList(resp.EndpointPaths);
                            }
                        }
                        break;
                    }
                default:
                    {
                        AppContainer.ShowMessageBox("Edit schema failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        break;
                    }
            }
        }

        /// <summary>
        /// Performs the same move on the live recordset and selects the grid row one below the row
        /// selected when the move started.
        /// </summary>
        private void MoveRecordsetDataDownInLocalSchema()
        {
            if (m_recordsetEntry != null)
            {
                UISchema movedEntry = m_recordsetEntry.GetChild(m_recordsetEditIndex);
                m_recordsetEntry.RemoveChild(m_recordsetEditIndex);
                AddRecordsetEntryToSchema(m_recordsetEntry, movedEntry, m_recordsetEditIndex + 1);
                paramGrid.SelectedIndex = m_selectIndex + 1;

                m_recordsetEntry = null;
            }
        }

        #region IKeyContent Members

        /// <summary>
        /// The key is a one-element array holding the group path, or null when no group is loaded;
        /// CreateKeyContent builds the same shape from a bare path without an instance.
        /// </summary>
        public string[] GetKeyContent()
        {
            if (m_prototypeGroup != null)
            {
                string[] retval = { m_prototypeGroup.Path };
                return retval;
            }

            return null;
        }

        public static string[] CreateKeyContent(string path)
        {
            string[] retval = { path };
            return retval;
        }

        #endregion

        #region IXMLExportable Members

        /// <summary>
        /// Writes a PrototypeContent element with the group path as Prototype and the selected
        /// prototype's name as PrototypeName; each attribute is left out when its field is null.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement e = doc.CreateElement("PrototypeContent");

            if (m_prototypeGroup != null)
            {
                e.SetAttribute("Prototype", m_prototypeGroup.Path);
            }
            if (m_prototype != null)
            {
                e.SetAttribute("PrototypeName", m_prototype.Name);
            }

            return e;
        }

        /// <summary>
        /// Reverses Export: XmlElement.GetAttribute returns an empty string for a missing
        /// attribute, so a missing PrototypeName just keeps the first-row selection. Any failure is
        /// rethrown as an XmlException with the original exception as inner exception.
        /// </summary>
        public void Import(XmlElement elem)
        {
            try
            {
                InitializeContent(elem.GetAttribute("Prototype"), elem.GetAttribute("PrototypeName"));
            }
            catch (Exception e)
            {
                throw new XmlException("An error occured while parsing a PrototypeContent object.", e);
            }
        }

        #endregion

        #region "context help"
        /// <summary>
        /// Opens the help page for prototypes and records the access with a system log command sent
        /// without a completion callback.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Help.ShowContextHelp(AppContainer.configWindow, ContextIDs.Prototypes);

            //log the help in Transaction Log
            string logDetail = "Help Page: Procedures/Functions Details, accessed from Procedures/Functions Details Page";
            LogMessageEditCommand logMsgEditCommand = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, logDetail);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(logMsgEditCommand, null, Dispatcher, null);
        }
        #endregion

        #region "delegate for recordset name selection"

        /// <summary>
        /// Delegate type used to queue ExpandRecordset on the dispatcher.
        /// </summary>
        private delegate void ExpandRecordsetDelegate();
        /// <summary>
        /// Waits for the grid to finish generating containers after AddRecordsetDataToLocalSchema
        /// rebinds it. Other statuses are ignored; once containers exist the handler unsubscribes
        /// itself (a new delegate for the same method and target compares equal) and queues
        /// ExpandRecordset at Normal priority.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            ItemContainerGenerator item = sender as ItemContainerGenerator;
            if (item.Status != GeneratorStatus.ContainersGenerated)
            {
                return;
            }
            item.StatusChanged -= new EventHandler(ItemContainerGenerator_StatusChanged);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ExpandRecordsetDelegate(ExpandRecordset));
        }

        /// <summary>
        /// Expands the row of the recordset named m_recordsetEntryName so its new first column is
        /// visible, then gives focus back to the new-entry dialog if one was opened.
        /// </summary>
        private void ExpandRecordset()
        {
            foreach (object row in paramGrid.Items)
            {
                TreeListBoxInfo info = row as TreeListBoxInfo;
                UISchema s = info.DataItem as UISchema;
                UIPrototypeSchemaEntry uiPrototypeEntry = s as UIPrototypeSchemaEntry;
                if (uiPrototypeEntry != null && uiPrototypeEntry.Name == m_recordsetEntryName && uiPrototypeEntry.RecordSet)
                {
                    TreeListBoxItem control = null;
                    // The row container is only available once generated, which is why this runs
                    // after ContainersGenerated.
                    control = paramGrid.ItemContainerGenerator.ContainerFromItem(info) as TreeListBoxItem;
                    if (control != null && s != null)
                    {
                        control.IsExpanded = true;
                        break;
                    }
                }
            }

            if (m_schemaEntryPane != null)
            {
                m_schemaEntryPane.Focus();
            }
        }
        #endregion

        /// <summary>
        /// A double click on text in a row runs the edit-column handler directly; CanExecute is not
        /// consulted, but the handler repeats its permission, single-selection and recordset checks
        /// itself.
        /// </summary>
        private void paramGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is TextBlock)
            {
                EditRecordsetDataCmd_Executed(null, null);
            }
        }

        /// <summary>
        /// Completion of the XML schema drop: unblocks the UI, applies the schema to the live entry
        /// on success, otherwise shows a message box and, for a non-empty SFQ, opens the
        /// dependencies pane.
        /// </summary>
        private void EditUISchemaCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            busy.StopBlocking();

            switch (response.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    {
                        MakeEditsToLocalSchema();
                        m_newPrototypeGroup = null;
                        break;
                    }
                case CommandResponse.CommandStatus.LockFailed:
                    {
                        LockFailedResponse resp = response as LockFailedResponse;
                        AppContainer.ShowMessageBox("Failed to acquire locks!" + resp.GetDetails(), "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        break;
                    }
                case CommandResponse.CommandStatus.SFQNotEmpty:
                    {
                        SFQNotEmptyResponse resp = response as SFQNotEmptyResponse;
                        if (resp != null)
                        {
                            AppContainer.ShowMessageBox("The XML schema update failed because messages are in process for one or more dependent endpoints.", "Warning");
                            ViewPane pane = AppContainer.layout.OpenSFQDependenciesPane(0, 0, HorizontalAlignment.Left, VerticalAlignment.Top);
                            if (pane.Content is SFQDependencyContent)
                            {
                                (pane.Content as SFQDependencyContent).FillSFQDependencyList(resp.EndpointPaths);
                            }
                        }
                        break;
                    }
                default:
                    {
                        AppContainer.ShowMessageBox("Edit database schema failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        break;
                    }
            }
        }

        /// <summary>
        /// Copies the dropped schema and its path onto the live entry saved in EditXmlSchemaPath,
        /// then clears the pending entry; nothing happens when no drop is pending.
        /// </summary>
        private void MakeEditsToLocalSchema()
        {
            if (m_xmlSchemaEdit != null)
            {
                SchemaEntry se = m_xmlSchemaEdit.Data;
                se.Type.XmlSchema = m_xmlSchema;
                se.Type.XmlSchemaPath = m_xmlSchema.Path;
                m_xmlSchemaEdit.XmlSchemaPath = m_xmlSchema.Path;
                m_xmlSchemaEdit = null;
            }
        }

        /// <summary>
        /// Recomputes the visibility of every recordset menu item from permission and the current
        /// selection each time the context menu opens. Without EDIT permission or a selected row
        /// everything is hidden; otherwise delete items depend on the whole selection, and add,
        /// edit and move items need exactly one selected entry.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (m_dynamicRecordset)
            {
                deleteRecordsetMenuItem.Visibility = Visibility.Collapsed;       // do not allow deleting lone recordset for dynamic recordsets
            }

            TreeListBoxInfo info = paramGrid.SelectedItem as TreeListBoxInfo;
            if (!AppContainer.CheckPermission(ProjectPermission.EDIT) || info == null)
            {
                deleteRecordsetMenuItem.Visibility = Visibility.Collapsed;
                addRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;
                deleteRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;
                editRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;

                separatorRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;
                moveupRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;
                movedownRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;
            }
            else
            {
                // First pass: the delete-recordset item needs every selected row to be a writable
                // recordset and, in addition, m_dynamicRecordset to be set.
                if (paramGrid.SelectedItems.Count > 0)
                {
                    bool selectionIsGood = true;
                    foreach (TreeListBoxInfo treeInfo in paramGrid.SelectedItems)
                    {
                        UIPrototypeSchemaEntry selectedEntry = treeInfo.DataItem as UIPrototypeSchemaEntry;
                        if (selectedEntry == null || !selectedEntry.RecordSet || selectedEntry.RecordSetReadOnly)
                        {
                            selectionIsGood = false;
                            break;
                        }
                    }

                    if (m_dynamicRecordset && selectionIsGood)
                    {
                        deleteRecordsetMenuItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        deleteRecordsetMenuItem.Visibility = Visibility.Collapsed;
                    }

                    // Second pass: the delete-column item needs every selected row to be a column
                    // of a writable recordset.
                    selectionIsGood = true;
                    foreach (TreeListBoxInfo treeInfo in paramGrid.SelectedItems)
                    {
                        UIPrototypeSchemaEntry selectedEntry = treeInfo.DataItem as UIPrototypeSchemaEntry;
                        if (selectedEntry == null)
                        {
                            selectionIsGood = false;
                            break;
                        }
                        UIPrototypeSchemaEntry parent = selectedEntry.Parent as UIPrototypeSchemaEntry;
                        if (parent == null || !parent.RecordSet || parent.RecordSetReadOnly)
                        {
                            selectionIsGood = false;
                            break;
                        }
                    }

                    if (selectionIsGood)
                    {
                        deleteRecordsetEntryMenuItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        deleteRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;
                    }
                }

                UIPrototypeSchemaEntry uiPrototypeEntry = info.DataItem as UIPrototypeSchemaEntry;
                // Add, edit and move items only apply to a single selected entry.
                if ((uiPrototypeEntry == null) || (paramGrid.SelectedItems.Count != 1))
                {
                    addRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;
                    editRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;

                    separatorRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;
                    moveupRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;
                    movedownRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;
                }
                else
                {
                    UIPrototypeSchemaEntry parent = uiPrototypeEntry.Parent as UIPrototypeSchemaEntry;
                    // Add-column appears for a writable recordset or for any column inside one,
                    // matching AddRecordsetDataCmd_CanExecute.
                    if (uiPrototypeEntry.RecordSet && !uiPrototypeEntry.RecordSetReadOnly
                        || (parent != null && parent.RecordSet && !parent.RecordSetReadOnly))
                    {
                        addRecordsetEntryMenuItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        addRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;
                    }

                    // Edit and move appear only for columns of a writable recordset; whether a
                    // move is possible at the ends of the list is decided by the move CanExecute
                    // handlers.
                    if (parent != null && parent.RecordSet && !parent.RecordSetReadOnly)
                    {
                        editRecordsetEntryMenuItem.Visibility = Visibility.Visible;

                        separatorRecordsetEntryMenuItem.Visibility = Visibility.Visible;
                        moveupRecordsetEntryMenuItem.Visibility = Visibility.Visible;
                        movedownRecordsetEntryMenuItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        editRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;

                        separatorRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;
                        moveupRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;
                        movedownRecordsetEntryMenuItem.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
    }
}

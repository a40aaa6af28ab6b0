/*
 * Builds a pane that lists every place a configuration item is used, and lets the user open the
 * using object or switch to the project that owns it. RefreshContent runs a ReferenceVisitor over
 * AppContainer.Config and turns each recorded usage into a CrossReference row. Each row's
 * constructor also adds its owning project to the shared Projects list that feeds the project
 * selector. The list view shows the collection through its default CollectionView, filtered by
 * MasterFilter from the typeMatch, nameMatch and projectMatch fields that the filter controls'
 * handlers set. Rows from another project go through SwitchProjects, which packs pane geometry and
 * filter state into a CrossReferenceContentInfo so that RestoreCrossReferencePane can reapply them
 * on the reopened pane.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.Security;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    public partial class CrossReferenceContent : ConfigToolContent, IPaneContent
    {
        /// <summary>
        /// Pane hosting this content. SwitchProjects reads its geometry, and
        /// RestoreCrossReferencePane must have it set before being called.
        /// </summary>
        private ViewPane m_host;
        /// <summary>
        /// Last pane geometry cached by SwitchProjects. If Host is null at that time, the previous
        /// values (zero at first) are what get saved.
        /// </summary>
        private double m_paneXoffset;
        private double m_paneYoffset;
        private double m_paneWidth;
        private double m_paneHeight;

        /// <summary>
        /// Current filter values read by MasterFilter. Null or empty means no filtering, and for
        /// project and type so does "All".
        /// </summary>
        private string projectMatch;
        private string nameMatch;
        private string typeMatch;
        public ObservableCollection<string> Projects { get; set; }

        public List<CrossReference> CrossReferenceCollection { get; set; }

        public CollectionView ViewSource { get; set; }

        /// <summary>
        /// Built fresh on each read. Apart from "All", each string equals a type label that
        /// RefreshContent gives to CrossReference, so picking one in the type filter matches rows
        /// by plain equality.
        /// </summary>
        public IEnumerable<String> DataTypes
        {
            get
            {
                return new List<String>() {
                    "All",
                    "AsciiSchemaEntry",
                    "BinarySchemaEntry",
                    "DatabaseColumnEntry",
                    "Endpoint",
                    "Map",
                    "MessagePath",
                    "Prototype",
                    "Tag",
                    "Trigger",
                    "XMLSchemaEntry"
                }.AsReadOnly();
            }
        }

        /// <summary>
        /// Projects must exist before InitializeComponent and RefreshContent, which fill it.
        /// RefreshContent runs before ViewSource is assigned, so its Refresh call and the selector
        /// handler are skipped here. The filter is then attached to the default view of the same
        /// list used as ItemsSource. That view is what the list view displays, so MasterFilter
        /// governs the visible rows.
        /// </summary>
        public CrossReferenceContent()
        {
            this.Projects = new ObservableCollection<string>();
            this.InitializeComponent();
            this.CrossReferenceCollection = new List<CrossReference>();

            this.RefreshContent();

            this.CRefContent.DataContext = this.CrossReferenceCollection;

            this.MainListView.ItemsSource = this.CrossReferenceCollection;

            this.ViewSource = (CollectionView)CollectionViewSource.GetDefaultView(this.CRefContent.DataContext);

            this.ViewSource.Filter = this.MasterFilter;
        }

        #region Accessors

        public ViewPane Host { get { return this.m_host; } set { this.m_host = value; } }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds all rows from scratch. CrossReferenceCollection is a plain List, so the view
        /// learns of the new contents only through the Refresh at the end. The ten blocks below
        /// differ only in which usage dictionary they read and which type label they pass. Each
        /// dictionary key is the path of the referenced item, and each usage under it becomes one
        /// row.
        /// </summary>
        private void RefreshContent()
        {
            CrossReferenceCollection.Clear();
            // projectMatch is copied first because clearing Projects and setting SelectedIndex can
            // run ProjectSelector_SelectionChanged, which would overwrite projectMatch with "All".
            String curProject = projectMatch;
            Projects.Clear();
            Projects.Add("All");
            ProjectSelector.SelectedIndex = 0;

            ReferenceVisitor refTable = new ReferenceVisitor();
            AppContainer.Config.accept(refTable);

            if (refTable.AsciiSchemaEntryUses.Count > 0)
            {
                foreach (var as_uses in refTable.AsciiSchemaEntryUses)
                {
                    String entry_path = as_uses.Key;
                    foreach (ReferenceVisitor.CUsage cusage in as_uses.Value)
                    {
                        CrossReferenceCollection.Add(new CrossReference(entry_path, "AsciiSchemaEntry", cusage, Projects));
                    }
                }
            }

            if (refTable.BinarySchemaEntryUses.Count > 0)
            {
                foreach (var bis_uses in refTable.BinarySchemaEntryUses)
                {
                    String entry_path = bis_uses.Key;
                    foreach (ReferenceVisitor.CUsage cusage in bis_uses.Value)
                    {
                        CrossReferenceCollection.Add(new CrossReference(entry_path, "BinarySchemaEntry", cusage, Projects));
                    }
                }
            }

            if (refTable.DBColUses.Count > 0)
            {
                foreach (var db_uses in refTable.DBColUses)
                {
                    String entry_path = db_uses.Key;
                    foreach (ReferenceVisitor.CUsage cusage in db_uses.Value)
                    {
                        CrossReferenceCollection.Add(new CrossReference(entry_path, "DatabaseColumnEntry", cusage, Projects));
                    }
                }
            }

            if (refTable.EndpointUses.Count > 0)
            {
                foreach (var ep_uses in refTable.EndpointUses)
                {
                    String entry_path = ep_uses.Key;
                    foreach (ReferenceVisitor.CUsage cusage in ep_uses.Value)
                    {
                        CrossReferenceCollection.Add(new CrossReference(entry_path, "Endpoint", cusage, Projects));
                    }
                }
            }

            if (refTable.MapUses.Count > 0)
            {
                foreach (var map_uses in refTable.MapUses)
                {
                    String entry_path = map_uses.Key;
                    foreach (ReferenceVisitor.CUsage cusage in map_uses.Value)
                    {
                        CrossReferenceCollection.Add(new CrossReference(entry_path, "Map", cusage, Projects));
                    }
                }
            }

            if (refTable.MessagePathUses.Count > 0)
            {
                foreach (var mp_uses in refTable.MessagePathUses)
                {
                    String entry_path = mp_uses.Key;
                    foreach (ReferenceVisitor.CUsage cusage in mp_uses.Value)
                    {
                        CrossReferenceCollection.Add(new CrossReference(entry_path, "MessagePath", cusage, Projects));
                    }
                }
            }

            if (refTable.PrototypeUses.Count > 0)
            {
                foreach (var proto_uses in refTable.PrototypeUses)
                {
                    String entry_path = proto_uses.Key;
                    foreach (ReferenceVisitor.CUsage cusage in proto_uses.Value)
                    {
                        CrossReferenceCollection.Add(new CrossReference(entry_path, "Prototype", cusage, Projects));
                    }
                }
            }

            if (refTable.TagUses.Count > 0)
            {
                foreach (var tag_uses in refTable.TagUses)
                {
                    String entry_path = tag_uses.Key;
                    foreach (ReferenceVisitor.CUsage cusage in tag_uses.Value)
                    {
                        CrossReferenceCollection.Add(new CrossReference(entry_path, "Tag", cusage, Projects));
                    }
                }
            }

            if (refTable.TrigUses.Count > 0)
            {
                foreach (var trig_uses in refTable.TrigUses)
                {
                    String entry_path = trig_uses.Key;
                    foreach (ReferenceVisitor.CUsage cusage in trig_uses.Value)
                    {
                        CrossReferenceCollection.Add(new CrossReference(entry_path, "Trigger", cusage, Projects));
                    }
                }
            }

            if (refTable.XMLSchemaElementUses.Count > 0)
            {
                foreach (var xml_uses in refTable.XMLSchemaElementUses)
                {
                    String entry_path = xml_uses.Key;
                    foreach (ReferenceVisitor.CUsage cusage in xml_uses.Value)
                    {
                        CrossReferenceCollection.Add(new CrossReference(entry_path, "XMLSchemaEntry", cusage, Projects));
                    }
                }
            }
            // The earlier project choice is reselected only if some rebuilt row still belongs to
            // that project; otherwise the selector stays on "All".
            if (!String.IsNullOrEmpty(curProject) && curProject != "All" && Projects.Contains(curProject))
            {
                ProjectSelector.SelectedItem = curProject;
            }
            if (this.ViewSource != null)
                this.ViewSource.Refresh();
        }
        /// <summary>
        /// Reapplies state saved by SwitchProjects after a project change. The name filter is
        /// written to the text box and applied at once. The type and project are set through their
        /// controls' text, and the project only if a row of it exists in the newly loaded
        /// configuration.
        /// </summary>
        public void RestoreCrossReferencePane(CrossReferenceContentInfo info)
        {
            this.Host.XOffset = info.XOffset;
            this.Host.YOffset = info.YOffset;
            this.Host.Height = info.Height;
            this.Host.Width = info.Width;
            ExactMatchBox.IsChecked = info.ExactMatch;
            nameFilterText.Text = info.NameMatch;
            this.ApplyNameFilter();
            if(!String.IsNullOrEmpty(info.Type))
                typeFilterText.Text = info.Type;
            if (!String.IsNullOrEmpty(info.Project) && Projects.Contains(info.Project))
            {
                ProjectSelector.Text = info.Project;
            }
            int itemNum = info.SelectedIndex;
            // Scroll target is the saved index shifted down by a count derived from the pane
            // height. Example: Height 440 and FontSize 12 give (440 - 140) / 24 = 12.5, truncated
            // to 12. A saved index of 5 then scrolls to row 17 of the filtered list.
            double extra = (info.Height - 140) / (MainListView.FontSize * 2);
            int extraV = (int)extra;
            itemNum = itemNum + extraV;
            CrossReference item = null;
            // When the shifted index runs past the end of the filtered list, the saved index
            // itself is scrolled to instead. If neither fits in the current list, nothing is
            // scrolled.
            if (itemNum >= MainListView.Items.Count || itemNum < 0)
            {
                if (info.SelectedIndex >= 0 && info.SelectedIndex < MainListView.Items.Count)
                    item = MainListView.Items.GetItemAt(info.SelectedIndex) as CrossReference;
            }
            else
            {
                item = MainListView.Items.GetItemAt(itemNum) as CrossReference;
            }
            if (item != null)
                MainListView.ScrollIntoView(item);

            // Selection is restored to the saved index regardless of which row was scrolled to.
            MainListView.SelectedIndex = info.SelectedIndex;
            
            this.Host.UpdateLayout();
        }

        /// <summary>
        /// Picks the editor from substring checks on UsedInType, tried in order, where the first
        /// match wins. A type matching none of them does nothing, as does a null row.
        /// </summary>
        private void OpenCrossReference(CrossReference cRef)
        {
            if (cRef != null)
            {
                //Check what kind of object this is and bring it up
                if (cRef.UsedInType.Contains("Map"))
                {
                    ViewPane pane = AppContainer.layout.OpenMapperPane(cRef.UsedInPath, true);
                    if (pane != null)
                    {
                        MapEditContent editor = (pane.Content as EditDialog).EditableContent as MapEditContent;
                        if (editor != null)
                        {
                            // Maps are located by the referenced item's path. A database column is
                            // given only its last backslash segment, so "\DB\Table\Col" becomes
                            // "Col".
                            String item = cRef.Path;
                            if (cRef.Type == "DatabaseColumnEntry")
                            {
                                item = item.Substring(item.LastIndexOf('\\') + 1);
                            }
                            editor.BringItemIntoView(item);
                        }
                    }
                }
                else if (cRef.UsedInType.Contains("Trigger"))
                {
                    // PLC triggers open by path, and any other trigger opens by its object.
                    if (cRef.UsedIn is PLCTrigger)
                    {
                        AppContainer.layout.OpenPLCTriggerEditPane((cRef.UsedIn as PLCTrigger).Path, true);
                    }
                    else
                    {
                        AppContainer.layout.OpenTriggerEditPane(cRef.UsedIn as Trigger, true, false);
                    }
                }
                else if (cRef.UsedInType.Contains("Endpoint"))
                {
                    AppContainer.layout.OpenEndpointPane(AppContainer.Config.ResolveEndpoint(cRef.UsedInPath), true, false);
                }
                else if (cRef.UsedInType.Contains("MessagePath"))
                {
                    AppContainer.layout.OpenMessagePathPane(cRef.UsedInPath, true);
                }
                else if (cRef.UsedInType.Contains("Project"))
                {
                    AppContainer.layout.OpenProjectSettingsPane(true);
                }
            }
        }

        /// <summary>
        /// Leaves the current project for the one owning the row. Pending edits go through
        /// HandleCurrentEdits first, and a false result aborts with nothing changed.
        /// </summary>
        private void SwitchProjects(CrossReference cRef)
        {
            if (cRef != null)
            {
                if (!AppContainer.configWindow.HandleCurrentEdits())
                {
                    return;
                }
                bool wasOpen = false;
                if (this.Host != null)
                {
                    this.m_paneXoffset = Host.XOffset;
                    this.m_paneYoffset = Host.YOffset;
                    this.m_paneHeight = Host.Height;
                    this.m_paneWidth = Host.Width;
                    wasOpen = true;
                }
                // A null permission set lets any user open the project. Otherwise OPEN permission
                // on the row's project is required.
                if (AppContainer.CurAppliance.UserPermissions == null || AppContainer.CurAppliance.UserPermissions.
                                CheckPermission(AppContainer.CurAppliance.Username, Permission.BuildName(cRef.Project, Permission.OPEN.Name)))
                {
                    AppContainer.ClearProject();
                    AppContainer.configWindow.LoadProject(cRef.Project, new ConfigWindow.ProjectSelectInfo(AppContainer.CurAppliance.ComputerName, false, ProjectType.BF_ONLINE));
                    // State is read after LoadProject from this instance's fields. nameMatch is
                    // the last applied name filter, not any unapplied text still in the box.
                    // wasOpen tells the layout whether pane geometry was captured.
                    CrossReferenceContentInfo info = new CrossReferenceContentInfo(m_paneXoffset, m_paneYoffset, m_paneHeight, m_paneWidth, MainListView.SelectedIndex, nameMatch, projectMatch, typeMatch, ExactMatchBox.IsChecked ?? false);
                    AppContainer.layout.OpenCrossReferencePane(info, wasOpen);
                }
                else
                {
                    AppContainer.ShowMessageBox(
                        "You do not have access to this project. Contact your administrator about getting privileges for viewing this project.",
                        "Not Accessable", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                }
            }
        }

        /// <summary>
        /// A row is shown only if it passes all three checks: type, name, project. Objects that are
        /// not CrossReference are hidden.
        /// </summary>
        private bool MasterFilter(object obj)
        {
            CrossReference cRef = obj as CrossReference;
            if (cRef != null)
            {
                #region Filter by the Type
                //--------------------------------------
                if (!string.IsNullOrEmpty(typeMatch) && typeMatch != "All" && cRef.Type != typeMatch)
                {
                    return false;
                }
                if (!string.IsNullOrEmpty(nameMatch))
                {
                    // Exact mode compares the whole path with ordinary string equality, while the
                    // other mode does a substring test through StringUtility.Contains.
                    if (ExactMatchBox.IsChecked ?? false)
                    {
                        if(nameMatch != cRef.Path)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!StringUtility.Contains(cRef.Path, nameMatch, false))
                        {
                            return false;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(projectMatch) && projectMatch != "All" && cRef.Project != projectMatch)
                {
                    return false;
                }
                //--------------------------------------
                #endregion
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion



        #region Event Handlers
        /// <summary>
        /// Walks up from the clicked element to its ListViewItem, so clicks on any part of a row
        /// count. Only rows of the current project open here; other rows need the context menu or
        /// Enter.
        /// </summary>
        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = VisualUtility.FindVisualParent<ListViewItem>(e.OriginalSource as DependencyObject);
            if (item != null && item.IsEnabled)
            {
                var cRef = item.Content as CrossReference;
                if (cRef != null)
                {
                    if (cRef.IsEnabled)
                    {
                        this.OpenCrossReference(cRef);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the first selected row without checking which project it belongs to.
        /// </summary>
        private void Open_Click(object sender, RoutedEventArgs e)
        {
            if(MainListView.SelectedItems.Count != 0)
            {
                this.OpenCrossReference(MainListView.SelectedItem as CrossReference);
            }
        }

        private void OpenProject_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                // The row comes from the menu item's DataContext, not from the list selection.
                var cRef = item.DataContext as CrossReference;
                this.SwitchProjects(cRef);
            }
        }

        private void applyNameFilter_Click(object sender, RoutedEventArgs e)
        {
            this.ApplyNameFilter();
        }

        /// <summary>
        /// The name filter takes effect only here, from the button or Enter in the text box, not on
        /// each keystroke.
        /// </summary>
        private void ApplyNameFilter()
        {
            nameMatch = nameFilterText.Text;
            this.ViewSource.Refresh();
        }
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshContent();
        }

        /// <summary>
        /// A null selection, as happens while Projects is cleared, and any change before ViewSource
        /// exists are ignored.
        /// </summary>
        private void ProjectSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ProjectSelector.SelectedItem != null && this.ViewSource != null)
            {
                projectMatch = ProjectSelector.SelectedItem as string;
                this.ViewSource.Refresh();
            }
        }
        /// <summary>
        /// Same rule as the project selector: null selections and changes made before ViewSource
        /// exists leave typeMatch unchanged.
        /// </summary>
        private void typeFilterText_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (typeFilterText.SelectedItem != null && this.ViewSource != null)
            {
                typeMatch = typeFilterText.SelectedItem as string;
                this.ViewSource.Refresh();
            }
        }
        #endregion

        #region CRef Items Class and Content Info Class

        /// <summary>
        /// One usage of one configuration item. Path and Type describe the referenced item, and the
        /// UsedIn members describe the object using it.
        /// </summary>
        public class CrossReference
        {
            private String curProject;
            public String Path { get; set; }

            public String Type { get; set; }

            public ConfigObject UsedIn { get; set; }

            public String UsedInPath { get; set; }

            public String UsedInType { get; set; }

            public String Usage { get; set; }

            public String Project { get; set; }

            public bool IsEnabled
            {
                get
                {
                    // Compared against the project name captured at construction, so rows built
                    // before a project switch keep their old notion of current.
                    return (Project == curProject);
                }
            }

            public bool IsDisabled
            {
                get
                {
                    return (!IsEnabled);
                }
            }

            /// <summary>
            /// Derives the owning project from the first segment of UsedInPath after one leading
            /// backslash is dropped. Example: "\ProjA\Maps\M1" gives "ProjA", and a path without a
            /// backslash is used whole. The project is also added to the shared projects list once.
            /// </summary>
            public CrossReference(String path, String type, ReferenceVisitor.CUsage cusage, ObservableCollection<string> projects)
            {
                this.Path = path;
                this.UsedIn = cusage.UsedIn;
                this.Type = type;
                this.UsedInType = cusage.Type;
                this.Usage = cusage.Usage;
                this.UsedInPath = cusage.UsedInPath;
                this.curProject = AppContainer.Project.Name;
                String proj = UsedInPath;
                if(UsedInPath.IndexOf('\\') == 0)
                    proj = proj.Remove(0, 1);
                //get the project from usedin path
                int indOfSlash = proj.IndexOf('\\');
                if (indOfSlash > 0)
                    proj = proj.Substring(0, indOfSlash);
                this.Project = proj;
                
                if(!projects.Contains(this.Project))
                    projects.Add(this.Project);

            }
        }

        /// <summary>
        /// Plain carrier of pane geometry and filter state from SwitchProjects to
        /// RestoreCrossReferencePane.
        /// </summary>
        public class CrossReferenceContentInfo
        {
            public double XOffset;
            public double YOffset;
            public double Height;
            public double Width;
            public int SelectedIndex;
            public String NameMatch;
            public String Project;
            public String Type;
            public bool ExactMatch;

            public CrossReferenceContentInfo() { }
            public CrossReferenceContentInfo(double xOffset, double yOffset, double height, double width, 
                int selectedIndex, String nameMatch, String project, String type, bool exactMatch)
            {
                this.XOffset = xOffset;
                this.YOffset = yOffset;
                this.Height = height;
                this.Width = width;
                this.SelectedIndex = selectedIndex;
                this.NameMatch = nameMatch;
                this.Project = project;
                this.Type = type;
                this.ExactMatch = exactMatch;
            }
        }

        #endregion

        /// <summary>
        /// Enter in the name box applies the typed filter.
        /// </summary>
        private void nameFilterText_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                this.ApplyNameFilter();
            }
        }

        private void CRefContent_Loaded(object sender, RoutedEventArgs e)
        {
            this.MainListView.Focus();
        }

        /// <summary>
        /// Enter runs the action that fits the row: rows of another project switch projects, and
        /// rows of the current project open their editor. Up and Down are handled here and marked
        /// handled, so the list view's own arrow handling does not also run.
        /// </summary>
        private void MainListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && MainListView.SelectedItem != null)
            {
                
                CrossReference ctd = MainListView.SelectedItem as CrossReference;
                if (ctd != null)
                {
                    if (ctd.IsDisabled)
                    {
                        SwitchProjects(ctd);
                    }
                    else
                    {
                        OpenCrossReference(ctd);
                    }
                }
            }
            if (e.Key == Key.Down)
            {
                if(MainListView.SelectedIndex != MainListView.Items.Count)
                {
                    MainListView.SelectedIndex++;
                    CrossReference item = MainListView.SelectedItem as CrossReference;
                    MainListView.ScrollIntoView(item);
                }
                e.Handled = true;
            }
            if (e.Key == Key.Up)
            {
                // Up stops at the first row.
                if (MainListView.SelectedIndex > 0)
                {
                    MainListView.SelectedIndex--;
                    CrossReference item = MainListView.SelectedItem as CrossReference;
                    MainListView.ScrollIntoView(item);
                }
                e.Handled = true;
            }
        }
    }
}

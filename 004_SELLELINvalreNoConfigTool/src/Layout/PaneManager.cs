/*
 * Keeps the configuration tool's page-and-pane layout for each project and stores it as a Layout
 * XML document. Load reads the file and falls back to a built-in default. Import rebuilds the
 * project records and the global display settings, and Export and Save write them back out. One
 * project is live at a time. OpenProject turns its stored opened and closed page records into live
 * pages inside the view grid, and CloseProject writes the live pages back into the record before
 * removing them, so export, reset and project copy all work through a close and reopen.
 * CopyProject checks again which panes can appear under another project type, while the Close and
 * Refresh methods find the panes tied to configuration objects.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.Exceptions;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using System.Diagnostics;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Layout
{
    public partial class PaneManager : IDisplayContentService, IConfigToolCommand, IXMLConvertable, IXMLExportable
    {
        /// <summary>
        /// Key under which the default project is stored in m_projects; DefaultProject looks it up
        /// there and builds one from the default layout when it is absent.
        /// </summary>
        public const string DEF_PROJ_NAME = "";

        /// <summary>
        /// Path remembered by Load so that Save writes back to the same file.
        /// </summary>
        private string m_layoutPath;

        /// <summary>
        /// Panel whose children are the open PanePage instances; their ZIndex gives the stacking
        /// order that CloseProject and CopyProject read back.
        /// </summary>
        private Panel m_pageContainer;

        private Grid m_view = new Grid();

        /// <summary>
        /// Pages of the current project that exist but are not in the container, keyed by label;
        /// Add throws when a label repeats.
        /// </summary>
        private Dictionary<string, PanePage> m_availablePages = new Dictionary<string, PanePage>();
        /// <summary>
        /// Project records keyed by identifier; their page snapshots are refreshed from the live
        /// pages only when a project is closed or copied.
        /// </summary>
        private Dictionary<string, ConfigProject> m_projects = new Dictionary<string, ConfigProject>();
        /// <summary>
        /// Name/value pairs that round-trip through the attributes of the Properties element.
        /// </summary>
        private Dictionary<string, string> m_properties = new Dictionary<string, string>();

        /// <summary>
        /// Project whose pages are currently live; it is null before the first import and after a
        /// close that does not reopen the default.
        /// </summary>
        private ConfigProject m_curProject;

        private PanePage m_activePage;
        private int m_grid;
        private bool m_snapGrid;

        public PaneManager ()
        {
            m_view.Background = new SolidColorBrush(Colors.Gray);
            m_view.ClipToBounds = true;
            m_view.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_view.VerticalAlignment = VerticalAlignment.Stretch;
            // The view grid also serves as the page container, so the pages added to
            // m_pageContainer are exactly the children of m_view.
            m_pageContainer = m_view;
        }

        

        public void CloseAll()
        {
            CloseAll(false);
        }
        /// <summary>
        /// Returns true when there is no active page; otherwise the active page decides, and
        /// forceClose is passed through to it.
        /// </summary>
        public bool CloseAll(bool forceClose)
        {
            return (ActivePage == null) ? true : ActivePage.CloseAll(forceClose);
        }


        public void ClearRecords()
        {
            if (ActivePage != null)
                ActivePage.ResetPositions();
        }
        public void ResetPanes()
        {
            if (ActivePage != null)
            {
                // BuildPage returns null when the default layout has no page with this label, and
                // such a page is reported as custom and cannot be reset.
                XmlElement page = DefaultLayoutBuilder.BuildPage(ActivePage.Label);
                if (page != null)
                {
                    MessageBoxResult result =
                        AppContainer.ShowMessageBox("Are you sure you want to reset this page? " +
                        "Save pane positions will be lost.", "Confirm Reset Page", MessageBoxButton.YesNo,
                        MessageBoxImage.Exclamation, MessageBoxResult.No);
                    // On Yes the default page XML is imported over the active page, replacing its
                    // saved pane positions; No, which is also the default button, leaves the page
                    // untouched.
                    if (result == MessageBoxResult.Yes)
                        ActivePage.Import(page);
                }
                else
                    AppContainer.ShowMessageBox("No default layout exists for this page.", "Custom Page", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        public void ResetPages()
        {
            MessageBoxResult result = 
                AppContainer.ShowMessageBox("Are you sure you want to reset pages?", "Confirm Reset Pages",
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);
            if (result == MessageBoxResult.Yes)
            {
                DoResetPages();
            }
        }
        public void DoResetPages()
        {
            // Pending edits are settled first; if HandleCurrentEdits reports false, the reset is
            // abandoned with nothing changed.
            if (!AppContainer.configWindow.HandleCurrentEdits())
                return;
            // The identifier and type are captured before closing because Import below clears
            // m_projects, and both are needed to reopen the same project afterwards.
            string id = m_curProject.Identifier;
            ProjectType type = m_curProject.ProjectType;
            CloseProject();
            XmlElement root = DefaultLayoutBuilder.BuildDefaultLayout().SelectSingleNode("Layout") as XmlElement;
            if (root != null)
                this.Import(root);
            // With the stored record gone, OpenProject rebuilds this project through
            // DefaultLayoutBuilder, unless the default layout itself holds a project with this
            // identifier and type.
            OpenProject(id, type);
        }

        public void Load(string layoutPath)
        {
            m_layoutPath = layoutPath;

            bool imported = false;
            // Up to five attempts are made. Any exception starts another try, whether from file
            // access, malformed XML or the version check in Import. A document without a Layout
            // root ends the loop at once, with imported still false.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(layoutPath);
                    XmlElement root = xmlDoc.SelectSingleNode("Layout") as XmlElement;
                    if (root != null)
                    {
                        Import(root);
                        imported = true;
                    }
                }
                catch (Exception)
                {
                    imported = false;
                    continue;
                }
                break;
            }

            // After five failed attempts, or when the Layout root is missing, the built-in default
            // layout is imported, so an unreadable file still leaves a usable layout.
            if (!imported)
            {
                XmlElement root = DefaultLayoutBuilder.BuildDefaultLayout().SelectSingleNode("Layout") as XmlElement;
                if (root != null)
                    Import(root);
            }
        }
        public void Import(XmlElement root)
        {
            // Clear closes the current project first, taking a snapshot of its pages and removing
            // them, and then drops every project and property, so nothing from the previous layout
            // survives.
            Clear();

            // Make sure the Version is correct.
            Version vA = new Version(root.GetAttribute("Version"));
            // A missing or malformed Version attribute makes the Version constructor throw, and an
            // older version throws LayoutException; Load catches both, retries, and then uses the
            // default layout.
            if (vA < PaneManager.LAYOUT_VERSION)
            {
                throw new LayoutException("Version is out of date!");
            }

            // The grid settings are read only as a pair: if either attribute is absent, both fall
            // back to snapping on with a grid of 10. Boolean.Parse accepts the True/False text
            // that Export writes and throws on anything else.
            if (root.HasAttribute("SnapToGrid") && root.HasAttribute("GridSize"))
            {
                this.SnapToGrid = Boolean.Parse(root.GetAttribute("SnapToGrid"));
                this.GridSize = Int32.Parse(root.GetAttribute("GridSize"), CultureInfo.InvariantCulture);
            }
            else
            {
                this.SnapToGrid = true;
                this.GridSize = 10;
            }

            //Read UI50Style Attribute and Interpret it
            if (root.HasAttribute("UI50Style"))
            {
                bool UI50Style = Boolean.Parse(root.GetAttribute("UI50Style"));
                AppContainer.configWindow.UI50Style = UI50Style;
            }
            else
            {
                // Without the attribute UI50Style is set to true, and the two options below
                // default to false, so values from an earlier layout are never carried over into
                // this one.
                AppContainer.configWindow.UI50Style = true;
            }
            if (root.HasAttribute("LeavePanesOpenDuringStyleChange"))
            {
                bool leavePanesOpen = Boolean.Parse(root.GetAttribute("LeavePanesOpenDuringStyleChange"));
                AppContainer.configWindow.LeavePanesOpen = leavePanesOpen;
            }
            else
            {
                AppContainer.configWindow.LeavePanesOpen = false;
            }

            if (root.HasAttribute("DontDisplayClassicMessage"))
            {
                bool dontDisplayMessage = Boolean.Parse(root.GetAttribute("DontDisplayClassicMessage"));
                AppContainer.configWindow.DontDisplayClassicMessage = dontDisplayMessage;
            }
            else
            {
                AppContainer.configWindow.DontDisplayClassicMessage = false;
            }

            // retrieve project information
            foreach (XmlNode child in root.SelectNodes("Project"))
            {
                // Each Project element becomes a ConfigProject; Add throws when two projects share
                // an identifier, which aborts the import.
                ConfigProject project = new ConfigProject((XmlElement)child);
                m_projects.Add(project.Identifier, project);
            }

            XmlNode properties = root.SelectSingleNode("Properties");
            if (properties != null)
            {
                // Each attribute of Properties becomes one entry; an XML element cannot repeat an
                // attribute name, and Clear has emptied the dictionary, so Add does not hit a
                // duplicate here.
                foreach (XmlAttribute attr in properties.Attributes)
                {
                    m_properties.Add(attr.Name, attr.Value);
                }
            }

            // Opening the default project turns its page records into live pages; DefaultProject
            // builds a fresh project when the file had none under DEF_PROJ_NAME.
            OpenProject(DefaultProject);
        }
        public XmlElement Export(XmlDocument doc)
        {
            // The current project is kept here because closing it below replaces m_curProject.
            ConfigProject curProject = m_curProject;

            XmlElement root = doc.CreateElement("Layout");
            root.SetAttribute("Version", PaneManager.LAYOUT_VERSION.ToString(2));
            // Booleans are written with ToString, which gives the True/False text that Import's
            // Boolean.Parse reads back; the grid size uses the invariant culture to match the
            // Int32.Parse call there.
            root.SetAttribute("SnapToGrid", this.SnapToGrid.ToString());
            root.SetAttribute("GridSize", this.GridSize.ToString(CultureInfo.InvariantCulture));
            root.SetAttribute("UI50Style", AppContainer.configWindow.UI50Style.ToString());
            root.SetAttribute("LeavePanesOpenDuringStyleChange", AppContainer.configWindow.GetLeavePanesOpenOption().ToString());
            root.SetAttribute("DontDisplayClassicMessage", AppContainer.configWindow.GetDontDisplay().ToString());

            if (curProject != null)
            {
                // Closing a non-default project copies its live pages into its record, so the
                // export below sees the current positions; the close also removes those pages and
                // opens the default project.
                CloseProject(false);
            }

            // add project information
            foreach (ConfigProject project in m_projects.Values)
            {
                root.AppendChild(project.Export(doc));
            }

            if (m_properties.Count > 0)
            {
                XmlElement properties = doc.CreateElement("Properties");
                foreach (KeyValuePair<string, string> prop in m_properties)
                {
                    properties.SetAttribute(prop.Key, prop.Value);
                }
                root.AppendChild(properties);
            }

            // The saved project is reopened afterwards and its pages are rebuilt from the record
            // just written, so Export also rebuilds the live view.
            if (curProject != null)
            {
                OpenProject(curProject);
            }

            return root;
        }

        public void Save()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", null, "yes"));
            xmlDoc.AppendChild(Export(xmlDoc));

            // Up to five write attempts are made back to back with no delay; if all of them fail,
            // the layout is not saved and no error is shown.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    xmlDoc.Save(m_layoutPath);
                }
                catch (Exception)
                {
                    continue;
                }
                break;
            }
        }

        private void Clear()
        {
            // Closing first takes a snapshot of the live pages and reopens the default project
            // before the records are dropped.
            CloseProject(false);
            m_projects.Clear();
            m_properties.Clear();
        }

        public void CopyProject(string identifier, ProjectType properties)
        {
            // Creates a record for identifier and properties from the current project's live
            // layout, then adjusts every page to the new project type; nothing happens when no
            // project is open.
            if (m_curProject != null)
            {
                ConfigProject newProj = new ConfigProject(identifier, properties);

                // The array is indexed by ZIndex, so this relies on the open pages holding the Z
                // values 0 to Count-1; for example, pages at Z 0, 1 and 2 land in slots 0, 1 and 2
                // and are exported back to front.
                PanePage[] openPageArr = new PanePage[m_pageContainer.Children.Count];
                foreach (UIElement child in m_pageContainer.Children)
                {
                    PanePage page = child as PanePage;
                    openPageArr[Panel.GetZIndex(page)] = page;
                }

                // The source project's record is refreshed from the live pages before anything is
                // altered, so it keeps the layout it had under the old identifier.
                m_curProject.OpenedPages.Clear();
                for (int i = 0; i < openPageArr.Length; i++)
                    m_curProject.OpenedPages.Add(openPageArr[i].Export(DefaultLayoutBuilder.XmlDoc));

                m_curProject.ClosedPages.Clear();
                foreach (PanePage page in m_availablePages.Values)
                    m_curProject.ClosedPages.Add(page.Export(DefaultLayoutBuilder.XmlDoc));

                // Pages this project had hidden as unavailable come back as available pages so
                // they can be checked again under the new type; Add throws if a page with that
                // label is already available.
                foreach (XmlElement page in m_curProject.UnavailablePages.Values)
                {
                    PanePage availablePage = new PanePage(this);
                    availablePage.Import(page);
                    m_availablePages.Add(availablePage.Label, availablePage);
                }

                foreach (PanePage page in this.AllPages)
                {
                    List<XmlElement> availablePanes = new List<XmlElement>();
                    List<ViewPane> openPanes = new List<ViewPane>();

                    // Panes hidden earlier are imported again; a record that fails with
                    // XmlException or TypeLoadException is traced and stays hidden.
                    foreach (XmlElement pane in page.UnavailablePanes)
                    {
                        ViewPane availablePane = new ViewPane();
                        try
                        {
                            availablePane.Import(pane);
                        }
                        catch (XmlException ex)
                        {
                            Trace.WriteLine(ex.ToString());
                            continue;
                        }
                        catch (TypeLoadException ex)
                        {
                            Trace.WriteLine(ex.ToString());
                            continue;
                        }

                        // Panes whose content can be shown under the new type are queued to open,
                        // and their records are collected and removed after the loop rather than
                        // while UnavailablePanes is being enumerated.
                        if (TestContent(availablePane, properties))
                        {
                            openPanes.Add(availablePane);
                            availablePanes.Add(pane);
                        }
                    }

                    foreach (XmlElement pane in availablePanes)
                    {
                        page.UnavailablePanes.Remove(pane);
                    }

                    // Open panes that the new type cannot display are moved to the page's
                    // unavailable list.
                    foreach (ViewPane pane in page.OpenPanes)
                    {
                        if (!TestContent(pane, properties))
                        {
                            page.MakeUnavailable(pane);
                        }
                    }

                    // Recovered panes are opened only after that pass, so they are not tested a
                    // second time.
                    foreach (ViewPane pane in openPanes)
                    {
                        page.OpenPane(pane, false, properties);
                    }

                    // A page left with nothing open but with some unavailable panes is hidden as a
                    // whole. It is dropped from the available pages, or closed first if it was on
                    // screen, and its export is stored under the new project's unavailable pages.
                    if (!page.OpenPanes.Any() && page.UnavailablePanes.Any())
                    {
                        if (!m_availablePages.Remove(page.Label))
                        {
                            ClosePage(page);
                            m_availablePages.Remove(page.Label);
                        }
                        newProj.UnavailablePages.Add(page.Label, page.Export(DefaultLayoutBuilder.XmlDoc));
                    }
                }

                // The new record replaces any project with the same identifier and becomes
                // current, while the old project keeps the snapshot taken above.
                DictionaryUtility.Replace(m_projects, newProj.Identifier, newProj);
                m_curProject = newProj;
            }
        }

        internal ConfigProject CurrentProject { get { return m_curProject; } }
        /// <summary>
        /// Returns the stored default project or, when none is stored, a new one built from the
        /// default layout that is not added to m_projects.
        /// </summary>
        private ConfigProject DefaultProject
        {
            get
            {
                ConfigProject proj;
                if (!m_projects.TryGetValue(DEF_PROJ_NAME, out proj))
                {
                    proj = new ConfigProject(DefaultLayoutBuilder.BuildDefaultProject());
                }
                return proj;
            }
        }

        /// <summary>
        /// A pane without ConfigToolContent always passes. For ConfigToolContent, GetDisplayState
        /// decides, and content that passes is also scoped to projType, so the test changes the
        /// content as a side effect.
        /// </summary>
        private static bool TestContent(ViewPane pane, ProjectType projType)
        {
            ConfigToolContent content = pane.Content as ConfigToolContent;
            if (content != null)
            {
                if (!content.GetDisplayState(projType))
                    return false;

                content.SetScope(projType);
            }
            return true;
        }
        /// <summary>
        /// Clones a page by exporting each open pane and importing the record into a new ViewPane.
        /// Panes the copy cannot open under properties, and all closed panes, are kept only as
        /// records. Records that fail to import are traced and skipped.
        /// </summary>
        private PanePage CopyPage(PanePage page, ProjectType properties)
        {
            PanePage ret = new PanePage(this);
            ret.Label = page.Label;

            foreach (ViewPane pane in page.OpenPanes)
            {
                try
                {
                    XmlElement record = pane.Export(DefaultLayoutBuilder.XmlDoc);

                    ViewPane availablePane = new ViewPane();
                    availablePane.Import(record);

                    if (!ret.OpenPane(availablePane, false, properties))
                    {
                        ret.AddRecord(record);
                    }
                }
                catch (XmlException ex)
                {
                    Trace.WriteLine(ex.ToString());
                    continue;
                }
                catch (TypeLoadException ex)
                {
                    Trace.WriteLine(ex.ToString());
                    continue;
                }
            }

            foreach (XmlElement pane in page.ClosedPanes)
            {
                ret.AddRecord(pane);
            }

            return ret;
        }

        public void OpenProject(string identifier, ProjectType properties)
        {
            if (m_curProject != null)
            {
                CloseProject(false);
            }

            ConfigProject proj;
            // A stored project is reused only when its type matches; otherwise a fresh layout is
            // built and overwrites the entry, so a project "A" stored with one type and requested
            // with another loses its saved pages.
            if (!m_projects.TryGetValue(identifier, out proj) || proj.ProjectType != properties)
            {
                proj = DefaultLayoutBuilder.BuildProject(identifier, properties);
                m_projects[proj.Identifier] = proj;
            }
            // A null result from BuildProject opens nothing and leaves m_curProject as
            // CloseProject set it.
            if (proj != null)
                OpenProject(proj);
        }

        /// <summary>
        /// Makes the project current and imports each page record as a live page, the opened pages
        /// first and then the closed ones, each in stored order; it does not remove pages that are
        /// already live.
        /// </summary>
        private void OpenProject(ConfigProject project)
        {
            m_curProject = project;

            foreach (XmlElement page in project.OpenedPages)
            {
                ImportPage(page, true);
            }
            foreach (XmlElement page in project.ClosedPages)
            {
                ImportPage(page, false);
            }
        }

        public bool CloseProject()
        {
            return CloseProject(false);
        }
        public bool CloseProject(bool forceClose)
        {
            return CloseProject(forceClose, true);
        }
        /// <summary>
        /// Takes a snapshot of the current project's live pages, removes them, and then either
        /// reopens the default project or leaves no project open. When the default project is
        /// already current and is to be reopened, nothing is touched.
        /// </summary>
        private bool CloseProject(bool forceClose, bool openDefault)
        {
            ConfigProject def = DefaultProject;

            if (m_curProject != null)
            {
                if (!openDefault || m_curProject != def)
                {
                    m_curProject.OpenedPages.Clear();
                    // Each pass removes the page with the lowest ZIndex, so OpenedPages fills back
                    // to front: pages at Z 2, 0 and 1 are recorded as 0, 1, 2, and OpenProject
                    // later imports them in that order.
                    while (m_pageContainer.Children.Count > 0)
                    {
                        UIElement lastPage = null;
                        int lastZ = 0;
                        foreach (UIElement child in m_pageContainer.Children)
                        {
                            int zIndex = Panel.GetZIndex(child);
                            if (lastPage == null || zIndex < lastZ)
                            {
                                lastPage = child;
                                lastZ = zIndex;
                            }
                        }

                        PanePage page = lastPage as PanePage;
                        if (page != null)
                        {
                            XmlElement pageImport = page.Export(DefaultLayoutBuilder.XmlDoc);
                            m_curProject.OpenedPages.Add(pageImport);
                            // A page recorded as opened or closed is dropped from the unavailable
                            // list, so it is not stored twice.
                            m_curProject.UnavailablePages.Remove(page.Label);

                            page.CloseAll(forceClose);
                            // The Activated handler is detached so that a removed page no longer
                            // reports activation to this manager.
                            page.Activated -= PageActivated;
                        }
                        m_pageContainer.Children.Remove(lastPage);
                    }
                    m_curProject.ClosedPages.Clear();

                    foreach (PanePage page in m_availablePages.Values)
                    {
                        m_curProject.ClosedPages.Add(page.Export(DefaultLayoutBuilder.XmlDoc));
                        m_curProject.UnavailablePages.Remove(page.Label);
                    }
                    m_availablePages.Clear();

                    if (openDefault)
                    {
                        OpenProject(def);
                    }
                    else
                    {
                        m_curProject = null;
                    }

                    ActivePage = null;
                }
                else
                    return false;
            }
            return false;
        }

        public void CloseRelevantPanes(ConfigObject obj)
        {
            // Panes tied to obj are found through GetRelevantPanes and closed one by one.
            foreach (ViewPane pane in GetRelevantPanes(obj, true))
            {
                ClosePane(pane);
            }
        }

        public void CloseChildPanes(Adapter adapter)
        {
            // Closes the panes for each endpoint and each trigger of the adapter; panes for the
            // adapter itself are not touched here.
            foreach(Endpoint ep in adapter.Endpoints)
            {
                foreach (ViewPane pane in GetRelevantPanes(ep, true))
                {
                    ClosePane(pane);
                }
            }
            foreach (Trigger ep in adapter.Triggers)
            {
                foreach (ViewPane pane in GetRelevantPanes(ep, true))
                {
                    ClosePane(pane);
                }
            }
        }
        public void CloseStatusPanes(Endpoint endpoint)
        {
            // Two content identities are built, both keyed by the endpoint's path: its
            // EndpointStatusContent and its LogContent of type TX_ENDPOINT. Every pane GetPanes
            // matches to them is closed.
            List<ContentID> idList = new List<ContentID>();
            ContentID id;
            id = new ContentID();
            id.type = typeof(EndpointStatusContent);
            id.keys = EndpointStatusContent.CreateKeyContent(endpoint.Path);
            idList.Add(id);
            id = new ContentID();
            id.type = typeof(LogContent);
            id.keys = LogContent.CreateKeyContent(LogType.TX_ENDPOINT, endpoint.Path);
            idList.Add(id);

            foreach (ViewPane pane in GetPanes(idList, true))
            {
                ClosePane(pane);
            }
        }


        public void CloseStatusPanes(Trigger trig)
        {
            // Works like the endpoint overload, using TriggerStatusContent and the TX_TRIGGER log
            // keyed by the trigger's path.
            List<ContentID> idList = new List<ContentID>();
            ContentID id;
            id = new ContentID();
            id.type = typeof(TriggerStatusContent);
            id.keys = TriggerStatusContent.CreateKeyContent(trig.Path);
            idList.Add(id);
            id = new ContentID();
            id.type = typeof(LogContent);
            id.keys = LogContent.CreateKeyContent(LogType.TX_TRIGGER, trig.Path);
            idList.Add(id);

            foreach (ViewPane pane in GetPanes(idList, true))
            {
                ClosePane(pane);
            }
        }
        public void RefreshRelevantPanes(ConfigObject obj)
        {
            foreach (ViewPane pane in GetRelevantPanes(obj, true))
            {
                // Only panes holding ConfigToolContent can refresh; other panes are skipped.
                if (pane.Content is ConfigToolContent ctc)
                    ctc.RefreshContents();
            }

        }
    }
}

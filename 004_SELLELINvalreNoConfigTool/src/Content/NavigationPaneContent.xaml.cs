using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.IO;
using System.Xml;
using System.Windows.Documents;
using System.Windows.Data;
using System.Text;
using System.Linq;

using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.ConfigTool.UICommands;
using SELLELIN.valreNo.ConfigTool.Popups;
using SELLELIN.valreNo.ConfigTool.MenuBar;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.Tools;
using static SELLELIN.Tools.DragDropUtility;
using SELLELIN.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;
using Permission = SELLELIN.valreNo.EditModel.Security.Permission;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content
{
   /// <summary>
   /// Interaction logic for NavigationPaneContent.xaml
   /// </summary>
   public partial class NavigationPaneContent : ConfigToolContent
   {
      /// <summary>
      /// Data members
      /// </summary>
      private Expander m_curGroup;
      /// <summary>
      /// Last known vertical offset of the scroll viewer. The scroll-changed and lost-focus
      /// handlers refresh it while the pane is loaded, Import seeds it from the saved layout, and
      /// scroll_GotFocus scrolls back to it.
      /// </summary>
      private double m_scrollPos;
      /// <summary>
      /// The ViewPane that hosts this content. The restart, store-and-forward and needs-edit panes
      /// opened after a delete are placed at the host's offsets plus its minimum width and height,
      /// so Host has to be assigned before any delete path runs.
      /// </summary>
      private ViewPane m_host;

      /// <summary>
      /// Creates a new instance of NavigationPaneContent.
      /// Performs all necessary initialization.
      /// </summary>
      public NavigationPaneContent()
      {
         // Both online and offline project types are set, so the pane is shown in either scope;
         // this happens before InitializeComponent builds the XAML tree.
         DisplayScope = ProjectType.BF_ONLINE | ProjectType.BF_OFFLINE;
         InitializeComponent();

         // The background comes from the system application-workspace brush rather than from a
         // XAML resource.
         Background = SystemColors.AppWorkspaceBrush;

         // Gives the adapter tree keyboard focus first, so routed commands raised before the user
         // clicks anywhere start their search at the adapter tree.
         adapters.Focus();
         // set paste and import commands for the new adapter submenu
         pasteAdapterItem.Command = ApplicationCommands.Paste;
         // An explicit CommandTarget makes the Paste and Import menu items route their commands to
         // the adapter tree's bindings even though the menu item, not the tree, holds focus when
         // it is clicked.
         pasteAdapterItem.CommandTarget = adapters;
         importAdapterItem.Command = SELLELINCommands.Import;
         importAdapterItem.CommandTarget = adapters;

         // Same wiring for the maps list, so paste and import from its submenu reach PasteMapCmd
         // and ImportMapCmd handlers through the maps bindings.
         pasteMapItem.Command = ApplicationCommands.Paste;
         pasteMapItem.CommandTarget = maps;
         importMapItem.Command = SELLELINCommands.Import;
         importMapItem.CommandTarget = maps;

         // Same wiring for the message path list, reaching the path paste and import handlers
         // through the messagePaths bindings.
         pastePathItem.Command = ApplicationCommands.Paste;
         pastePathItem.CommandTarget = messagePaths;
         importPathItem.Command = SELLELINCommands.Import;
         importPathItem.CommandTarget = messagePaths;
      }

      /// <summary>
      /// Sets the editing scope for the content
      /// </summary>
      /// <param name="newScope">The new consolidated project scope</param>
      public override void SetScope(ProjectType newScope)
      {
         // The newScope argument is not consulted; the template selector for the adapter tree is
         // chosen only from whether the current appliance is connected.
         if (AppContainer.CurAppliance.IsConnected)
         {
            // Connected appliances get the online templates for adapter nodes, which can show live
            // state; otherwise the offline selector is used.
            adapters.ItemTemplateSelector = FindResource("AdapterOnlineTemplateSel") as DataTemplateSelector;
         }
         else
         {
            adapters.ItemTemplateSelector = FindResource("AdapterOfflineTemplateSel") as DataTemplateSelector;
         }
      }

      /// <summary>
      /// Signals that the content was fully loaded
      /// </summary>
      private void UserControl_Loaded(object sender, RoutedEventArgs e)
      {
         (FindResource("TXFolders") as TXLogFolders).Subscribe(AppContainer.Project);

         // subscribe content to recieve drag/drop events from various elements
         AppContainer.dragDropManager.SubscribeDrag(adapters,
                                                    new CreateData(DragAdapter),
                                                    FindResource("triggerEndpointDragTemplate") as DataTemplateSelector);

         // Each list registers its own CreateData callback, which the drag manager calls at drag
         // start to build the DataObject; the adapter tree gets a template selector while paths
         // and maps get a single drag template.
         AppContainer.dragDropManager.SubscribeDrag(messagePaths,
                                                    new CreateData(DragMessagePath),
                                                    FindResource("pathDragTemplate") as DataTemplate);

         AppContainer.dragDropManager.SubscribeDrag(maps,
                                                    new CreateData(DragMap),
                                                    FindResource("mapDragTemplate") as DataTemplate);

         // Schemas are registered with a callback only, so no drag template resource is passed for
         // them.
         AppContainer.dragDropManager.SubscribeDrag(schemas,
                                                    new CreateData(DragSchema));

         // The new-map and new-path hyperlinks are enabled from the EDIT permission once per load;
         // in this code nothing else recomputes them while the pane stays loaded.
         MapHyperlink.IsEnabled = AppContainer.CheckPermission(ProjectPermission.EDIT);
         PathHyperlink.IsEnabled = MapHyperlink.IsEnabled;
      }

      /// <summary>
      /// Signals that the content was unloaded
      /// </summary>
      private void ConfigToolContent_Unloaded(object sender, RoutedEventArgs e)
      {
         (FindResource("TXFolders") as TXLogFolders).Unsubscribe();

         // remove content subscription to drag/drop events
         AppContainer.dragDropManager.UnsubscribeDrag(adapters);
         // Mirrors the SubscribeDrag calls made in UserControl_Loaded, one unsubscribe per
         // control, so any list added to the load handler also needs a matching line here.
         AppContainer.dragDropManager.UnsubscribeDrag(messagePaths);
         AppContainer.dragDropManager.UnsubscribeDrag(maps);
         AppContainer.dragDropManager.UnsubscribeDrag(schemas);
      }

      /// <summary>
      /// Property accessor for the host control
      /// </summary>
      public ViewPane Host { get => m_host; set => m_host = value; }

      /// <summary>
      /// For use in DragBorderSelector, called to latch onto triggers
      /// </summary>
      /// <param name="args">Information associated with an initiated drag event</param>
      /// <param name="data">[out] The newly created data to be dragged and dropped</param>
      /// <param name="effects">[out] The draggable source effects</param>
      /// <returns>True if draggable target found</returns>
      private bool DragTrigger(DragArgs args, out DataObject data, out DragDropEffects effects)
      {
         // Only a Trigger selected in the adapter tree, with EDIT permission, produces drag data;
         // any other selection falls through to the empty result.
         if (adapters.SelectedItem is Trigger trig && AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            // The data format key is typeof(Trigger), so a drop target has to ask for that type to
            // retrieve the trigger.
            data = new DataObject(typeof(Trigger), trig);
            effects = DragDropEffects.Copy;
            return true;
         }

         // Out parameters must be assigned on every path; the no-drag result is null data, None
         // effects and false.
         data = null;
         effects = DragDropEffects.None;
         return false;
      }

      /// <summary>
      /// For use in DragBorderSelector, called to latch onto triggers and endpoints
      /// </summary>
      /// <param name="args">Information associated with an initiated drag event</param>
      /// <param name="data">[out] The newly created data to be dragged and dropped</param>
      /// <param name="effects">[out] The draggable source effects</param>
      /// <returns>True if draggable target found</returns>
      private bool DragAdapter(DragArgs args, out DataObject data, out DragDropEffects effects)
      {
         // The selection must be a named ConfigObject and the user must hold EDIT permission; an
         // Adapter passes this test but matches neither branch below, so it ends at the fallback
         // with None.
         if (adapters.SelectedItem is ConfigObject co &&
             co.Name != null &&
             AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            // Effects is set before the type tests; if neither Endpoint nor Trigger matches, the
            // fallback overwrites it with None.
            effects = DragDropEffects.Copy;
            if (co is Endpoint)
            {
               // The format key is the base Endpoint type, not the runtime subclass, so a target
               // asking for Endpoint finds any endpoint kind.
               data = new DataObject(typeof(Endpoint), co);
               return true;
            }
            else if (co is Trigger)
            {
               data = new DataObject(typeof(Trigger), co);
               return true;
            }
         }

         data = null;
         effects = DragDropEffects.None;
         return false;
      }

      /// <summary>
      /// For use in DragBorderSelector, called to latch onto message paths
      /// </summary>
      /// <param name="args">Information associated with an initiated drag event</param>
      /// <param name="data">[out] The newly created data to be dragged and dropped</param>
      /// <param name="effects">[out] The draggable source effects</param>
      /// <returns>True if draggable target found</returns>
      private bool DragMessagePath(DragArgs args, out DataObject data, out DragDropEffects effects)
      {
         // Any named ConfigObject in the message path list is packaged under the MessagePath
         // format; the selected item's runtime type is not tested beyond ConfigObject.
         if (messagePaths.SelectedItem is ConfigObject co &&
             co.Name != null &&
             AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            data = new DataObject(typeof(MessagePath), co);
            effects = DragDropEffects.Copy;
            return true;
         }

         data = null;
         effects = DragDropEffects.None;
         return false;
      }

      /// <summary>
      /// For use in DragBorderSelector, called to latch onto maps
      /// </summary>
      /// <param name="args">Information associated with an initiated drag event</param>
      /// <param name="data">[out] The newly created data to be dragged and dropped</param>
      /// <param name="effects">[out] The draggable source effects</param>
      /// <returns>True if draggable target found</returns>
      private bool DragMap(DragArgs args, out DataObject data, out DragDropEffects effects)
      {
         // Same rule for the maps list: a named ConfigObject with EDIT permission is packaged
         // under the Map format as a Copy drag.
         if (maps.SelectedItem is ConfigObject co &&
             co.Name != null &&
             AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            data = new DataObject(typeof(Map), co);
            effects = DragDropEffects.Copy;
            return true;
         }

         data = null;
         effects = DragDropEffects.None;
         return false;
      }

      /// <summary>
      /// For use in DragBorderSelector, called to latch onto schemas
      /// </summary>
      /// <param name="args">Information associated with an initiated drag event</param>
      /// <param name="data">[out] The newly created data to be dragged and dropped</param>
      /// <param name="effects">[out] The draggable source effects</param>
      /// <returns>True if draggable target found</returns>
      private bool DragSchema(DragArgs args, out DataObject data, out DragDropEffects effects)
      {
         // Schemas need only to be a UISchema with EDIT permission; unlike the other callbacks
         // there is no Name check.
         if (schemas.SelectedItem is UISchema schema &&
             AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            data = new DataObject(typeof(UISchema), schema);
            effects = DragDropEffects.Copy;
            return true;
         }

         data = null;
         effects = DragDropEffects.None;
         return false;
      }

      /// <summary>
      /// Double-clicking the adapter tree opens the selected adapter, trigger or endpoint through
      /// AdapterView_EditExecuted, in edit mode when Permission.EDIT is granted and read-only
      /// otherwise.
      /// </summary>
      private void adapters_MouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         // A sender other than a TreeView ends the handler with no pane opened.
         if (!(sender is TreeView theView)) { return; }

         if (AppContainer.CheckPermission(Permission.EDIT))
         {
            AdapterView_EditExecuted(true);
         }
         else
         {
            AdapterView_EditExecuted(false);
         }
      }

      /// <summary>
      /// Double-clicking a map opens the mapper pane by the map's path; the permission check
      /// decides whether it opens editable or read-only.
      /// </summary>
      private void maps_MouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         if (sender is ListBox theView &&
             theView.SelectedValue is Map map)
         {
            if (AppContainer.CheckPermission(Permission.EDIT))
            {
               AppContainer.layout.OpenMapperPane(map.Path, true);
            }
            else
            {
               AppContainer.layout.OpenMapperPane(map.Path, false);
            }
         }
      }

      /// <summary>
      /// Double-clicking a message path opens its pane by path, editable only when Permission.EDIT
      /// is granted.
      /// </summary>
      private void messagePaths_MouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         if (sender is ListBox theView &&
             theView.SelectedValue is MessagePath path)
         {
            if (AppContainer.CheckPermission(Permission.EDIT))
            {
               AppContainer.layout.OpenMessagePathPane(path.Path, true);
            }
            else
            {
               AppContainer.layout.OpenMessagePathPane(path.Path, false);
            }
         }
      }

      /// <summary>
      /// Schemas open in the generic schema pane with no permission check and no edit-mode flag.
      /// </summary>
      private void schemas_MouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         if (sender is ListBox theView &&
             theView.SelectedValue is UISchema schema)
         {
            AppContainer.layout.OpenGenericSchemaPane(schema);
         }
      }

      /// <summary>
      /// Tag lists open by schema name, and only when the selected value is a UIDevSchema.
      /// </summary>
      private void tagLists_MouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         if (sender is ListBox theView &&
             theView.SelectedValue is UIDevSchema schema)
         {
            AppContainer.layout.OpenTagListPane(schema.Name);
         }
      }

      /// <summary>
      /// Prototypes share the generic schema pane with the schema list; any UISchema selection
      /// opens.
      /// </summary>
      private void prototypes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         if (sender is ListBox theView &&
             theView.SelectedValue is UISchema schema)
         {
            AppContainer.layout.OpenGenericSchemaPane(schema);
         }
      }

      /// <summary>
      /// Handles opening the audit log pane
      /// </summary>
      private void OnOpenAuditLog(object sender, MouseButtonEventArgs e)
      {
         // The audit and system logs pass null as the object path because they are not tied to one
         // endpoint or trigger; the title is fixed.
         AppContainer.layout.OpenLogPane(LogType.AUDIT, null, "Audit Log");
      }

      /// <summary>
      /// Handles opening the system log pane
      /// </summary>
      private void OnOpenSystemLog(object sender, MouseButtonEventArgs e)
      {
         AppContainer.layout.OpenLogPane(LogType.SYSTEM, null, "System Log");
      }

      /// <summary>
      /// Handles opening the endpoint log pane
      /// </summary>
      private void OnOpenEndpointLog(object sender, MouseButtonEventArgs e)
      {
         // Climbs from the clicked element to the TreeViewItem that contains it; a click outside
         // any tree item ends the handler.
         TreeViewItem treeItem = VisualUtility.FindVisualParent<TreeViewItem>(e.OriginalSource as DependencyObject);
         if(treeItem is null) { return; }

         // The TreeViewItem above the clicked one is the container whose generator produced it, so
         // its ItemFromContainer maps the clicked container back to its data item.
         TreeViewItem endpointTreeItem = VisualUtility.FindVisualParent<TreeViewItem>(treeItem);
         if(endpointTreeItem != null)
         {
            // ItemFromContainer returns a non-endpoint value for a container it does not own, so
            // the as-cast yields null and the trigger branch is tried.
            Endpoint selectedEndpoint = endpointTreeItem.ItemContainerGenerator.ItemFromContainer(treeItem) as Endpoint;
            if(selectedEndpoint is Endpoint)
            {
               // Endpoint logs are keyed by the endpoint path and titled "<path> Log"; the return
               // skips the trigger lookup.
               AppContainer.layout.OpenLogPane(LogType.TX_ENDPOINT, selectedEndpoint.Path, selectedEndpoint.Path + " Log");
               return;
            }
            else
            {
               // The same container is resolved again, this time as a Trigger; an item that is
               // neither opens nothing.
               Trigger selectedTrigger = endpointTreeItem.ItemContainerGenerator.ItemFromContainer(treeItem) as Trigger;
               if(selectedTrigger is Trigger)
               {
                  AppContainer.layout.OpenLogPane(LogType.TX_TRIGGER, selectedTrigger.Path, selectedTrigger.Path + " Log");
               }
            }
         }
      }

      /// <summary>
      /// Event handler that prepares the pane for display
      /// </summary>
      private void AdapterExpander_GotFocus(object sender, RoutedEventArgs e)
      {
         // GotFocus bubbles up from the list inside the expander, so the first focus into a
         // different group clears the selection left in the previous group and makes this group
         // current; further focus inside the same group keeps its selection.
         if (m_curGroup != AdapterExpander)
         {
            DeselectCurrent();
            m_curGroup = AdapterExpander;
         }
      }

      /// <summary>
      /// Event handler that prepares the pane for display
      /// </summary>
      private void MapExpander_GotFocus(object sender, RoutedEventArgs e)
      {
         // Switching into the maps group clears the old group's selection first, so only one group
         // holds a selected item at a time.
         if (m_curGroup != MapExpander)
         {
            DeselectCurrent();
            m_curGroup = MapExpander;
         }
      }

      /// <summary>
      /// Event handler that prepares the pane for display
      /// </summary>
      private void PathExpander_GotFocus(object sender, RoutedEventArgs e)
      {
         // Switching into the message path group follows the same clear-then-record order;
         // reversing it would clear the new group instead.
         if (m_curGroup != PathExpander)
         {
            DeselectCurrent();
            m_curGroup = PathExpander;
         }
      }

      /// <summary>
      /// Event handler that prepares the pane for display
      /// </summary>
      private void SchemaExpander_GotFocus(object sender, RoutedEventArgs e)
      {
         // Focus entering the schema group makes it current, which also makes Export save the
         // schema list's selected index.
         if (m_curGroup != SchemaExpander)
         {
            DeselectCurrent();
            m_curGroup = SchemaExpander;
         }
      }

      /// <summary>
      /// Event handler that prepares the pane for display
      /// </summary>
      private void TagListExpander_GotFocus(object sender, RoutedEventArgs e)
      {
         // Focus entering the tag list group clears the previous group and records this one.
         if (m_curGroup != TagListExpander)
         {
            DeselectCurrent();
            m_curGroup = TagListExpander;
         }
      }

      /// <summary>
      /// Event handler that prepares the pane for display
      /// </summary>
      private void TablesAndViewsExpander_GotFocus(object sender, RoutedEventArgs e)
      {
         // Focus entering the tables and views group clears the previous group and records this
         // one.
         if (m_curGroup != TablesAndViewsExpander)
         {
            DeselectCurrent();
            m_curGroup = TablesAndViewsExpander;
         }
      }

      /// <summary>
      /// Event handler that prepares the pane for display
      /// </summary>
      private void PrototypeExpander_GotFocus(object sender, RoutedEventArgs e)
      {
         // Focus entering the prototype group clears the previous group and records this one.
         if (m_curGroup != PrototypeExpander)
         {
            DeselectCurrent();
            m_curGroup = PrototypeExpander;
         }
      }

      /// <summary>
      /// Returns the name of the specified header node
      /// </summary>
      /// <param name="header">This should be an expander's header</param>
      static string GetName(object header)
      {
         // Reads the header text through the template part named "Title", which must be a
         // ContentPresenter in the applied template; a header that is not a Control gives null.
         Control ctrl = header as Control;
         if (ctrl != null)
         {
            ContentPresenter pres = ctrl.Template.FindName("Title", ctrl) as ContentPresenter;
            return pres.Content.ToString();
         }
         return null;
      }

      /// <summary>
      /// Custom call to export pane content
      /// </summary>
      /// <param name="doc">Document used to generate the export xml</param>
      /// <returns>XmlElement containing the exported configuration</returns>
      public override XmlElement Export(XmlDocument doc)
      {
         // Numeric conversions should be preformed without respect to regional settings
         IFormatProvider provider = System.Globalization.CultureInfo.InvariantCulture;

         // create an opening element
         XmlElement elem = doc.CreateElement("NavigationPaneContent");
         // The focused group is saved by the text of its Label header; Import matches that text
         // against fixed strings such as "Adapters" and "Message Paths", so headers and those
         // cases have to agree. m_curGroup must already be set when Export runs.
         elem.SetAttribute("FocusedExpander",
            (m_curGroup.Header as Label).Content.ToString());

         // exports the adapters expander
         XmlElement y = doc.CreateElement("AdapterExpander");
         // bool.ToString writes "True" or "False", which bool.Parse in Import reads back.
         y.SetAttribute("Open", AdapterExpander.IsExpanded.ToString());
         // The adapter tree writes its own element as the only child of AdapterExpander; Import
         // hands node.FirstChild to adapters.Import.
         y.AppendChild(adapters.Export(doc));
         elem.AppendChild(y);

         // exports the maps expander
         y = doc.CreateElement("MapExpander");
         y.SetAttribute("Open", MapExpander.IsExpanded.ToString());
         // SelectedIndex is written only for the current group; Import reads it only when that
         // group is current again, so the attribute is present exactly where it is needed. With no
         // selection the value is -1.
         if (m_curGroup == MapExpander)
         {
            // export the selected index
            y.SetAttribute("SelectedIndex", maps.SelectedIndex.ToString(provider));
         }
         // The element is appended whether or not the index was added, so every expander state is
         // kept.
         elem.AppendChild(y);

         // exports the paths expander
         y = doc.CreateElement("PathExpander");
         // Message path group state follows the same pattern: open flag always, selected index
         // only when the path group is current.
         y.SetAttribute("Open", PathExpander.IsExpanded.ToString());
         if (m_curGroup == PathExpander)
         {
            // export the selected index
            y.SetAttribute("SelectedIndex", messagePaths.SelectedIndex.ToString(provider));
         }
         elem.AppendChild(y);

         // exports the schemas expander
         y = doc.CreateElement("SchemaExpander");
         y.SetAttribute("Open", SchemaExpander.IsExpanded.ToString());
         // The schema list's index is saved with the invariant provider, like the other integer
         // and double values in this export.
         if (m_curGroup == SchemaExpander)
         {
            // export the selected index
            y.SetAttribute("SelectedIndex", schemas.SelectedIndex.ToString(provider));
         }
         elem.AppendChild(y);

         // exports the tag lists expander
         y = doc.CreateElement("TagListExpander");
         y.SetAttribute("Open", TagListExpander.IsExpanded.ToString());
         // Tag list group state: open flag always, selected index only when current.
         if (m_curGroup == TagListExpander)
         {
            // export the selected index
            y.SetAttribute("SelectedIndex", tagLists.SelectedIndex.ToString(provider));
         }
         elem.AppendChild(y);

         // exports the procedures/functions expander
         y = doc.CreateElement("PrototypeExpander");
         y.SetAttribute("Open", PrototypeExpander.IsExpanded.ToString());
         // Prototype group state: open flag always, selected index only when current.
         if (m_curGroup == PrototypeExpander)
         {
            // export the selected index
            y.SetAttribute("SelectedIndex", prototypes.SelectedIndex.ToString(provider));
         }
         elem.AppendChild(y);

         // export the scroll position
         elem.SetAttribute("ScrollPos", scroll.VerticalOffset.ToString(provider));

         // The scroll offset is written in invariant culture, so a value such as 120.5 is stored
         // as "120.5" on any locale and parses back in Import.
         return elem;
      }

      /// <summary>
      /// Import the specified element
      /// </summary>
      /// <param name="elem">An xml element describing the content to be imported</param>
      public void Import(XmlElement elem)
      {
         // Any failure inside, such as a missing attribute giving a null reference or a bad
         // number, is rethrown as an XmlException with the original as inner exception.
         try
         {
            XmlAttributeCollection attribs = elem.Attributes;

            // set the focus on the proper control
            string focus = attribs.GetNamedItem("FocusedExpander").Value;
            // Focus is set first; if GotFocus fires from it, the group becomes current before the
            // child elements are read, which decides below whose SelectedIndex is restored. An
            // unknown name leaves focus unchanged.
            switch (focus)
            {
               case "Adapters":
                  adapters.Focus();
                  break;
               case "Maps":
                  maps.Focus();
                  break;
               case "Message Paths":
                  messagePaths.Focus();
                  break;
               case "Schemas":
                  schemas.Focus();
                  break;
               case "Tag Lists":
                  tagLists.Focus();
                  break;
               case "Prototypes":
                  prototypes.Focus();
                  break;
            }

            // restore the scroll position
            double scrollPos = double.Parse(attribs.GetNamedItem("ScrollPos").Value, System.Globalization.CultureInfo.InvariantCulture);

            // Kept in the field as well as applied, so scroll_GotFocus later returns to this
            // offset.
            m_scrollPos = scrollPos;

            scroll.ScrollToVerticalOffset(scrollPos);

            // Child elements are processed in document order and unknown element names are
            // skipped.
            XmlNodeList list = elem.ChildNodes;
            foreach (XmlNode node in list)
            {
               attribs = node.Attributes;
               switch (node.Name)
               {
                  // import the adapters expander
                  case "AdapterExpander":
                     // The adapter tree restores itself from the nested element; a first child
                     // that is not an element reaches adapters.Import as null.
                     AdapterExpander.IsExpanded = bool.Parse(attribs.GetNamedItem("Open").Value);
                     adapters.Import(node.FirstChild as XmlElement);
                     break;

                  // import the maps expander
                  case "MapExpander":
                     MapExpander.IsExpanded = bool.Parse(attribs.GetNamedItem("Open").Value);
                     // When the maps group is current, its SelectedIndex attribute must exist,
                     // since a missing one throws and ends the whole import as an XmlException.
                     if (m_curGroup == MapExpander)
                     {
                        maps.SelectedIndex = int.Parse(attribs.GetNamedItem("SelectedIndex").Value);
                     }
                     break;

                  // import the paths expander
                  case "PathExpander":
                     // Paths restore their open flag and, only for the current group, the selected
                     // index saved by Export.
                     PathExpander.IsExpanded = bool.Parse(attribs.GetNamedItem("Open").Value);
                     if (m_curGroup == PathExpander)
                     {
                        messagePaths.SelectedIndex = int.Parse(attribs.GetNamedItem("SelectedIndex").Value);
                     }
                     break;

                  // import the schemas expander
                  case "SchemaExpander":
                     // Schemas restore their open flag and, only for the current group, the
                     // selected index.
                     SchemaExpander.IsExpanded = bool.Parse(attribs.GetNamedItem("Open").Value);
                     if (m_curGroup == SchemaExpander)
                     {
                        schemas.SelectedIndex = int.Parse(attribs.GetNamedItem("SelectedIndex").Value);
                     }
                     break;

                  // import the tag lists expander
                  case "TagListExpander":
                     // Tag lists restore their open flag and, only for the current group, the
                     // selected index.
                     TagListExpander.IsExpanded = bool.Parse(attribs.GetNamedItem("Open").Value);
                     if (m_curGroup == TagListExpander)
                     {
                        tagLists.SelectedIndex = int.Parse(attribs.GetNamedItem("SelectedIndex").Value);
                     }
                     break;

                  // import the procedures/functions expander
                  case "PrototypeExpander":
                     // Prototypes restore their open flag and, only for the current group, the
                     // selected index.
                     PrototypeExpander.IsExpanded = bool.Parse(attribs.GetNamedItem("Open").Value);
                     if (m_curGroup == PrototypeExpander)
                     {
                        prototypes.SelectedIndex = int.Parse(attribs.GetNamedItem("SelectedIndex").Value);
                     }
                     break;
               }
            }
         }
         catch (Exception e)
         {
            // Callers see a single exception type for every malformed layout, with the cause kept
            // as inner exception.
            throw new XmlException("Unexpected XML format at NavigationPaneContent.Import(XmlElement)", e);
         }
      }

      /// <summary>
      /// Deselects any selected items in the focused expander
      /// </summary>
      private void DeselectCurrent()
      {
         // Nothing is selected before the first group gets focus, so a null current group is
         // skipped.
         if (m_curGroup != null)
         {
            // An expander's content is either the list itself or a Panel wrapping it; in the panel
            // case the first child that is a Selector or TreeView is used.
            Object curGroupContent = m_curGroup.Content;
            if (curGroupContent is Panel curGroupContentPanel)
            {
               foreach (UIElement elem in curGroupContentPanel.Children)
               {
                  if (elem is Selector || elem is TreeView)
                  {
                     curGroupContent = elem;
                     break;
                  }
               }
            }

            // Setting SelectedItem to null clears a ListBox-style selection in one step.
            if (curGroupContent is Selector selectorContent)
            {
               // de-selects the items
               selectorContent.SelectedItem = null;
            }
            else if (curGroupContent is TreeView theView)
            {
               // A TreeView's SelectedItem cannot be set, so each realized tree item is deselected
               // recursively instead.
               DeselectChildren(theView.Items, theView.ItemContainerGenerator);
            }
         }
      }

      /// <summary>
      /// Loops over the items in the collection and if the item is a TreeViewItem then
      /// it deselects it and then loops over the items's children calling this routine
      /// recursively
      /// </summary>
      /// <param name="children">the items collection</param>
      /// <param name="generator">the generator that generates the items collection</param>
      private void DeselectChildren(ItemCollection children, ItemContainerGenerator generator)
      {
         // Items may be TreeViewItems themselves or data objects whose containers come from the
         // generator; a container that was never generated returns null and its subtree is not
         // visited.
         foreach (Object item in children)
         {
            TreeViewItem theViewItem = item as TreeViewItem;
            if (theViewItem is null)
            {
               theViewItem = generator.ContainerFromItem(item) as TreeViewItem;
            }
            if (theViewItem != null)
            {
               // The item is deselected before recursing, so each level clears its own selection
               // and then its children's.
               theViewItem.IsSelected = false;
               DeselectChildren(theViewItem.Items, theViewItem.ItemContainerGenerator);
            }
         }
      }

      #region COMMAND BINDING SETUP CALLBACKS
      /// <summary>
      /// This is a wrapper that displays a message box then deletes the object if yes is pressed
      /// </summary>
      /// <param name="delType">The type of object being deleted</param>
      /// <param name="delName">The name of the object being deleted</param>
      /// <param name="cmd">The command to be executed</param>
      /// <param name="stopCountCheck">Threshhold count of items in the cmd's stoplist (any dependent trigger not counted in the list)</param>
      private void PerformDelete(String delType, String delName, EditCommand cmd, int stopCountCheck)
      {
         // The confirmation defaults to No; any other answer leaves the command unexecuted.
         if (AppContainer.ShowMessageBox("Are you sure you want to delete the " + delType +
                                       " named '" + delName + "'?",
                                       "Confirm Delete",
                                       MessageBoxButton.YesNo,
                                       MessageBoxImage.Question,
                                       MessageBoxResult.No) == MessageBoxResult.Yes)
         {
            // Becomes false only when the user declines to stop dependent objects.
            bool doDelete = true;  // used to abort
            // Stays null unless running dependents are found, and is handed to
            // DeleteCompleteCallback as its context object.
            List<StopEntry> endpointsStopped = null;

            // stopCountCheck is the number of stop-list entries that do not call for a warning:
            // adapter and map deletes pass 0, endpoint and trigger deletes pass 1. With 1, a stop
            // list of one entry skips the check and two entries trigger it.
            if (cmd.StopList.Count > stopCountCheck)  // stop count
            {
               // An empty warning text means no dependents need stopping, so the delete proceeds
               // without the second prompt.
               string dependentsWarningList = cmd.GetStopTriggersWarningList(AppContainer.Config);
               if (dependentsWarningList != "")
               {
                  // The running entries are captured before the delete so the callback can offer
                  // to restart them afterwards.
                  endpointsStopped = cmd.GetRunningStopEntriesList(AppContainer.Config);

                  // The second prompt also defaults to No; anything but Yes cancels the whole
                  // delete.
                  if (AppContainer.ShowMessageBox("The " + delType + " you are deleting has dependent objects.\n" +
                     "Do you wish to stop the following objects and delete the " + delType + "?\n" +
                     dependentsWarningList,
                     "Warning",
                     MessageBoxButton.YesNo,
                     MessageBoxImage.Question,
                     MessageBoxResult.No) != MessageBoxResult.Yes)
                  {
                     doDelete = false;
                  }
               }
            }

            if (doDelete)
            {
               // The window blocks before the command starts; DeleteCompleteCallback unblocks it
               // as its first step for every response status.
               AppContainer.configWindow.StartBlocking("Deleting object...");

               // The stopped-entries list travels as the context object and returns as contextObj
               // in DeleteCompleteCallback.
               AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd,
                        DeleteCompleteCallback,
                        Dispatcher,
                        endpointsStopped);
            }
         }
      }


      /// <summary>
      /// Callback used by delete commands
      /// </summary>
      /// <param name="response">Response object defining results of command</param>
      /// <param name="cmd">The string value of the command which completed</param>
      /// <param name="contextObj">Some extra contextual data that can be used in the callback.  Optional.  Must be cast</param>
      private void DeleteCompleteCallback(CommandResponse response, Command cmd, object contextObj)
      {
         // Unblocking happens before the switch, so no status can leave the window blocked.
         AppContainer.configWindow.StopBlocking();

         switch (response.Status)
         {
            case CommandResponse.CommandStatus.Success:
               // A restart pane opens only for an EditCommand whose context is a non-empty
               // List<StopEntry>; schema deletes pass null context and never reach it.
               if (cmd is EditCommand editCmd &&
                   contextObj is List<StopEntry> stoppedList &&
                   stoppedList.Any())
               {
                  string type = "Dependent Stopped Objects";

                  // The restart pane is placed down and to the right of the host by the host's
                  // minimum width and height.
                  ViewPane restartPane = AppContainer.layout.OpenRestartPane(type,
                     Host.XOffset + Host.MinWidth,
                     Host.YOffset + Host.MinHeight,
                     Host.HorizontalAlignment,
                     Host.VerticalAlignment);

                  // The list is filled only if the new pane holds a RestartPaneContent.
                  if (restartPane.Content is RestartPaneContent)
                  {
                     (restartPane.Content as RestartPaneContent).FillRestartList(stoppedList);
                  }
               }
               break;
            case CommandResponse.CommandStatus.LockFailed:
               // The lock failure details are appended straight after the fixed text.
               LockFailedResponse failedresp = response as LockFailedResponse;
               AppContainer.ShowMessageBox("Failed to acquire locks!" + failedresp.GetDetails(),
                  "Error",
                  MessageBoxButton.OK,
                  MessageBoxImage.Exclamation,
                  MessageBoxResult.OK);
               break;
            case CommandResponse.CommandStatus.SFQNotEmpty:
               // The store-and-forward response carries the endpoint paths that still hold
               // messages; they are listed in a dependencies pane after the warning.
               SFQNotEmptyResponse sfqEmptyResponse = response as SFQNotEmptyResponse;
               if (sfqEmptyResponse != null)
               {
                  AppContainer.ShowMessageBox("The delete failed because messages are in process for one or more dependent endpoints.",
                                              "Warning");

                  ViewPane sfqPane = AppContainer.layout.OpenSFQDependenciesPane(Host.XOffset + Host.MinWidth,
                                                                                 Host.YOffset + Host.MinHeight,
                                                                                 Host.HorizontalAlignment,
                                                                                 Host.VerticalAlignment);

                  // The list is filled only if the opened pane holds SFQDependencyContent.
                  if (sfqPane.Content is SFQDependencyContent)
                  {
                     (sfqPane.Content as SFQDependencyContent).FillSFQDependencyList(sfqEmptyResponse.EndpointPaths);
                  }
               }
               break;
            // Failure and every status without its own case share the generic error message.
            case CommandResponse.CommandStatus.Failure:
            default:
               AppContainer.ShowMessageBox("Delete failed!",
                  "Error",
                  MessageBoxButton.OK,
                  MessageBoxImage.Exclamation,
                  MessageBoxResult.OK);
               break;
         }
      }

      /// <summary>
      /// Update event for PLC Adapter pane
      /// </summary>
      private void OpenPLCPane_Click(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenPLCAdapterPane();
      }

      /// <summary>
      /// Searches the visual tree and returns the first stack panel child of the parent.
      /// This is used by the tree view when it needs to insert a new child.
      /// </summary>
      /// <param name="parent">The parent of the stack panel.</param>
      private DependencyObject GetStackPanel(DependencyObject parent)
      {
         // Depth-first search in child order; the first StackPanel found at any depth wins, the
         // parent itself is never returned, and null means none exists.
         int children = VisualTreeHelper.GetChildrenCount(parent);
         for (int i = 0; i < children; i++)
         {
            DependencyObject child = VisualTreeHelper.GetChild(parent, i);
            if (child is StackPanel) { return child; }
            // Each child's subtree is searched completely before the next sibling, so an earlier
            // nested StackPanel beats a later direct child.
            DependencyObject cgc = GetStackPanel(child);
            if (cgc != null) { return cgc; }
         }
         return null;
      }

      /// <summary>
      /// Opens the specified adapter by opening the expander and showing the selected node
      /// </summary>
      /// <param name="adapter"></param>
      private void OpenAdapter(Adapter adapter)
      {
         // Expands the adapter group, finds the adapter by Name rather than by reference, and
         // expands its tree item.
         AdapterExpander.IsExpanded = true;
         for (int i = 0; i < adapters.Items.Count; ++i)
         {
            Adapter a = adapters.Items[i] as Adapter;
            // A different instance with the same name also matches, which lets the adapter passed
            // in come from another lookup.
            if (a != null && a.Name == adapter.Name)
            {
               // Get the corresponding treeviewitem when it is realized.
               TreeViewItem item = VisualTreeHelper.GetChild(GetStackPanel(adapters), i) as TreeViewItem;
               // The i-th child of the found StackPanel is taken as the container of the i-th
               // item, so the panel must hold one TreeViewItem per adapter in item order.
               item.IsExpanded = true;
               return;
            }
         }
      }

      /// <summary>
      /// Event handler to handle opening an adapter's schema
      /// </summary>
      private void OnOpenAdapterSchema(object sender, RoutedEventArgs e)
      {
         // Only a UIMsSqlAdapter data context opens anything; its tables-and-views schema is
         // looked up under the adapter's name, and a missing entry opens nothing.
         MenuItem item = sender as MenuItem;
         if (item.DataContext is UIMsSqlAdapter)
         {
            UIMsSqlAdapter adapter = item.DataContext as UIMsSqlAdapter;
            UISchema dbSchema;
            if (adapter.Project.UITablesAndViews.TryGetValue(adapter.Name, out dbSchema))
            {
               AppContainer.layout.OpenGenericSchemaPane(dbSchema);
            }
         }
      }

      /// <summary>
      /// Event handler to handle opening the PLC adapter pane from the adapters folder context menu
      /// </summary>
      private void OnOpenPLCAdapter(object sender, RoutedEventArgs e)
      {
         // Opens the same PLC adapter pane as OpenPLCPane_Click, from the adapter folder's context
         // menu.
         AppContainer.layout.OpenPLCAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating an Oracle adapter
      /// </summary>
      private void OnCreateOracleAdapter(object sender, RoutedEventArgs e)
      {
         // Each OnCreate handler in this run opens one new-adapter pane through the layout manager
         // and does no permission or adapter-limit check of its own.
         AppContainer.layout.OpenNewOracleAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a MS SQL Server adapter
      /// </summary>
      private void OnCreateMSSQLAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewMSSQLAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a MySQL adapter
      /// </summary>
      private void OnCreateMySQLAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewMySQLAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a PostgreSQL adapter
      /// </summary>
      private void OnCreatePostgreSqlAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewPostgreSqlAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating an iDB2 adapter
      /// </summary>
      private void OnCreateiDB2Adapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewiDB2AdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a zDB2 adapter
      /// </summary>
      private void OnCreatezDB2Adapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewzDB2AdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a DB2 adapter
      /// </summary>
      private void OnCreateDB2Adapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewDB2AdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a CouchDB adapter
      /// </summary>
      private void OnCreateCouchDBAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewCouchDBAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a MongoDB adapter
      /// </summary>
      private void OnCreateMongoDBAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewMongoDBAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a Access adapter
      /// </summary>
      private void OnCreateAccessAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewAccessAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a JMS adapter
      /// </summary>
      private void OnCreateJMSAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewJMSAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a JMS OWL adapter
      /// </summary>
      private void OnCreateJMSOWLAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewJMSOWLAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a JMS AMQ adapter
      /// </summary>
      private void OnCreateJMSAMQAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewJMSAMQAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a JMS XMS adapter
      /// </summary>
      private void OnCreateJMSXMSAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewJMSXMSAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a WMQ adapter
      /// </summary>
      private void OnCreateWMQAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewWMQAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating an MQTT adapter
      /// </summary>
      private void OnCreateMqttAdapter(object sender, RoutedEventArgs e)
      {
         // Follows the same pattern as the handlers around it, with no arguments passed to the
         // layout call.
         AppContainer.layout.OpenNewMqttAdapterPane();
      }
      
      /// <summary>
      /// Event handler to handle creating a MSMQ adapter
      /// </summary>
      private void OnCreateMSMQAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewMSMQAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating an TCP adapter
      /// </summary>
      private void OnCreateTCPAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewTCPAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a WS adapter
      /// </summary>
      private void OnCreateWSAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewWSAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a WS Client adapter
      /// </summary>
      private void OnCreateWSClientAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewWSClientAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a REST WS adapter
      /// </summary>
      private void OnCreateRESTWSAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewRESTWSAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a REST WS Client adapter
      /// </summary>
      private void OnCreateRESTWSClientAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewRESTWSClientAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating a REST Client adapter
      /// </summary>
      private void OnCreateRESTClientAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewRESTClientAdapterPane();
      }

      /// <summary>
      /// Event handler to handle creating an SMTP adapter
      /// </summary>
      private void OnCreateSmtpAdapter(object sender, RoutedEventArgs e)
      {
         // The Smtp pane is the only new-adapter call here that takes an argument, passed as
         // false.
         AppContainer.layout.OpenNewSmtpAdapterPane(false);
      }

      /// <summary>
      /// Event handler to handle creating an FTP adapter
      /// </summary>
      private void OnCreateFtpAdapter(object sender, RoutedEventArgs e)
      {
         AppContainer.layout.OpenNewFtpAdapterPane();
      }

      /// <summary>
      /// Event handler to handle opening the selected endpoint's log pane
      /// </summary>
      private void OnEndpointLog(object sender, RoutedEventArgs e)
      {
         // The menu item's DataContext is the endpoint node it was opened on; the log is keyed by
         // the endpoint path and titled "<path> Transaction Log".
         MenuItem item = sender as MenuItem;
         Endpoint selectedEndpoint = item.DataContext as Endpoint;
         AppContainer.layout.OpenLogPane(LogType.TX_ENDPOINT, selectedEndpoint.Path, selectedEndpoint.Path + " Transaction Log");
      }

      /// <summary>
      /// Event handler to handle opening the selected trigger's log pane
      /// </summary>
      private void OnTriggerLog(object sender, RoutedEventArgs e)
      {
         // Same as OnEndpointLog for triggers, using the trigger log type and the trigger path as
         // key.
         MenuItem item = sender as MenuItem;
         Trigger selectedTrigger = item.DataContext as Trigger;
         AppContainer.layout.OpenLogPane(LogType.TX_TRIGGER, selectedTrigger.Path, selectedTrigger.Path + " Transaction Log");
      }

      /// <summary>
      /// Event handler to handle creating a new child trigger
      /// </summary>
      private void OnNewChildTrigger(object sender, RoutedEventArgs e)
      {
         // Opened from an adapter node: automation adapters get the PLC trigger pane, all others
         // the generic trigger pane with false. Unlike Trigger_New there is no permission or
         // trigger-count check here.
         MenuItem item = sender as MenuItem;
         Adapter adapter = item.DataContext as Adapter;

         if (adapter is AutomationAdapter)
         {
            AppContainer.layout.OpenPLCTriggerNewPane(adapter);
         }
         else
         {
            AppContainer.layout.OpenTriggerNewPane(adapter, false);
         }
      }

      /// <summary>
      /// Event handler to handle creating a new trigger
      /// </summary>
      private void OnNewTrigger(object sender, RoutedEventArgs e)
      {
         // Opened from a trigger node, so the new trigger goes to that trigger's owning adapter.
         MenuItem item = sender as MenuItem;
         Adapter adapter = (item.DataContext as Trigger).Adapter;

         if (adapter is AutomationAdapter)
         {
            AppContainer.layout.OpenPLCTriggerNewPane(adapter);
         }
         else
         {
            AppContainer.layout.OpenTriggerNewPane(adapter, false);
         }
      }

      // Open Selected Tag List
      private void OpenTagListCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // The command is enabled only for a UIDevSchema selection while connected; otherwise the
         // event is left untouched and the command stays disabled.
         object selection = tagLists.SelectedItem;
         if (AppContainer.CurAppliance.IsConnected && (selection is UIDevSchema))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      private void OpenTagListCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Re-checks the selection, since it may have changed after CanExecute last ran.
         UIDevSchema schema = tagLists.SelectedItem as UIDevSchema;
         if (schema is UIDevSchema)
         {
            AppContainer.layout.OpenTagListPane(schema.Name);
         }
      }

      // EditableSchemaSelected_Edit_CanExecute
      private void SelectTagListEditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // All three must hold: a UISchema selection, ViewManager allowing its update, and the
         // EDIT_DEVTREE permission.
         if ((tagLists.SelectedItem is UISchema) &&
            ViewManager.CanUpdateSchema(tagLists.SelectedItem as UISchema) &&
            AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

   #region Update Schema State Methods

      // UpdateCmd_Executed
      private void UpdateCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Runs on the tag list selection; a selection that is not a UISchema is passed as null.
         ViewManager.UpdateSchema(tagLists.SelectedItem as UISchema);
      }

      // FilterOutNoTxLogs
      private void FilterOutNoTxLogs(object sender, FilterEventArgs e)
      {
         // A collection view filter: non-endpoints and endpoints without log settings are
         // rejected, and everything else keeps the default Accepted value of true.
         Endpoint endpoint = e.Item as Endpoint;
         if ((endpoint == null) || (endpoint.LogSettings == null))
         {
            e.Accepted = false;
         }
      }

   #endregion

   #region Adapter State Methods

      // GetSelectedAdapter
      private Adapter GetSelectedAdapter()
      {
         // Maps any adapter-tree selection to its adapter: the adapter itself, or the owner of a
         // selected trigger or endpoint; anything else, or no selection, gives null.
         if (adapters.SelectedItem is Adapter)
         {
            return adapters.SelectedItem as Adapter;
         }

         if (adapters.SelectedItem is Trigger)
         {
            return (adapters.SelectedItem as Trigger).Adapter;
         }

         if (adapters.SelectedItem is Endpoint)
         {
            return (adapters.SelectedItem as Endpoint).Adapter;
         }

         return null;
      }

      // AdapterSelected_Edit_CanExecute
      private void EditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Depends only on EDIT permission, not on what is selected.
         if (AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// SaveRetainedAttributesForSchema, take information from old UISchema and transfer it to new UISchema
      /// </summary>
      /// <param name="schema">UISchema, new UISchema</param>
      public static void SaveRetainedAttributesForSchema(UISchema schema)
      {
         // Only database schemas are handled; any other UISchema returns at once.
         UIDBSchema newSchema = schema as UIDBSchema;
         if (newSchema == null)
         {
            return;
         }

         UISchema oldSchema = null;
         // The old schema is the one the project holds under the new schema's name; with no entry
         // there is nothing to carry over.
         if (AppContainer.Project.UITablesAndViews.TryGetValue(newSchema.Name, out oldSchema))
         {
            if (oldSchema is UIDBSchema)
            {
               UIDBSchema oldDBSchema = oldSchema as UIDBSchema;

               // Walks two levels, tables then columns, and copies retained settings column by
               // column to the new column at the same SchemaPath.
               if (oldDBSchema.Children != null)
               {
                  foreach (UISchema oldTable in oldDBSchema.Children)
                  {
                     if (oldTable.Children != null)
                     {
                        foreach (UISchema oldColumn in oldTable.Children)
                        {
                           UIColumnSchema oldColumnSchema = oldColumn as UIColumnSchema;
                           if (oldColumnSchema != null)
                           {
                              // A Required value of "Auto" is carried over; other values are taken
                              // from the new schema as it is. Example: an old column marked "Auto"
                              // whose SchemaPath resolves in the new schema gives that new column
                              // Required "Auto".
                              if (oldColumnSchema.Required == "Auto")
                              {
                                 UIColumnSchema newColumn = newSchema.ResolvePath(oldColumnSchema.SchemaPath, true) as UIColumnSchema;
                                 // A column that no longer resolves in the new schema is skipped
                                 // silently.
                                 if (newColumn != null)
                                 {
                                    newColumn.Required = oldColumnSchema.Required;
                                 }
                              }

                              // Only XML-typed column data with an XmlSchemaPath has its XML
                              // schema link carried over.
                              if ((oldColumnSchema.Data != null) &&
                                  // Check if it is XML
                                  (oldColumnSchema.Data.Type != null) &&
                                  (oldColumnSchema.Data.Type.BaseType == EditModel.Config.BaseType.XML) &&
                                  (oldColumnSchema.Data.Type.XmlSchemaPath != null))
                              {
                                 UIColumnSchema newColumn = newSchema.ResolvePath(oldColumnSchema.SchemaPath, true) as UIColumnSchema;
                                 if (newColumn != null)
                                 {
                                    // Three values are copied: the data type's schema path and
                                    // schema, and the column's own XmlSchemaPath.
                                    newColumn.Data.Type.XmlSchemaPath = oldColumnSchema.Data.Type.XmlSchemaPath;
                                    newColumn.Data.Type.XmlSchema = oldColumnSchema.Data.Type.XmlSchema;
                                    newColumn.XmlSchemaPath = oldColumnSchema.XmlSchemaPath;
                                 }
                              }
                           }
                        }
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Merges children: every child of the stored tables-and-views schema whose name is absent
      /// from the new schema is appended to it. Example: old children A, B, C and new children A, C
      /// give new children A, C, B.
      /// </summary>
      private static void SaveOldSchemaChildren(UISchema newSchema)
      {
         UISchema oldSchema;
         if (AppContainer.Project.UITablesAndViews.TryGetValue(newSchema.Name, out oldSchema) && (oldSchema.Children != null))
         {
            foreach (UISchema t in oldSchema.Children)
            {
               // If the new schema has no child collection at all, nothing is appended.
               if (newSchema.Children != null)
               {
                  bool foundIt = false;
                  foreach (UISchema st in newSchema.Children)
                  {
                     // Names are compared with ==, so the match is exact and case-sensitive.
                     if (t.Name == st.Name)
                     {
                        foundIt = true;
                        break;
                     }
                  }

                  // if not, keep the old one
                  if (foundIt == false)
                  {
                     newSchema.AddChild(t);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Same merge as SaveOldSchemaChildren, but against the project's stored prototypes.
      /// </summary>
      private static void SaveOldPrototypeChildren(UISchema newSchema)
      {
         UISchema oldSchema;
         if (AppContainer.Project.UIPrototypes.TryGetValue(newSchema.Name, out oldSchema) && (oldSchema.Children != null))
         {
            foreach (UISchema t in oldSchema.Children)
            {
               if (newSchema.Children != null)
               {
                  bool foundIt = false;
                  foreach (UISchema st in newSchema.Children)
                  {
                     if (t.Name == st.Name)
                     {
                        foundIt = true;
                        break;
                     }
                  }

                  // if not, keep the old one
                  if (foundIt == false)
                  {
                     newSchema.AddChild(t);
                  }
               }
            }
         }
      }
   #endregion
      /// <summary>
      /// Executes a new* import/export xml file
      /// </summary>
      private void NewCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // An empty parameter infers the action from the selection; "Trigger" and "Endpoint" pick
         // it directly.
         String option = e.Parameter as String;

         if (String.IsNullOrEmpty(option))
         {
            // Selected trigger: new trigger on its adapter. Selected endpoint: new endpoint pane
            // on its adapter. Selected adapter: trigger when it is an input adapter, else
            // endpoint. Any other selection returns.
            object selItem = adapters.SelectedItem;
            if(selItem is Trigger)
            {
               Trigger_New();
            }
            else if(selItem is Endpoint)
            {
               AppContainer.layout.OpenNewEndpointPane(GetSelectedAdapter(), false);
            }
            else if (selItem is Adapter selAdapter)
            {
               // input or autonomous adapter, can't add endpoints
               if (selAdapter.InputAdapter)
               {
                  Trigger_New();
               }
               else
               {
                  AppContainer.layout.OpenNewEndpointPane(selAdapter, false);
               }
            }
            else
            {
               return;
            }
         }

         // After the inferred action option is still empty, so neither named branch runs and
         // e.Handled stays false.
         if (option == "Trigger")
         {
            Trigger_New();
            e.Handled = true;
         }
         else if (option == "Endpoint")
         {
            // Uses GetSelectedAdapter, which NewCmd_CanExecute requires to be non-null before the
            // command is enabled.
            AppContainer.layout.OpenNewEndpointPane(GetSelectedAdapter(), false);
            e.Handled = true;
         }
      }

      private void Trigger_New()
      {
         // Without EDIT permission the call does nothing and shows no message.
         if (AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            // Resource Check
            ConfigObjectCountVisitor counter = new ConfigObjectCountVisitor();
            // Counts triggers across the whole configuration, not only the selected adapter.
            AppContainer.Config.accept(counter);

            // Resource check
            if (counter.TriggerCount >= AppContainer.LicenseActivation.MaxTriggers)
            {
               // The limit is inclusive: with MaxTriggers 50 and 50 existing triggers creation is
               // refused, while 49 lets the 50th be created.
               AppContainer.ShowMessageBox("Maximum number of triggers has been reached for this appliance.\nYou cannot create a new trigger.", "Error");
            }
            else
            {
               Adapter selAdapter = GetSelectedAdapter();
               // Automation adapters use the PLC trigger pane, all others the generic trigger pane
               // with false.
               if (selAdapter is AutomationAdapter)
               {
                  AppContainer.layout.OpenPLCTriggerNewPane(selAdapter);
               }
               else
               {
                  AppContainer.layout.OpenTriggerNewPane(selAdapter, false);
               }
            }
         }
      }

      /// <summary>
      /// Determines if a new* is even allowed
      /// </summary>
      private void NewCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         String option = e.Parameter as String;

         // A selected adapter, directly or through a trigger or endpoint, and EDIT permission are
         // required.
         Adapter selectedAdapter = GetSelectedAdapter();
         if (selectedAdapter is Adapter && AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            // No parameter enables the command outright; "Trigger" needs an input adapter and
            // "Endpoint" an output adapter, so an input-only adapter disables the Endpoint option.
            if (String.IsNullOrEmpty(option) ||
                (option == "Trigger" && selectedAdapter.InputAdapter) ||
                (option == "Endpoint" && selectedAdapter.OutputAdapter))
            {
               e.CanExecute = true;
               e.Handled = true;
            }
         }
      }

      /// <summary>
      /// Determines if a trigger start or stop can execute
      /// </summary>
      private void TrigEndRunCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Start and stop need RUN permission and a trigger or endpoint selection; adapters
         // themselves are not started or stopped here.
         if (AppContainer.CheckPermission(ProjectPermission.RUN))
         {
            if(adapters.SelectedItem is Trigger 
               || adapters.SelectedItem is Endpoint)
            {
               e.CanExecute = true;
               e.Handled = true;
            }
         }
      }

      /// <summary>
      /// Determines if a trigger or endpoint edit can execute
      /// </summary>
      private void TrigEndEditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Trigger and endpoint edit commands need EDIT permission and a trigger or endpoint
         // selection.
         if (AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            if(adapters.SelectedItem is Trigger 
               || adapters.SelectedItem is Endpoint)
            {
               e.CanExecute = true;
               e.Handled = true;
            }
         }
      }

      /// <summary>
      /// Handles when a trigger start is attempted
      /// </summary>
      private void StartAdapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         object selection = adapters.SelectedItem;
         if(selection is Trigger)
         {
            // Triggers change state through the online command handler with only the target state
            // and the dispatcher.
            AppContainer.onlineCommandHandler.SetTriggerState(selection as Trigger, TriggerState.Running, Dispatcher);
         }
         else if(selection is Endpoint)
         {
            // Endpoints also take the appliance's current mode along with the target state.
            AppContainer.onlineCommandHandler.SetEndpointState(AppContainer.CurAppliance.Mode, selection as Endpoint, EndpointState.Running, Dispatcher);
         }
      }

      /// <summary>
      /// Handles when a trigger stop is attempted
      /// </summary>
      private void StopAdapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         object selection = adapters.SelectedItem;
         if(selection is Trigger)
         {
            // Stopping mirrors starting, with the Stopped state for the trigger.
            AppContainer.onlineCommandHandler.SetTriggerState(selection as Trigger, TriggerState.Stopped, Dispatcher);
         }
         else if(selection is Endpoint)
         {
            // Stopping an endpoint also passes the appliance's current mode.
            AppContainer.onlineCommandHandler.SetEndpointState(AppContainer.CurAppliance.Mode, selection as Endpoint, EndpointState.Stopped, Dispatcher);
         }
      }

      /// <summary>
      /// Determines if the currently selected adapter command* can execute
      /// </summary>
      private void AdapSelectCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Any selection except the automation adapter enables these commands, including trigger
         // and endpoint nodes.
         if (adapters.SelectedItem != null && !(adapters.SelectedItem is AutomationAdapter))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// Determines if the currently selected adapter command* can execute
      /// </summary>
      private void AdapSelectEditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Same as AdapSelectCmd_CanExecute with EDIT permission added.
         if (adapters.SelectedItem != null && !(adapters.SelectedItem is AutomationAdapter) && AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// Handles when a trigger edit is attempted
      /// </summary>
      private void EditAdapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Edit always opens in edit mode; the CanExecute bindings decide whether this is
         // reachable.
         AdapterView_EditExecuted(true);
      }

      /// <summary>
      /// Shared by double-click, edit and view; the flag chooses edit or read-only mode.
      /// </summary>
      private void AdapterView_EditExecuted(bool openInEditMode)
      {
         object selection = adapters.SelectedItem;
         if (selection is Adapter)
         {
            AppContainer.layout.OpenAdapterPane(selection as Adapter, openInEditMode);
         }
         else if (selection is Trigger)
         {
            // PLCTrigger is tested before the general trigger case and opens by path in the PLC
            // trigger pane.
            if (selection is PLCTrigger)
            {
               AppContainer.layout.OpenPLCTriggerEditPane((selection as PLCTrigger).Path, openInEditMode);
            }
            else
            {
               // Other triggers and endpoints open from the object itself with false as the last
               // argument.
               AppContainer.layout.OpenTriggerEditPane(selection as Trigger, openInEditMode, false);
            }
         }
         else if (selection is Endpoint)
         {
            AppContainer.layout.OpenEndpointPane(selection as Endpoint, openInEditMode, false);
         }
      }

      /// <summary>
      /// Handles when a trigger view is attempted
      /// </summary>
      private void ViewAdapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // View opens the same pane as edit but in read-only mode.
         AdapterView_EditExecuted(false);
      }

      /// <summary>
      /// Handles when an adapter* delete is attempted
      /// </summary>
      private void DeleteAdapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         Adapter_Delete();
      }

      private void Adapter_Delete()
      {
         object selection = adapters.SelectedItem;
         if (selection != null)
         {
            // The automation adapter is never deleted; the user only gets a notice.
            if (selection is AutomationAdapter)
            {
               AppContainer.ShowMessageBox("The PLC Adapter can't be deleted.", "Notice", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (selection is Endpoint)
            {
               Endpoint_Delete(selection as Endpoint);
            }
            else if (selection is Trigger)
            {
               Trigger_Delete(selection as Trigger);
            }
            else
            {
               Adapter delete = selection as Adapter;

               List<NeedsEditInfo> listOfUsers = new List<NeedsEditInfo>();
               // AdapterInUse fills listOfUsers with the objects that reference the adapter; if
               // any exist, they are shown in a needs-edit pane and the delete stops.
               if (AppContainer.Config.AdapterInUse(delete.Project.Name, delete, listOfUsers))
               {
                  AppContainer.ShowMessageBox("The adapter '" + delete.Path + "' is currently in use.\n" +
                                              "You must delete all references to an adapter before you can delete it.",
                                              "Error",
                                              MessageBoxButton.OK,
                                              MessageBoxImage.Stop,
                                              MessageBoxResult.None);

                  string type = "Objects using adapter '" + delete.Path + "'";

                  ViewPane editPane = AppContainer.layout.OpenNeedsEditPane(type,
                     Host.XOffset + Host.MinWidth,
                     Host.YOffset + Host.MinHeight,
                     Host.HorizontalAlignment,
                     Host.VerticalAlignment);

                  if (editPane.Content is NeedsEditContent)
                  {
                     (editPane.Content as NeedsEditContent).FillNeedsEditList(listOfUsers);
                  }

                  return;
               }

               // One composite command deletes the adapter together with any tables-and-views and
               // prototype schemas stored under the adapter's name, so related schemas go in the
               // same edit.
               var cmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
               EditCommand adapCmd = new UIDeleteAdapterCommand(AppContainer.Config,
                  delete.Project.Name,
                  delete);

               cmd.AddCommand(adapCmd);

               UISchema oldTableSchema;
               if (delete.Project.UITablesAndViews.TryGetValue(delete.Name, out oldTableSchema))
               {
                  DeleteUISchemaCommand tableSchemaCmd = new DeleteUISchemaCommand(AppContainer.Config,
                                                                                   delete.Project.Name,
                                                                                   oldTableSchema,
                                                                                   SchemaGroup.TableOrView);
                  cmd.AddCommand(tableSchemaCmd);
               }

               UISchema oldProtoSchema;
               if (delete.Project.UIPrototypes.TryGetValue(delete.Name, out oldProtoSchema))
               {
                  DeleteUISchemaCommand protoSchemaCmd = new DeleteUISchemaCommand(AppContainer.Config,
                                                                                   delete.Project.Name,
                                                                                   oldProtoSchema,
                                                                                   SchemaGroup.Prototype);
                  cmd.AddCommand(protoSchemaCmd);
               }

               // A threshold of 0 means any stop-list entry at all leads to the dependents check
               // in PerformDelete.
               PerformDelete("adapter", delete.Name, cmd, 0);
            }
         }
      }

      private void Endpoint_Delete(Endpoint delete)
      {
         // An endpoint without an owning adapter is reported as malformed and not deleted.
         if ((delete is null) || (delete.Adapter is null))
         {
            AppContainer.ShowMessageBox("The endpoint '" + delete.Path + "' is internally malformed.",
               "Error",
               MessageBoxButton.OK,
               MessageBoxImage.Stop,
               MessageBoxResult.None);
            return;
         }

         // Cannot delete if there is only one endpoint
         if ((delete.Adapter.Endpoints != null) && (delete.Adapter.Endpoints.Count() <= 1))
         {
            AppContainer.ShowMessageBox("The endpoint '" + delete.Path + "' may not be deleted.\n" +
               "There must be at least one endpoint available for the database '" + delete.Adapter.Name + "'.",
               "Error",
               MessageBoxButton.OK,
               MessageBoxImage.Stop,
               MessageBoxResult.None);
            return;
         }

         var listOfUsers = new List<NeedsEditInfo>();
         // References are checked by endpoint path; if any exist, they are listed in a needs-edit
         // pane and the delete stops.
         if (AppContainer.Config.EndpointInUse(delete.Adapter.Project.Name, delete.Path, listOfUsers))
         {
            AppContainer.ShowMessageBox("The endpoint '" + delete.Path + "' is currently in use.\n" +
                                        "You must delete all references to an endpoint before you can delete it.",
                                        "Error",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Stop,
                                        MessageBoxResult.None);

            string type = "Objects using endpoint '" + delete.Path + "'";

            ViewPane editPane = AppContainer.layout.OpenNeedsEditPane(type,
                                                                      Host.XOffset + Host.MinWidth,
                                                                      Host.YOffset + Host.MinHeight,
                                                                      Host.HorizontalAlignment,
                                                                      Host.VerticalAlignment);

            if (editPane.Content is NeedsEditContent)
            {
               (editPane.Content as NeedsEditContent).FillNeedsEditList(listOfUsers);
            }

            return;
         }

         // Ask question if store and forward does not exist
         bool forceDelete;
         // With no store-and-forward settings the delete is forced without asking.
         if (delete.SFQSettings is null)
         {
            forceDelete = true;
         }
         else
         {
            // Yes clears the queue (force true), No keeps it (force false), Cancel aborts; the
            // default answer is No.
            MessageBoxResult forceRes = AppContainer.ShowMessageBox("Should the store and forward queue for this endpoint be cleared?",
                                                                     "Clear S & F",
                                                                     MessageBoxButton.YesNoCancel,
                                                                     MessageBoxImage.Question,
                                                                     MessageBoxResult.No);
            if (forceRes == MessageBoxResult.Cancel)
            {
               return;
            }

            forceDelete = forceRes == MessageBoxResult.Yes;
         }

         // The command addresses the endpoint by its adapter's path plus the endpoint name.
         UIDeleteEndpointCommand cmd = new UIDeleteEndpointCommand(AppContainer.Config.ConfigVersion,
                                                                   delete.Adapter.Path,
                                                                   delete.Name,
                                                                   forceDelete);
         // A threshold of 1 allows one stop-list entry before the dependents warning is
         // considered.
         PerformDelete("endpoint", delete.Path, cmd, 1);
      }

      private void Trigger_Delete(Trigger trig)
      {
         // Triggers are deleted with no in-use check here, only the dependents logic inside
         // PerformDelete.
         UIDeleteTriggerCommand cmd = new UIDeleteTriggerCommand(AppContainer.Config.ConfigVersion,
                                                                 trig.Adapter.Path,
                                                                 trig);
         // Like the endpoint, a threshold of 1 allows one stop-list entry before the dependents
         // warning.
         PerformDelete("trigger", trig.Path, cmd, 1);
      }

      /// <summary>
      /// Handles when an adapter copy is attempted
      /// </summary>
      private void CopyAdapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Copy always targets the clipboard; export uses the file variant of the same method.
         Adapter_Copy();
      }

      private void Adapter_Copy()
      {
         Adapter_Copy(true);
      }

      /// <summary>
      /// Dispatches on the selected node type; the flag selects clipboard or file.
      /// </summary>
      private void Adapter_Copy(Boolean toClipboard)
      {
         object selection = adapters.SelectedItem;
         if (selection is Adapter)
         {
            CopyAdapter(selection as Adapter, toClipboard);
         }
         else if (selection is Trigger)
         {
            CopyTrigger(selection as Trigger, toClipboard);
         }
         else if (selection is Endpoint)
         {
            CopyEndpoint(selection as Endpoint, toClipboard);
         }
      }

      /// <summary>
      /// Public entry point so other panes can export an adapter through the same path as the copy
      /// command.
      /// </summary>
      public static void ExportAdapter(Adapter adapter, bool toClipboard)
      {
         CopyAdapter(adapter, toClipboard);
      }
      /// <summary>
      /// For use by the context menu programmed into the group
      /// </summary>
      private static void CopyAdapter(Adapter adapter, Boolean toClipboard)
      {
         // A null adapter does nothing.
         if (adapter != null)
         {
            XmlDocument doc = new XmlDocument();
            // The adapter element is itself the document root, which is the "Adapter" root that
            // GetAdapterItem looks for when pasting.
            XmlElement elem = adapter.Export(doc);

            // Add the projectname attribute
            elem.SetAttribute("_ProjectName", AppContainer.Project.Name);

            // Attach it to the document
            doc.AppendChild(elem);

            // Sign xml doc
            EditModel.Util.SignXMLDoc(doc);

            if (toClipboard)
            {
               DataObject obj = new DataObject();
               // The XML travels as plain text; the paste handlers read it back with GetText.
               obj.SetData(DataFormats.Text, elem.OuterXml);
               System.Windows.Clipboard.SetDataObject(obj);
            }
            else
            {
               ShowExportDialog(elem.OuterXml, "Adapter");
            }
         }
      }

      /// <summary>
      /// For use by the context menu programmed into the group
      /// </summary>
      public static void ExportTrigger(Trigger trigger, bool toClipboard)
      {
         CopyTrigger(trigger, toClipboard);
      }

      /// <summary>
      /// A trigger is wrapped in a TSConfig root holding an Adapter element whose Type is the
      /// runtime class name, followed by the trigger element.
      /// </summary>
      private static void CopyTrigger(Trigger trigger, Boolean toClipboard)
      {
         if (trigger != null)
         {
            XmlDocument doc = new XmlDocument();
            XmlElement elem = trigger.Export(doc);

            XmlElement root = doc.CreateElement("TSConfig");
            root.SetAttribute("_ProjectName", AppContainer.Project.Name);

            XmlElement adapter = doc.CreateElement("Adapter");
            // The paste side compares this Type string exactly with the class name of the adapter
            // being pasted into.
            adapter.SetAttribute("Type", trigger.Adapter.GetType().Name);

            doc.AppendChild(root);
            root.AppendChild(adapter);
            root.AppendChild(elem);

            // Attach it to the document
            doc.AppendChild(root);

            // sign xml doc
            EditModel.Util.SignXMLDoc(doc);

            if (toClipboard)
            {
               DataObject obj = new DataObject();
               // Unlike the adapter copy, the whole document text is used, since the root is the
               // TSConfig wrapper.
               obj.SetData(DataFormats.Text, doc.OuterXml);
               System.Windows.Clipboard.SetDataObject(obj);
            }
            else
            {
               ShowExportDialog(doc.OuterXml, "Trigger");
            }
         }
      }

      public static void ExportEndpointOpts(Endpoint endpoint, bool toClipboard)
      {
         CopyEndpoint(endpoint, toClipboard);
      }

      /// <summary>
      /// Endpoints use the same TSConfig wrapper as triggers, with the owning adapter's class name
      /// as Type.
      /// </summary>
      private static void CopyEndpoint(Endpoint endpoint, Boolean toClipboard)
      {
         if (endpoint != null)
         {
            XmlDocument doc = new XmlDocument();
            XmlElement elem = endpoint.Export(doc);

            XmlElement root = doc.CreateElement("TSConfig");
            root.SetAttribute("_ProjectName", AppContainer.Project.Name);

            XmlElement adapter = doc.CreateElement("Adapter");
            // GetEndpointFromClipboard rejects the text when this Type differs from the target
            // adapter's class name.
            adapter.SetAttribute("Type", endpoint.Adapter.GetType().Name);

            doc.AppendChild(root);
            root.AppendChild(adapter);
            root.AppendChild(elem);

            // Attach it to the document
            doc.AppendChild(root);

            // sign xml doc
            EditModel.Util.SignXMLDoc(doc);

            if (toClipboard)
            {
               DataObject obj = new DataObject();
               obj.SetData(DataFormats.Text, doc.OuterXml);
               System.Windows.Clipboard.SetDataObject(obj);
            }
            else
            {
               // The export dialog title becomes "Export Endpoint".
               ShowExportDialog(doc.OuterXml, "Endpoint");
            }
         }
      }

      /// <summary>
      /// Handles when an adapter export is attempted
      /// </summary>
      private void ExportAdapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         Adapter_Copy(false);
      }

      /// <summary>
      /// Handles displaying an export file 
      /// </summary>
      public static void ShowExportDialog(String filetext, String itemType)
      {
         // The dialog starts in the "Files" folder under the user's base folder and filters for
         // XML files.
         string saveFileName = InterfaceControls.Util.ShowSaveFileDialog(new FileDlgProperties()
         {
            CheckFileExists = false,
            InitialDirectory = InterfaceControls.Util.GetBaseUserFolder() + @"Files\",
            Filter = "XML Files(*.xml)|*.XML|All files (*.*)|*.*",
            DefaultExt = "*.xml",
            Title = "Export " + itemType
         });

         try
         {
            // An empty name from a cancelled dialog writes nothing.
            if (!String.IsNullOrEmpty(saveFileName))
            {
               // The file is overwritten with the text; StreamWriter without an encoding argument
               // writes UTF-8.
               StreamWriter writer = new StreamWriter(saveFileName);
               writer.Write(filetext);
               writer.Close();
            }
         }
         catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
         {
            // Only I/O and access errors are shown to the user; other exceptions propagate to the
            // caller.
            AppContainer.ShowMessageBox(e.Message, "Export Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
         }
      }

      /// <summary>
      /// Handles when an adapter import is attempted
      /// </summary>
      private void ImportAdapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         e.Handled = Adapter_Paste(false);
      }

      /// <summary>
      /// Handles showing the import file dialog
      /// </summary>
      public static String ShowImportDialog(String itemType)
      {
         // Returns the whole file text, or null when the dialog is cancelled or an IOException
         // occurs.
         String saveFileName = InterfaceControls.Util.ShowOpenFileDialog(new FileDlgProperties()
         {
            CheckFileExists = false,
            InitialDirectory = InterfaceControls.Util.GetBaseUserFolder() + @"Files\",
            Filter = "XML Files(*.xml)|*.XML|All files (*.*)|*.*",
            DefaultExt = "*.xml",
            Title = "Import " + itemType
         });

         String readText = null;
         try
         {
            // An empty file name leaves readText null, which callers treat as a cancel.
            if (!String.IsNullOrEmpty(saveFileName))
            {
               StreamReader reader = new StreamReader(saveFileName);
               readText = reader.ReadToEnd();
               reader.Close();
            }
         }
         catch (IOException e)
         {
            // Only IOException is caught here; other exceptions propagate to the caller.
            AppContainer.ShowMessageBox(e.Message, "Import Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
         }
         return readText;
      }

      /// <summary>
      /// Handles importing a trigger from disk
      /// </summary>
      internal static EditModel.Trigger ImportTrigger(Adapter selectedAdapter, out String error)
      {
         // A null adapter returns null with an explanatory error; every later path sets error to
         // empty first.
         if (selectedAdapter == null)
         {
            error = "No adapter chosen or invalid adapter chosen.  Please choose a valid adapter.";
            return null;
         }

         error = "";

         Trigger trigger = null;
         // The dialog title names the target adapter's type.
         String data = ShowImportDialog("Trigger of " + selectedAdapter.Type());
         XmlDocument doc = new XmlDocument();

         if (data != null)
         {
            // Replace the project name
            data = Project.ChangeProjectNameInPaths(data, AppContainer.Project.Name);
            try
            {
               doc.LoadXml(data);
            }
            catch (XmlException ex)
            {
               error = ex.Message;
               return null;
            }

            // Verify the existence of adapter node
            XmlElement tsConfigElem = doc.SelectSingleNode("TSConfig") as XmlElement;
            // The import must have a TSConfig root with an Adapter child; without the Adapter
            // child the import fails with a message in error.
            XmlElement adapterElem = tsConfigElem.SelectSingleNode("Adapter") as XmlElement;
            if (adapterElem is null)
            {
               error = "Import xml is malformed- no adapter type present.";
               return null;
            }

            // Verify that the adapters match
            string xmlAdapterType = adapterElem.GetAttribute("Type");
            // The comparison uses exact class names, so a file exported from one adapter class is
            // rejected by any other class, subclasses included.
            if (xmlAdapterType != selectedAdapter.GetType().Name)
            {
               error = "Trigger is invalid for this type of adapter.";
               return null;
            }

            // A "Trigger" element is preferred, with "ETrigger" as the fallback.
            XmlNode trigElem = tsConfigElem.SelectSingleNode("Trigger") ??
                                tsConfigElem.SelectSingleNode("ETrigger");

            // With neither element present, null is returned and error stays empty.
            if (trigElem is null) { return null; }

            // The trigger object is built before the signature check, but is dropped if the check
            // fails.
            trigger = new UIConfigObjectFactory().CreateTrigger(selectedAdapter, trigElem as XmlElement);

            // We may have a trigger with data, validate it against the schema.
            if (EditModel.Util.VerifyXMLDoc(doc, out String thisError) == false)
            {
               // A verification failure is shown in a message box here and error stays empty.
               AppContainer.ShowMessageBox(thisError, "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
               return null;
            }
         }
         else
         {
            return null;
         }

         // Resource Check
         ConfigObjectCountVisitor counter = new ConfigObjectCountVisitor();
         // Counting happens only after a trigger was built, so cancelled or failed imports skip
         // the visit.
         AppContainer.Config.accept(counter);

         // Resource check
         if (trigger != null)
         {
            // The same inclusive limit as Trigger_New: reaching MaxTriggers exactly blocks the
            // import.
            if (counter.TriggerCount >= AppContainer.LicenseActivation.MaxTriggers)
            {
               AppContainer.ShowMessageBox("Maximum number of triggers has been reached for this appliance.\nYou cannot create a new trigger.", "Error");
               return null;
            }

            // GetUniqueName uses the adapter's name check, so an imported trigger named like an
            // existing one gets a distinct name.
            string newName = StringUtility.GetUniqueName(trigger.Name, selectedAdapter.CheckForTriggerNameUsed);

            trigger.Name = newName;

            // Event-type PLC triggers also need a free message instance id; failure aborts the
            // import.
            if (!GetUniqueEventMsgId(trigger))
            {
               AppContainer.ShowMessageBox("Could not get a unique message instance for the pasted trigger.", "Error");
               return null;
            }

            CreateTriggerCommand cmd = new CreateTriggerCommand(AppContainer.Config.ConfigVersion,
                                                                selectedAdapter.Path,
                                                                trigger);

            // The static method has no pane dispatcher, so the application dispatcher is passed
            // instead.
            AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd,
               PasteTriggerCompleteCallback,
               Application.Current.Dispatcher,
               null);
         }

         // The trigger is returned as soon as the command is issued; whether creation succeeded is
         // reported only through PasteTriggerCompleteCallback.
         return trigger;
      }

      /// <summary>
      /// Determines if a paste is even allowed
      /// </summary>
      private void PasteAdapCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Requires an adapter context, from an adapter, trigger or endpoint selection, plus EDIT
         // permission.
         Adapter selAdapter = GetSelectedAdapter();
         if ((selAdapter is null) ||
             !(AppContainer.CheckPermission(ProjectPermission.EDIT)))
         {
            return;
         }

         // check contents of clipboard
         // if the clipboard contents match the adapter type
         // then paste is allowed
         try
         {
            // Each probe parses the clipboard; returning without an exception counts as pasteable,
            // and an exception moves on to the next kind: adapter, then endpoint, then trigger.
            GetAdapterFromClipboard();
            e.CanExecute = true;
            e.Handled = true;
         }
         catch (Exception)
         {
            try
            {
               // The endpoint probe throws at once for an adapter that is not an output adapter.
               GetEndpointFromClipboard(selAdapter);
               e.CanExecute = true;
               e.Handled = true;
            }
            catch (Exception)
            {
               try
               {
                  // The trigger probe throws at once for an adapter that is not an input adapter.
                  GetTriggerFromClipboard(selAdapter);

                  e.CanExecute = true;
                  e.Handled = true;
               }
               catch (Exception)
               {
                  // All three probes failed, so the event is left unset and paste stays disabled.
                  return;
               }
            }
         }
      }

      /// <summary>
      /// Executes the paste of an adapter, endpoint, trigger etc.
      /// </summary>
      private void PasteAdapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         e.Handled = Adapter_Paste(true);
      }

      private bool Adapter_Paste(Boolean pasteFromClipboard)
      {
         // Returned as e.Handled by both the paste and import handlers.
         bool pasted = false;

         string data = null;
         if (pasteFromClipboard)
         {
            DataObject obj = Clipboard.GetDataObject() as DataObject;
            // Clipboard text is read as-is; a file import instead prompts through
            // ShowImportDialog, where a cancel gives null.
            data = obj.GetText();
         }
         else
         {
            data = ShowImportDialog("Adapter Item");
         }

         if (data != null)
         {
            XmlDocument impDoc = new XmlDocument();
            try
            {
               // Malformed XML is reported and the paste ends before any object is built.
               impDoc.LoadXml(data);
            }
            catch (XmlException ex)
            {
               AppContainer.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
               return false;
            }

            // A failed signature check ends the paste with the verifier's message.
            if (!EditModel.Util.VerifyXMLDoc(impDoc, out String error))
            {
               AppContainer.ShowMessageBox(error, "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
               return false;
            }
         }

         // Null data (a cancelled import) reaches GetAdapterItem, which returns null, so nothing
         // below runs and false is returned.
         var configObj = GetAdapterItem(pasteFromClipboard, data);

         if (configObj is Adapter adapter)
         {
            // check for maximum adapters
            if(AppContainer.MaxAdapterLimitReached(adapter, "paste"))
            {
               return pasted;
            }

            // A name taken in the project gets a unique variant before any command is built.
            string newName = StringUtility.GetUniqueName(adapter.Name, AppContainer.Project.CheckForAdapterNameUsed);
            adapter.Name = newName;

            // Project renamer visitor
            CreateProjectCmdsVisitor visitor = new CreateProjectCmdsVisitor(AppContainer.Config);
            // Set project
            visitor.ProjectName = AppContainer.Project.Name;
            visitor.SetProject(adapter.Project);
            // Perform operation
            adapter.accept(visitor);

            // Execute command
            AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(visitor.compositeCmd,
               PasteAdapterCompleteCallback,
               Dispatcher,
               null);

            // The adapter group is expanded so the pasted adapter can be seen once the command
            // completes.
            AdapterExpander.IsExpanded = true;
            pasted = true;
         }
         else if (configObj is Trigger trigger)
         {
            // Triggers and endpoints need an adapter in the tree to paste into; with none, nothing
            // is pasted.
            Adapter selAdapter = GetSelectedAdapter();
            if (selAdapter != null)
            {
               // Resource Check
               ConfigObjectCountVisitor counter = new ConfigObjectCountVisitor();
               AppContainer.Config.accept(counter);

               // Resource check
               if (counter.TriggerCount >= AppContainer.LicenseActivation.MaxTriggers)
               {
                  AppContainer.ShowMessageBox("Maximum number of triggers has been reached for this appliance.\nYou cannot create a new trigger.", "Error");
                  return pasted;
               }

               string newName = StringUtility.GetUniqueName(trigger.Name, selAdapter.CheckForTriggerNameUsed);
               trigger.Name = newName;

               // Event PLC triggers receive a fresh message instance id before creation.
               if (!GetUniqueEventMsgId(trigger))
               {
                  AppContainer.ShowMessageBox("Could not get a unique message instance for the pasted trigger.", "Error");
                  return pasted;
               }

               CreateTriggerCommand cmd = new CreateTriggerCommand(AppContainer.Config.ConfigVersion,
                                                                   selAdapter.Path,
                                                                   trigger);

               AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd,
                  PasteTriggerCompleteCallback,
                  Dispatcher,
                  null);

               // Expands the target adapter's node so the new trigger can be seen.
               OpenAdapter(selAdapter);
               pasted = true;
            }
         }
         else if (configObj is Endpoint endpoint)
         {
            Adapter selAdapter = GetSelectedAdapter();
            if (selAdapter != null)
            {
               // Resource Check
               ConfigObjectCountVisitor counter = new ConfigObjectCountVisitor();
               AppContainer.Config.accept(counter);

               // Resource check
               if (counter.EndpointCount >= SystemLimits.Instance.MaxEndpoints)
               {
                  AppContainer.ShowMessageBox("Maximum number of endpoints has been reached for this appliance.\nYou cannot create a new endpoint.", "Error");
                  return pasted;
               }

               // The endpoint name is made unique within the target adapter.
               string newName = StringUtility.GetUniqueName(endpoint.Name, selAdapter.CheckForEndpointNameUsed);
               endpoint.Name = newName;
               CreateEndpointCommand cmd = new CreateEndpointCommand(AppContainer.Config.ConfigVersion,
                                                                     selAdapter.Path,
                                                                     endpoint);

               AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd,
                  PasteEndpointCompleteCallback,
                  Dispatcher,
                  null);

               OpenAdapter(selAdapter);
               pasted = true;
            }
         }

         return pasted;
      }

      /// <summary>
      /// Non-PLC triggers and PLC triggers that are not of the Event type return true unchanged.
      /// </summary>
      public static bool GetUniqueEventMsgId(Trigger trigger)
      {
         PLCTrigger plcTrigger = trigger as PLCTrigger;

         if (plcTrigger == null)
         {
            return true;
         }

         if (plcTrigger.Type != TriggerType.Event)
         {
            return true;
         }

         // Tries ids 1024 through 4095 in order and assigns the first one the visitor reports
         // unique; each try walks the whole configuration. Example: with 1024 and 1025 in use,
         // 1026 is assigned.
         for (int i = 1024; i < 4096; i++)
         {
            var visitor = new ValidateEventMsgInstIdVisitor(null, i);
            AppContainer.Config.accept(visitor);

            if (visitor.IdIsUnique)
            {
               plcTrigger.MsgInstID = i;
               return true;
            }
         }

         // All candidates taken: the trigger keeps its old id and callers abort the paste.
         return false;
      }

      /// <summary>
      /// Reports only failures; success needs no message.
      /// </summary>
      private static void PasteAdapterCompleteCallback(CommandResponse response, Command cmd, object contextObj)
      {
         switch (response.Status)
         {
            case CommandResponse.CommandStatus.Success:
               break;
            case CommandResponse.CommandStatus.ObjectAlreadyExists:
               AppContainer.ShowMessageBox("Adapter already exists! Try paste again.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
               break;
            default:
               AppContainer.ShowMessageBox("Paste Adapter failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
               break;
         }
      }

      private ConfigObject GetAdapterItem(bool fromClipboard, string data)
      {
         // Builds an adapter, trigger or endpoint from XML text; errors are shown and null
         // returned.
         try
         {
            if (data != null)
            {
               // Replace the project name in case there are mapper nodes in the xml
               data = Project.ChangeProjectNameInPaths(data, AppContainer.Project.Name);

               // Load doc
               var doc = new XmlDocument();
               doc.LoadXml(data);

               // Find root node
               XmlNode root = doc.SelectSingleNode("Adapter");
               // An "Adapter" root means an adapter copy and needs no selection.
               if (root != null)
               {
                  return new UIConfigObjectFactory().CreateAdapter(AppContainer.Project, root as XmlElement);
               }
               else
               {
                  // Otherwise the text must be a TSConfig wrapper pasted into the selected
                  // adapter; with no selected adapter the method returns null with no message.
                  Adapter selAdapter = GetSelectedAdapter();
                  if (selAdapter != null)
                  {
                     XmlElement tsConfig = doc.SelectSingleNode("TSConfig") as XmlElement;
                     var adapterAttr = tsConfig.SelectSingleNode("Adapter") as XmlElement;
                     var type = adapterAttr.GetAttribute("Type");
                     // Exact class-name match between the wrapper's Type and the selected adapter.
                     if (type != selAdapter.GetType().Name)
                     {
                        throw new ValidationException("Adapter type does not match.");
                     }

                     root = tsConfig.SelectSingleNode("Trigger");
                     if (root == null)
                     {
                        root = tsConfig.SelectSingleNode("ETrigger");
                     }
                     if (root != null)
                     {
                        // Triggers can only go into an input adapter.
                        if (!selAdapter.InputAdapter)
                        {
                           throw new ValidationException("Adapter is not an input adapter.");
                        }

                        return new UIConfigObjectFactory().CreateTrigger(selAdapter, root as XmlElement);
                     }
                     else
                     {
                        root = tsConfig.SelectSingleNode("Endpoint");
                        if (root != null)
                        {
                           // Endpoints can only go into an output adapter.
                           if (!selAdapter.OutputAdapter)
                           {
                              throw new ValidationException("Adapter is not an output adapter.");
                           }

                           return new UIConfigObjectFactory().CreateEndpoint(selAdapter, root as XmlElement);
                        }
                        else
                        {
                           // Importing a file that matches none of the shapes raises an error; the
                           // same text from the clipboard returns null silently.
                           if (!fromClipboard)
                           {
                              throw new ValidationException("The specified XML file does not describe an Adapter, a Trigger, or an Endpoint!");
                           }
                        }
                     }
                  }
               }
            }
         }
         catch (Exception ex)
         {
            // The dialog title depends on the source: "Paste Error" for the clipboard, "Import
            // Error" for a file.
            string type = "Import Error";
            if (fromClipboard)
            {
               type = "Paste Error";
            }
            AppContainer.ShowMessageBox(ex.Message, type, MessageBoxButton.OK, MessageBoxImage.Warning);
         }
         return null;
      }

      /// <summary>
      /// Used as a CanExecute probe; unreadable XML throws from LoadXml, which the caller reads as
      /// "not an adapter".
      /// </summary>
      private static Adapter GetAdapterFromClipboard(bool fromClipboard = true)
      {
         string data = null;
         if (fromClipboard)
         {
            DataObject obj = Clipboard.GetDataObject() as DataObject;
            data = obj.GetText();
         }
         else
         {
            data = ShowImportDialog("Adapter");
         }

         if (data != null)
         {
            // Replace the project name in case there are mapper nodes in the xml
            data = Project.ChangeProjectNameInPaths(data, AppContainer.Project.Name);

            // Load doc
            var doc = new XmlDocument();
            // LoadXml throws on text that is not XML, which ends the probe.
            doc.LoadXml(data);

            // Find root node
            XmlNode root = doc.SelectSingleNode("Adapter");

            // Return value
            return new UIConfigObjectFactory().CreateAdapter(AppContainer.Project, root as XmlElement);
         }

         // Only reached when no text was obtained.
         return null;
      }

      /// <summary>
      /// Reports only failures of the endpoint paste.
      /// </summary>
      private void PasteEndpointCompleteCallback(CommandResponse response, Command cmd, object contextObj)
      {
         switch (response.Status)
         {
            case CommandResponse.CommandStatus.Success:
               break;
            case CommandResponse.CommandStatus.ObjectAlreadyExists:
               AppContainer.ShowMessageBox("Endpoint already exists! Try paste again.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
               break;
            default:
               AppContainer.ShowMessageBox("Paste Endpoint failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
               break;
         }
      }

      private static Endpoint GetEndpointFromClipboard(Adapter adapter)
      {
         return GetEndpointFromClipboard(adapter, true);
      }

      /// <summary>
      /// Adapter capability is checked before touching the clipboard, so the probe fails fast for
      /// adapters without output.
      /// </summary>
      private static Endpoint GetEndpointFromClipboard(Adapter adapter, bool fromClipboard)
      {
         if (!adapter.OutputAdapter)
         {
            throw new ValidationException("Adapter is not an output adapter.");
         }

         string data = null;
         if (fromClipboard)
         {
            DataObject obj = Clipboard.GetDataObject() as DataObject;
            data = obj.GetText();
         }
         else
         {
            data = ShowImportDialog("Endpoint");
         }

         // Replace the project name in case there are mapper nodes in the xml
         data = Project.ChangeProjectNameInPaths(data, AppContainer.Project.Name);

         // Load doc
         var doc = new XmlDocument();
         doc.LoadXml(data);

         // Text without a TSConfig root or its Adapter child throws a null reference here, which
         // the probing caller treats as "not an endpoint".
         XmlElement tsConfig = doc.SelectSingleNode("TSConfig") as XmlElement;
         var adapterElem = tsConfig.SelectSingleNode("Adapter") as XmlElement;
         var xmlMappingType = adapterElem.GetAttribute("Type");

         // Remember that the adapter instance can cast. Need to check on a string level to
         // ensure that the types match.
         if (xmlMappingType != adapter.GetType().Name)
         {
            // Exact class-name comparison keeps a derived adapter class from accepting another
            // class's endpoint.
            throw new ValidationException("Adapter type does not match.");
         }

         // Find root node
         XmlNode root = tsConfig.SelectSingleNode("Endpoint");

         // Return value
         return new UIConfigObjectFactory().CreateEndpoint(adapter, root as XmlElement);
      }

      /// <summary>
      /// Reports only failures of the trigger paste.
      /// </summary>
      private static void PasteTriggerCompleteCallback(CommandResponse response, Command cmd, object contextObj)
      {
         switch (response.Status)
         {
            case CommandResponse.CommandStatus.Success:
               break;
            case CommandResponse.CommandStatus.ObjectAlreadyExists:
               AppContainer.ShowMessageBox("Trigger already exists! Try paste again.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
               break;
            default:
               AppContainer.ShowMessageBox("Paste Trigger failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
               break;
         }
      }

      private static Trigger GetTriggerFromClipboard(Adapter adapter)
      {
         return GetTriggerFromClipboard(adapter, true);
      }

      /// <summary>
      /// Adapter capability is checked first, as in the endpoint variant.
      /// </summary>
      private static Trigger GetTriggerFromClipboard(Adapter adapter, bool fromClipboard)
      {
         if (!adapter.InputAdapter)
         {
            throw new ValidationException("Adapter is not an input adapter.");
         }

         string data;
         if (fromClipboard)
         {
            DataObject obj = Clipboard.GetDataObject() as DataObject;
            data = obj.GetText();
         }
         else
         {
            data = ShowImportDialog("Trigger");
         }

         // Load doc
         var doc = new XmlDocument();
         // The text is parsed without the project-name rewriting the endpoint variant applies.
         doc.LoadXml(data);

         // Find root node
         XmlElement tsConfig = doc.SelectSingleNode("TSConfig") as XmlElement;
         var adapterElem = tsConfig.SelectSingleNode("Adapter") as XmlElement;
         var xmlMappingType = adapterElem.GetAttribute("Type");

         // Remember that the adapter instance can cast. Need to check on a string level to
         // ensure that the types match.
         if (xmlMappingType != adapter.GetType().Name)
         {
            throw new ValidationException("Adapter type does not match.");
         }

         // "Trigger" is preferred with "ETrigger" as the fallback, matching ImportTrigger.
         XmlNode root = tsConfig.SelectSingleNode("Trigger");
         if (root == null)
         {
            root = tsConfig.SelectSingleNode("ETrigger");
         }

         // The factory receives null if neither trigger element exists.
         return new UIConfigObjectFactory().CreateTrigger(adapter, root as XmlElement);
      }

      /// <summary>
      /// Handles when an adapter cut is attempted
      /// </summary>
      private void CutAdapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Cut is a delete followed by a clipboard copy of the adapter tree's selection at that
         // moment.
         Adapter_Delete();
         Adapter_Copy();
      }

      /// <summary>
      /// Handles opening the adapter
      /// </summary>
      private void OpenAdapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Opens live status for triggers and endpoints, or the stored tables-and-views schema for
         // a schema provider.
         object selection = adapters.SelectedItem;
         if (selection is Trigger)
         {
            var trigger = selection as Trigger;
            AppContainer.layout.OpenTriggerStatusPane(trigger.Path);
         }
         else if (selection is Endpoint)
         {
            var endpoint = selection as Endpoint;
            AppContainer.layout.OpenEndpointStatusPane(endpoint);
         }
         else if (selection is ISchemaProvider)
         {
            var provider = selection as ISchemaProvider;
            // The schema is resolved by the provider's path; OpenAdapCmd_CanExecute enables this
            // only when that lookup is non-null.
            UISchema schema = AppContainer.Config.ResolveUITablesAndViews(provider.Path);

            AppContainer.layout.OpenGenericSchemaPane(schema);
         }
      }

      /// <summary>
      /// Disables open if not connected
      /// </summary>
      private void OpenAdapCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         object selection = adapters.SelectedItem;
         // Trigger and endpoint status need a connected appliance.
         if (AppContainer.CurAppliance.IsConnected)
         {
            if (selection is Trigger || selection is Endpoint)
            {
               e.CanExecute = true;
               e.Handled = true;
               return;
            }
         }

         // Schema providers are enabled whenever their tables-and-views schema resolves, connected
         // or not.
         if (selection is ISchemaProvider)
         {
            var provider = selection as ISchemaProvider;
            if (AppContainer.Config.ResolveUITablesAndViews(provider.Path) != null)
            {
               e.CanExecute = true;
               e.Handled = true;
            }
         }
      }
      #endregion
   #region COMMAND BINDING SETUP CALLBACKS for MAPS

      /// <summary>
      /// Handles map import from xml file on disk
      /// </summary>
      private void ImportMapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Import reuses the map paste path with a file dialog instead of the clipboard.
         Map_Paste(false);
      }

      /// <summary>
      /// Allows button release over maps list as long as we could do a paste if maps is selected
      /// </summary>
      private void PasteMapCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Enables paste when the clipboard text parses through GetMapFromClipboard without an
         // exception.
         if (AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            try
            {
               GetMapFromClipboard();
               e.CanExecute = true;
               e.Handled = true;
            }
            catch (Exception)
            {
               // do nothing
            }
         }
      }

      /// <summary>
      /// Builds one composite command from an exported message path plus its maps, then executes
      /// it; error describes why null was returned.
      /// </summary>
      public static MessagePath ImportMessagePath(out string error)
      {
         var cmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
         string data = ShowImportDialog("Message Path");
         error = "";

         // A blank or cancelled import is reported as "User Cancelled".
         if (string.IsNullOrWhiteSpace(data))
         {
            error = "User Cancelled";
            return null;
         }
         
         var impDoc = new XmlDocument();
         try
         {
            impDoc.LoadXml(data);
         }
         catch (XmlException ex)
         {
            error = ex.Message;
            return null;
         }

         // A bad signature returns null with the verifier's text in error.
         if (!EditModel.Util.VerifyXMLDoc(impDoc, out error))
         {
            return null;
         }

         MessagePath cmdPath;
         // Files holding a "Transaction" element use the single-file format with path and maps
         // together; other files use the older flow that asks for map files separately.
         if (impDoc.GetElementsByTagName("Transaction").Count > 0)
         {
            // Both helpers return true on failure, so true here means abort.
            if (ImportMessagePathV5(data, cmd, out error, out cmdPath))
            {
               return null;
            }
         }
         else
         {
            if (ImportMessagePathV4(data, cmd, out error, out cmdPath))
            {
               return null;
            }
         }

         // The path limit is checked after the commands are built but before they run.
         if (AppContainer.MaxPathLimitReached())
         {
            error = "The maximum number of message paths has been reached.";
            return null;
         }

         AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd,
            delegate (CommandResponse response, Command command, object context)
            {
               switch (response.Status)
               {
                  case CommandResponse.CommandStatus.Success:
                     break;
               case CommandResponse.CommandStatus.ObjectAlreadyExists:
                  AppContainer.ShowMessageBox("Map already exists! Try import again.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                  break;
               default:
                  AppContainer.ShowMessageBox("Import Map failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                  break;
               }
            },
            Application.Current.Dispatcher,
            null);
         // The path is returned as soon as the command is issued; creation is confirmed only in
         // the callback.
         return cmdPath;
      }

      private static bool ImportMessagePathV5(string data, CompositeEditCommand cmd, out string error, out MessagePath path)
      {
         // The text is parsed and verified again here even though the caller did the same.
         var transactionDoc = new XmlDocument();
         transactionDoc.LoadXml(data);

         if (!EditModel.Util.VerifyXMLDoc(transactionDoc, out error))
         {
            path = null;
            return true;
         }

         // A root other than Transaction gives null and the malformed-XML error.
         XmlElement transactionElem = (XmlElement)transactionDoc.SelectSingleNode("Transaction");

         if (transactionElem == null)
         {
            error = "Malformed XML- exported transaction doesn't contain a transaction element.";
            path = null;
            return true;
         }

         XmlNode messagePathNode = transactionElem.SelectSingleNode("MessagePath");
         if (messagePathNode == null)
         {
            error = "Malformed XML- exported transaction doesn't contain a MessagePath element.";
            path = null;
            return true;
         }

         // At least one Map element is required; the first is the forward map and a second, if
         // present, the return map.
         XmlNodeList mapList = transactionElem.SelectNodes("Map");
         if (mapList == null || mapList.Count == 0)
         {
            error = "Malformed XML- exported transaction didn't contain Map elements.";
            path = null;
            return true;
         }

         // The path is built from the MessagePath element's own XML and renamed if its name is
         // already used.
         path = GetPathFromClipboard(false, messagePathNode.OuterXml);
         path.Name = StringUtility.GetUniqueName(path.Name, AppContainer.Project.CheckForMessagePathNameUsed);
         cmd.AddCommand(new CreateMessagePathCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, path));

         // Get the map node
         Map map = ExtractMap(null, mapList[0].OuterXml, out error);
         // ExtractMap returns null when the map limit is reached, with error already set.
         if (map == null)
         {
            return true;
         }
         path.Map = map;
         // The forward map takes the path's name, and the path's MapPath is set from the map
         // afterwards.
         map.Name = path.Name;
         path.MapPath = map.Path;
         cmd.AddCommand(new CreateMapCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, map));

         // Get the return map if it exists
         if (mapList.Count > 1)
         {
            Map returnMap = ExtractMap(null, mapList[1].OuterXml, out error);
            if (returnMap == null)
            {
               return true;
            }
            // The return map is named after the path with "Return" appended: a path "Orders" gives
            // maps "Orders" and "OrdersReturn".
            returnMap.Name = path.Name + "Return";
            path.ReturnMap = returnMap;
            path.ReturnMapPath = returnMap.Path;
            cmd.AddCommand(new CreateMapCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, returnMap));
         }

         // False means success for the caller.
         return false;
      }

      /// <summary>
      /// Older format: the path comes from the already chosen file, then the user is asked for the
      /// map file and, if needed, the return map file.
      /// </summary>
      private static bool ImportMessagePathV4(string data, CompositeEditCommand cmd, out string error, out MessagePath path)
      {
         // Get the path
         path = GetPathFromClipboard(false, data);
         // The path name is made unique before its create command is queued.
         path.Name = StringUtility.GetUniqueName(path.Name, AppContainer.Project.CheckForMessagePathNameUsed);
         cmd.AddCommand(new CreateMessagePathCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, path));

         data = ShowImportDialog("Map");
         var mapDoc = new XmlDocument();
         // Cancelling the map dialog aborts with "User Cancelled".
         if (data == null)
         {
            error = "User Cancelled";
            return true;
         }
         // VerifyXml returns true on failure, so the import stops at bad map XML.
         if (VerifyXml(data, mapDoc, out error))
         {
            return true;
         }

         // Get the map
         Map map = ExtractMap(path, data, out error);
         if (map == null)
         {
            return true;
         }
         path.Map = map;
         map.Name = path.Name;
         path.MapPath = map.Path;
         cmd.AddCommand(new CreateMapCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, map));

         // Get the return map if it exists
         if (!string.IsNullOrWhiteSpace(path.ReturnMapPath))
         {
            data = ShowImportDialog("Return Map");
            if (data == null)
            {
               error = "User Cancelled";
               return true;
            }
            if (VerifyXml(data, mapDoc, out error))
            {
               return true;
            }

            map = GetMapFromClipboard(false, data);
            path.ReturnMap = map;
            // The return map's name and the path's displayed return map path are both set to the
            // path name plus "Return".
            path.ReturnMap.Name = path.DisplayReturnMapPath = path.Name + "Return";
            cmd.AddCommand(new CreateMapCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, map));
         }

         error = "";
         return false;
      }

      /// <summary>
      /// Returns true on failure. Parse errors only fill error; signature failures are also shown
      /// in a message box.
      /// </summary>
      private static bool VerifyXml(string data, XmlDocument doc, out string error)
      {
         try
         {
            doc.LoadXml(data);
         }
         catch (XmlException ex)
         {
            error = ex.Message;
            return true;
         }
         if (!EditModel.Util.VerifyXMLDoc(doc, out error))
         {
            AppContainer.ShowMessageBox(error, "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            return true;
         }
         return false;
      }

      /// <summary>
      /// Builds a map from XML text; empty text or a reached map limit returns null with error set.
      /// </summary>
      private static Map ExtractMap(MessagePath path, string data, out string error)
      {
         error = "";
         if (string.IsNullOrWhiteSpace(data))
         {
            error = "Data passed to ExtractMap is insufficient for extraction.";
            return null;
         }

         // The map is built before the limit check, so malformed text throws before any limit
         // message.
         Map map = GetMapFromClipboard(false, data);
         if (AppContainer.MaxMapLimitReached())
         {
            error = "Maximum map limit reached";
            return null;
         }

         return map;
      }

      /// <summary>
      /// Handles map paste from clipboard
      /// </summary>
      private void PasteMapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         Map_Paste(true);
      }

      /// <summary>
      /// Any exception, including malformed XML, ends the paste with no message from this method.
      /// </summary>
      private void Map_Paste(Boolean fromClipboard)
      {
         try
         {
            string data = null;
            if (fromClipboard)
            {
               DataObject obj = Clipboard.GetDataObject() as DataObject;
               data = obj.GetText();
            }
            else
            {
               data = ShowImportDialog("Map");
            }

            if (data != null)
            {
               XmlDocument impDoc = new XmlDocument();
               // Parsing happens before verification; LoadXml exceptions fall to the silent catch.
               impDoc.LoadXml(data);

               if (!EditModel.Util.VerifyXMLDoc(impDoc, out String error))
               {
                  AppContainer.ShowMessageBox(error, "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                  return;
               }
            }

            // A cancelled import (null data) reaches this call too, where it goes into
            // project-name rewriting.
            Map paste = GetMapFromClipboard(fromClipboard, data);

            // Check to see if we can add a new map
            if (AppContainer.MaxMapLimitReached())
            {
               return;
            }

            // The pasted map takes a unique name when the project already has one with that name.
            string newName = StringUtility.GetUniqueName(paste.Name, AppContainer.Project.CheckForMapNameUsed);
            paste.Name = newName;

            // The map is created in the current project under the current configuration version.
            CreateMapCommand cmd = new CreateMapCommand(AppContainer.Config.ConfigVersion,
                                                        AppContainer.Project.Name,
                                                        paste);

            AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd,
               PasteMapCompleteCallback,
               Dispatcher,
               null);
         }
         catch (Exception)
         {
            // do nothing
         }
      }

      /// <summary>
      /// Reports only failures of the map paste.
      /// </summary>
      private void PasteMapCompleteCallback(CommandResponse response, Command cmd, object contextObj)
      {
         switch (response.Status)
         {
            case CommandResponse.CommandStatus.Success:
               break;
            case CommandResponse.CommandStatus.ObjectAlreadyExists:
               AppContainer.ShowMessageBox("Map already exists! Try paste again.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
               break;
            default:
               AppContainer.ShowMessageBox("Paste Map failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
               break;
         }
      }

      /// <summary>
      /// Clipboard probe used by PasteMapCmd_CanExecute; exceptions from parsing mean paste is
      /// unavailable.
      /// </summary>
      private static Map GetMapFromClipboard()
      {
         DataObject obj = Clipboard.GetDataObject() as DataObject;
         string data = obj.GetText();
         return GetMapFromClipboard(true, data);
      }

      /// <summary>
      /// Accepts a "Map" root, or a "MessagePath" root as fallback.
      /// </summary>
      private static Map GetMapFromClipboard(bool fromClipboard, string data)
      {
         // Replace the project name in case there are mapper nodes in the xml
         data = Project.ChangeProjectNameInPaths(data, AppContainer.Project.Name);

         // Load doc
         var doc = new XmlDocument();
         doc.LoadXml(data);

         // Find root node
         XmlNode root = doc.SelectSingleNode("Map");

         // Otherwise try the message path element
         if (root == null)
         {
            root = doc.SelectSingleNode("MessagePath");
         }

         // Only file imports get a message when neither root is found; the factory is called with
         // null either way.
         if (root == null && fromClipboard == false)
         {
            AppContainer.ShowMessageBox("The specified XML file does not describe a map!", "Import Error", MessageBoxButton.OK, MessageBoxImage.Warning);
         }

         // Return value
         return new UIConfigObjectFactory().CreateMap(AppContainer.Project, root as XmlElement);
      }

      /// <summary>
      /// Handles map edit from context menu
      /// </summary>
      private void EditMapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Opens the selected map's mapper pane in edit mode.
         Map edit = maps.SelectedItem as Map;
         if (edit != null)
         {
            AppContainer.layout.OpenMapperPane(edit.Path, true);
         }
      }

      /// <summary>
      /// Handles map view from context menu
      /// </summary>
      private void ViewMapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Opens the selected map's mapper pane read-only.
         Map view = maps.SelectedItem as Map;
         if (view != null)
         {
            AppContainer.layout.OpenMapperPane(view.Path, false);
         }
      }

      /// <summary>
      /// Handles map cut from context menu
      /// </summary>
      private void CutMapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Cut is a delete followed by a clipboard copy of the current map selection.
         Map_Delete();
         Map_Copy(true);
      }

      /// <summary>
      /// Handles map copy from context menu
      /// </summary>
      private void CopyMapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         Map_Copy(true);
      }

      /// <summary>
      /// Handles map export from context menu
      /// </summary>
      private void ExportMapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         Map_Copy(false);
      }

      /// <summary>
      /// The map element is itself the document root, as GetMapFromClipboard expects.
      /// </summary>
      private void Map_Copy(Boolean toClipboard)
      {
         Map exp = maps.SelectedItem as Map;
         if (exp != null)
         {
            XmlDocument doc = new XmlDocument();
            XmlElement elem = exp.Export(doc);

            // Will output the project root path
            elem.SetAttribute("_ProjectName", AppContainer.Project.Name);

            doc.AppendChild(elem);

            // Signed before the text is taken, so paste verification checks this form.
            EditModel.Util.SignXMLDoc(doc);

            if (toClipboard)
            {
               DataObject obj = new DataObject();
               obj.SetData(DataFormats.Text, elem.OuterXml);
               System.Windows.Clipboard.SetDataObject(obj);
            }
            else
            {
               ShowExportDialog(elem.OuterXml, "Map");
            }
         }
      }

      /// <summary>
      /// Handles map delete from context menu
      /// </summary>
      private void DeleteMapCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         Map_Delete();
      }

      private void Map_Delete()
      {
         // A map in use is reported and listed in a needs-edit pane instead of being deleted.
         Map delete = maps.SelectedItem as Map;
         if (delete != null)
         {
            // The name is read before any command runs and is used in the delete command and the
            // prompt.
            string deleteName = delete.Name;
            var listOfItemsUsingMap = new List<NeedsEditInfo>();
            if (AppContainer.Config.MapInUse(delete.Project.Name, delete.Path, listOfItemsUsingMap))
            {
               // Can't delete it since it is in use
               AppContainer.ShowMessageBox("The map '" + delete.Path + "' is currently in use.\n" +
                                           "You must delete all references to a map before you can delete it.",
                                           "Error",
                                           MessageBoxButton.OK,
                                           MessageBoxImage.Stop,
                                           MessageBoxResult.None);

               string type = "Objects using map '" + delete.Path + "'";

               ViewPane editPane = AppContainer.layout.OpenNeedsEditPane(type,
                  Host.XOffset + Host.MinWidth,
                  Host.YOffset + Host.MinHeight,
                  Host.HorizontalAlignment,
                  Host.VerticalAlignment);

               if (editPane.Content is NeedsEditContent)
               {
                  (editPane.Content as NeedsEditContent).FillNeedsEditList(listOfItemsUsingMap);
               }
            }
            else
            {
               // The command addresses the map by project and map name.
               UIDeleteMapCommand mapDelete = new UIDeleteMapCommand(AppContainer.Config.ConfigVersion,
                                                                delete.Project.Name,
                                                                deleteName);

               // Delete
               PerformDelete("map", deleteName, mapDelete, 0);
            }
         }
      }

      /// <summary>
      /// Determines if the currently selected map command can execute
      /// </summary>
      private void SelectMapCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Any map selection enables the read-only map commands.
         if (maps.SelectedItem != null)
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// Determines if the currently selected map command can execute
      /// </summary>
      private void SelectMapEditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Edit map commands also need EDIT permission.
         if (maps.SelectedItem != null && AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// Handles callback for hyperlink call
      /// </summary>
      private void OnNewMap(object sender, RoutedEventArgs e)
      {
         Map_New();
      }

      private void Map_New()
      {
         // The new-map menu is anchored at the selected map's container when the group is open,
         // otherwise at the expander itself.
         UIElement parent = null;
         object selection = maps.SelectedItem;
         if ((selection != null) && MapExpander.IsExpanded)
         {
            // ContainerFromItem gives null for an item whose container was never generated.
            parent = maps.ItemContainerGenerator.ContainerFromItem(selection) as UIElement;
         }
         else
         {
            parent = MapExpander;
         }

         // The menu appears 32 units below its anchor's top-left corner.
         new NewMapMenu(parent, PlacementMode.Relative, 0, 32, null);
      }
   #endregion
   #region COMMAND BINDING SETUP CALLBACKS for PATHS

      /// <summary>
      /// Handles path edit from context menu
      /// </summary>
      private void EditPathCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Opens the selected path's pane in edit mode.
         MessagePath edit = messagePaths.SelectedItem as MessagePath;
         if (edit != null)
         {
            AppContainer.layout.OpenMessagePathPane(edit.Path, true);
         }
      }

      /// <summary>
      /// Handles path view from context menu
      /// </summary>
      private void ViewPathCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Opens the selected path's pane read-only.
         MessagePath view = messagePaths.SelectedItem as MessagePath;
         if (view != null)
         {
            AppContainer.layout.OpenMessagePathPane(view.Path, false);
         }
      }

      /// <summary>
      /// Handles path delete from context menu
      /// </summary>
      private void DeletePathCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Delete runs through Path_Delete, which also edits the triggers that reference the path.
         Path_Delete();
      }

      private void Path_Delete()
      {
         // The full path, not the short name, is used for reference removal and in the prompt.
         MessagePath delete = messagePaths.SelectedItem as MessagePath;
         if (delete != null)
         {
            string deleteName = delete.Path;

            ObsConfigObjCollection<Trigger> outTriggers;
            // outTriggers receives the triggers that refer to this path, in the form they should
            // take once the reference is gone.
            AppContainer.Config.RemovePathReferences(deleteName, out outTriggers);
            EditCommand delPathCmd = new UIDeleteMessagePathCommand(AppContainer.Config,
                                             delete.Project.Name,
                                             delete);

            // if there are outtriggers, we need to remove the reference in those triggers
            // also
            if (outTriggers.Count > 0)
            {
               var compCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
               foreach (Trigger out_trigger in outTriggers)
               {
                  // Each changed trigger is paired with the trigger of the same name now held by
                  // its adapter, and an edit command replaces the one with the other.
                  Trigger orig_trigger = out_trigger.Adapter.Triggers[out_trigger.Name];
                  var editCmd = new EditTriggerCommand(AppContainer.Config.ConfigVersion, out_trigger.Adapter.Path, orig_trigger, out_trigger);
                  compCmd.AddCommand(editCmd);
               }

               // now add the delete command and execute the whole thing
               compCmd.AddCommand(delPathCmd);
               // The composite replaces the single delete, so PerformDelete runs all the steps as
               // one command.
               delPathCmd = compCmd;    // then execute the composite command
            }

            // Delete
            PerformDelete("message path", deleteName, delPathCmd, 0);
         }
      }

      /// <summary>
      /// Handles path export from context menu
      /// </summary>
      private void ExportPathCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Export writes the selected path's XML to a file instead of the clipboard.
         Path_Copy(false);
      }

      /// <summary>
      /// Handles path copy from context menu
      /// </summary>
      private void CopyPathCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Copy puts the selected path's XML on the clipboard.
         Path_Copy();
      }

      private void Path_Copy()
      {
         Path_Copy(true);
      }

      /// <summary>
      /// Exports the message path together with its maps as a transaction file.
      /// </summary>
      public static void ExportTransaction(MessagePath messagePath)
      {
         // Public entry point that saves a path and its maps as one transaction file.
         Transaction_MessagePath_Copy(messagePath);
      }

      private static void Transaction_MessagePath_Copy(MessagePath messagePath)
      {
         // Builds a Transaction root marked V5="true" holding the path element and then the maps
         // chosen by path type.
         if (messagePath != null)
         {
            XmlDocument doc = new XmlDocument();
            XmlElement elem = messagePath.Export(doc);
            XmlElement root = (XmlElement)doc.CreateNode("element", "Transaction", "");
            elem.SetAttribute("_ProjectName", AppContainer.Project.Name);
            root.SetAttribute("V5", "true");
            root.AppendChild(elem);

            var saveFileName = InterfaceControls.Util.ShowSaveFileDialog(new FileDlgProperties()
            {
               CheckFileExists = false,
               InitialDirectory = InterfaceControls.Util.GetBaseUserFolder() + @"Files\",
               Filter = "XML Files(*.xml)|*.XML|All files (*.*)|*.*",
               DefaultExt = "*.xml",
               Title = "Export Message Path"
            });

            // A cancelled save dialog returns before the maps are added or anything is written.
            if (string.IsNullOrWhiteSpace(saveFileName))
            {
               return;
            }

            switch (messagePath.Type)
            {
               // One-way and SQL insert or update paths export only the forward map.
               case MessagePathType.UniDirectional:
               case MessagePathType.SQLInsert:
               case MessagePathType.SQLUpdate:
               {
                  var mapElem = messagePath.Map?.Export(doc);
                  root.AppendChild(mapElem);
                  break;
               }

               // Get-data and SQL select paths export only the return map.
               case MessagePathType.GetData:
               case MessagePathType.SQLSelect:
               {
                  var mapElem = messagePath.ReturnMap?.Export(doc);
                  root.AppendChild(mapElem);
                  break;
               }

               // Bidirectional paths export the forward map, then the return map; the importer
               // reads them back in that order.
               case MessagePathType.BiDirectional:
               {
                  var mapElem = messagePath.Map?.Export(doc);
                  root.AppendChild(mapElem);

                  mapElem = messagePath.ReturnMap?.Export(doc);
                  root.AppendChild(mapElem);
                  break;
               }

               // Function calls export the first project map whose name equals the path name, and
               // only when both map references are set.
               case MessagePathType.FunctionCall:
               {
                  if (messagePath.Map != null && messagePath.ReturnMap != null)
                  {
                     foreach (var map in AppContainer.Project.Maps)
                     {
                        if (map.Name.Equals(messagePath.Name))
                        {
                           var mapElem = map.Export(doc);
                           root.AppendChild(mapElem);
                           break;
                        }
                     }
                  }

                  break;
               }
            }
            
            doc.AppendChild(root);

            // Signing happens after all children are in place.
            EditModel.Util.SignXMLDoc(doc);

            try
            {
               // The file is created or overwritten and written as UTF-16, which differs from the
               // UTF-8 output of ShowExportDialog.
               using (XmlWriter writer = new XmlTextWriter(new FileStream(saveFileName, FileMode.Create), Encoding.Unicode))
               {
                  doc.WriteContentTo(writer);
               }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
               // Only I/O and access errors are shown; the file may be left partly written.
               AppContainer.ShowMessageBox(e.Message, "Export Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
         }
      }

      /// <summary>
      /// The message path element is the document root, matching GetPathFromClipboard's
      /// "MessagePath" lookup.
      /// </summary>
      private void Path_Copy(Boolean toClipboard)
      {
         MessagePath exp = messagePaths.SelectedItem as MessagePath;
         if (exp != null)
         {
            XmlDocument doc = new XmlDocument();
            XmlElement elem = exp.Export(doc);

            // Will output the project root path
            elem.SetAttribute("_ProjectName", AppContainer.Project.Name);

            // Attach node
            doc.AppendChild(elem);

            // Signed before the text is taken, so paste verification checks this form.
            EditModel.Util.SignXMLDoc(doc);

            if (toClipboard)
            {
               DataObject obj = new DataObject();
               obj.SetData(DataFormats.Text, elem.OuterXml);
               System.Windows.Clipboard.SetDataObject(obj);
            }
            else
            {
               ShowExportDialog(elem.OuterXml, "Message Path");
            }
         }
      }

      /// <summary>
      /// Handles path cut from context menu
      /// </summary>
      private void CutPathCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Cut is a delete followed by a clipboard copy of the current path selection.
         Path_Delete();
         Path_Copy();
      }

      /// <summary>
      /// Handles path import from xml file on disk
      /// </summary>
      private void ImportPathCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // e.Handled reports whether a path was actually pasted.
         e.Handled = Path_Paste(false);
      }

      /// <summary>
      /// Allows button release over messagePaths list as long as we could do a paste if
      /// messagePaths is selected
      /// </summary>
      private void PastePathCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Enables paste when the clipboard text parses into a message path without an exception.
         if (AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            try
            {
               GetPathFromClipboard();
               e.CanExecute = true;
               e.Handled = true;
            }
            catch (Exception)
            {
               // do nothing
            }
         }
      }

      /// <summary>
      /// Handles messagePaths paste from clipboard
      /// </summary>
      private void PastePathCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         e.Handled = Path_Paste(true);
      }

      /// <summary>
      /// Any exception ends the paste silently with false.
      /// </summary>
      private bool Path_Paste(Boolean fromClipboard)
      {
         bool pasted = false;
         try
         {
            string data = null;
            if (fromClipboard)
            {
               DataObject obj = Clipboard.GetDataObject() as DataObject;
               data = obj.GetText();
            }
            else
            {
               data = ShowImportDialog("Message Path");
            }

            if (data != null)
            {
               XmlDocument impDoc = new XmlDocument();
               // LoadXml exceptions fall to the silent catch at the end of the method.
               impDoc.LoadXml(data);

               if (!EditModel.Util.VerifyXMLDoc(impDoc, out String error))
               {
                  AppContainer.ShowMessageBox(error, "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                  return false;
               }
            }

            MessagePath paste = GetPathFromClipboard(fromClipboard, data);

            // Check to see if we can add a new path
            if (AppContainer.MaxPathLimitReached())
            {
               // Reaching the path limit returns false.
               return pasted;
            }

            // The pasted path takes a unique name when its name is already used in the project.
            string newName = StringUtility.GetUniqueName(paste.Name, AppContainer.Project.CheckForMessagePathNameUsed);
            paste.Name = newName;

            // resolve references
            try
            {
               // A path whose references cannot be resolved is still pasted, but marked invalid.
               paste.ResolveReferences(AppContainer.Config);
            }
            catch (Exception)
            {
               paste.IsValid = false;
            }

            CreateMessagePathCommand cmd = new CreateMessagePathCommand(AppContainer.Config.ConfigVersion,
                                                        AppContainer.Project.Name,
                                                        paste);
            AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd,
               PastePathCompleteCallback,
               Dispatcher,
               null);

            // The path group is expanded so the pasted path can be seen.
            PathExpander.IsExpanded = true;
            pasted = true;
         }
         catch (Exception)
         {
            // do nothing
         }

         return pasted;
      }

      /// <summary>
      /// Reports only failures of the path paste.
      /// </summary>
      private void PastePathCompleteCallback(CommandResponse response, Command cmd, object contextObj)
      {
         switch (response.Status)
         {
            case CommandResponse.CommandStatus.Success:
               break;
            case CommandResponse.CommandStatus.ObjectAlreadyExists:
               AppContainer.ShowMessageBox("Message Path already exists! Try paste again.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
               break;
            default:
               AppContainer.ShowMessageBox("Paste Message Path failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
               break;
         }
      }

      /// <summary>
      /// Clipboard probe used by PastePathCmd_CanExecute.
      /// </summary>
      private static MessagePath GetPathFromClipboard()
      {
         DataObject obj = Clipboard.GetDataObject() as DataObject;
         string data = obj.GetText();
         return GetPathFromClipboard(true, data);
      }

      /// <summary>
      /// Project names are rewritten before parsing; a missing MessagePath root passes null to the
      /// factory and shows a message only for file imports.
      /// </summary>
      private static MessagePath GetPathFromClipboard(bool fromClipboard, string data)
      {
         // Replace the project name in case there are mapper nodes in the xml
         data = Project.ChangeProjectNameInPaths(data, AppContainer.Project.Name);

         // Load doc
         var doc = new XmlDocument();
         doc.LoadXml(data);

         // Find root node
         XmlNode root = doc.SelectSingleNode("MessagePath");

         if (root == null && fromClipboard == false)
         {
            AppContainer.ShowMessageBox("The specified XML file does not describe a message path!", "Import Error", MessageBoxButton.OK, MessageBoxImage.Warning);
         }

         // Return value
         return new UIConfigObjectFactory().CreateMessagePath(AppContainer.Project, root as XmlElement);
      }

      /// <summary>
      /// Determines if the currently selected path command can execute
      /// </summary>
      private void SelectPathCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Any path selection enables the read-only path commands.
         if (messagePaths.SelectedItem != null)
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// Determines if the currently selected path command can execute
      /// </summary>
      private void SelectPathEditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Edit path commands also need EDIT permission.
         if (messagePaths.SelectedItem != null && AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// Handles callback for hyperlink call for new path
      /// </summary>
      private void OnNewPath(object sender, RoutedEventArgs e)
      {
         Path_New();
      }

      private void Path_New()
      {
         // The new-path menu is anchored at the selected path's container when the group is open,
         // otherwise at the expander.
         UIElement parent = null;
         object selection = messagePaths.SelectedItem;
         if ((selection != null) && PathExpander.IsExpanded)
         {
            parent = messagePaths.ItemContainerGenerator.ContainerFromItem(selection) as UIElement;
         }
         else
         {
            parent = PathExpander;
         }

         // The menu appears 32 units below its anchor, like the new-map menu.
         new NewMessagePathMenu(parent, PlacementMode.Relative, 0, 32);
      }
   #endregion
   #region COMMAND BINDING SETUP CALLBACKS for SCHEMAS

      /// <summary>
      /// Determines if an Enum query on the database is valid
      /// </summary>
      private void EnumCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // The selection must implement ISchemaProvider; two adapter classes are excluded below
         // even though they implement it.
         ISchemaProvider selAdapter = adapters.SelectedItem as ISchemaProvider;

         // Not supporting schema enum at this time
         if ((adapters.SelectedItem is CouchDBAdapter) || (adapters.SelectedItem is MongoDBAdapter))
         {
            selAdapter = null;
         }

         // Enumeration also needs a connected appliance and EDIT permission.
         if (AppContainer.CurAppliance.IsConnected && (selAdapter != null) && AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// Executes a database enum query
      /// </summary>
      private void EnumCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         ISchemaProvider selAdapter = adapters.SelectedItem as ISchemaProvider;
         if (selAdapter != null)
         {
            // Enumeration runs through DatabaseEnumeration with this pane's dispatcher.
            DatabaseEnumeration.ExecuteEnum(selAdapter, Dispatcher);
         }
      }

      /// <summary>
      /// for enablement of SchemasGrid.SelectedItem Commands
      /// </summary>
      private void SelectSchemaCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Any schema selection enables the read-only schema commands.
         if (schemas.SelectedItem != null)
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// for enablement of SchemasGrid.SelectedItem.Edit Commands
      /// </summary>
      private void SelectSchemaEditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Edit schema commands also need EDIT permission.
         if (schemas.SelectedItem != null && AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      private void OpenSchemaCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Opens the selected schema in the generic schema pane.
         UISchema sch = schemas.SelectedItem as UISchema;
         if (sch != null)
         {
            AppContainer.layout.OpenGenericSchemaPane(sch);
         }
      }

      private void DeleteSchemaCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // A schema in use is reported and listed in a needs-edit pane; otherwise it is deleted
         // after a Yes on the confirmation.
         UISchema delete = schemas.SelectedItem as UISchema;
         if (delete is null) { return; }

         var listOfWhoUses = new List<NeedsEditInfo>();
         if (delete.InUse(AppContainer.Config, listOfWhoUses))
         {
            AppContainer.ShowMessageBox("The schema '" + delete.Path + "' is currently in use.\n" +
                                        "You must delete all references to a schema before you can delete it.",
                                        "Error",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Stop,
                                        MessageBoxResult.None);

            string type = "Objects using schema '" + delete.Path + "'";

            ViewPane editPane = AppContainer.layout.OpenNeedsEditPane(type,
                                          Host.XOffset + Host.MinWidth,
                                          Host.YOffset + Host.MinHeight,
                                          Host.HorizontalAlignment,
                                          Host.VerticalAlignment);

            if (editPane.Content is NeedsEditContent)
            {
               (editPane.Content as NeedsEditContent).FillNeedsEditList(listOfWhoUses);
            }
         }
         else if (AppContainer.ShowMessageBox("Are you sure you want to delete the schema named '" + delete.Name + "'?",
                                              "Confirm Delete",
                                              MessageBoxButton.YesNo,
                                              MessageBoxImage.Question,
                                              MessageBoxResult.No) == MessageBoxResult.Yes)
         {
            string deleteName = delete.Name;
            // This path calls ExecuteCommand directly, without PerformDelete, so no
            // stopped-dependents handling and a null context for the callback.
            var cmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);

            // Command to delete the schema (and any children)
            // Schemas always in schemas table, only tables can have child columns
            var deleteSchemaCmd = new UIDeleteUISchemaCommand(AppContainer.Config,
                                                              delete.Project.Name,
                                                              delete,
                                                              SchemaGroup.TableOrView);
            cmd.AddCommand(deleteSchemaCmd);

            // DeleteCompleteCallback reports the outcome; with a null context it never opens a
            // restart pane.
            AppContainer.editCommandHandler.ExecuteCommand(cmd, DeleteCompleteCallback, Dispatcher, null);
         }
      }

      /// <summary>
      /// for enablement of SchemasGrid.SelectedItem Commands
      /// </summary>
      private void SelectTablesViewsCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Any tables-and-views selection enables the read-only commands.
         if (tablesViews.SelectedItem != null)
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// for enablement of SchemasGrid.SelectedItem.Edit Commands
      /// </summary>
      private void SelectTablesViewsEditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Edit commands on tables and views also need EDIT permission.
         if (tablesViews.SelectedItem != null && AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      private void OpenTablesViewsCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Opens the selected tables-and-views schema in the generic schema pane.
         UISchema sch = tablesViews.SelectedItem as UISchema;
         if (sch != null)
         {
            AppContainer.layout.OpenGenericSchemaPane(sch);
         }
      }

      private void DeleteTablesViewsCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Same in-use check, confirmation and direct command execution as the schema delete.
         UISchema delete = tablesViews.SelectedItem as UISchema;
         if (delete is null) { return; }

         var listOfWhoUses = new List<NeedsEditInfo>();
         if (delete.InUse(AppContainer.Config, listOfWhoUses))
         {
            AppContainer.ShowMessageBox("The tables/views '" + delete.Path + "' is currently in use.\n" +
                                        "You must delete all references to these tables/views before you can delete them.",
                                        "Error",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Stop,
                                        MessageBoxResult.None);

            string type = "Objects using prototype '" + delete.Path + "'";

            ViewPane editPane = AppContainer.layout.OpenNeedsEditPane(type,
                                          Host.XOffset + Host.MinWidth,
                                          Host.YOffset + Host.MinHeight,
                                          Host.HorizontalAlignment,
                                          Host.VerticalAlignment);

            if (editPane.Content is NeedsEditContent)
            {
               (editPane.Content as NeedsEditContent).FillNeedsEditList(listOfWhoUses);
            }
         }
         else if (AppContainer.ShowMessageBox("Are you sure you want to delete the tables/views for '" + delete.Name + "'?",
                                              "Confirm Delete",
                                              MessageBoxButton.YesNo,
                                              MessageBoxImage.Question,
                                              MessageBoxResult.No) == MessageBoxResult.Yes)
         {
            string deleteName = delete.Name;
            var cmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);

            // Command to delete the schema (and any children)
            // Schemas always in schemas table, only tables can have child columns
            var deleteSchemaCmd = new UIDeleteUISchemaCommand(AppContainer.Config,
                                                              delete.Project.Name,
                                                              delete,
                                                              SchemaGroup.TableOrView);
            cmd.AddCommand(deleteSchemaCmd);

            AppContainer.editCommandHandler.ExecuteCommand(cmd, DeleteCompleteCallback, Dispatcher, null);
         }
      }

      /// <summary>
      /// Determines if an Enum query on the database is valid 
      /// </summary>
      private void EnumTablesViews_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Needs a schema with a host adapter and EDIT permission; unlike EnumCmd_CanExecute there
         // is no connection check.
         UISchema selSchema = tablesViews.SelectedItem as UISchema;
         if (selSchema != null && selSchema.HostAdapter != null && AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// Executes a database enum query
      /// </summary>
      private void EnumTablesViews_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         UISchema selSchema = tablesViews.SelectedItem as UISchema;
         if (selSchema != null && selSchema.HostAdapter != null)
         {
            // Enumeration goes through the schema's host adapter, not through the adapter tree's
            // selection.
            DatabaseEnumeration.ExecuteEnum(selSchema.HostAdapter, Dispatcher);
         }
      }

      /// <summary>
      /// for enablement of UpdateInterfaceControls.SelectedItem.Edit Commands
      /// </summary>
      private void UpdateTablesViews_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Enablement depends only on ViewManager.CanUpdateSchema for the selected
         // tables-and-views entry.
         if (ViewManager.CanUpdateSchema(tablesViews.SelectedItem as UISchema))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      private void UpdateTablesViews_Executed(object sender, ExecutedRoutedEventArgs erea)
      {
         // Hands the tables-and-views selection to ViewManager for update.
         ViewManager.UpdateSchema(tablesViews.SelectedItem as UISchema);
      }

      /// <summary>
      /// Enable for Stored Procedures enable logic
      /// </summary>
      private void SelectProtoCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Any prototype selection enables the read-only prototype commands.
         if (prototypes.SelectedItem != null)
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// Enable for Stored Procedures enable logic
      /// </summary>
      private void SelectProtoEditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Edit prototype commands also need EDIT permission.
         if (prototypes.SelectedItem != null && AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      private void OpenProtoCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Opens the selected prototype in the generic schema pane.
         UISchema sch = prototypes.SelectedItem as UISchema;
         if (sch != null)
         {
            AppContainer.layout.OpenGenericSchemaPane(sch);
         }
      }

      /// <summary>
      /// Delete operation for Prototypes
      /// </summary>
      private void DeleteProtoCmd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Same flow as the other schema deletes, but the command targets the Prototype group.
         UISchema delete = prototypes.SelectedItem as UISchema;
         if (delete is null) { return; }

         var listOfWhoUses = new List<NeedsEditInfo>();
         if (delete.InUse(AppContainer.Config, listOfWhoUses))
         {
            AppContainer.ShowMessageBox("The procedures/functions for '" + delete.Path + "' are currently in use.\n" +
                                        "You must delete all references to these procedures/functions before you can delete them.",
                                        "Error",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Stop,
                                        MessageBoxResult.None);

            string type = "Objects using prototype '" + delete.Path + "'";

            ViewPane editPane = AppContainer.layout.OpenNeedsEditPane(type,
                                          Host.XOffset + Host.MinWidth,
                                          Host.YOffset + Host.MinHeight,
                                          Host.HorizontalAlignment,
                                          Host.VerticalAlignment);

            if (editPane.Content is NeedsEditContent)
            {
               (editPane.Content as NeedsEditContent).FillNeedsEditList(listOfWhoUses);
            }
         }
         else if (AppContainer.ShowMessageBox("Are you sure you want to delete the procedures/functions for '" + delete.Name + "'?",
                                               "Confirm Delete",
                                               MessageBoxButton.YesNo,
                                               MessageBoxImage.Question,
                                               MessageBoxResult.No) == MessageBoxResult.Yes)
         {
            string deleteName = delete.Name;
            var cmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);

            // Command to delete the schema (and any children)
            // Schemas always in schemas table, only tables can have child columns
            var deleteSchemaCmd = new UIDeleteUISchemaCommand(AppContainer.Config,
                                                              delete.Project.Name,
                                                              delete,
                                                              SchemaGroup.Prototype);

            cmd.AddCommand(deleteSchemaCmd);

            AppContainer.editCommandHandler.ExecuteCommand(cmd, DeleteCompleteCallback, Dispatcher, null);
         }
      }

      /// <summary>
      /// Determines if an Enum query on the database is valid
      /// </summary>
      private void EnumSchema_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Schema enumeration needs a host adapter and EDIT permission.
         UISchema selSchema = schemas.SelectedItem as UISchema;
         if (selSchema != null && selSchema.HostAdapter != null && AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// Executes a database enum query
      /// </summary>
      private void EnumSchema_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         UISchema selSchema = schemas.SelectedItem as UISchema;
         if (selSchema != null && selSchema.HostAdapter != null)
         {
            // Enumerates through the schema's host adapter.
            DatabaseEnumeration.ExecuteEnum(selSchema.HostAdapter, Dispatcher);
         }
      }

      /// <summary>
      /// Determines if an Enum query on the database is valid
      /// </summary>
      private void EnumProto_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Prototype enumeration needs a host adapter and EDIT permission.
         UISchema selSchema = prototypes.SelectedItem as UISchema;
         if (selSchema != null && selSchema.HostAdapter != null && AppContainer.CheckPermission(ProjectPermission.EDIT))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// Executes a database enum query
      /// </summary>
      private void EnumProto_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         UISchema selSchema = prototypes.SelectedItem as UISchema;
         if (selSchema != null && selSchema.HostAdapter != null)
         {
            // Enumerates through the prototype's host adapter.
            DatabaseEnumeration.ExecuteEnum(selSchema.HostAdapter, Dispatcher);
         }
      }

      /// <summary>
      /// for enablement of UpdateInterfaceControls.SelectedItem.Edit Commands
      /// </summary>
      private void UpdateSchema_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Enablement depends only on ViewManager.CanUpdateSchema for the selected schema.
         if (ViewManager.CanUpdateSchema(schemas.SelectedItem as UISchema))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// Executes a updated tags operation
      /// </summary>
      private void UpdateSchema_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Hands the schema selection to ViewManager for update.
         ViewManager.UpdateSchema(schemas.SelectedItem as UISchema);
      }

      private void ExportSchema_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Always enabled; ExportSchema_Executed does nothing for a selection that matches none of
         // its root schema types.
         e.CanExecute = true;
         e.Handled = true;
      }

      private void ExportSchema_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // Dispatches on the root schema class (ASCII, binary, XML, JSON) to the matching
         // ViewManager export.
         if (schemas.SelectedItem is UIRootAsciiSchema asciiSchema)
         {
            ViewManager.ExportAsciiSchema(asciiSchema);
         }
         else if (schemas.SelectedItem is UIRootBinarySchema binSchema)
         {
            ViewManager.ExportBinarySchema(binSchema);
         }
         else if (schemas.SelectedItem is UIRootXMLSchema xmlSchema)
         {
            ViewManager.ExportXmlSchema(xmlSchema);
         }
         else if (schemas.SelectedItem is UIRootJSONSchema jsonSchema)
         {
            ViewManager.ExportJsonSchema(jsonSchema);
         }
      }

      private void ExportXMLSchemaAsUDT_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         //only available for XML schemas
         if ((schemas.SelectedItem is UIXMLSchema) == true)
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// Executes the export XML schema as UDT cmd
      /// </summary>
      private void ExportXMLSchemaAsUDT_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         if (schemas.SelectedItem is UIXMLSchema xmlSchema)
         {
            // Hands the XML schema to ViewManager for UDT export.
            ViewManager.ExportXMLSchemaAsUDT(xmlSchema);
         }
      }

      private void ExportJSONSchemaAsUDT_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         //only available for JSON schemas
         if ((schemas.SelectedItem is UIJSONSchema) == true)
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// Executes the export JSON schema as UDT cmd
      /// </summary>
      private void ExportJSONSchemaAsUDT_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         UIJSONSchema jsonSchema = schemas.SelectedItem as UIJSONSchema;

         if (jsonSchema != null)
         {
            // Hands the JSON schema to ViewManager for UDT export.
            ViewManager.ExportJSONSchemaAsUDT(jsonSchema);
         }
      }

      /// <summary>
      /// for enablement of UpdateProtoTypes.SelectedItem.Edit Commands
      /// </summary>
      private void UpdateProto_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Enablement depends only on ViewManager.CanUpdateSchema for the selected prototype.
         if (ViewManager.CanUpdateSchema(prototypes.SelectedItem as UISchema))
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      /// <summary>
      /// Executes a updated SPs operation
      /// </summary>
      private void UpdateProto_Executed(object sender, ExecutedRoutedEventArgs erea)
      {
         // Hands the prototype selection to ViewManager for update.
         ViewManager.UpdateSchema(prototypes.SelectedItem as UISchema);
      }
   #endregion
   #region COMMAND BINDING SETUP CALLBACKS for SNIPPETS

      /// <summary>
      /// On context menu launch for the context menu, this enables the context commands to trap the context menu open routed command message
      /// </summary>
      public void ContextAdaptersHelp_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         //Determines context topic id
         HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, HelpInterface.ContextIDs.Adapters);  // adapters

         // log help page
         string logMessage = "Help Page: Adapters, accessed from Adapters Navigation Pane";
         // After showing help, an audit log entry is sent through the current appliance's edit
         // handler with no callback, so its result is not observed here.
         LogMessageEditCommand cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.AUDIT, logMessage);
         AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
      }

      /// <summary>
      /// On context menu launch for the context menu, this enables the context commands to trap the context menu open routed command message
      /// </summary>
      public void ContextMapsHelp_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         //Determines context topic id
         HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, HelpInterface.ContextIDs.Maps);  // maps

         // log help page
         string logMessage = "Help Page: Maps, accessed from Maps Navigation Pane";
         // Shows the maps help topic and logs an audit entry the same way as the adapters help.
         LogMessageEditCommand cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.AUDIT, logMessage);
         AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
      }

      /// <summary>
      /// On context menu launch for the context menu, this enables the context commands to trap the context menu open routed command message
      /// </summary>
      public void ContextPathsHelp_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         //Determines context topic id
         HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, HelpInterface.ContextIDs.Message_Paths);  // paths

         // log help page
         string logMessage = "Help Page: Message Paths, accessed from Message Paths Navigation Pane";
         // Shows the message paths help topic and logs an audit entry.
         LogMessageEditCommand cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.AUDIT, logMessage);
         AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
      }

      /// <summary>
      /// On context menu launch for the context menu, this enables the context commands to trap the context menu open routed command message
      /// </summary>
      public void ContextSchemasHelp_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         //Determines context topic id
         HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, HelpInterface.ContextIDs.Schemas);  // schemas

         // log help page
         string logMessage = "Help Page: Schemas, accessed from Schema Navigation Pane";
         // Shows the schemas help topic and logs an audit entry.
         LogMessageEditCommand cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.AUDIT, logMessage);
         AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
      }

      /// <summary>
      /// On context menu launch for the context menu, this enables the context commands to trap the context menu open routed command message
      /// </summary>
      public void ContextTagListsHelp_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         //Determines context topic id
         HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, HelpInterface.ContextIDs.Tag_Lists);  // tag lists

         // log help page
         string logMessage = "Help Page: Tag Lists, accessed from Tag Lists Navigation Pane";
         // Shows the tag lists help topic and logs an audit entry.
         LogMessageEditCommand cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.AUDIT, logMessage);
         AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
      }

      /// <summary>
      /// On context menu launch for the context menu, this enables the context commands to trap the context menu open routed command message
      /// </summary>
      public void ContextPrototypeGroupsHelp_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         //Determines context topic id
         HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, HelpInterface.ContextIDs.Prototype_Groups);  // proc/func

         // log help page
         string logMessage = "Help Page: Procedures/Functions, accessed from Procedures/Functions Navigation Pane";
         // Shows the procedures and functions help topic and logs an audit entry.
         LogMessageEditCommand cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.AUDIT, logMessage);
         AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
      }

      /// <summary>
      /// On context menu launch for the context menu, this enables the context commands to trap the context menu open routed command message
      /// </summary>
      public void ContextProjectStatusHelp_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         //Determines context topic id
         HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, HelpInterface.ContextIDs.Project_Status);  // project status

         // log help page
         string logMessage = "Help Page: Project Status, accessed from Project Status Navigation Pane";
         // Shows the project status help topic and logs an audit entry.
         LogMessageEditCommand cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.AUDIT, logMessage);
         AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
      }

      /// <summary>
      /// Saving only while loaded keeps events raised before the pane is loaded from replacing the
      /// offset in m_scrollPos.
      /// </summary>
      private void scroll_LostFocus(object sender, RoutedEventArgs e)
      {
         if (IsLoaded)
         {
            m_scrollPos = scroll.VerticalOffset;
         }
      }

      /// <summary>
      /// GotFocus bubbles from any child, so focus anywhere in the pane scrolls back to the saved
      /// offset.
      /// </summary>
      private void scroll_GotFocus(object sender, RoutedEventArgs e)
      {
         if (IsLoaded)
         {
            scroll.ScrollToVerticalOffset(m_scrollPos);
         }
      }

      /// <summary>
      /// Keeps m_scrollPos equal to the live offset while loaded, so focus changes do not make the
      /// view jump.
      /// </summary>
      private void scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
      {
         if (IsLoaded)
         {
            m_scrollPos = scroll.VerticalOffset;
         }
      }

      /// <summary>
      /// The new-adapter menu is filled by MenuController each time it opens, not declared in XAML.
      /// </summary>
      private void NewAdapterContextMenu_Opened(object sender, RoutedEventArgs e)
      {
         MenuController.FillNewAdapterMenu(sender as ItemsControl);
      }

      /// <summary>
      /// The new-message-path menu is filled by MenuController each time it opens.
      /// </summary>
      private void MessagePathMenu_Opened(object sender, RoutedEventArgs e)
      {
         MenuController.FillNewMessagePathMenu(sender as ItemsControl);
      }

      /// <summary>
      /// The new-map menu is filled by MenuController each time it opens.
      /// </summary>
      private void NewMapMenu_Opened(object sender, RoutedEventArgs e)
      {
         MenuController.FillNewMapMenu(sender as ItemsControl);
      }
   #endregion
   }
}

/*
 * Keeps track of PanePage objects in two places: pages on screen are children of m_pageContainer,
 * stacked by z-index, and pages that are not shown sit in m_availablePages, keyed by label.
 * OpenPage and ClosePage move a page between the two and keep the z-indices running 0 to count-1.
 * ActivePage follows the page that was opened or activated last, and the edit commands go to that
 * page. Panes are found by content type plus a key array; GetContentIDs turns a config object into
 * those pairs so its panes can be found or removed. The class also holds a name/value property
 * store.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using SELLELIN.Controls;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;
using ViewPaneLibrary = SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.Content.AdapterControls;

namespace SELLELIN.valreNo.ConfigTool.Layout
{
   public partial class PaneManager : global::SELLELIN.Tools.Services.IDisplayContentService, IConfigToolCommand, SELLELIN.Tools.IXMLConvertable, SELLELIN.Tools.IXMLExportable
   {
      /// <summary>
      /// Raised by the ActivePage setter with null event args, and only when the page reference
      /// actually changes.
      /// </summary>
      public event PropertyChangedEventHandler ActivePageChanged;

      public PanePage ActivePage
      {
         get
         {
            return (m_activePage);
         }
         set
         {
            // The comparison is made before the assignment so that only a real change raises the
            // event. Focus still runs when the same page is set again, and a null page is accepted
            // and not focused.
            bool bChanged = (m_activePage != value);
            m_activePage = value;
            m_activePage?.Focus();
            if (bChanged)
            {
               ActivePageChanged?.Invoke(this, null);
            }
         }
      }
      /// <summary>
      /// Builds a new list on every call, holding the PanePage children in container order (not
      /// z-order) and skipping any other child elements.
      /// </summary>
      public IList<PanePage> OpenPages
      {
         get
         {
            IList<PanePage> pages = new List<PanePage>();
            foreach (var child in m_pageContainer.Children)
            {
               var page = child as PanePage;
               if (page != null)
               {
                  pages.Add(page);
               }
            }
            return (pages);
         }
      }
      /// <summary>
      /// Returns a copy of the labels of pages that are not on screen; changing the list does not
      /// touch the dictionary.
      /// </summary>
      public IList<string> AvailablePages
      {
         get
         {
            IList<string> pages = new List<string>();
            foreach (var key in m_availablePages.Keys)
            {
               pages.Add(key);
            }
            return (pages);
         }
      }

      /// <summary>
      /// open follows FindPage: null searches both sets, true only open pages, false only closed
      /// pages.
      /// </summary>
      public bool IsPage(string name, bool? open)
      {
         return (FindPage(name, open) != null);
      }

      /// <summary>
      /// Closed pages come first, then open ones. As long as a page is never in both sets, each
      /// page appears once. A new list is built on every call.
      /// </summary>
      private IList<PanePage> AllPages
      {
         get
         {
            var pages = new List<PanePage>();
            pages.AddRange(m_availablePages.Values);
            foreach (var child in m_pageContainer.Children)
            {
               var page = child as PanePage;
               if (page != null)
               {
                  pages.Add(page);
               }
            }
            return (pages);
         }
      }

      /// <summary>
      /// Walks the container children from the last to the first and returns the first pane that
      /// any open page reports for content. Closed pages are never searched, and null is returned
      /// when nothing matches.
      /// </summary>
      public ViewPaneLibrary.ViewPane FindPane(object content)
      {
         for (int zIndex = m_pageContainer.Children.Count - 1; zIndex >= 0; --zIndex)
         {
            var page = m_pageContainer.Children[zIndex] as PanePage;
            // search only open pages
            if (page != null)
            {
               var result = page.FindPane(content);
               if (result != null)
               {
                  return (result);
               }
            }
         }
         return (null);
      }

      // find all editor panes with matching identification
      public IList<ViewPaneLibrary.ViewPane> FindPanes(Type contentType, string[] keys)
      {
         // Each open page adds at most one pane, the one its FindPaneFromKeys returns, checked
         // from the last child back to the first.
         IList<ViewPaneLibrary.ViewPane> result = new List<ViewPaneLibrary.ViewPane>();
         for (int zIndex = m_pageContainer.Children.Count - 1; zIndex >= 0; --zIndex)
         {
            var page = m_pageContainer.Children[zIndex] as PanePage;
            // search only open pages
            if (page != null)
            {
               var pane = page.FindPaneFromKeys(contentType, keys);
               if (pane != null)
               {
                  result.Add(pane);
               }
            }
         }
         // With no match the method returns null, not an empty list, so callers must check for
         // null before using the result.
         if (result.Count < 1)
            return (null);

         return (result);
      }

      /// <summary>
      /// Turns a config object into ContentID entries, each a pane content type plus the key array
      /// that pane is identified by, and appends them to contentIDs. The else-if chain lets an
      /// object take only the first branch it matches, so branch order matters. An object that
      /// matches no branch adds nothing.
      /// </summary>
      private void GetContentIDs(ConfigObject obj, List<ContentID> contentIDs)
      {
         if (obj is Adapter adapter)
         {
            // Each adapter of these types adds one EditDialog entry. Its key wraps a
            // ConnectionAdapterControl key built from the adapter path.
            if ( (obj is JmsAdapter) || 
                 (obj is JmsOWLAdapter) ||
                 (obj is JmsAMQAdapter) ||
                 (obj is JmsXMSAdapter) ||
                 (obj is WmqAdapter) ||
                 (obj is MqttAdapter) ||
                 (obj is MsMqAdapter) ||
                 (obj is FtpAdapter) ||
                 (obj is MsSqlAdapter) ||
                 (obj is MySqlAdapter) ||
                 (obj is PostgreSqlAdapter) ||
                 (obj is OracleAdapter) ||
                 (obj is CouchDBAdapter) ||
                 (obj is MongoDBAdapter)
               )
            {
               ContentID contID = new ContentID();
               contID.type = typeof(EditDialog);
               contID.keys = EditDialog.CreateKeyContent(typeof(ConnectionAdapterControl), ConnectionAdapterControl.CreateKeyContent((obj as Adapter).Path));
               contentIDs.Add(contID);
            }
            else if ((obj is TCPAdapter) || (obj is SmtpAdapter) || (obj is AccessAdapter) || (obj is RESTClientAdapter))
            {
               // These adapter types add one EditDialog entry whose inner key comes from
               // BaseAdapterControl and the adapter path.
               ContentID contID = new ContentID();
               contID.type = typeof(EditDialog);
               contID.keys = EditDialog.CreateKeyContent(typeof(BaseAdapterControl), BaseAdapterControl.CreateKeyContent((obj as Adapter).Path));
               contentIDs.Add(contID);
            }
            else if (obj is MsMqAdapter)
            {
               ContentID contID = new ContentID();
               contID.type = typeof(EditDialog);
               contID.keys = EditDialog.CreateKeyContent(typeof(MQAdapterContent), MQAdapterContent.CreateKeyContent((obj as MsMqAdapter).Path));
               contentIDs.Add(contID);
            }
            else if (obj is AutomationAdapter)
            {
               // The automation pane is recorded by type alone; its keys are null.
               ContentID contID = new ContentID();
               contID.type = typeof(AutomationConfigContent);
               contID.keys = null;
               contentIDs.Add(contID);
            }
            // This runs for every Adapter, including one that matched none of the branches above.
            // The IDs of the child endpoints and triggers are added after the adapter's own, by
            // the same recursion.
            foreach (Endpoint e in adapter.Endpoints)
            {
               GetContentIDs(e, contentIDs);
            }
            foreach (EditModel.Trigger t in adapter.Triggers)
            {
               GetContentIDs(t, contentIDs);
            }
         }
         else if (obj is DevInst inst)
         {
            // A bridge device is keyed by its DevicePath and any other device by its Name, both
            // wrapped in an EditDialog key for DeviceEditContent.
            ContentID contID = new ContentID();
            inst = obj as DevInst;
            contID.type = typeof(EditDialog);
            if (inst.IsBridge)
            {
               contID.keys = EditDialog.CreateKeyContent(typeof(DeviceEditContent), DeviceEditContent.CreateKeyContent(inst.DevicePath));
            }
            else
            {
               contID.keys = EditDialog.CreateKeyContent(typeof(DeviceEditContent), DeviceEditContent.CreateKeyContent(obj.Name));
            }
            contentIDs.Add(contID);
            // A CPU device also gets a tag list entry keyed by its Name, so it yields two IDs.
            if (inst.IsCPU)
            {
               contID = new ContentID();
               inst = obj as DevInst;
               contID.type = typeof(TagListContent);
               contID.keys = TagListContent.CreateKeyContent(inst.Name);
               contentIDs.Add(contID);
            }
         }
         else if (obj is Map map)
         {
            // A map adds one EditDialog entry keyed by MapEditContent and the map path.
            ContentID contID = new ContentID();
            contID.type = typeof(EditDialog);
            contID.keys = EditDialog.CreateKeyContent(typeof(MapEditContent), MapEditContent.CreateKeyContent((obj as Map).Path));
            contentIDs.Add(contID);
         }
         else if (obj is MessagePath path)
         {
            // A message path adds one EditDialog entry keyed by MessagePathContent and its path.
            ContentID contID = new ContentID();
            contID.type = typeof(EditDialog);
            contID.keys = EditDialog.CreateKeyContent(typeof(MessagePathContent), MessagePathContent.CreateKeyContent((obj as MessagePath).Path));
            contentIDs.Add(contID);
         }
         else if (obj is PLCTrigger plcTrigger)
         {
            plcTrigger = obj as PLCTrigger;
            // A PLCTrigger adds two IDs, its edit dialog and its status pane, both keyed by its
            // path. It takes this branch and never reaches the general Trigger branch below, so it
            // gets no log entry.
            ContentID contID = new ContentID();
            contID.type = typeof(EditDialog);
            contID.keys = EditDialog.CreateKeyContent(typeof(PLCTriggerEditContent), PLCTriggerEditContent.CreateKeyContent(plcTrigger.Path));
            contentIDs.Add(contID);
            contID = new ContentID();
            contID.type = typeof(TriggerStatusContent);
            contID.keys = TriggerStatusContent.CreateKeyContent(plcTrigger.Path);
            contentIDs.Add(contID);
         }
         else if (obj is EditModel.Trigger trigger)
         {
            trigger = obj as EditModel.Trigger;
            // Any other trigger adds three IDs keyed by its path: the edit dialog, the status pane
            // and a log pane of type TX_TRIGGER.
            ContentID contID = new ContentID();
            contID.type = typeof(EditDialog);
            contID.keys = EditDialog.CreateKeyContent(typeof(TriggerEditContent), TriggerEditContent.CreateKeyContent(trigger.Path));
            contentIDs.Add(contID);
            contID = new ContentID();
            contID.type = typeof(TriggerStatusContent);
            contID.keys = TriggerStatusContent.CreateKeyContent(trigger.Path);
            contentIDs.Add(contID);
            contID = new ContentID();
            contID.type = typeof(LogContent);
            contID.keys = LogContent.CreateKeyContent(LogType.TX_TRIGGER, trigger.Path);
            contentIDs.Add(contID);
         }
         else if (obj is SELLELIN.valreNo.EditModel.Adapters.Endpoint endpoint)
         {
            endpoint = obj as SELLELIN.valreNo.EditModel.Adapters.Endpoint;
            // An endpoint adds three IDs in the same pattern as a trigger, with a log pane of type
            // TX_ENDPOINT.
            ContentID contID = new ContentID();
            contID.type = typeof(EditDialog);
            contID.keys = EditDialog.CreateKeyContent(typeof(EndpointContent), EndpointContent.CreateKeyContent(endpoint.Path));
            contentIDs.Add(contID);
            contID = new ContentID();
            contID.type = typeof(EndpointStatusContent);
            contID.keys = EndpointStatusContent.CreateKeyContent(endpoint.Path);
            contentIDs.Add(contID);
            contID = new ContentID();
            contID.type = typeof(LogContent);
            contID.keys = LogContent.CreateKeyContent(LogType.TX_ENDPOINT, endpoint.Path);
            contentIDs.Add(contID);
         }
         else if (obj is UIDBSchema uidbSchema)
         {
            // A database schema maps to DatabaseSchemaContent keyed by the schema path.
            ContentID contID = new ContentID();
            uidbSchema = obj as UIDBSchema;
            contID.type = typeof(DatabaseSchemaContent);
            contID.keys = SELLELIN.valreNo.ConfigTool.Content.DatabaseSchemaContent.CreateKeyContent((obj as UISchema).Path);
            contentIDs.Add(contID);
         }
         else if (obj is UITagSchema)
         {
            // A tag schema is keyed by its Name, not its path, which matches how the CPU device
            // entry is keyed above.
            ContentID contID = new ContentID();
            contID.type = typeof(TagListContent);
            contID.keys = TagListContent.CreateKeyContent(obj.Name);
            contentIDs.Add(contID);
         }
         else if (obj is UIXMLSchema xmlSchema)
         {
            // The XML, JSON and ASCII schemas all map to StandardSchemaContent, and their keys are
            // built with TagListContent.CreateKeyContent from the schema path.
            ContentID contID = new ContentID();
            xmlSchema = obj as UIXMLSchema;
            contID.type = typeof(StandardSchemaContent);
            contID.keys = TagListContent.CreateKeyContent((obj as UISchema).Path);
            contentIDs.Add(contID);
         }
         else if (obj is UIJSONSchema jsonSchema)
         {
            ContentID contID = new ContentID();
            jsonSchema = obj as UIJSONSchema;
            contID.type = typeof(StandardSchemaContent);
            contID.keys = TagListContent.CreateKeyContent((obj as UISchema).Path);
            contentIDs.Add(contID);
         }
         else if (obj is UIAsciiSchema asciiSchema)
         {
            ContentID contID = new ContentID();
            asciiSchema = obj as UIAsciiSchema;
            contID.type = typeof(StandardSchemaContent);
            contID.keys = TagListContent.CreateKeyContent((obj as UISchema).Path);
            contentIDs.Add(contID);
         }
         else if (obj is UIPrototypeGroup)
         {
            // Prototype groups are checked before the general UISchema branch. They open
            // PrototypeContent but use a SchemaContent-built key from the path.
            ContentID contID = new ContentID();
            UISchema schema = obj as UISchema;
            contID.type = typeof(SELLELIN.valreNo.ConfigTool.Content.PrototypeContent);
            contID.keys = SchemaContent.CreateKeyContent(schema.Path);
            contentIDs.Add(contID);
         }
         else if (obj is UISchema)
         {
            // Catch-all for any UISchema that no earlier schema branch matched.
            ContentID contID = new ContentID();
            UISchema schema = obj as UISchema;
            contID.type = typeof(SELLELIN.valreNo.ConfigTool.Content.SchemaContent);
            contID.keys = SchemaContent.CreateKeyContent(schema.Path);
            contentIDs.Add(contID);
         }
      }

      /// <summary>
      /// Collects every pane that shows obj or its children. With allPages false, only the active
      /// page is searched.
      /// </summary>
      private IEnumerable<ViewPaneLibrary.ViewPane> GetRelevantPanes(ConfigObject obj, bool allPages)
      {
         List<ContentID> contentIDs = new List<ContentID>();
         GetContentIDs(obj, contentIDs);
         return (GetPanes(contentIDs, allPages));
      }

      /// <summary>
      /// For each ContentID, each searched page adds at most the single pane its FindPaneFromKeys
      /// returns. The result is an empty list, never null, when nothing matches, and also when
      /// allPages is false and no page is active.
      /// </summary>
      private IEnumerable<ViewPaneLibrary.ViewPane> GetPanes(List<ContentID> contentIDs, bool allPages)
      {
         List<ViewPaneLibrary.ViewPane> relevant = new List<ViewPaneLibrary.ViewPane>();

         foreach (var id in contentIDs)
         {
            if (allPages)
            {
               // AllPages builds a fresh list on each pass of the outer loop, so every ID scans
               // both closed and open pages.
               foreach (var page in AllPages)
               {
                  var pane = page.FindPaneFromKeys(id.type, id.keys);
                  if (pane != null)
                  {
                     relevant.Add(pane);
                  }
               }
            }
            else
            {
               if (ActivePage != null)
               {
                  // search only in the active page.
                  var pane = ActivePage.FindPaneFromKeys(id.type, id.keys);
                  if (pane != null)
                  {
                     relevant.Add(pane);
                  }
               }
            }
         }
         return (relevant);
      }

      /// <summary>
      /// Passes the removal to every page, open and closed, so the matching pane goes away even
      /// from pages that are not on screen.
      /// </summary>
      public void Remove(Type contentType, string[] keyContent)
      {
         foreach (var page in AllPages)
         {
            page.Remove(contentType, keyContent);
         }
      }

      /// <summary>
      /// Stores value under name and returns the value it replaces, or null when the name was new.
      /// The old entry is removed before Add, so saving an existing name replaces it.
      /// </summary>
      public string SaveProperty(string name, string value)
      {
         string oldValue;
         if (m_properties.TryGetValue(name, out oldValue))
         {
            m_properties.Remove(name);
         }
         else
         {
            oldValue = null;
         }
         m_properties.Add(name, value);
         return (oldValue);
      }

      /// <summary>
      /// Returns false and leaves value at its default when the name was never saved.
      /// </summary>
      public bool LoadProperty(string name, out string value)
      {
         return (m_properties.TryGetValue(name, out value));
      }

      /// <summary>
      /// Rebuilds the page named in elem from XML. If a page with that label is open, it is closed
      /// first and open is forced to true, so the imported page takes its place on screen. The
      /// return value is the page that held that label in m_availablePages, not the new page. For
      /// example, if "Main" was open, ClosePage puts it into the dictionary, TryGetValue finds it,
      /// and that old "Main" page is returned.
      /// </summary>
      public PanePage ImportPage(XmlElement elem, bool open)
      {
         PanePage page = null;
         string name = PanePage.ExtractName(elem);
         var existingPage = FindPage(name, true);
         if (existingPage != null)
         {
            ClosePage(existingPage);
            open = true;
         }

         if (m_availablePages.TryGetValue(name, out page))
         {
            m_availablePages.Remove(name);
         }

         // The new page gets its state from elem and is registered as closed under the extracted
         // name. OpenPage removes entries by page.Label, so that entry is cleared on open only if
         // Import sets Label to that same name.
         var newPage = new PanePage(this);
         newPage.Import(elem);
         m_availablePages.Add(name, newPage);

         if (open)
         {
            OpenPage(newPage);
         }
         return (page);
      }

      /// <summary>
      /// Puts page on top of the stack and makes it active. The Activated handler is attached here
      /// and detached in ClosePage. A page that is alone gets Overlay false. A page joining others
      /// gets Overlay true, and when exactly one page was already open, that page is switched to
      /// overlay too. For example, opening B over a lone A sets both to overlay.
      /// </summary>
      public void OpenPage(PanePage page)
      {
         m_availablePages.Remove(page.Label);
         page.Activated += PageActivated;
         if (m_pageContainer.Children.Count > 0)
         {
            page.Overlay = true;
            if (m_pageContainer.Children.Count == 1)
            {
               PanePage current = m_pageContainer.Children[0] as PanePage;
               if (current != null)
               {
                  current.Overlay = true;
               }
            }
         }
         else
         {
            page.Overlay = false;
         }
         m_pageContainer.Children.Add(page);
         // The count is read after the Add, so the new page gets the highest z-index: with two
         // pages already at 0 and 1, it gets 2.
         Panel.SetZIndex(page, m_pageContainer.Children.Count - 1);
         ActivePage = page;
      }

      /// <summary>
      /// Runs when an open page raises Activated. Nothing happens if that page is already active;
      /// otherwise it becomes active and is brought to the front.
      /// </summary>
      private void PageActivated(object sender, RoutedEventArgs e)
      {
         PanePage page = sender as PanePage;
         if (page != ActivePage)
         {
            ActivePage = page;
            VisualUtility.BringChildToFront(m_pageContainer, page);
         }
      }

      /// <summary>
      /// Creates an empty page labelled name and stacks it over the pages already open, which stay
      /// on screen. It is not in m_availablePages until it is closed.
      /// </summary>
      public PanePage NewOverlay(string name)
      {
         PanePage page = new PanePage(this);
         page.Label = name;
         OpenPage(page);
         return (page);
      }

      /// <summary>
      /// Creates an empty page labelled name and makes it the only one on screen. The open pages go
      /// back to m_availablePages and are not destroyed.
      /// </summary>
      public PanePage NewPage(string name)
      {
         PanePage page = new PanePage(this);
         page.Label = name;

         // The open pages are copied first because ClosePage removes them from the container's
         // Children. The loop below therefore never enumerates the collection it removes from.
         var openPages = new List<PanePage>();
         foreach (var child in m_pageContainer.Children)
         {
            var openPage = child as PanePage;
            if (openPage != null)
            {
               openPages.Add(openPage);
            }
         }

         // new page should cover all the screen. Close open pages.
         foreach (var openPage in openPages)
         {
            // do not close pages but return it to the list
            ClosePage(openPage);
         }

         OpenPage(page);
         return (page);
      }

      /// <summary>
      /// Opens a closed page over the current ones. It returns false when the name is not among the
      /// closed pages, which includes a page that is already open.
      /// </summary>
      public bool OpenOverlay(string pageName)
      {
         PanePage page;
         if (m_availablePages.TryGetValue(pageName, out page))
         {
            OpenPage(page);
            return (true);
         }
         return (false);
      }

      /// <summary>
      /// Like OpenOverlay, but it first closes every open page so the chosen page is shown alone.
      /// When the name is unknown, no open page is closed and false is returned.
      /// </summary>
      public bool TurnPage(string pageName)
      {
         PanePage page;
         if (m_availablePages.TryGetValue(pageName, out page))
         {
            var openPages = new List<PanePage>();
            foreach (var child in m_pageContainer.Children)
            {
               var openPage = child as PanePage;
               if (openPage != null)
               {
                  openPages.Add(openPage);
               }
            }

            // close all open pages
            foreach (var openPage in openPages)
            {
               // do not close pages but return it to the list
               ClosePage(openPage);
            }

            OpenPage(page);
            return (true);
         }
         return (false);
      }

      /// <summary>
      /// Does nothing for a page that is not open. Otherwise it detaches the Activated handler,
      /// returns the page to m_availablePages under its label and takes it off the container.
      /// </summary>
      public void ClosePage(PanePage page)
      {
         if (m_pageContainer.Children.Contains(page))
         {
            page.Activated -= PageActivated;
            m_availablePages.Add(page.Label, page);
            m_pageContainer.Children.Remove(page);

            // Rearrange z ordering
            int zIndex = Panel.GetZIndex(page);

            // The z-index attached to the removed page can still be read after removal. Every
            // remaining page with a higher index moves down by one, so the indices stay
            // contiguous: closing the page at 1 out of 0, 1, 2 turns 2 into 1.
            foreach (UIElement p in m_pageContainer.Children)
            {
               int idx = Panel.GetZIndex(p);
               if (idx > zIndex)
               {
                  // reduce zIndex of pages behind.
                  Panel.SetZIndex(p, idx - 1);
               }
            }
         }
      }

      /// <summary>
      /// Labels are compared with string ==, which is an exact, case-sensitive match. When open is
      /// null, open pages are checked first, so an open page wins over a closed page with the same
      /// label.
      /// </summary>
      public PanePage FindPage(string label, bool? open)
      {
         // search only open pages
         if ((open == null) || (open == true))
         {
            foreach (var child in m_pageContainer.Children)
            {
               var page = child as PanePage;
               if (page != null)
               {
                  if (page.Label == label)
                  {
                     return (page);
                  }
               }
            }
         }
         // search only closed pages
         if ((open == null) || (open == false))
         {
            PanePage page;
            if (m_availablePages.TryGetValue(label, out page))
            {
               return (page);
            }
         }
         return (null);
      }

      /// <summary>
      /// The setter stores the size and pushes it to every open pane of every page, closed pages
      /// included.
      /// </summary>
      public int GridSize
      {
         get
         {
            return (m_grid);
         }
         set
         {
            m_grid = value;
            foreach (var page in AllPages)
            {
               foreach (var pane in page.OpenPanes)
               {
                  pane.GridSize = value;
               }
            }
         }
      }

      /// <summary>
      /// Same as GridSize: the setter stores the flag and applies it to the open panes of every
      /// page, on screen or not.
      /// </summary>
      public bool SnapToGrid
      {
         get
         {
            return (m_snapGrid);
         }
         set
         {
            m_snapGrid = value;
            foreach (var page in AllPages)
            {
               foreach (var pane in page.OpenPanes)
               {
                  pane.SnapToGrid = value;
               }
            }
         }
      }

      public UIElement View
      {
         get
         {
            return (m_view);
         }
      }
      /// <summary>
      /// This command and the seven after it pass straight to the active page and do nothing when
      /// no page is active.
      /// </summary>
      public void PerformNewCmd()
      {
         if (ActivePage != null)
         {
            ActivePage.PerformNewCmd();
         }
      }
      public void PerformDeleteCmd()
      {
         if (ActivePage != null)
         {
            ActivePage.PerformDeleteCmd();
         }
      }
      public void PerformEditCmd()
      {
         if (ActivePage != null)
         {
            ActivePage.PerformEditCmd();
         }
      }
      public void PerformApplyCmd()
      {
         if (ActivePage != null)
         {
            ActivePage.PerformApplyCmd();
         }
      }
      public void PerformCopyCmd()
      {
         if (ActivePage != null)
         {
            ActivePage.PerformCopyCmd();
         }
      }
      public void PerformPasteCmd()
      {
         if (ActivePage != null)
         {
            ActivePage.PerformPasteCmd();
         }
      }
      public void PerformCutCmd()
      {
         if (ActivePage != null)
         {
            ActivePage.PerformCutCmd();
         }
      }
      public void PerformCloseCmd()
      {
         if (ActivePage != null)
         {
            ActivePage.PerformCloseCmd();
         }
      }

      /// <summary>
      /// Returns the navigation pane of the active page, or null when no page is active. A new pane
      /// is built only when TryActivatePane reports notFound; any other status returns the pane it
      /// found.
      /// </summary>
      public global::SELLELIN.Controls.ViewPaneLibrary.ViewPane OpenNavigationPane()
      {
         if (ActivePage != null)
         {
            global::SELLELIN.Controls.ViewPaneLibrary.ViewPane navigationViewPane;
            if (ActivePage.TryActivatePane(typeof(Content.NavigationPaneContent), null, out navigationViewPane) == PanePage.ActivePaneStatus.notFound)
            {
               // The navigation pane is fixed at the top left: no header, no roll-up, no resizing
               // or moving, and it sits on layer 0.
               navigationViewPane = new global::SELLELIN.Controls.ViewPaneLibrary.ViewPane()
               {
                  Title = "Navigation Pane",
                  ShowHeader = false,
                  VerticalAlignment = VerticalAlignment.Top,
                  HorizontalAlignment = HorizontalAlignment.Left,
                  AllowRollUp = false,
                  CanResize = false,
                  CanMove = false,
                  XOffset = 0,
                  Layer = 0,
                  Margin = new Thickness(0, 0, 0, 0),
                  Opacity = 1,
               };
               var navigator = new Content.NavigationPaneContent();
               navigationViewPane.Content = navigator;
               ActivePage.OpenPane(navigationViewPane, false);
            }
            return (navigationViewPane);
         }
         return (null);
      }

      /// <summary>
      /// Same find-or-create pattern as OpenNavigationPane, for the task wizard pane. When one is
      /// created, it is right-aligned, on layer -1 and cannot be resized.
      /// </summary>
      public SELLELIN.Controls.ViewPaneLibrary.ViewPane OpenTaskWizard()
      {
         if (ActivePage != null)
         {
            ViewPaneLibrary.ViewPane taskViewPane;
            if (ActivePage.TryActivatePane(typeof(Content.TaskPaneContent), null, out taskViewPane) == PanePage.ActivePaneStatus.notFound)
            {
               taskViewPane = new global::SELLELIN.Controls.ViewPaneLibrary.ViewPane();
               taskViewPane.Title = "Task Wizards";
               taskViewPane.HorizontalAlignment = HorizontalAlignment.Right;
               taskViewPane.Layer = -1;
               taskViewPane.Opacity = 1.0;
               taskViewPane.CanResize = false;
               var taskPane = new Content.TaskPaneContent();
               taskViewPane.Content = taskPane;
               ActivePage.OpenPane(taskViewPane, false);
            }
            return (taskViewPane);
         }
         return (null);
      }

      /// <summary>
      /// Callers must make sure a page is active, because ActivePage is used with no null check.
      /// The key wraps the ProjectSettingsContent key built from the project name, so each page
      /// holds at most one settings pane per project name.
      /// </summary>
      public SELLELIN.Controls.ViewPaneLibrary.ViewPane OpenProjectSettingsPane(bool openInEditMode)
      {
         ViewPaneLibrary.ViewPane editableContent;
         var status = ActivePage.TryActivatePane(typeof(Content.EditDialog), Content.EditDialog.CreateKeyContent(typeof(Content.ProjectSettingsContent), Content.ProjectSettingsContent.CreateKeyContent(AppContainer.Project.Name)), out editableContent);
         if (status == PanePage.ActivePaneStatus.notFound)
         {
            string title = "Project Settings";
            var activeContent = new Content.ProjectSettingsContent();
            activeContent.InitializeContent(AppContainer.Project);
            var content = new Content.EditDialog();
            content.OpenInEditMode = openInEditMode;
            content.EditableContent = activeContent;
            // The pane content, the dialog and the pane are linked both ways: the dialog gets its
            // editable content here and its Host right after the pane is created.
            editableContent = CreateContentPane(title, @"Images\project.png", new Size(13, 13), content, true);
            content.Host = editableContent;

            ActivePage.OpenPane(editableContent, true);
         }
         // A newly created dialog gets edit mode through OpenInEditMode. A pane that was found but
         // not open gets its locks acquired here instead. A pane found already open is returned
         // unchanged.
         if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
         {
            var editDialog = editableContent.Content as Content.EditDialog;
            if (editDialog != null)
            {
               editDialog.AcquireLocks();
            }
         }

         return (editableContent);
      }

      /// <summary>
      /// Always builds a new trigger-creation pane for adapter, with no lookup of an existing one,
      /// and opens it on the active page, which must not be null. The pane's Serialize flag is
      /// cleared.
      /// </summary>
      public ViewPaneLibrary.ViewPane OpenPLCTriggerNewPane(Adapter adapter)
      {
         string title = "New Trigger";
         var activeContent = new Content.PLCTriggerEditContent();
         activeContent.InitializeNewContent(adapter);
         var editDialog = new Content.EditDialog(true);
         editDialog.EditableContent = activeContent;
         var editableContent = CreateContentPane(title, @"Images\triggers.png", new System.Windows.Size(13, 13), editDialog, true);
         editableContent.Serialize = false;
         editDialog.Host = editableContent;
         ActivePage.OpenPane(editableContent, true);
         return (editableContent);
      }
   }
}

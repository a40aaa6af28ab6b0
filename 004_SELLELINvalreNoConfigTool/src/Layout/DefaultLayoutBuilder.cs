/*
 * Builds the default XML pieces of a configuration tool's saved layout: a Layout root, projects,
 * pane pages and view panes with their content settings. Every element is created from one shared
 * static XmlDocument, so it belongs to whichever document is current at the time of the call. The
 * static constructor creates that document and registers a page builder by label, and BuildPage
 * later dispatches through that table. BuildDefaultLayout swaps in a fresh document and roots it
 * with an empty project. Elements built before that swap belong to the old document and cannot be
 * appended into the new one without ImportNode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using SELLELIN.valreNo.ConfigTool.Content;

namespace SELLELIN.valreNo.ConfigTool.Layout
{
  /// <summary>
  /// Holds no per-instance state; all builders share _document and _pageBuilders.
  /// </summary>
  public static class DefaultLayoutBuilder
  {
    /// <summary>
    /// Used only by BuildEditPage, which writes it as the page's XPaneOrigin attribute;
    /// BuildMonitorPage writes a literal "0" instead.
    /// </summary>
    public const int XPaneOrigin = 216;
    public const int YPaneOrigin = 0;

    /// <summary>
    /// Runs once before the first member access, so XmlDoc and every builder have a document even
    /// if BuildDefaultLayout is never called; that document has only a declaration and no root
    /// until BuildDefaultLayout replaces it.
    /// </summary>
    static DefaultLayoutBuilder()
    {
      _document = new XmlDocument();
      _pageBuilders = new Dictionary<string, ElementBuilder>();

      _document.AppendChild(_document.CreateXmlDeclaration("1.0", null, "yes"));

      // Only this label is registered, so BuildPage("Monitor Page") returns null even though
      // BuildMonitorPage exists; keys use the default string comparer, so matching is exact and
      // case-sensitive.
      _pageBuilders.Add("Edit Page", new ElementBuilder(BuildEditPage));
    }

    #region Xml Payload

    /// <summary>
    /// Returns the current shared document, which is a different object after each
    /// BuildDefaultLayout call; callers holding an earlier reference keep the old one.
    /// </summary>
    public static XmlDocument XmlDoc
    {
      get { return _document; }
    }

    #endregion

    #region Project Builders

    /// <summary>
    /// Any ProjectType other than BF_ONLINE or BF_OFFLINE, including EMPTY, falls through to the
    /// empty default project.
    /// </summary>
    public static ConfigProject BuildProject(string name, ProjectType properties)
    {
      if (properties == ProjectType.BF_ONLINE)
      {
        return new ConfigProject(BuildOnlineProject(name));
      }
      else if (properties == ProjectType.BF_OFFLINE)
      {
        return new ConfigProject(BuildOfflineProject(name));
      }
      else
      {
        return new ConfigProject(BuildDefaultProject(name));
      }
    }

    /// <summary>
    /// Gives the project an empty Name attribute; BuildDefaultLayout uses this overload for a new
    /// layout.
    /// </summary>
    public static XmlElement BuildDefaultProject()
    {
      return BuildDefaultProject(string.Empty);
    }

    /// <summary>
    /// The returned element is created by _document but not attached to it; the caller decides
    /// where it goes. Opened and Closed are both left without children.
    /// </summary>
    public static XmlElement BuildDefaultProject(string name)
    {
      var projectElm = _document.CreateElement("Project");
      projectElm.SetAttribute("Name", name);
      projectElm.SetAttribute("Type", ProjectType.EMPTY.ToString());

      var openPanes = _document.CreateElement("Opened");
      projectElm.AppendChild(openPanes);

      var closedPanes = _document.CreateElement("Closed");
      projectElm.AppendChild(closedPanes);

      return projectElm;
    }

    /// <summary>
    /// Same shape as the default project, except that Type is BF_OFFLINE and Opened starts with one
    /// Edit page.
    /// </summary>
    public static XmlElement BuildOfflineProject(string name)
    {
      var projectElm = _document.CreateElement("Project");
      projectElm.SetAttribute("Name", name);
      projectElm.SetAttribute("Type", ProjectType.BF_OFFLINE.ToString());

      var openPanes = _document.CreateElement("Opened");
      openPanes.AppendChild(BuildEditPage());
      projectElm.AppendChild(openPanes);

      var closedPanes = _document.CreateElement("Closed");
      projectElm.AppendChild(closedPanes);

      return projectElm;
    }

    /// <summary>
    /// Identical to BuildOfflineProject apart from the Type attribute value.
    /// </summary>
    public static XmlElement BuildOnlineProject(string name)
    {
      var projectElm = _document.CreateElement("Project");
      projectElm.SetAttribute("Name", name);
      projectElm.SetAttribute("Type", ProjectType.BF_ONLINE.ToString());

      var openPanes = _document.CreateElement("Opened");
      openPanes.AppendChild(BuildEditPage());
      projectElm.AppendChild(openPanes);

      var closedPanes = _document.CreateElement("Closed");
      projectElm.AppendChild(closedPanes);

      return projectElm;
    }

    #endregion

    #region Layout Builders

    public static XmlDocument BuildDefaultLayout()
    {
      // A document can hold only one root element, so a fresh document is made on every call
      // rather than appending a second Layout to the old one.
      _document = new XmlDocument();
      _document.AppendChild(_document.CreateXmlDeclaration("1.0", null, "yes"));

      // Create the layout element
      var result = _document.CreateElement("Layout");
      // The version text comes from PaneManager.LAYOUT_VERSION through its ToString(2) overload.
      result.SetAttribute("Version", PaneManager.LAYOUT_VERSION.ToString(2));
      result.SetAttribute("SnapToGrid", "True");
      result.SetAttribute("GridSize", "10");

      // New layout has an empty project by default
      result.AppendChild(BuildDefaultProject());

      // The Layout element is appended after the declaration, so the XML declaration stays first
      // in the saved output.
      _document.AppendChild(result);

      return _document;
    }

    #endregion

    #region Page Builders

    /// <summary>
    /// Signature of the parameterless builders stored in _pageBuilders and invoked by BuildPage.
    /// </summary>
    private delegate XmlElement ElementBuilder();

    /// <summary>
    /// Looks up the label in the builder table and runs the matching builder, so each call returns
    /// a newly created element. Unknown labels give null rather than an exception, so callers must
    /// check the result.
    /// </summary>
    public static XmlElement BuildPage(string label)
    {
      ElementBuilder builder;
      if (_pageBuilders.TryGetValue(label, out builder))
      {
        return builder();
      }
      else
      {
        return null;
      }
    }

    public static XmlElement BuildEditPage()
    {
      // Invariant culture keeps the origin numbers formatted the same way whatever the current
      // culture is.
      IFormatProvider format = System.Globalization.CultureInfo.InvariantCulture;

      // The Edit page is meant to begin in the top left-hand corner below the toolbar
      var pageElm = _document.CreateElement("PanePage");
      pageElm.SetAttribute("Label", "Edit Page");
      pageElm.SetAttribute("XPaneOrigin", XPaneOrigin.ToString(format));
      pageElm.SetAttribute("YPaneOrigin", YPaneOrigin.ToString(format));
      pageElm.SetAttribute("AlignLeft", "True");
      pageElm.SetAttribute("AlignTop", "True");

      // OpenPanes, ClosedPanes and Configurations are all created empty; the Edit page starts with
      // no panes, unlike the Monitor page.
      var openPanes = _document.CreateElement("OpenPanes");
      pageElm.AppendChild(openPanes);

      var closedPanes = _document.CreateElement("ClosedPanes");
      pageElm.AppendChild(closedPanes);

      var configurations = _document.CreateElement("Configurations");
      pageElm.AppendChild(configurations);

      return pageElm;
    }

    /// <summary>
    /// Builds a fixed, headerless pane that cannot be resized, moved or rolled up but can be
    /// closed. Its Width and Height are stored as the text NaN, and the pane carries the edit
    /// navigation content from BuildEditContent.
    /// </summary>
    public static XmlElement BuildNavigationPane()
    {
      var paneElm = _document.CreateElement("ViewPane");
      paneElm.SetAttribute("Title", "Navigation Pane");
      paneElm.SetAttribute("HorizontalAlignment", "Left");
      paneElm.SetAttribute("VerticalAlignment", "Top");
      paneElm.SetAttribute("Width", "NaN");
      paneElm.SetAttribute("Height", "NaN");
      paneElm.SetAttribute("Layer", "0");
      paneElm.SetAttribute("ZIndex", "0");
      paneElm.SetAttribute("RolledUp", "False");
      paneElm.SetAttribute("ShowHeader", "False");
      paneElm.SetAttribute("CanResize", "False");
      paneElm.SetAttribute("CanMove", "False");
      paneElm.SetAttribute("AllowRollUp", "False");
      paneElm.SetAttribute("AllowClose", "True");
      paneElm.SetAttribute("XOffset", "0");
      paneElm.SetAttribute("YOffset", "0");

      var marginElm = _document.CreateElement("Margin");
      marginElm.SetAttribute("Left", "0");
      marginElm.SetAttribute("Top", "0");
      marginElm.SetAttribute("Right", "0");
      marginElm.SetAttribute("Bottom", "0");
      paneElm.AppendChild(marginElm);

      var contentElm = _document.CreateElement("ContentDetails");
      // Stores the assembly-qualified name, which includes assembly identity, so the stored text
      // changes if NavigationPaneContent is renamed, moved or its assembly version changes.
      contentElm.SetAttribute("Type", typeof(NavigationPaneContent).AssemblyQualifiedName);

      contentElm.AppendChild(BuildEditContent());
      paneElm.AppendChild(contentElm);

      return paneElm;
    }

    /// <summary>
    /// Describes the navigation panel: it is enabled in both online and offline modes, focuses the
    /// Projects expander and adds eight expanders, all closed. Only the Project, Adapter and Status
    /// expanders carry an empty XMLTreeView child.
    /// </summary>
    public static XmlElement BuildEditContent()
    {
      var panelElm = _document.CreateElement("NavigationPaneContent");
      panelElm.SetAttribute("Disabled", "False");
      panelElm.SetAttribute("Offline", "True");
      panelElm.SetAttribute("Online", "True");
      panelElm.SetAttribute("ConfigSpecific", "False");
      panelElm.SetAttribute("FocusedExpander", "Projects");
      panelElm.SetAttribute("ScrollPos", "0");

      var projectElm = _document.CreateElement("ProjectExpander");
      projectElm.SetAttribute("Open", "False");
      projectElm.AppendChild(_document.CreateElement("XMLTreeView"));
      panelElm.AppendChild(projectElm);

      var adapterElm = _document.CreateElement("AdapterExpander");
      adapterElm.SetAttribute("Open", "False");
      adapterElm.AppendChild(_document.CreateElement("XMLTreeView"));
      panelElm.AppendChild(adapterElm);

      var mapElm = _document.CreateElement("MapExpander");
      mapElm.SetAttribute("Open", "False");
      panelElm.AppendChild(mapElm);

      var pathElm = _document.CreateElement("PathExpander");
      pathElm.SetAttribute("Open", "False");
      panelElm.AppendChild(pathElm);

      var schemaElm = _document.CreateElement("SchemaExpander");
      schemaElm.SetAttribute("Open", "False");
      panelElm.AppendChild(schemaElm);

      var tagListElm = _document.CreateElement("TagListExpander");
      tagListElm.SetAttribute("Open", "False");
      panelElm.AppendChild(tagListElm);

      var statusElm = _document.CreateElement("StatusExpander");
      statusElm.SetAttribute("Open", "False");
      statusElm.AppendChild(_document.CreateElement("XMLTreeView"));
      panelElm.AppendChild(statusElm);

      var adminElm = _document.CreateElement("AdminExpander");
      adminElm.SetAttribute("Open", "False");
      panelElm.AppendChild(adminElm);

      return panelElm;
    }

    /// <summary>
    /// Not reachable through BuildPage because it is never registered; it must be called directly.
    /// Its origin is written as literal zeros rather than from the constants.
    /// </summary>
    public static XmlElement BuildMonitorPage()
    {
      // The Monitor page spans the entire screen beneath the toolbar
      var pageElm = _document.CreateElement("PanePage");
      pageElm.SetAttribute("Label", "Monitor Page");
      pageElm.SetAttribute("XPaneOrigin", "0");
      pageElm.SetAttribute("YPaneOrigin", "0");
      pageElm.SetAttribute("AlignLeft", "True");
      pageElm.SetAttribute("AlignTop", "True");

      var openPanes = _document.CreateElement("OpenPanes");
      // The three panes are appended in the order of their ZIndex values 0, 1 and 2, all on layer
      // 1.
      openPanes.AppendChild(BuildTriggerStatus());
      openPanes.AppendChild(BuildPathStatus());
      openPanes.AppendChild(BuildActiveErrors());
      pageElm.AppendChild(openPanes);

      var closedPanes = _document.CreateElement("ClosedPanes");
      pageElm.AppendChild(closedPanes);

      var configurations = _document.CreateElement("Configurations");
      pageElm.AppendChild(configurations);

      return pageElm;
    }

    #region Monitor Content

    /// <summary>
    /// Builds a movable, resizable, closable Triggers pane of 650 by 220 with a 13-pixel icon and
    /// 1.5 icon margins. XOffset -75 and YOffset -110 are stored next to centre alignment on both
    /// axes.
    /// </summary>
    public static XmlElement BuildTriggerStatus()
    {
      var paneElm = _document.CreateElement("ViewPane");
      paneElm.SetAttribute("Title", "Triggers");
      paneElm.SetAttribute("Icon", "pack://application:,,,/Images/triggers.png");
      paneElm.SetAttribute("IconWidth", "13");
      paneElm.SetAttribute("IconHeight", "13");
      paneElm.SetAttribute("IconMarginLeft", "1.5");
      paneElm.SetAttribute("IconMarginTop", "1.5");
      paneElm.SetAttribute("IconMarginRight", "1.5");
      paneElm.SetAttribute("IconMarginBottom", "1.5");
      paneElm.SetAttribute("HorizontalAlignment", "Center");
      paneElm.SetAttribute("VerticalAlignment", "Center");
      paneElm.SetAttribute("Width", "650");
      paneElm.SetAttribute("Height", "220");
      paneElm.SetAttribute("Layer", "1");
      paneElm.SetAttribute("ZIndex", "0");
      paneElm.SetAttribute("RolledUp", "False");
      paneElm.SetAttribute("ShowHeader", "True");
      paneElm.SetAttribute("CanResize", "True");
      paneElm.SetAttribute("CanMove", "True");
      paneElm.SetAttribute("AllowRollUp", "True");
      paneElm.SetAttribute("AllowClose", "True");
      paneElm.SetAttribute("XOffset", "-75");
      paneElm.SetAttribute("YOffset", "-110");

      var marginElm = _document.CreateElement("Margin");
      marginElm.SetAttribute("Left", "0");
      marginElm.SetAttribute("Top", "0");
      marginElm.SetAttribute("Right", "0");
      marginElm.SetAttribute("Bottom", "0");
      paneElm.AppendChild(marginElm);

      var contentElm = _document.CreateElement("ContentDetails");
      contentElm.SetAttribute("Type", typeof(TriggersStatusContent).AssemblyQualifiedName);

      var toolContentElm = _document.CreateElement("ConfigToolContent");
      toolContentElm.SetAttribute("Disabled", "False");
      // Unlike the navigation content, these monitor panes are flagged Offline False and Online
      // True.
      toolContentElm.SetAttribute("Offline", "False");
      toolContentElm.SetAttribute("Online", "True");
      toolContentElm.SetAttribute("ConfigSpecific", "False");
      contentElm.AppendChild(toolContentElm);

      paneElm.AppendChild(contentElm);

      return paneElm;
    }

    /// <summary>
    /// Same pane settings as the Triggers pane, but 400 by 180 with a 16-pixel icon, no icon
    /// margins, ZIndex 1, offsets -200 and 90, and MessagePathsStatusContent as its content type.
    /// </summary>
    public static XmlElement BuildPathStatus()
    {
      var paneElm = _document.CreateElement("ViewPane");
      paneElm.SetAttribute("Title", "Message Paths");
      paneElm.SetAttribute("Icon", "pack://application:,,,/Images/transfer-lists.png");
      paneElm.SetAttribute("IconWidth", "16");
      paneElm.SetAttribute("IconHeight", "16");
      paneElm.SetAttribute("HorizontalAlignment", "Center");
      paneElm.SetAttribute("VerticalAlignment", "Center");
      paneElm.SetAttribute("Width", "400");
      paneElm.SetAttribute("Height", "180");
      paneElm.SetAttribute("Layer", "1");
      paneElm.SetAttribute("ZIndex", "1");
      paneElm.SetAttribute("RolledUp", "False");
      paneElm.SetAttribute("ShowHeader", "True");
      paneElm.SetAttribute("CanResize", "True");
      paneElm.SetAttribute("CanMove", "True");
      paneElm.SetAttribute("AllowRollUp", "True");
      paneElm.SetAttribute("AllowClose", "True");
      paneElm.SetAttribute("XOffset", "-200");
      paneElm.SetAttribute("YOffset", "90");

      var marginElm = _document.CreateElement("Margin");
      marginElm.SetAttribute("Left", "0");
      marginElm.SetAttribute("Top", "0");
      marginElm.SetAttribute("Right", "0");
      marginElm.SetAttribute("Bottom", "0");
      paneElm.AppendChild(marginElm);

      var contentElm = _document.CreateElement("ContentDetails");
      contentElm.SetAttribute("Type", typeof(MessagePathsStatusContent).AssemblyQualifiedName);

      var toolContentElm = _document.CreateElement("ConfigToolContent");
      toolContentElm.SetAttribute("Disabled", "False");
      toolContentElm.SetAttribute("Offline", "False");
      toolContentElm.SetAttribute("Online", "True");
      toolContentElm.SetAttribute("ConfigSpecific", "False");
      contentElm.AppendChild(toolContentElm);

      paneElm.AppendChild(contentElm);

      return paneElm;
    }

    /// <summary>
    /// Same pane settings as the Message Paths pane, but 150 high, ZIndex 2, offsets 200 and 75,
    /// and ActiveErrorsContent as its content type.
    /// </summary>
    public static XmlElement BuildActiveErrors()
    {
      var paneElm = _document.CreateElement("ViewPane");
      paneElm.SetAttribute("Title", "Active Errors");
      paneElm.SetAttribute("Icon", "pack://application:,,,/Images/Error.png");
      paneElm.SetAttribute("IconWidth", "16");
      paneElm.SetAttribute("IconHeight", "16");
      paneElm.SetAttribute("HorizontalAlignment", "Center");
      paneElm.SetAttribute("VerticalAlignment", "Center");
      paneElm.SetAttribute("Width", "400");
      paneElm.SetAttribute("Height", "150");
      paneElm.SetAttribute("Layer", "1");
      paneElm.SetAttribute("ZIndex", "2");
      paneElm.SetAttribute("RolledUp", "False");
      paneElm.SetAttribute("ShowHeader", "True");
      paneElm.SetAttribute("CanResize", "True");
      paneElm.SetAttribute("CanMove", "True");
      paneElm.SetAttribute("AllowRollUp", "True");
      paneElm.SetAttribute("AllowClose", "True");
      paneElm.SetAttribute("XOffset", "200");
      paneElm.SetAttribute("YOffset", "75");

      var marginElm = _document.CreateElement("Margin");
      marginElm.SetAttribute("Left", "0");
      marginElm.SetAttribute("Top", "0");
      marginElm.SetAttribute("Right", "0");
      marginElm.SetAttribute("Bottom", "0");
      paneElm.AppendChild(marginElm);

      var contentElm = _document.CreateElement("ContentDetails");
      contentElm.SetAttribute("Type", typeof(ActiveErrorsContent).AssemblyQualifiedName);

      var toolContentElm = _document.CreateElement("ConfigToolContent");
      toolContentElm.SetAttribute("Disabled", "False");
      toolContentElm.SetAttribute("Offline", "False");
      toolContentElm.SetAttribute("Online", "True");
      toolContentElm.SetAttribute("ConfigSpecific", "False");
      contentElm.AppendChild(toolContentElm);

      paneElm.AppendChild(contentElm);

      return paneElm;
    }

    #endregion

    #endregion

    /// <summary>
    /// The shared owner document for every element the builders create; it is set by the static
    /// constructor and replaced by BuildDefaultLayout.
    /// </summary>
    private static XmlDocument _document;
    /// <summary>
    /// Maps a page label to its builder; it is filled only in the static constructor.
    /// </summary>
    private static Dictionary<string, ElementBuilder> _pageBuilders;
  }


  /// <summary>
  /// Pairs a Type with an array of key strings. The constructor stores the given array reference as
  /// is, so later changes made through the caller's array show up in the struct.
  /// </summary>
  public struct ContentID
  {
    public ContentID(Type t, string[] k) { type = t; keys = k; }

    public Type type;
    public string[] keys;
  }
}

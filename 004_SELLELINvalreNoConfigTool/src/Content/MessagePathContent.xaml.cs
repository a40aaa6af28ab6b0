/*
 * Edits one message path in a WPF pane: an editable MessagePath copy is bound to the form, dropped
 * triggers, maps and endpoints are checked against licenses and map kinds, and the whole path is
 * validated and turned into a composite edit command. The host calls InitializeContent or
 * InitializeNewContent, then sets ReadOnly to false, which clones or creates m_editPath and fills
 * the trigger list and the link state that later steps read. ApplyChanges validates through
 * CreateEditPathData and builds commands in CreateEditCommand, which diffs the trigger list
 * against its snapshot. ApplyChangesComplete and CancelChanges reload the path from the
 * configuration.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;
using static SELLELIN.Tools.DragDropUtility;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.ConfigTool.Dialogs;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for MessagePathContent.xaml
    /// </summary>
    public partial class MessagePathContent : ConfigToolContent, IEditableContent, IConfigToolCommand, IMessagePathLinkEdit
    {
        /// <summary>
        /// Name of the stored path being edited. It is null for a path not yet created, which
        /// ApplyChanges reads as "create" rather than "edit". ValidateEntries compares the edited
        /// name against it to decide whether a name clash check is needed.
        /// </summary>
        private string m_pathName;
        /// <summary>
        /// Configuration path of the stored path. It is the key used for the message path lock, for
        /// reading the path's trigger links and for reloading after apply or cancel. It stays null
        /// for a new path until the first apply completes.
        /// </summary>
        private string m_pathPath;
        /// <summary>
        /// ORDER BY text produced at apply time from orderByEntries. It is reset whenever the
        /// read-only state is set, and it is copied onto the operation only when it is non-empty.
        /// </summary>
        private string m_newOrderByClause = "";
        /// <summary>
        /// Starts true, so the form opens locked. While it is true, drops are refused, and the
        /// editable copy is made only when the ReadOnly setter receives false.
        /// </summary>
        private bool m_readonly = true;
        /// <summary>
        /// Working copy bound as DataContext. While the form is unlocked it is a clone or a fresh
        /// object, so edits do not reach the configuration until the edit command built by
        /// ApplyChanges runs.
        /// </summary>
        private MessagePath m_editPath;
        /// <summary>
        /// Type chosen for a new path. The ReadOnly setter uses it when it creates the MessagePath,
        /// and InsertEndpoint uses it to decide whether the View SQL button is shown.
        /// </summary>
        private MessagePathType m_mpType;
        /// <summary>
        /// Set when applying an existing path changed any trigger link. ExportEditableObject
        /// reports it once and then clears it.
        /// </summary>
        private bool m_triggerLinksChanged;
        /// <summary>
        /// Link editor content and the pane that shows it. They exist while a single trigger link
        /// is being edited and are cleared by CompleteMessagePathLinkEdit.
        /// </summary>
        private MessagePathLink mplEdit;
        private ViewPane mplEditPane;
        /// <summary>
        /// Scratch copy of the link being edited. The stored link in messagePathLinks only changes
        /// when CompleteMessagePathLinkEdit copies this copy's values back.
        /// </summary>
        private CMessagePathLink m_editMessagePathLink;
        /// <summary>
        /// Entries behind the WHERE and ORDER BY displays. The clause panes' update events replace
        /// them, and CreateEditPathData turns them into the where map and the ORDER BY text.
        /// </summary>
        private IList<WhereClauseEntry> whereEntries;
        private IList<OrderByClauseEntry> orderByEntries;
        /// <summary>
        /// Locks taken by AcquireLocks. The first entry is handed to the edit command on apply, and
        /// the whole list is returned after apply or cancel.
        /// </summary>
        private List<Lock> m_locks;
        /// <summary>
        /// Link settings per trigger, keyed by full trigger path. GetMessagePathLinks fills it from
        /// the configuration and InsertTrigger extends it. CheckForModifiedLinks compares the
        /// triggers' stored links against it, and DeleteTriggerLinks removes entries from it.
        /// </summary>
        private Dictionary<string, CMessagePathLink> messagePathLinks;
        /// <summary>
        /// Snapshot taken when the list is filled, mapping each display name to its trigger path.
        /// AddNewLinks and RemoveDeletedLinks diff the current list against it to find added and
        /// removed links.
        /// </summary>
        private Dictionary<string, string> originalTriggerList;
        /// <summary>
        /// Non-null while the WHERE or ORDER BY pane is open. ApplyChanges refuses to run then, and
        /// the buttons refocus the open pane instead of opening a second one.
        /// </summary>
        private ViewPane m_wherePane = null;
        private ViewPane m_orderByPane = null;
        private ViewPane m_host;

        /// <summary>
        /// Write-only setter. It resolves the value under the active project and stores both the
        /// resolved endpoint and the text shown. For example, A\E is resolved as \P\A\E when the
        /// project is named P.
        /// </summary>
        public string SrcEndpointPath
        {
            set
            {
                var srcEndpoint = AppContainer.Config.ResolveEndpoint($"\\{AppContainer.Project.Name}\\{value}");
                m_editPath.ReturnEndpoint = srcEndpoint;
                m_editPath.DisplayReturnEndpointPath = value;
            }
        }

        /// <summary>
        /// Same resolution as SrcEndpointPath, but it sets the destination endpoint and its display
        /// text.
        /// </summary>
        public string DestEndpointPath
        {
            set
            {
                var destEndpoint = AppContainer.Config.ResolveEndpoint($"\\{AppContainer.Project.Name}\\{value}");
                m_editPath.DestEndpoint = destEndpoint;
                m_editPath.DisplayDestEndpointPath = value;
            }
        }

        /// <summary>
        /// Resolves the map under the active project, then stores a full path. A value that already
        /// starts with a backslash is kept as it is, and anything else gets the path's project
        /// prefixed, so M becomes \P\M. The value must be non-empty, because its first character is
        /// read.
        /// </summary>
        public string MapPath
        {
            set
            {
                var map = AppContainer.Config.ResolveMap($"\\{AppContainer.Project.Name}\\{value}");
                m_editPath.Map = map;

                if (value[0] == '\\')
                {
                    m_editPath.MapPath = value;
                }
                else
                {
                    m_editPath.MapPath = $"\\{m_editPath.Project.Name}\\{value}";
                }
            }
        }

        /// <summary>
        /// Marks the pane as usable in both offline and online projects before loading its XAML.
        /// </summary>
        public MessagePathContent() : base()
        {
            DisplayScope = Layout.ProjectType.BF_OFFLINE | Layout.ProjectType.BF_ONLINE;
            this.InitializeComponent();
        }

        /// <summary>
        /// Subscribes the five drop targets: map, inbound map, destination endpoint, inbound
        /// endpoint and trigger list. The subscription on the map box stands in for all five, so a
        /// second Loaded without an Unloaded in between does not subscribe anything twice.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //register drag and drop sinks
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(map, typeof(Map)))
            {
                AppContainer.dragDropManager.SubscribeDrop(map, typeof(Map), InsertMap, OnAllowDrop);
                AppContainer.dragDropManager.SubscribeDrop(inboundMap, typeof(Map), InsertInboundMap, OnAllowDrop);
                AppContainer.dragDropManager.SubscribeDrop(output, typeof(Endpoint), InsertEndpoint, OnAllowDrop);
                AppContainer.dragDropManager.SubscribeDrop(inboundEndpoint, typeof(Endpoint), InsertEndpoint, OnAllowDrop);
                AppContainer.dragDropManager.SubscribeDrop(TriggerList, typeof(Trigger), InsertTrigger, OnAllowDrop);
            }
        }

        /// <summary>
        /// Mirrors UserControl_Loaded by dropping all five subscriptions, so that the next Loaded
        /// passes its guard and subscribes again.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            //unregister drag and drop sink
            AppContainer.dragDropManager.UnsubscribeDrop(map);
            AppContainer.dragDropManager.UnsubscribeDrop(inboundMap);
            AppContainer.dragDropManager.UnsubscribeDrop(output);
            AppContainer.dragDropManager.UnsubscribeDrop(inboundEndpoint);
            AppContainer.dragDropManager.UnsubscribeDrop(TriggerList);
        }

        /// <summary>
        /// Prepares a path that does not exist yet, with no name, no path and no edit object. The
        /// ReadOnly setter later creates the object from m_mpType when the form is unlocked. The
        /// layout is set up for the type right away, so the form shows the right fields while it is
        /// still locked.
        /// </summary>
        public void InitializeNewContent(MessagePathType mpType)
        {
            m_pathName = null;
            m_pathPath = null;
            m_editPath = null; //it will be created on apply
            this.DataContext = null;
            m_mpType = mpType;
            SetupMessagePathType(mpType);
        }

        /// <summary>
        /// Loads a stored path for display. m_editPath stays the configuration's own object until
        /// the ReadOnly setter replaces it with a clone.
        /// </summary>
        public void InitializeContent(string path)
        {
            m_pathPath = path;
            m_editPath = AppContainer.Config.ResolveMessagePath(path);
            if (m_editPath != null)
            {
                m_pathName = m_editPath.Name;
            }
            else
            {
                m_pathName = null;
            }
            this.DataContext = m_editPath;
            SetupMessagePathType(m_editPath.Type);
            // The compression check box is not data bound. It is filled from ZipDocument here and
            // read back in CreateEditPathData.
            if (m_editPath.Type == MessagePathType.UniDirectional)
            {
                checkboxCompressMsg.IsChecked = m_editPath.ZipDocument;
            }
        }

        /// <summary>
        /// Drop feedback follows the lock, so that a locked form shows no copy cursor. The insert
        /// handlers check the lock again before changing anything.
        /// </summary>
        private DragDropEffects OnAllowDrop(DropArgs e)
        {
            if (m_readonly)
            {
                return DragDropEffects.None;
            }
            else
            {
                return DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Adds a dropped trigger to the list and gives it a default link, with the ReceivedFromSrc
        /// handshake and an empty status tag. Nothing is written to the trigger here: on apply,
        /// AddNewLinks finds the list entry missing from the snapshot and creates the real link.
        /// </summary>
        private void InsertTrigger(DropArgs args)
        {
            var lb = (((DragArgs)args).SubscribedElement as ListBox);
            if (m_readonly)
            {
                return;
            }
            var trigger = args.Data as Trigger;
            if (trigger != null)
            {
                // Each messaging trigger type needs its own license, and an unlicensed trigger is
                // ignored without changing the list. A type that is not tested needs no license
                // here.
                if (trigger is JMSTrigger && !AppContainer.LicenseActivation.IsJMSLicensed(true))
                {
                    return;
                }
                if (trigger is JMSOWLTrigger && !AppContainer.LicenseActivation.IsJMSOWLLicensed(true))
                {
                    return;
                }
                if (trigger is JMSAMQTrigger && !AppContainer.LicenseActivation.IsJMSAMQLicensed(true))
                {
                    return;
                }
                if (trigger is JMSXMSTrigger && !AppContainer.LicenseActivation.IsJMSXMSLicensed(true))
                {
                    return;
                }
                if (trigger is WMQTrigger && !AppContainer.LicenseActivation.IsWMQLicensed(true))
                {
                    return;
                }
                if (trigger is MqttTrigger && !AppContainer.LicenseActivation.IsMqttLicensed(true))
                {
                    return;
                }
                if (trigger is TCPTrigger && !AppContainer.LicenseActivation.IsTCPLicensed(true))
                {
                    return;
                }
                if (trigger is WSTrigger && !AppContainer.LicenseActivation.IsWSLicensed(true))
                {
                    return;
                }
                if (trigger is SmtpTrigger && !AppContainer.LicenseActivation.IsSmtpLicensed(true))
                {
                    return;
                }
                if (trigger is FtpTrigger && !AppContainer.LicenseActivation.IsFtpLicensed(true))
                {
                    return;
                }

                // The same display-name form that FillTriggerList uses. Duplicates are found by
                // comparing these strings.
                var triggerPath = trigger.Adapter.Project.IsActive ? $"{trigger.Adapter.Name}\\{trigger.Name}" : trigger.Path;
                // A duplicate drop is ignored: the loop compares display strings, so the same
                // trigger dropped twice adds neither a second list entry nor a second dictionary
                // key, which Dictionary.Add would reject.
                bool bTriggerFound = false;
                for (int i = 0; i < TriggerList.Items.Count; ++i)
                {
                    if ((string)TriggerList.Items[i] == triggerPath)
                    {
                        bTriggerFound = true;
                    }
                }
                if (!bTriggerFound)
                {
                    TriggerList.Items.Add(triggerPath);
                    var handshakeMode = EHandshakeMode.ReceivedFromSrc;
                    var messagePathLink = new CMessagePathLink(m_editPath.Path, handshakeMode, "");
                    // Keyed by the trigger's full path, not by its display name, which is the key
                    // form that CompleteMessagePathLinkEdit and DeleteTriggerLinks rebuild from
                    // the list text.
                    messagePathLinks.Add(trigger.Path, messagePathLink);
                }
                lb.Focus();
            }
        }

        /// <summary>
        /// Puts a dropped endpoint's name into the text box it was dropped on and pushes the text
        /// through that box's binding. Before that it checks the license for the endpoint's type
        /// and, for SQL path types, sets the View SQL button.
        /// </summary>
        private void InsertEndpoint(DropArgs args)
        {
            var tb = (((DragArgs)args).SubscribedElement as TextBox);
            if (tb.IsReadOnly)
            {
                return;
            }
            var endpoint = args.Data as Endpoint;
            if (endpoint != null)
            {
                // Only the first matching branch's license is checked. An endpoint type not listed
                // needs no license.
                if (endpoint is MsSqlEndpoint)
                {
                    if (!AppContainer.LicenseActivation.IsMSSQLLicensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is MySqlEndpoint)
                {
                    if (!AppContainer.LicenseActivation.IsMySQLLicensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is PostgreSqlEndpoint)
                {
                    if (!AppContainer.LicenseActivation.IsPostgreSqlLicensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is iDB2Endpoint)
                {
                    if (!AppContainer.LicenseActivation.IsiDB2Licensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is zDB2Endpoint)
                {
                    if (!AppContainer.LicenseActivation.IszDB2Licensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is DB2Endpoint)
                {
                    if (!AppContainer.LicenseActivation.IsDB2Licensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is OracleEndpoint)
                {
                    if (!AppContainer.LicenseActivation.IsOracleLicensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is CouchDBEndpoint)
                {
                    if (!AppContainer.LicenseActivation.IsCouchDBLicensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is MongoDBEndpoint)
                {
                    if (!AppContainer.LicenseActivation.IsMongoDBLicensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is AccessEndpoint)
                {
                    if (!AppContainer.LicenseActivation.IsAccessLicensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is JmsEndpoint)
                {
                    if (!AppContainer.LicenseActivation.IsJMSLicensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is JmsOWLEndpoint)
                {
                    if (!AppContainer.LicenseActivation.IsJMSOWLLicensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is JmsAMQEndpoint)
                {
                    if (!AppContainer.LicenseActivation.IsJMSAMQLicensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is JmsXMSEndpoint)
                {
                    if (!AppContainer.LicenseActivation.IsJMSXMSLicensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is WmqEndpoint)
                {
                    if (!AppContainer.LicenseActivation.IsWMQLicensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is MqttEndpoint)
                {
                    if (!AppContainer.LicenseActivation.IsMqttLicensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is TCPEndpoint)
                {
                    if (!AppContainer.LicenseActivation.IsTCPLicensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is SmtpEndpoint)
                {
                    var smtpAdapter = endpoint.Adapter as SmtpAdapter;
                    // For example, an SMTP endpoint whose adapter has NotificationOnly set passes
                    // without the SMTP license. If the adapter is not an SmtpAdapter, or it sends
                    // more than notifications, the license is required.
                    if ((smtpAdapter == null || !smtpAdapter.NotificationOnly) && !AppContainer.LicenseActivation.IsSmtpLicensed(true))
                    {
                        return;
                    }
                }
                else if (endpoint is FtpEndpoint && !AppContainer.LicenseActivation.IsFtpLicensed(true))
                {
                    return;
                }

                // For the four SQL path types, a NoSQL destination hides the View SQL button and
                // any other destination shows it. Other path types leave the button as it is.
                if (m_mpType == MessagePathType.SQLDatabase ||
                    m_mpType == MessagePathType.SQLInsert ||
                    m_mpType == MessagePathType.SQLSelect ||
                    m_mpType == MessagePathType.SQLUpdate)
                {
                    if (endpoint.IsNoSQLDB)
                    {
                        viewSQLButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        viewSQLButton.Visibility = Visibility.Visible;
                    }
                }

                // Endpoints of the active project are shown as Adapter\Endpoint and others by
                // their full path. This is the same display rule FillTriggerList uses for
                // triggers.
                if (endpoint.Adapter.Project.IsActive)
                {
                    tb.Text = $"{endpoint.Adapter.Name}\\{endpoint.Name}";
                }
                else
                {
                    tb.Text = endpoint.Path;
                }
                tb.Focus();
                // A TextBox binding normally updates its source on lost focus, so the new text is
                // pushed into the bound property right away.
                tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        /// <summary>
        /// Accepts a dropped map only if its kind fits the path type. Procedure/Function paths need
        /// a CompoundMap and take its outgoing and return sub-maps, while every other type refuses
        /// a CompoundMap with a message box.
        /// </summary>
        private void InsertMap(DropArgs args)
        {
            var tb = (((DragArgs)args).SubscribedElement as TextBox);
            if (tb.IsReadOnly)
            {
                return;
            }
            var map = args.Data as Map;
            if (map != null)
            {
                if (m_editPath.Type == MessagePathType.FunctionCall)
                {
                    var compoundMap = map as CompoundMap;
                    if (compoundMap == null)
                    {
                        AppContainer.ShowMessageBox("Dropped map is not a Procedure/Function map.\nProcedure/Function message paths must use a Procedure/Function map.", "Error");
                        return;
                    }
                    // For example, a compound map at \P\Fn with outgoing map Out and return map
                    // Ret sets MapPath to \P\Fn\Out and ReturnMapPath to \P\Fn\Ret.
                    m_editPath.MapPath = compoundMap.Path + "\\" + compoundMap.OutgoingMap.Name;
                    m_editPath.ReturnMapPath = compoundMap.Path + "\\" + compoundMap.ReturnMap.Name;
                }
                else
                {
                    var compoundMap = map as CompoundMap;
                    if (compoundMap != null)
                    {
                        AppContainer.ShowMessageBox("Dropped map is a Procedure/Function map.\nProcedure/Function maps can only be used in Procedure/Function message paths.", "Error");
                        return;
                    }
                    m_editPath.MapPath = map.Path;
                }

                // The box shows the bare map name for the active project and the full path
                // otherwise, and then its binding pushes that text to the edit object.
                if (map.Project.IsActive)
                {
                    tb.Text = map.Name;
                }
                else
                {
                    tb.Text = map.Path;
                }
                tb.Focus();
                tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        /// <summary>
        /// Same flow as InsertMap for the inbound box, storing the map as ReturnMapPath. A
        /// CompoundMap is always refused here.
        /// </summary>
        private void InsertInboundMap(DropArgs args)
        {
            var tb = (((DragArgs)args).SubscribedElement as TextBox);
            if (tb.IsReadOnly)
            {
                return;
            }
            var map = args.Data as Map;
            if (map != null)
            {
                var compoundMap = map as CompoundMap;
                if (compoundMap != null)
                {
                    AppContainer.ShowMessageBox("Dropped map is a Procedure/Function map.\nProcedure/Function maps cannot be used as an inbound map.", "Error");
                    return;
                }
                m_editPath.ReturnMapPath = map.Path;

                if (map.Project.IsActive)
                {
                    tb.Text = map.Name;
                }
                else
                {
                    tb.Text = map.Path;
                }
                tb.Focus();
                tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        /// <summary>
        /// Checks the map kind again at apply time, because a path typed into the unlocked text box
        /// bypasses the drop checks. A Procedure/Function path must name a CompoundMap, and other
        /// types must not. FunctionCall reads DisplayMapPath and the other types read MapPath.
        /// </summary>
        private void RetrieveMapPaths()
        {
            if (m_editPath.Type == MessagePathType.FunctionCall)
            {
                var fullPath = AppContainer.GetFullPath(m_editPath.DisplayMapPath);
                var map = AppContainer.Config.ResolveMap(fullPath) as CompoundMap;
                if (map == null)
                {
                    throw new ValidationException("The specified map is not a Procedure/Function map.\nProcedure/Function message paths must use a Procedure/Function map.");
                }
            }
            else
            {
                var fullPath = AppContainer.GetFullPath(m_editPath.MapPath);
                var map = AppContainer.Config.ResolveMap(fullPath) as CompoundMap;
                if (map != null)
                {
                    throw new ValidationException("The specified map is a Procedure/Function map.\nProcedure/Function maps can only be used in Procedure/Function message paths.");
                }
            }
        }

        /// <summary>
        /// Rebuilds messagePathLinks from the configuration, with one link per trigger already
        /// linked to this path, so any unapplied link edits or dropped triggers are discarded.
        /// </summary>
        private void GetMessagePathLinks()
        {
            messagePathLinks = new Dictionary<string, CMessagePathLink>();
            foreach (var pair in AppContainer.Config.GetMessagePathTriggers(new UIConfigObjectFactory(), m_editPath.Project.Name, m_pathPath, m_editPath))
            {
                var messagePathLink = pair.Value.GetMessagePathLink(m_pathPath);
                messagePathLinks.Add(pair.Key, messagePathLink);
            }
        }

        /// <summary>
        /// Refills the list, the link dictionary and the snapshot together, so that AddNewLinks and
        /// RemoveDeletedLinks later diff against what was shown at this moment.
        /// </summary>
        private void FillTriggerList()
        {
            TriggerList.Items.Clear();
            if (AppContainer.Config == null)
            {
                // Without a configuration the list stays empty, while messagePathLinks and the
                // snapshot keep whatever values they held before.
                return;
            }

            GetMessagePathLinks();

            originalTriggerList = new Dictionary<string, string>();
            foreach (var kvp in AppContainer.Config.GetMessagePathTriggers(new UIConfigObjectFactory(), m_editPath.Project.Name, m_pathPath, m_editPath))
            {
                // The display name rule must match InsertTrigger. For example, trigger T on
                // adapter A in the active project is listed as A\T, and a trigger from another
                // project is listed by its full path. The snapshot maps either form back to the
                // full trigger path.
                if (kvp.Value.Adapter.Project.IsActive)
                {
                    var polishedName = $"{kvp.Value.Adapter.Name}\\{kvp.Value.Name}";
                    TriggerList.Items.Add(polishedName);
                    originalTriggerList.Add(polishedName, kvp.Value.Path);
                }
                else
                {
                    var polishedName = kvp.Value.Path;
                    TriggerList.Items.Add(kvp.Value.Path);
                    originalTriggerList.Add(polishedName, kvp.Value.Path);
                }
            }
        }

        /// <summary>
        /// Pane hosting this content. OnEditTriggerLink positions the link editor relative to it
        /// and opens that editor as its modal child, and ApplyChangesComplete retitles it.
        /// </summary>
        public ViewPane Host
        {
            get
            {
                return m_host;
            }
            set
            {
                m_host = value;
            }
        }

        /// <summary>
        /// Setting this is also where editing begins. False replaces m_editPath with an editable
        /// clone or a new object, and then any value, as long as an edit object exists, refills the
        /// trigger list, max rows and the WHERE and ORDER BY displays from m_editPath.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return m_readonly;
            }
            set
            {
                m_readonly = value;
                PathName.IsEnabled = !m_readonly;
                WhereClauseButton.IsEnabled = !m_readonly;
                OrderByClauseButton.IsEnabled = !m_readonly;

                newMapMenuItem.IsEnabled = !m_readonly;
                newInboundMapMenuItem.IsEnabled = !m_readonly;

                map.IsReadOnly = m_readonly;
                inboundMap.IsReadOnly = m_readonly;
                output.IsReadOnly = m_readonly;
                inboundEndpoint.IsReadOnly = m_readonly;
                checkboxCompressMsg.IsEnabled = !m_readonly;
                ignoreResponseButton.IsEnabled = !m_readonly;

                MaxRows.IsEnabled = !m_readonly;
                if (!m_readonly) //unlocked
                {
                    // create a copy that we can edit
                    if (m_editPath != null)
                    {
                        // Clone, so that edits stay off the configuration object until the edit
                        // command applies them. CancelChanges throws the clone away by resolving
                        // the path again.
                        m_editPath = m_editPath.Clone() as MessagePath;
                    }
                    else
                    {
                        m_editPath = new MessagePath(AppContainer.Project);
                        m_editPath.Type = m_mpType;
                        // The default name is made unique by passing the project's message path
                        // name check to GetUniqueName.
                        m_editPath.Name = StringUtility.GetUniqueName("Path", AppContainer.Project.CheckForMessagePathNameUsed);
                    }
                    this.DataContext = m_editPath;
                }
                // A new path that is still locked has no edit object, so there is nothing to fill.
                if (m_editPath == null)
                    return;
                FillTriggerList();

                // Max rows come from a relational result schema, or from a JSON result schema when
                // the destination is NoSQL. Otherwise the box keeps its current text.
                if (m_editPath.ReturnFromDestSchema is DBSchema rsSchema)
                {
                    MaxRows.Text = rsSchema.MaxRows.ToString(CultureInfo.CurrentCulture);
                }
                else if ((m_editPath.DestEndpoint != null) && (m_editPath.DestEndpoint.IsNoSQLDB) && (m_editPath.ReturnFromDestSchema is JSONSchema jsSchema))
                {
                    MaxRows.Text = (m_editPath.ReturnFromDestSchema as JSONSchema).MaxRows.ToString(CultureInfo.CurrentCulture);
                }

                //where clause
                whereEntries = m_editPath.ConvertWhereSchemaToWhereEntries();
                // The WHERE display is rebuilt from entries derived from the path's where schema.
                // The same entries are later turned back into a schema by
                // GenerateWhereSchemaAndWhereMap.
                WhereClause.Text = MessagePath.ConvertWhereEntriesToWhereDisplay(whereEntries);

                //order by clause
                m_newOrderByClause = "";
                // ORDER BY entries are parsed from the stored clause, and the new clause text is
                // cleared so that an earlier unapplied result is not reused.
                orderByEntries = m_editPath.ConvertOrderByClauseToOrderByEntries();
                OrderByClause.Text = MessagePath.ConvertOrderByEntriesToOrderByDisplay(orderByEntries);
            }
        }

        /// <summary>
        /// Returns a single message path lock on the stored path. ApplyChanges hands m_locks[0] to
        /// the edit command, and both ApplyChangesComplete and CancelChanges return this same list.
        /// </summary>
        public List<Lock> AcquireLocks()
        {
            //lock the message path
            m_locks = new List<Lock>();
            m_locks.Add(new Lock(LockType.MessagePath, m_pathPath));
            return m_locks;
        }

        /// <summary>
        /// Compression is allowed only when the destination endpoint is a JmsEndpoint.
        /// CreateEditPathData unchecks the box and throws when it is not.
        /// </summary>
        private bool ValidateCompression()
        {
            var jmsEndpoint = m_editPath.DestEndpoint as JmsEndpoint;
            if (jmsEndpoint == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Checks endpoint and trigger compatibility per path type, after ValidateSchemas has
        /// confirmed the schemas it reads. It throws ValidationException on the first mismatch, and
        /// it calls the license service for each trigger's pairing with the destination. Types
        /// without a case pass unchecked.
        /// </summary>
        private void ValidateEndpoints()
        {
            switch (m_editPath.Type)
            {
                case MessagePathType.SQLInsert:
                case MessagePathType.SQLUpdate:
                    // SQL Insert and SQL Update need a NoSQL destination or one that accepts
                    // database schemas.
                    if (m_editPath.DestEndpoint.IsNoSQLDB == false
                        && !m_editPath.DestEndpoint.IsSchemaTypeCompatible(SchemaType.Database))
                    {
                        throw new ValidationException("Endpoint is not a database endpoint.\nFor SQL Insert or SQL Update message paths, the destination must be a database endpoint.");
                    }
                    var mapSrcSchema = AppContainer.Config.ResolveUISchema(m_editPath.Map.SrcSchemaPath, m_editPath.Map.SrcSchemaType);
                    foreach (var pair in messagePathLinks)
                    {
                        var trigger = AppContainer.Config.ResolveTrigger(pair.Key);
                        if (trigger != null)
                        {
                            AppContainer.LicenseActivation.ValidateTriggerToDatabaseTransactionLicense(trigger);
                            // Every linked trigger must accept the map's source schema type, and
                            // SQL Update accepts only PLCTrigger triggers. Keys that no longer
                            // resolve to a trigger are skipped.
                            if (trigger.IsSchemaTypeCompatible(mapSrcSchema.SchemaType) == false ||
                                (m_editPath.Type == MessagePathType.SQLUpdate && !(trigger is PLCTrigger)))
                            {
                                throw new ValidationException($"Trigger '{trigger.Path}' is not compatible with this message path.");
                            }
                        }
                    }
                    break;
                // SQL Select accepts only PLC triggers and a database or NoSQL destination. The
                // inbound endpoint must accept the return map's destination schema type, and the
                // database to endpoint direction gets its own license call.
                case MessagePathType.SQLSelect:
                    var returnMapDestSchema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.DestSchemaPath, m_editPath.ReturnMap.DestSchemaType);
                    foreach (var pair in messagePathLinks)
                    {
                        var trigger = AppContainer.Config.ResolveTrigger(pair.Key);
                        if (trigger != null)
                        {
                            AppContainer.LicenseActivation.ValidateTriggerToDatabaseTransactionLicense(trigger);
                            if (!(trigger is PLCTrigger))
                            {
                                throw new ValidationException($"Trigger '{trigger.Path}' is not compatible with this message path.");
                            }
                        }
                    }
                    if (!m_editPath.DestEndpoint.IsSchemaTypeCompatible(SchemaType.Database) && !m_editPath.DestEndpoint.IsNoSQLDB)
                    {
                        throw new ValidationException("Endpoint is not a database or endpoint.\nFor SQL Select message paths, the destination must be a database endpoint.");
                    }
                    if (!m_editPath.ReturnEndpoint.IsSchemaTypeCompatible(returnMapDestSchema.SchemaType))
                    {
                        throw new ValidationException("Inbound endpoint is not compatible with the destination schema of the return map.");
                    }
                    AppContainer.LicenseActivation.ValidateDatabaseToEndpointTransactionLicense(m_editPath.ReturnEndpoint);
                    break;
                case MessagePathType.UniDirectional:
                    // A unidirectional path sends the map's output to the destination, so the
                    // destination must accept the map's destination schema type and every trigger
                    // must accept its source type.
                    var fileMapDestSchema = AppContainer.Config.ResolveUISchema(m_editPath.Map.DestSchemaPath, m_editPath.Map.DestSchemaType);
                    if (!m_editPath.DestEndpoint.IsSchemaTypeCompatible(fileMapDestSchema.SchemaType))
                    {
                        throw new ValidationException("Endpoint is not compatible with the map's destination schema type '" + fileMapDestSchema.SchemaType.ToString() + "'.");
                    }
                    var fileMapSrcSchema = AppContainer.Config.ResolveUISchema(m_editPath.Map.SrcSchemaPath, m_editPath.Map.SrcSchemaType);
                    foreach (var pair in messagePathLinks)
                    {
                        var trigger = AppContainer.Config.ResolveTrigger(pair.Key);
                        if (trigger != null)
                        {
                            AppContainer.LicenseActivation.ValidateTriggerToEndpointTransactionLicense(trigger, m_editPath.DestEndpoint);
                            if (trigger.IsSchemaTypeCompatible(fileMapSrcSchema.SchemaType) == false)
                            {
                                throw new ValidationException($"Trigger '{trigger.Path}' is not compatible with the map's source schema type '{fileMapSrcSchema.SchemaType.ToString()}'.");
                            }
                        }
                    }
                    break;
                case MessagePathType.FunctionCall:
                    // If the map's source schema cannot be resolved, the trigger compatibility
                    // checks are skipped, but each trigger's license is then not checked either.
                    var pfSrcSchema = AppContainer.Config.ResolveUISchema(m_editPath.Map.SrcSchemaPath, m_editPath.Map.SrcSchemaType);
                    foreach (var pair in messagePathLinks)
                    {
                        var trigger = AppContainer.Config.ResolveTrigger(pair.Key);
                        if ((trigger != null) && (pfSrcSchema != null))
                        {
                            AppContainer.LicenseActivation.ValidateTriggerToDatabaseTransactionLicense(trigger);
                            if (trigger.IsSchemaTypeCompatible(pfSrcSchema.SchemaType) == false)
                            {
                                throw new ValidationException($"Trigger '{trigger.Path}' is not compatible with the map's source schema type '{pfSrcSchema.SchemaType.ToString()}'.");
                            }
                        }
                    }
                    // The destination of a Procedure/Function path must accept the prototype
                    // schema type, whatever the map's destination is.
                    if (!m_editPath.DestEndpoint.IsSchemaTypeCompatible(SchemaType.Prototype))
                    {
                        throw new ValidationException("Endpoint is not compatible with prototype schema type.");
                    }
                    var pfReturnSchema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.DestSchemaPath, m_editPath.ReturnMap.DestSchemaType);
                    //procedure/function message paths can have a null return map
                    if (pfReturnSchema != null)
                    {
                        if (!m_editPath.ReturnEndpoint.IsSchemaTypeCompatible(pfReturnSchema.SchemaType))
                        {
                            throw new ValidationException("Inbound endpoint is not compatible with the map's destination schema type '" + pfReturnSchema.SchemaType.ToString() + "'.");
                        }
                    }
                    AppContainer.LicenseActivation.ValidateDatabaseToEndpointTransactionLicense(m_editPath.ReturnEndpoint);
                    break;
                case MessagePathType.BiDirectional:
                    // The destination adapter must support bidirectional endpoints. The return map
                    // runs back from the destination, so its source type must fit the destination
                    // endpoint and its destination type must fit the inbound endpoint.
                    if (!m_editPath.DestEndpoint.Adapter.HasBiDirectionalEndpoints)
                    {
                        throw new ValidationException($"Endpoint '{m_editPath.DestEndpoint.ShortPath}' cannot be used in a bidirectional message path.");
                    }
                    var bdMapDestSchema = AppContainer.Config.ResolveUISchema(m_editPath.Map.DestSchemaPath, m_editPath.Map.DestSchemaType);
                    if (!m_editPath.DestEndpoint.IsSchemaTypeCompatible(bdMapDestSchema.SchemaType))
                    {
                        throw new ValidationException("Endpoint is not compatible with the map's destination schema type '" + bdMapDestSchema.SchemaType.ToString() + "'.");
                    }
                    var bdMapSrcSchema = AppContainer.Config.ResolveUISchema(m_editPath.Map.SrcSchemaPath, m_editPath.Map.SrcSchemaType);
                    foreach (var pair in messagePathLinks)
                    {
                        var trigger = AppContainer.Config.ResolveTrigger(pair.Key);
                        if (trigger != null)
                        {
                            AppContainer.LicenseActivation.ValidateTriggerToEndpointTransactionLicense(trigger, m_editPath.DestEndpoint);
                            if (trigger.IsSchemaTypeCompatible(bdMapSrcSchema.SchemaType) == false)
                            {
                                throw new ValidationException($"Trigger '{trigger.Path}' is not compatible with the map's source schema type '{bdMapSrcSchema.SchemaType.ToString()}'.");
                            }
                        }
                    }
                    var bdRtnMapDestSchema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.DestSchemaPath, m_editPath.ReturnMap.DestSchemaType);
                    if (!m_editPath.ReturnEndpoint.IsSchemaTypeCompatible(bdRtnMapDestSchema.SchemaType))
                    {
                        throw new ValidationException("Inbound endpoint is not compatible with the destination schema of the return map.");
                    }
                    var bdRtnMapSrcSchema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.SrcSchemaPath, m_editPath.ReturnMap.SrcSchemaType);
                    if (!m_editPath.DestEndpoint.IsSchemaTypeCompatible(bdRtnMapSrcSchema.SchemaType))
                    {
                        throw new ValidationException("Endpoint is not compatible with the source schema of the return map.");
                    }
                    break;
                case MessagePathType.GetData:
                    // Get Data uses the same rules as BiDirectional, but without the forward map
                    // and trigger checks, because this path type has no forward map.
                    if (!m_editPath.DestEndpoint.Adapter.HasBiDirectionalEndpoints)
                    {
                        throw new ValidationException($"Endpoint '{m_editPath.DestEndpoint.ShortPath}' cannot be used in a Get Data message path.");
                    }
                    var gdRtnMapDestSchema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.DestSchemaPath, m_editPath.ReturnMap.DestSchemaType);
                    if (!m_editPath.ReturnEndpoint.IsSchemaTypeCompatible(gdRtnMapDestSchema.SchemaType))
                    {
                        throw new ValidationException("Inbound endpoint is not compatible with the destination schema of the return map.");
                    }
                    var gdRtnMapSrcSchema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.SrcSchemaPath, m_editPath.ReturnMap.SrcSchemaType);
                    if (!m_editPath.DestEndpoint.IsSchemaTypeCompatible(gdRtnMapSrcSchema.SchemaType))
                    {
                        throw new ValidationException("Endpoint is not compatible with the source schema of the return map.");
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks that the schemas the path type needs exist and have allowed types, and throws
        /// ValidationException with the first problem found. It runs after references are resolved
        /// and before ValidateEndpoints, which dereferences several of the same schemas without
        /// null checks.
        /// </summary>
        private void ValidateSchemas()
        {
            switch (m_editPath.Type)
            {
                case MessagePathType.SQLInsert:
                case MessagePathType.SQLUpdate:
                    var mapSrcSchema = AppContainer.Config.ResolveUISchema(m_editPath.Map.SrcSchemaPath, m_editPath.Map.SrcSchemaType);
                    if (mapSrcSchema == null)
                    {
                        throw new ValidationException("The source schema for the map does not exist.");
                    }
                    var mapDestSchema = AppContainer.Config.ResolveUISchema(m_editPath.Map.DestSchemaPath, m_editPath.Map.DestSchemaType);
                    if (mapDestSchema == null)
                    {
                        throw new ValidationException("The destination schema for the map does not exist.");
                    }
                    // A NoSQL destination only needs a JSON destination schema. A relational
                    // destination needs an automation or XML source and a database table schema as
                    // the destination.
                    if (m_editPath.DestEndpoint.IsNoSQLDB)
                    {
                        if (mapDestSchema.SchemaType != SchemaType.JSON)
                        {
                            throw new ValidationException("The destination schema for the map must be a JSON schema");
                        }
                    }
                    else
                    {
                        if ((mapSrcSchema.SchemaType != SchemaType.Automation) && (mapSrcSchema.SchemaType != SchemaType.XML))
                        {
                            throw new ValidationException("The source schema for the map must be an automation or XML schema for SQL Insert or SQL Update message paths.");
                        }
                        if (mapDestSchema.SchemaType != SchemaType.Database)
                        {
                            throw new ValidationException("The destination schema for the map must be a database schema for SQL Insert or SQL Update message paths.");
                        }
                        // A database schema that is not a UITableSchema is refused, because the
                        // following check needs the table type.
                        var mapDestUiTableSchema = mapDestSchema as UITableSchema;
                        if(mapDestUiTableSchema == null)
                        {
                            throw new ValidationException("The destination schema for the map must be a database table schema.\nPlease select a map with a destination database table schema.");
                        }
                        // A VIEW is refused as a write target. DatabaseCmd_DropDownOpened applies
                        // the same rule by disabling Insert and Update.
                        if (mapDestUiTableSchema.TableType == "VIEW")
                        {
                            throw new ValidationException("The destination schema for the map is a database VIEW.\nDatabase VIEWs cannont be used for an SQL INSERT or UPDATE operation.\nPlease select a map where the destination database schema is a TABLE.");
                        }
                    }
                    break;
                case MessagePathType.SQLSelect:
                    // SQL Select reads rows into the return map, so that map must go from a
                    // database or JSON source to an automation or XML destination.
                    var returnMapSrcSchema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.SrcSchemaPath, m_editPath.ReturnMap.SrcSchemaType);
                    if (returnMapSrcSchema == null)
                    {
                        throw new ValidationException("The source schema for the inbound map does not exist.");
                    }
                    if (returnMapSrcSchema.SchemaType != SchemaType.Database && returnMapSrcSchema.SchemaType != SchemaType.JSON)
                    {
                        throw new ValidationException("The source schema for the inbound map must be a database or JSON schema for SQL Select message paths.");
                    }
                    var returnMapDestSchema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.DestSchemaPath, m_editPath.ReturnMap.DestSchemaType);
                    if (returnMapDestSchema == null)
                    {
                        throw new ValidationException("The destination schema for the inbound map does not exist.");
                    }
                    if (returnMapDestSchema.SchemaType != SchemaType.Automation && returnMapDestSchema.SchemaType != SchemaType.XML)
                    {
                        throw new ValidationException("The destination schema for the inbound map must be an automation or XML schema for SQL Select message paths.");
                    }
                    break;
                case MessagePathType.UniDirectional:
                    // A unidirectional path only needs both schemas of its map to exist. Type
                    // compatibility is left to ValidateEndpoints.
                    var mapFileSrcSchema = AppContainer.Config.ResolveUISchema(m_editPath.Map.SrcSchemaPath, m_editPath.Map.SrcSchemaType);
                    if (mapFileSrcSchema == null)
                    {
                        throw new ValidationException("The source schema for the map does not exist.");
                    }
                    var mapFileDestSchema = AppContainer.Config.ResolveUISchema(m_editPath.Map.DestSchemaPath, m_editPath.Map.DestSchemaType);
                    if (mapFileDestSchema == null)
                    {
                        throw new ValidationException("The destination schema for the map does not exist.");
                    }
                    break;
                case MessagePathType.FunctionCall:
                    var mapPfSrcSchema = AppContainer.Config.ResolveUISchema(m_editPath.Map.SrcSchemaPath, m_editPath.Map.SrcSchemaType);
                    // A missing source schema is allowed here, but a database source schema is
                    // refused.
                    if (mapPfSrcSchema != null && mapPfSrcSchema.SchemaType == SchemaType.Database)
                    {
                        throw new ValidationException("The source schema for the map cannot be a database schema for Procedure/Function message paths.");
                    }
                    // The map's destination is looked up as a prototype, and so is the return
                    // map's source, because both sides of the call are the procedure or function
                    // signature.
                    var mapPfDestPrototype = AppContainer.Config.ResolveUIPrototype(m_editPath.Map.DestSchemaPath);
                    if (mapPfDestPrototype == null)
                    {
                        throw new ValidationException("The prototype schema for the map does not exist.");
                    }
                    if (mapPfDestPrototype.SchemaType != SchemaType.Prototype)
                    {
                        throw new ValidationException("The prototype schema for the map has an invalid type.");
                    }
                    var mapPfSrcPrototype = AppContainer.Config.ResolveUIPrototype(m_editPath.ReturnMap.SrcSchemaPath);
                    if (mapPfSrcPrototype == null)
                    {
                        throw new ValidationException("The prototype schema for the map does not exist.");
                    }
                    if (mapPfSrcPrototype.SchemaType != SchemaType.Prototype)
                    {
                        throw new ValidationException("The prototype schema for the map has an invalid type.");
                    }
                    var mapPfRtnDestSchema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.DestSchemaPath, m_editPath.ReturnMap.DestSchemaType);
                    //procedure/function message paths can have a null return map
                    if (mapPfRtnDestSchema != null && mapPfRtnDestSchema.SchemaType == SchemaType.Database)
                    {
                        throw new ValidationException("The destination schema for the map cannot be a database schema for Procedure/Function message paths.");
                    }
                    break;
                case MessagePathType.BiDirectional:
                    // BiDirectional needs all four schemas, for the map and the return map, to
                    // exist, and none of them may be a database schema.
                    var bdMapSrcSchema = AppContainer.Config.ResolveUISchema(m_editPath.Map.SrcSchemaPath, m_editPath.Map.SrcSchemaType);
                    if (bdMapSrcSchema == null)
                    {
                        throw new ValidationException($"The source schema for the map '{m_editPath.Map.Name}' does not exist.");
                    }
                    if (bdMapSrcSchema.SchemaType == SchemaType.Database)
                    {
                        throw new ValidationException($"The source schema for the map '{m_editPath.Map.Name}' cannot be a database schema for Bi-Directional message paths.");
                    }
                    var bdMapDestSchema = AppContainer.Config.ResolveUISchema(m_editPath.Map.DestSchemaPath, m_editPath.Map.DestSchemaType);
                    if (bdMapDestSchema == null)
                    {
                        throw new ValidationException($"The destination schema for the map '{m_editPath.Map.Name}' does not exist.");
                    }
                    if (bdMapDestSchema.SchemaType == SchemaType.Database)
                    {
                        throw new ValidationException($"The destination schema for the map '{m_editPath.Map.Name}' cannot be a database schema for Bi-Directional message paths.");
                    }
                    var bdRtnMapSrcSchema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.SrcSchemaPath, m_editPath.ReturnMap.SrcSchemaType);
                    if (bdRtnMapSrcSchema == null)
                    {
                        throw new ValidationException($"The source schema for the inbound map '{m_editPath.ReturnMap.Name}' does not exist.");
                    }
                    if (bdRtnMapSrcSchema.SchemaType == SchemaType.Database)
                    {
                        throw new ValidationException($"The source schema for the inbound map '{m_editPath.ReturnMap.Name}' cannot be a database schema for Bi-Directional message paths.");
                    }
                    var bdRtnMapDestSchema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.DestSchemaPath, m_editPath.ReturnMap.DestSchemaType);
                    if (bdRtnMapDestSchema == null)
                    {
                        throw new ValidationException($"The destination schema for the inbound map '{m_editPath.ReturnMap.Name}' does not exist.");
                    }
                    if (bdRtnMapDestSchema.SchemaType == SchemaType.Database)
                    {
                        throw new ValidationException($"The destination schema for the inbound map '{m_editPath.ReturnMap.Name}' cannot be a database schema for Bi-Directional message paths.");
                    }
                    break;
                case MessagePathType.GetData:
                    // Get Data applies the same rules as BiDirectional, but only to the return
                    // map.
                    var gdRtnMapSrcSchema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.SrcSchemaPath, m_editPath.ReturnMap.SrcSchemaType);
                    if (gdRtnMapSrcSchema == null)
                    {
                        throw new ValidationException($"The source schema for the inbound map '{m_editPath.ReturnMap.Name}' does not exist.");
                    }
                    if (gdRtnMapSrcSchema.SchemaType == SchemaType.Database)
                    {
                        throw new ValidationException($"The source schema for the inbound map '{m_editPath.ReturnMap.Name}' cannot be a database schema for Get Data message paths.");
                    }
                    var gdRtnMapDestSchema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.DestSchemaPath, m_editPath.ReturnMap.DestSchemaType);
                    if (gdRtnMapDestSchema == null)
                    {
                        throw new ValidationException($"The destination schema for the inbound map '{m_editPath.ReturnMap.Name}' does not exist.");
                    }
                    if (gdRtnMapDestSchema.SchemaType == SchemaType.Database)
                    {
                        throw new ValidationException($"The destination schema for the inbound map '{m_editPath.ReturnMap.Name}' cannot be a database schema for Get Data message paths.");
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the validated max rows for SQL Select and -1 for every other type, and that
        /// value goes on to CreateOutputSchema. For example, "2147483648" fails as too large,
        /// "12.5" passes the double test but fails as not an integer, and "0" or "-3" fails as not
        /// greater than 0.
        /// </summary>
        private int ValidateDBEntries()
        {
            var max_rows = -1;
            if (m_editPath.Type == MessagePathType.SQLSelect)
            {
                if (string.IsNullOrEmpty(MaxRows.Text))
                {
                    throw new ValidationException("Max Rows must be assigned an integer value.");
                }
                double dblCheckMaxRows;
                if (!Double.TryParse(MaxRows.Text, out dblCheckMaxRows))
                {
                    throw new ValidationException("Max Rows must be a numeric value.");
                }
                // The double parse comes first, so that a number that is too large for an int gets
                // a message about its size rather than the generic "integer" message.
                if (dblCheckMaxRows >= 2147483648.0)
                {
                    throw new ValidationException("Max Rows must be less than 2147483648.");
                }
                else if (!int.TryParse(MaxRows.Text, out max_rows))
                {
                    throw new ValidationException("Max Rows must be an integer value.");
                }
                if (max_rows <= 0)
                {
                    throw new ValidationException("Max Rows must be greater than 0.");
                }
            }
            // Required column checks run for every path type, not only for the SQL types.
            m_editPath.ValidateDbRequiredColumns(AppContainer.Config, AppContainer.Project.Name);
            return max_rows;
        }

        /// <summary>
        /// Runs for every type that ValidateEntries marks as bidirectional. All of them need a
        /// return endpoint that resolves, and BiDirectional, SQL Select and Get Data also need a
        /// return map that resolves. This method does not check a return map for
        /// Procedure/Function.
        /// </summary>
        private void ValidateBiDirectionalEntries()
        {
            if (String.IsNullOrEmpty(m_editPath.ReturnEndpointPath))
            {
                throw new ItemExistsException("No return endpoint has been specified for this message path.");
            }
            if (AppContainer.Config.ResolveEndpoint(m_editPath.ReturnEndpointPath) == null)
            {
                throw new ItemExistsException("The specified return endpoint does not exist.");
            }
            if (m_editPath.Type == MessagePathType.BiDirectional || m_editPath.Type == MessagePathType.SQLSelect || m_editPath.Type == MessagePathType.GetData)
            {
                if (String.IsNullOrEmpty(m_editPath.ReturnMapPath))
                {
                    throw new ItemExistsException("No return map has been specified for this message path.");
                }
                if (AppContainer.Config.ResolveMap(m_editPath.ReturnMapPath) == null)
                {
                    throw new ItemExistsException("The specified return map does not exist.");
                }
            }
        }

        /// <summary>
        /// Checks that the name, the destination endpoint and, for types with a forward map, the
        /// map are present and resolve. It also sets IsBidirectional from the path type before the
        /// return side is checked.
        /// </summary>
        private void ValidateEntries()
        {
            if (String.IsNullOrEmpty(m_editPath.Name))
            {
                throw new MissingNameException("No message path name specified.");
            }
            // The existence check runs only when the name has changed, so an unchanged path does
            // not collide with its own stored copy.
            if (m_editPath.Name != m_pathName &&
                AppContainer.Config.ResolveMessagePath(m_editPath.Path) != null)
            {
                throw new ItemExistsException("A message path with the specified name already exists.");
            }
            if (String.IsNullOrEmpty(m_editPath.DestEndpointPath))
            {
                throw new ItemExistsException("No endpoint has been specified for this message path.");
            }
            if (AppContainer.Config.ResolveEndpoint(m_editPath.DestEndpointPath) == null)
            {
                throw new ItemExistsException("The specified destination endpoint does not exist.");
            }
            // SQL Select and Get Data have no forward map, because their data comes back through
            // the return map only.
            if (m_editPath.Type != MessagePathType.SQLSelect && m_editPath.Type != MessagePathType.GetData)
            {
                if (String.IsNullOrEmpty(m_editPath.MapPath))
                {
                    throw new ItemExistsException("No map has been specified for this message path.");
                }
                if (AppContainer.Config.ResolveMap(m_editPath.MapPath) == null)
                {
                    throw new ItemExistsException("The specified map does not exist.");
                }
            }
            // Procedure/Function and SQL Select count as bidirectional here along with
            // BiDirectional and Get Data, because all four have a return endpoint.
            if (m_editPath.Type == MessagePathType.BiDirectional || m_editPath.Type == MessagePathType.SQLSelect || m_editPath.Type == MessagePathType.FunctionCall || m_editPath.Type == MessagePathType.GetData)
            {
                m_editPath.IsBidirectional = true;
                ValidateBiDirectionalEntries();
            }
            else
            {
                m_editPath.IsBidirectional = false;
            }
        }

        /// <summary>
        /// Validates the edit and returns one composite command. A known m_pathName produces an
        /// edit of the stored path, and no name produces a create. The link change flag is cleared
        /// first, so only this run can set it.
        /// </summary>
        public EditCommand ApplyChanges()
        {
            m_triggerLinksChanged = false;
            if (m_wherePane != null)
            {
                m_wherePane.Focus();
                throw new ValidationException("The WHERE Clause edit pane is still open, you must close the WHERE pane before applying edits.");
            }
            if (m_orderByPane != null)
            {
                m_orderByPane.Focus();
                throw new ValidationException("The ORDER BY Clause edit pane is still open, you must close the ORDER BY pane before applying edits.");
            }
            // Every validation runs before any command is built, so a ValidationException leaves
            // the configuration untouched. CreateEditPathData does, however, fill in fields of
            // m_editPath.
            CreateEditPathData();

            if (!String.IsNullOrEmpty(m_pathName))
            {
                var originalMessagePath = AppContainer.Config.ResolveMessagePath(m_pathPath);
                // The edited copy is marked valid, because it has just passed every check in
                // CreateEditPathData.
                m_editPath.IsValid = true;
                var cmd = new EditMessagePathCommand(AppContainer.Config, originalMessagePath.Project.Name, originalMessagePath, m_editPath);

                if (m_locks != null)
                {
                    // The lock taken by AcquireLocks passes to the command, so the command manages
                    // it from here on.
                    cmd.MoveLockToUIManagedLocks(m_locks[0]);
                }

                return CreateEditCommand(cmd, false);
            }
            else
            {
                var cmd = new CreateMessagePathCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, m_editPath);
                return CreateEditCommand(cmd, true);
            }
        }

        /// <summary>
        /// Validates the edit copy and derives its generated parts in order: binding errors, map
        /// kinds, entries, reference resolution, schemas, endpoints and max rows, and then the
        /// WHERE map, compression, ORDER BY text, output schema and operation. Later steps read the
        /// Map, ReturnMap and endpoints that the earlier steps checked.
        /// </summary>
        private void CreateEditPathData()
        {
            if (IsInvalidFields(out string msg))
            {
                throw new ValidationException(msg);
            }

            RetrieveMapPaths();
            ValidateEntries();
            // The schema and endpoint checks after this call dereference Map, ReturnMap,
            // DestEndpoint and ReturnEndpoint, so references are resolved before those checks run.
            m_editPath.ResolveEndpointAndMapReferences(AppContainer.Config);

            ValidateSchemas();
            ValidateEndpoints();

            var maxRows = ValidateDBEntries();
            //generate where and order by schema and add where and order by maps to inbound map
            switch (m_editPath.Type)
            {
                case MessagePathType.SQLUpdate:
                case MessagePathType.SQLSelect:
                    // For SQL Update the WHERE clause is built against the map's destination
                    // table, and for SQL Select against the return map's source table.
                    // GetDBSchemaInfo picks which one.
                    if (!GetSchemaInfo(out UISchema uiSchema, out string errorMessage))
                    {
                        throw new ValidationException(errorMessage);
                    }
                    // A fresh where map is built each time and aimed at the table schema. Its tag
                    // instances become create commands in CreateEditCommand.
                    m_editPath.WhereMap = new Map(m_editPath.Project, "whereMap");
                    m_editPath.WhereMap.DestSchemaName = uiSchema.SchemaPath;
                    m_editPath.WhereMap.DestSchemaPath = uiSchema.Path;
                    m_editPath.WhereMap.DestSchemaType = uiSchema.SchemaType;
                    m_editPath.GenerateWhereSchemaAndWhereMap(whereEntries);
                    // With a NoSQL destination, an empty WHERE clause leaves WhereSchema null, and
                    // that is refused.
                    if (m_editPath.DestEndpoint.IsNoSQLDB && m_editPath.WhereSchema == null)
                    {
                        throw new ValidationException("A SELECT message path with a NoSQL DB destination endpoint must have a WHERE clause");
                    }
                    break;
                case MessagePathType.UniDirectional:
                    // ZipDocument is reset first, so unchecking the box always clears it. If the
                    // box is checked but the destination is not a JmsEndpoint, the box is
                    // unchecked and the apply fails.
                    m_editPath.ZipDocument = false;
                    if (checkboxCompressMsg.IsChecked.Value)
                    {
                        if (ValidateCompression())
                        {
                            m_editPath.ZipDocument = true;
                        }
                        else
                        {
                            checkboxCompressMsg.IsChecked = false;
                            throw new ValidationException("Endpoint is not a JMS endpoint.\nFor compression, the destination must be a JMS endpoint.");
                        }
                    }
                    break;
            }
            // The ORDER BY text is generated for every path type. It is only copied onto the
            // operation later, and only when it is non-empty.
            m_newOrderByClause = m_editPath.GenerateOrderBySchema(orderByEntries);
            //create output and transformed structs and tag insts
            m_editPath.CreateOutputSchema(maxRows, AppContainer.Config, true);
            //create operation
            if (m_editPath.Type == MessagePathType.UniDirectional)
            {
                // The output schema was just created, so the compression setting is copied onto it
                // before the operation is built.
                m_editPath.DestSchema.ZipDocument = (bool)checkboxCompressMsg.IsChecked;
            }
            m_editPath.CreateOperation();
            // For example, ascending entries on columns A and B could give an ORDER BY clause
            // listing both, and that clause is stored on the operation. With no entries, or no
            // operation, nothing is set.
            if ((!String.IsNullOrEmpty(m_newOrderByClause)) && (m_editPath.Operation != null))
            {
                m_editPath.Operation.OrderBy = m_newOrderByClause;
            }
        }

        /// <summary>
        /// Wraps the path command in a composite, in this order: deletes and creates for struct
        /// definitions, deletes and creates for tag instances, one edit per trigger, and finally
        /// the path command. For an existing path, only this method sets m_triggerLinksChanged.
        /// </summary>
        private EditCommand CreateEditCommand(EditCommand cmd, bool bNewPath)
        {
            var createComposites = new CompositeEditCommand(AppContainer.Config.ConfigVersion);

            // Struct definitions and tag instances come only from the where map, so paths without
            // one add none.
            var newTagInsts = new Dictionary<string, TagInst>();
            var newStructDefs = new Dictionary<string, StructDef>();
            if (m_editPath.WhereMap != null)
            {
                m_editPath.WhereMap.CreateTagInsts(AppContainer.Config, newStructDefs, newTagInsts, false, false);
            }

            // The triggers dictionary holds working copies keyed by trigger path. The three link
            // steps below change it in place, and each trigger in it gets an edit command.
            var triggers = AppContainer.Config.GetMessagePathTriggers(new UIConfigObjectFactory(), m_editPath.Project.Name, m_pathPath, m_editPath);
            if (!bNewPath)
            {
                var modifiedTriggers = new Dictionary<string, Trigger>();
                CheckForModifiedLinks(triggers, modifiedTriggers);
                AddNewLinks(triggers, modifiedTriggers);
                RemoveDeletedLinks(triggers, modifiedTriggers);
                // Any added, changed or removed link marks the edit as a link change, which
                // ExportEditableObject reports once.
                if (modifiedTriggers.Count > 0)
                {
                    m_triggerLinksChanged = true;
                }
                // For an existing path every linked trigger regenerates its schema, because the
                // path's maps may have changed. A failure is wrapped with a message that says it
                // came from editing the path.
                foreach (var pair in triggers)
                {
                    try
                    {
                        pair.Value.CreateSchema(AppContainer.Config);
                    }
                    catch (ValidationException e)
                    {
                        throw new ValidationException("Validation Error while editing message path:\n" + e.Message);
                    }
                }
            }
            else //for new path, generate schema for message path link
            {
                var modifiedTriggers = new Dictionary<string, Trigger>();
                CheckForModifiedLinks(triggers, modifiedTriggers);
                AddNewLinks(triggers, modifiedTriggers);
                RemoveDeletedLinks(triggers, modifiedTriggers);
                // For a new path only triggers whose links changed regenerate their schema.
                foreach (var pair in modifiedTriggers)
                {
                    try
                    {
                        pair.Value.CreateSchema(AppContainer.Config);
                    }
                    catch (ValidationException e)
                    {
                        throw new ValidationException("Validation Error while editing message path:\n" + e.Message);
                    }
                }
            }

            foreach (var sdPair in newStructDefs)
            {
                // A struct definition already present under the same name is deleted first, so the
                // composite replaces it instead of creating a duplicate.
                if (sdPair.Value.Parent.StructDefs.Contains(sdPair.Value.Name))
                {
                    EditCommand StructCmd = new DeleteStructDefCommand(AppContainer.Config, sdPair.Value.Parent.Name, sdPair.Value.Name);
                    createComposites.AddCommand(StructCmd);
                }
                EditCommand sdefCmd = new CreateStructDefCommand(AppContainer.Config.ConfigVersion, sdPair.Value.Parent.Name, sdPair.Value);
                createComposites.AddCommand(sdefCmd);
            }
            foreach (var tiPair in newTagInsts)
            {
                // Same replacement rule for tag instances, using the parent's existing TagInsts.
                if (tiPair.Value.Parent.TagInsts.Contains(tiPair.Value.Name))
                {
                    EditCommand TagInstCmd = new DeleteTagInstCommand(AppContainer.Config, tiPair.Value.Parent.Name, tiPair.Value);
                    createComposites.AddCommand(TagInstCmd);
                }
                EditCommand tiCmd = new CreateTagInstCommand(AppContainer.Config.ConfigVersion, tiPair.Value.Parent.Name, tiPair.Value);
                createComposites.AddCommand(tiCmd);
            }
            if (!bNewPath && m_editPath.Name != m_pathName)
            {
                // On rename, every linked trigger's link is pointed from the old name to the new
                // one before its edit command is built.
                foreach (var pair in triggers)
                {//rename the message path links on all triggers
                    pair.Value.ReplaceMessagePathName(m_pathName, m_editPath.Name);
                }
            }

            foreach (var pair in triggers)
            {
                // Each command pairs the configuration's current trigger with the working copy,
                // which is how the link changes reach the configuration.
                var originalTrigger = AppContainer.Config.ResolveTrigger(pair.Value.Path);
                EditCommand editTriggerCmd = new EditTriggerCommand(AppContainer.Config.ConfigVersion, pair.Value.Adapter.Path, originalTrigger, pair.Value);
                createComposites.AddCommand(editTriggerCmd);
            }

            // The path command goes last, after the struct, tag and trigger commands in the
            // composite.
            createComposites.AddCommand(cmd);

            return createComposites;
        }

        /// <summary>
        /// Treats each list entry missing from the snapshot as a new link. A copy of the
        /// configuration's trigger gets the new default link, so the stored trigger changes only
        /// through the later edit command. Entries that no longer resolve to a trigger are skipped.
        /// </summary>
        private void AddNewLinks(Dictionary<string, Trigger> triggers, Dictionary<string, Trigger> modifiedTriggers)
        {
            //find the new links
            for (int idx = 0; idx < TriggerList.Items.Count; ++idx)
            {
                var triggerPath = TriggerList.Items[idx] as string;
                //make sure it's not already there
                bool bLinkFound = false;
                foreach (var pair in originalTriggerList)
                {
                    if (triggerPath == pair.Key)
                    {
                        bLinkFound = true;
                        break;
                    }
                }
                if (!bLinkFound) //it's a new link
                {
                    string fullTriggerPath;
                    // Display names are turned back into full paths. For example, A\T in project P
                    // becomes \P\A\T, while \Q\A\T from another project is kept as it is.
                    if (triggerPath[0] == '\\')
                    {
                        fullTriggerPath = triggerPath;
                    }
                    else
                    {
                        fullTriggerPath = $"\\{AppContainer.Project.Name}\\{triggerPath}";
                    }
                    var triggerSrc = AppContainer.Config.ResolveTrigger(fullTriggerPath);
                    if (triggerSrc != null)
                    {
                        // Made through the factory and CopySettings, so the trigger type and
                        // settings match the source, and the new link refers to the edit copy of
                        // the path.
                        var trigger = new UIConfigObjectFactory().CreateTrigger(triggerSrc.Adapter, triggerSrc.GetTriggerType());
                        trigger.CopySettings(triggerSrc);
                        var handshakeMode = EHandshakeMode.ReceivedFromSrc;
                        var messagePathLink = new CMessagePathLink(m_editPath.Path, handshakeMode, "");
                        messagePathLink.MessagePath = m_editPath;
                        trigger.MessagePathLinks.Add(messagePathLink);
                        if (!triggers.ContainsKey(trigger.Path))
                        {
                            triggers.Add(trigger.Path, trigger);
                        }
                        if (!modifiedTriggers.ContainsKey(trigger.Path))
                        {
                            modifiedTriggers.Add(trigger.Path, trigger);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each linked trigger, compares its stored link with the edited one in
        /// messagePathLinks. A differing handshake mode or status tag is copied onto the trigger's
        /// copy, and the trigger is recorded as modified.
        /// </summary>
        private void CheckForModifiedLinks(Dictionary<string, Trigger> triggers, Dictionary<string, Trigger> modifiedTriggers)
        {
            //find the modified links
            foreach (var pair in triggers)
            {
                // A new path has no stored path yet, so the edit copy's path is used to find the
                // link.
                var messagePathLink = pair.Value.GetMessagePathLink(m_pathPath ?? m_editPath.Path);
                if (messagePathLinks.TryGetValue(pair.Key, out CMessagePathLink editLink))
                {
                    if (messagePathLink.HandshakeMode != editLink.HandshakeMode ||
                        messagePathLink.StatusTagName != editLink.StatusTagName)
                    {
                        messagePathLink.HandshakeMode = editLink.HandshakeMode;
                        messagePathLink.StatusTagName = editLink.StatusTagName;
                        modifiedTriggers.Add(pair.Key, pair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// A snapshot entry that is no longer in the list means the user deleted that link. The
        /// link is removed from the trigger's working copy, which is looked up by its full path,
        /// and the trigger is recorded as modified only if a reference was actually removed.
        /// </summary>
        private void RemoveDeletedLinks(Dictionary<string, Trigger> triggers, Dictionary<string, Trigger> modifiedTriggers)
        {
            foreach (var pair in originalTriggerList)
            {
                //make sure it's there
                bool bLinkFound = false;
                int i;
                for (i = 0; i < TriggerList.Items.Count; ++i)
                {
                    if (TriggerList.Items[i] as string == pair.Key)
                    {
                        bLinkFound = true;
                        break;
                    }
                }

                if (!bLinkFound && triggers.TryGetValue(pair.Value, out Trigger trigger))
                {//a link has been deleted - remove it
                    if (trigger.RemoveMessagePathReference(m_pathPath ?? m_editPath.Path))
                    {
                        modifiedTriggers.Add(pair.Key, trigger);
                    }
                }
            }
        }

        /// <summary>
        /// Called after the command succeeds. It adopts the edited name and path as the stored
        /// ones, so a new path now has a path and lock key, and it rebinds to the configuration's
        /// object so that the next unlock clones the applied state.
        /// </summary>
        public List<Lock> ApplyChangesComplete()
        {
            m_triggerLinksChanged = false;
            //refresh the editable copy
            m_pathName = m_editPath.Name;
            m_pathPath = m_editPath.Path;
            m_editPath = AppContainer.Config.ResolveMessagePath(m_pathPath);
            this.DataContext = m_editPath;
            if (m_host != null)
            {
                // The title follows a rename or a first save.
                m_host.Title = $"Message Path: {m_pathPath}";
            }
            return m_locks;
        }

        /// <summary>
        /// Closes any open clause panes, so their update events cannot change the reloaded state.
        /// It then drops the edit copy by reloading the stored path and rebinding the form.
        /// </summary>
        public List<Lock> CancelChanges()
        {
            m_triggerLinksChanged = false;
            //refresh the editable copy, overwriting changes made
            CloseOrderByPane();
            CloseWherePane();
            m_editPath = AppContainer.Config.ResolveMessagePath(m_pathPath);
            this.DataContext = m_editPath;
            return m_locks;
        }

        /// <summary>
        /// Puts the caret in the name box with its text selected, ready to be overtyped.
        /// </summary>
        public void GetObjectFocus()
        {
            PathName.Focus();
            PathName.SelectAll();
        }

        /// <summary>
        /// Maps the path type to its help topic. A type without a case falls back to the general
        /// message path topic.
        /// </summary>
        public int GetContextHelpID()
        {
            switch (m_editPath.Type)
            {
                case MessagePathType.SQLInsert:
                    return SELLELIN.HelpInterface.ContextIDs.SQL_Insert_Message_Path;
                case MessagePathType.SQLUpdate:
                    return SELLELIN.HelpInterface.ContextIDs.SQL_Update_Message_Path;
                case MessagePathType.SQLSelect:
                    return SELLELIN.HelpInterface.ContextIDs.SQL_Select_Message_Path;
                case MessagePathType.FunctionCall:
                    return SELLELIN.HelpInterface.ContextIDs.Function_Call_Message_Path;
                case MessagePathType.UniDirectional:
                    return SELLELIN.HelpInterface.ContextIDs.Unidirectional_Message_Path;
                case MessagePathType.BiDirectional:
                    return SELLELIN.HelpInterface.ContextIDs.Bidirectional_Message_Path;
                case MessagePathType.GetData:
                    return SELLELIN.HelpInterface.ContextIDs.Get_Data_Message_Path;
            }
            return SELLELIN.HelpInterface.ContextIDs.Message_Paths;
        }

        /// <summary>
        /// After an apply that changed trigger links, the first call returns a bare Changed element
        /// instead of the path's export and clears the flag, so later calls export normally.
        /// </summary>
        public System.Xml.XmlElement ExportEditableObject(System.Xml.XmlDocument xmlDoc)
        {
            if (m_triggerLinksChanged)
            {
                m_triggerLinksChanged = false;
                return xmlDoc.CreateElement("Changed");
            }
            else
            {
                return m_editPath.Export(xmlDoc);
            }
        }

        /// <summary>
        /// Only the name box's binding validation is checked, and the focus moves there when it has
        /// an error. On success the returned message is never used by CreateEditPathData.
        /// </summary>
        private bool IsInvalidFields(out string msg)
        {
            var bindingExpression3 = PathName.GetBindingExpression(TextBox.TextProperty);
            if ((bindingExpression3).HasError)
            {
                PathName.Focus();
                msg = bindingExpression3.ValidationError.ErrorContent.ToString();
                return true;
            }
            msg = "Validation successful.";
            return false;
        }

        /// <summary>
        /// Shows the form fields each path type uses. It only shows or hides controls and never
        /// resets them, so it assumes a freshly loaded form.
        /// </summary>
        private void SetupMessagePathType(MessagePathType mpType)
        {
            switch (mpType)
            {
                case MessagePathType.SQLInsert:
                    // Before the form is unlocked for a new path there is no edit object, and the
                    // button is then shown.
                    if (m_editPath != null && m_editPath.DestEndpoint.IsNoSQLDB)
                    {
                        viewSQLButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        viewSQLButton.Visibility = Visibility.Visible;
                    }
                    endpointLabel.Visibility = Visibility.Collapsed;
                    databaseEndpointLabel.Visibility = Visibility.Visible;
                    SetMap(true);
                    break;
                case MessagePathType.SQLUpdate:
                    endpointLabel.Visibility = Visibility.Collapsed;
                    databaseEndpointLabel.Visibility = Visibility.Visible;
                    SetDBOptions(true, false, false);
                    SetMap(true);
                    break;
                // SQL Select also gets ORDER BY and max rows, and it replaces the forward map with
                // the select return map layout.
                case MessagePathType.SQLSelect: //includes where clause
                    endpointLabel.Visibility = Visibility.Collapsed;
                    databaseEndpointLabel.Visibility = Visibility.Visible;
                    SetDBOptions(true, true, true);
                    SetMap(false);
                    SetSelectReturnMap(true);
                    break;
                case MessagePathType.FunctionCall:
                    // Procedure/Function uses the two-way map layout, with one compound map
                    // feeding both the outgoing call and the return.
                    SetTwoWayMap(true);
                    break;
                case MessagePathType.UniDirectional:
                    checkboxCompressMsg.Visibility = Visibility.Visible;
                    SetMap(true);
                    break;
                case MessagePathType.BiDirectional:
                    SetMap(true);
                    SetReturnMap(true);
                    break;
                case MessagePathType.GetData:
                    SetMap(false);
                    SetReturnMap(true);
                    break;
            }
        }

        /// <summary>
        /// Returns the same single path form that CreateKeyContent builds, so a key made from a
        /// path matches the key of a pane already open on that path.
        /// </summary>
        public string[] GetKeyContent()
        {
            return new string[] { m_pathPath };
        }

        public static string[] CreateKeyContent(string path)
        {
            return new string[] { path };
        }

        /// <summary>
        /// Saves only the stored path. Import reads that attribute back through InitializeContent.
        /// </summary>
        public override System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
        {
            var root = doc.CreateElement("MessagePathContent");
            root.SetAttribute("MessagePath", m_pathPath);

            return root;
        }

        /// <summary>
        /// Any failure, including a missing attribute or a path that does not resolve, is rethrown
        /// as an XmlException with the original as its inner exception.
        /// </summary>
        public void Import(System.Xml.XmlElement elem)
        {
            try
            {
                InitializeContent(elem.Attributes.GetNamedItem("MessagePath").Value);
            }
            catch (Exception e)
            {
                throw new System.Xml.XmlException("An error occured while parsing a MessagePathContent object.", e);
            }
        }

        /// <summary>
        /// Called by the link editor on success. The edited handshake, status tag and path are
        /// copied into the link stored for the selected trigger, and the message path is resolved
        /// again from the edited path. If the selection no longer maps to a stored link, only the
        /// editor references are cleared.
        /// </summary>
        public void CompleteMessagePathLinkEdit()
        {
            var path = AppContainer.GetFullPath(TriggerList.SelectedItem as string);
            if (messagePathLinks.TryGetValue(path, out CMessagePathLink messagePathLink))
            {
                m_editMessagePathLink.MessagePath = AppContainer.Config.ResolveMessagePath(m_editMessagePathLink.MessagePathPath);
                messagePathLink.MessagePath = m_editMessagePathLink.MessagePath;
                messagePathLink.MessagePathPath = m_editMessagePathLink.MessagePathPath;
                messagePathLink.HandshakeMode = m_editMessagePathLink.HandshakeMode;
                messagePathLink.StatusTagName = m_editMessagePathLink.StatusTagName;
            }

            mplEdit = null;
            mplEditPane = null;
        }

        public void CancelMessagePathLinkEdit()
        {

        }

        public bool ValidateMessagePathName(string name, out string errorMessage)
        {
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Only a double click on an item's text opens the link editor, and only while the form is
        /// unlocked.
        /// </summary>
        private void TriggerList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!m_readonly && e.OriginalSource is TextBlock)
            {
                OnEditTriggerLink(sender, e);
            }
        }

        /// <summary>
        /// Opens the editor for exactly one selected trigger. PLC triggers get their own pane,
        /// which is opened by path.
        /// </summary>
        private void OpenTriggerPane_Click(object sender, RoutedEventArgs e)
        {
            if (TriggerList.SelectedItems.Count == 0)
            {
                AppContainer.ShowMessageBox("There are no Triggers selected to open.", "Informational", MessageBoxButton.OKCancel);
                return;
            }
            else if (TriggerList.SelectedItems.Count > 1)
            {
                AppContainer.ShowMessageBox("Multiple Triggers are selected.\nYou must select a single Trigger to open.", "Informational");
                return;
            }
            var path = AppContainer.GetFullPath(TriggerList.SelectedItems[0] as string);
            var trigger = AppContainer.Config.ResolveTrigger(path);
            if (trigger != null)
            {
                if (trigger is PLCTrigger)
                {
                    AppContainer.layout.OpenPLCTriggerEditPane(path, true);
                }
                else
                {
                    AppContainer.layout.OpenTriggerEditPane(trigger, true, false);
                }
            }
        }

        /// <summary>
        /// Enables the delete and edit link menu items only while the form is unlocked. Items with
        /// other names are left as they are.
        /// </summary>
        private void TriggerListContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (sender is ContextMenu contextMenu)
            {
                for (int i = 0; i < contextMenu.Items.Count; ++i)
                {
                    if (contextMenu.Items[i] is MenuItem menuItem)
                    {
                        if (menuItem.Name == "DeleteTriggerLink" || menuItem.Name == "EditTriggerLink")
                        {
                            if (m_readonly)
                            {
                                menuItem.IsEnabled = false;
                            }
                            else
                            {
                                menuItem.IsEnabled = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the link editor as a modal child of the host, for exactly one selected trigger
        /// that resolves and has a link in messagePathLinks. It edits a copy of the link, so
        /// closing the editor without completing it leaves the stored link unchanged.
        /// </summary>
        private void OnEditTriggerLink(object sender, RoutedEventArgs e)
        {
            if (TriggerList.SelectedItems.Count == 0)
            {
                AppContainer.ShowMessageBox("There are no Trigger links selected to edit.", "Informational");
                return;
            }
            else if (TriggerList.SelectedItems.Count > 1)
            {
                AppContainer.ShowMessageBox("Multiple Trigger links are selected.\nYou must select a single Trigger link to edit.", "Informational");
                return;
            }
            var selectedTrigger = TriggerList.SelectedItem as string;
            var fullTriggerPath = AppContainer.GetFullPath(selectedTrigger);
            var trigger = AppContainer.Config.ResolveTrigger(fullTriggerPath);

            if ((trigger != null) && (messagePathLinks.TryGetValue(fullTriggerPath, out CMessagePathLink messagePathLink)))
            {
                m_editMessagePathLink =
                    new CMessagePathLink(messagePathLink.MessagePathPath,
                        messagePathLink.HandshakeMode, messagePathLink.StatusTagName);
                m_editMessagePathLink.MessagePath = messagePathLink.MessagePath;
                m_editMessagePathLink.ProjectName = AppContainer.Project.Name;
                mplEdit = new MessagePathLink(this);
                mplEdit.projectName = m_editPath.Project.Name;
                mplEditPane = new ViewPane();
                mplEditPane.Title = "Edit link to " + selectedTrigger;
                mplEditPane.Content = mplEdit;
                mplEdit.Host = mplEditPane;
                mplEdit.originalPath = messagePathLink.MessagePathPath;
                mplEdit.InitializeContent(m_editMessagePathLink, false, (trigger is PLCTrigger));
                // Measuring with unbounded space fills DesiredSize, which the vertical placement
                // below needs before the pane is shown.
                mplEditPane.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Vector offset = VisualUtility.GetOffset(m_host, TriggerList);
                mplEditPane.XOffset = (m_host.XOffset + offset.X);
                // Centres the editor vertically on the trigger list. For example, with host Y 100,
                // list offset 40, editor height 200 and list height 120, YOffset is 100 + 40 - 100
                // + 60 = 100.
                mplEditPane.YOffset =
                    (m_host.YOffset + offset.Y) -
                    (mplEditPane.DesiredSize.Height / 2) +
                    (TriggerList.ActualHeight / 2);
                AppContainer.layout.AddPaneWithoutPositioning(mplEditPane);
                m_host.OpenModalChild(mplEditPane);
                mplEdit.messagePathPath.Focus();
            }
        }

        private void OnDeleteTriggerLink(object sender, RoutedEventArgs e)
        {
            DeleteTriggerLinks();
        }

        /// <summary>
        /// Removes every selected trigger from the list and its link from messagePathLinks. The
        /// stored links are only changed on apply, when RemoveDeletedLinks sees the snapshot entry
        /// missing from the list.
        /// </summary>
        private void DeleteTriggerLinks()
        {
            if (TriggerList.SelectedItems.Count == 0)
            {
                AppContainer.ShowMessageBox("There are no Trigger links selected to delete.", "Informational", MessageBoxButton.OKCancel);
                return;
            }
            // The selection is copied first, because removing an item from Items also changes
            // SelectedItems, and a collection changed while it is being enumerated throws.
            var selectedTriggers = new List<string>();
            foreach (string trigger in TriggerList.SelectedItems)
            {
                selectedTriggers.Add(trigger);
            }
            foreach (var selectedTrigger in selectedTriggers)
            {
                for (int i = 0; i < TriggerList.Items.Count; ++i)
                {
                    var trigger = TriggerList.Items[i] as string;
                    if (string.Compare(selectedTrigger, trigger) == 0)
                    {
                        TriggerList.Items.RemoveAt(i);
                        break;
                    }
                }
                string fullTriggerPath;
                // Same path rebuild as AddNewLinks, so that the key matches the one InsertTrigger
                // or GetMessagePathLinks stored.
                if (selectedTrigger[0] == '\\')
                {
                    fullTriggerPath = selectedTrigger;
                }
                else
                {
                    fullTriggerPath = $"\\{AppContainer.Project.Name}\\{selectedTrigger}";
                }
                messagePathLinks.Remove(fullTriggerPath);
            }
        }

        /// <summary>
        /// Opens a new map editor that fits the path type: a unidirectional map for SQL Insert, SQL
        /// Update and unidirectional paths, and a function map for Procedure/Function. Other types
        /// do nothing. When the editor applies, mapChangesApplied puts the new map into this path.
        /// </summary>
        private void OnNewMap(object sender, RoutedEventArgs e)
        {
            ViewPane newMapPane = null;
            switch (m_editPath.Type)
            {
                case MessagePathType.SQLInsert:
                case MessagePathType.SQLUpdate:
                case MessagePathType.UniDirectional:
                    newMapPane = AppContainer.layout.OpenMapperNewPane(MapType.UNIDIRECTIONAL);
                    break;
                case MessagePathType.FunctionCall:
                    newMapPane = AppContainer.layout.OpenMapperNewPane(MapType.FUNCTION_MAP);
                    break;
                default:
                    return;
            }
            if (newMapPane == null)
            {
                return;
            }
            var dialog = newMapPane.Content as EditDialog;
            if (dialog != null)
            {
                dialog.ChangesApplied += new EventHandler(mapChangesApplied);
            }
        }

        /// <summary>
        /// Ignored while the form is locked. The new map is looked up in the active project, and a
        /// Procedure/Function path takes the compound map's outgoing and return sub-maps, as
        /// InsertMap does.
        /// </summary>
        private void mapChangesApplied(object sender, EventArgs e)
        {
            if (!m_readonly)
            {
                var editContent = (sender as EditDialog).EditableContent as MapEditContent;
                var mapPath = $"\\{AppContainer.Project.Name}\\{editContent.MapName}";
                if (m_editPath.Type == MessagePathType.FunctionCall)
                {
                    if (AppContainer.Config.ResolveMap(mapPath) is CompoundMap compoundMap)
                    {
                        m_editPath.MapPath = compoundMap.Path + "\\" + compoundMap.OutgoingMap.Name;
                        m_editPath.ReturnMapPath = compoundMap.Path + "\\" + compoundMap.ReturnMap.Name;
                    }
                }
                else
                {
                    m_editPath.MapPath = mapPath;
                }
                map.Text = editContent.MapName;
            }
        }

        /// <summary>
        /// Opens a unidirectional map editor for the return map. inboundMapChangesApplied stores
        /// the result as ReturnMapPath.
        /// </summary>
        private void OnNewInboundMap(object sender, RoutedEventArgs e)
        {
            var newMapPane = AppContainer.layout.OpenMapperNewPane(MapType.UNIDIRECTIONAL);
            if (newMapPane == null)
            {
                return;
            }
            var dialog = newMapPane.Content as EditDialog;
            if (dialog != null)
            {
                dialog.ChangesApplied += new EventHandler(inboundMapChangesApplied);
            }
        }

        private void inboundMapChangesApplied(object sender, EventArgs e)
        {
            if (!m_readonly)
            {
                var editContent = (sender as EditDialog).EditableContent as MapEditContent;
                var mapPath = $"\\{AppContainer.Project.Name}\\{editContent.MapName}";
                m_editPath.ReturnMapPath = mapPath;
                inboundMap.Text = editContent.MapName;
            }
        }

        /// <summary>
        /// Opens the map named in the box, converted to a full path. An empty box does nothing.
        /// </summary>
        private void OnOpenMapPane(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(map.Text))
            {
                AppContainer.layout.OpenMapperPane(AppContainer.GetFullPath(map.Text), true);
            }
        }

        private void OnOpenInboundMapPane(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(inboundMap.Text))
            {
                AppContainer.layout.OpenMapperPane(AppContainer.GetFullPath(inboundMap.Text), true);
            }
        }

        private void map_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!String.IsNullOrEmpty(map.Text))
            {
                AppContainer.layout.OpenMapperPane(AppContainer.GetFullPath(map.Text), true);
            }
        }

        private void inboundMap_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!String.IsNullOrEmpty(inboundMap.Text))
            {
                AppContainer.layout.OpenMapperPane(AppContainer.GetFullPath(inboundMap.Text), true);
            }
        }

        private void OnOpenEndpointPane(object sender, RoutedEventArgs e)
        {
            OpenEndpoint(AppContainer.GetFullPath(output.Text));
        }

        private void dest_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenEndpoint(AppContainer.GetFullPath(output.Text));
        }

        private void OnOpenInboundEndpointPane(object sender, RoutedEventArgs e)
        {
            OpenEndpoint(AppContainer.GetFullPath(inboundEndpoint.Text));
        }

        private void inboundEndpoint_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenEndpoint(AppContainer.GetFullPath(inboundEndpoint.Text));
        }

        /// <summary>
        /// Opens an endpoint editor for the path, and does nothing when the path does not resolve.
        /// </summary>
        private static void OpenEndpoint(string path)
        {
            var endpoint = AppContainer.Config.ResolveEndpoint(path);
            if (endpoint == null)
            {
                return;
            }
            AppContainer.layout.OpenEndpointPane(endpoint, true, false);
        }

        /// <summary>
        /// Picks the table schema that the WHERE and ORDER BY clauses refer to: the return map's
        /// source for SQL Select and the map's destination otherwise. As a side effect it assigns
        /// ReturnMap or Map on the edit copy. On failure it returns false with a message for the
        /// user.
        /// </summary>
        private bool GetDBSchemaInfo(out UISchema uiSchema, out string error)
        {
            uiSchema = null;
            error = "";

            if (m_editPath.Type == MessagePathType.SQLSelect)
            {
                if (String.IsNullOrEmpty(m_editPath.ReturnMapPath))
                {
                    error = "No return map specified for the SELECT operation. Specify a return map.";
                    return false;
                }
                m_editPath.ReturnMap = AppContainer.Config.ResolveMap(m_editPath.ReturnMapPath);
                if (m_editPath.ReturnMap == null)
                {
                    error = "The specified return map does not exist. Specify an existing return map for the SELECT operation.";
                    return false;
                }
                uiSchema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.SrcSchemaPath, m_editPath.ReturnMap.SrcSchemaType);
                if (uiSchema == null)
                {
                    error = "The source schema for the return map could not be located.\nPlease select a return map where the source schema can be located.";
                    return false;
                }
            }
            else
            {
                if (String.IsNullOrEmpty(m_editPath.MapPath))
                {
                    error = "No map specified for the UPDATE operation. Specify a map.";
                    return false;
                }
                m_editPath.Map = AppContainer.Config.ResolveMap(m_editPath.MapPath);
                if (m_editPath.Map is CompoundMap)
                {
                    return false;
                }
                if (m_editPath.Map == null)
                {
                    error = "The specified map does not exist. Specify an existing map for the UPDATE operation.";
                    return false;
                }
                uiSchema = AppContainer.Config.ResolveUISchema(m_editPath.Map.DestSchemaPath, m_editPath.Map.DestSchemaType);
                if (uiSchema == null)
                {
                    error = "The destination schema for the map could not be located.\nPlease select a map where the destination schema can be located.";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Thin wrapper over GetDBSchemaInfo used by apply and by both clause buttons.
        /// </summary>
        private bool GetSchemaInfo(out UISchema uiSchema, out string error)
        {
            if (!GetDBSchemaInfo(out uiSchema, out error))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the ORDER BY pane on the current entries and the table schema, or refocuses the
        /// pane if it is already open. The pane's events keep orderByEntries and the display up to
        /// date and clear m_orderByPane when the pane closes.
        /// </summary>
        private void OrderByClauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_orderByPane != null)
            {
                m_orderByPane.Focus();
                return;
            }
            if (!GetSchemaInfo(out UISchema uiSchema, out string error))
            {
                AppContainer.ShowMessageBox(error, "Error");
                return;
            }
            var unidirectionalSortingOnly = false;
            // A database adapter with UniDirectionalSorting limits the pane to single-direction
            // sorting.
            var dbAdapter = m_editPath.DestEndpoint.Adapter as DbAdapter;
            if (dbAdapter != null && dbAdapter.UniDirectionalSorting)
            {
                unidirectionalSortingOnly = true;
            }
            m_orderByPane = AppContainer.layout.OpenOrderByClausePane(orderByEntries, uiSchema, unidirectionalSortingOnly);
            m_orderByPane.Focus();
            var content = m_orderByPane.Content as OrderByClauseContent;
            if (content != null)
            {
                content.UpdateOrderByClause += UpdateOrderByClause;
                content.OrderByClausePaneClosing += OrderByClausePaneClosing;
            }
        }

        private void OrderByClausePaneClosing(object sender, EventArgs e)
        {
            m_orderByPane = null;
        }

        /// <summary>
        /// Stores the entries for CreateEditPathData and refreshes the display text. Nothing
        /// reaches the edit copy until apply.
        /// </summary>
        private void UpdateOrderByClause(object sender, UpdateOrderByClauseEventArgs args)
        {
            orderByEntries = args.OrderByEntries;
            OrderByClause.Text = MessagePath.ConvertOrderByEntriesToOrderByDisplay(orderByEntries);
        }

        private void GenerateOrderBySchema(IList<OrderByClauseEntry> entries)
        {
            if (!(m_editPath.DestEndpoint.Adapter is DbAdapter dbAdapter))
            {
                return;
            }
            if (entries.Count == 0)
            {
                if (m_editPath.Operation != null)
                {
                    m_editPath.Operation.OrderBy = "";
                }
                return;
            }
            string orderByClause = "ORDER BY ";
            for (int i = 0; i < entries.Count;)
            {
                var entry = entries[i];
                if (entry.SortOrder == "Ascending")
                {
                    orderByClause += $"{dbAdapter.WrapName(entry.Column)} ASC";
                }
                else
                {
                    orderByClause += $"{dbAdapter.WrapName(entry.Column)} DESC";
                }
                ++i;
                if (i < entries.Count)
                {
                    orderByClause += " , ";
                }
            }
            m_newOrderByClause = orderByClause;
        }

        /// <summary>
        /// Closing through the pane manager also clears the field, so a later apply is not blocked.
        /// </summary>
        private void CloseOrderByPane()
        {
            if (m_orderByPane != null)
            {
                Layout.PaneManager.ClosePane(m_orderByPane);
                m_orderByPane = null;
            }
        }
        private void CloseWherePane()
        {
            if (m_wherePane != null)
            {
                Layout.PaneManager.ClosePane(m_wherePane);
                m_wherePane = null;
            }
        }

        /// <summary>
        /// Same open, refocus and event pattern as OrderByClauseButton_Click, for the WHERE pane.
        /// </summary>
        private void WhereClauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_wherePane != null)
            {
                m_wherePane.Focus();
                return;
            }
            if (!GetSchemaInfo(out UISchema uiSchema, out string error))
            {
                AppContainer.ShowMessageBox(error, "Error");
                return;
            }
            m_wherePane = AppContainer.layout.OpenWhereClausePane(whereEntries, uiSchema);
            m_wherePane.Focus();
            var content = m_wherePane.Content as WhereClauseContent;
            if (content != null)
            {
                content.UpdateWhereClause += UpdateWhereClause;
                content.WhereClausePaneClosing += WhereClausePaneClosing;
            }
        }

        private void WhereClausePaneClosing(object sender, EventArgs e)
        {
            m_wherePane = null;
        }

        /// <summary>
        /// The entries become the where schema and where map only in CreateEditPathData.
        /// </summary>
        private void UpdateWhereClause(object sender, UpdateWhereClauseEventArgs args)
        {
            whereEntries = args.WhereEntries;
            WhereClause.Text = MessagePath.ConvertWhereEntriesToWhereDisplay(whereEntries);
        }

        /// <summary>
        /// When the table schema is a VIEW, the Insert and Update items are disabled and every
        /// other item is enabled. Otherwise all items are enabled, including when no schema is
        /// found.
        /// </summary>
        private void DatabaseCmd_DropDownOpened(object sender, EventArgs e)
        {
            var readOnlyLimit = false;
            if (GetDBSchemaInfo(out UISchema uiSchema, out string error))
            {
                var uitableSchema = uiSchema as UITableSchema;
                if (uitableSchema != null)
                {
                    if (uitableSchema.TableType == "VIEW")
                    {
                        readOnlyLimit = true;
                    }
                }
            }
            if (sender is ComboBox comboBox)
            {
                for (int i = 0; i < comboBox.Items.Count; ++i)
                {
                    if (comboBox.Items[i] is ComboBoxItem comboBoxItem)
                    {
                        if (readOnlyLimit)
                        {
                            if (comboBoxItem.Name == "InsertItem" || comboBoxItem.Name == "UpdateItem")
                            {
                                comboBoxItem.IsEnabled = false;
                                continue;
                            }
                        }
                        comboBoxItem.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// While unlocked, Delete with trigger links selected removes them and does not pass the
        /// key on.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Delete && !ReadOnly)
            {
                if (TriggerList.SelectedItems.Count > 0)
                {
                    DeleteTriggerLinks();
                    return;
                }
                base.OnPreviewKeyDown(e);
            }
        }

        /// <summary>
        /// Shows the forward map and its connectors, or hides them and shows the direct trigger to
        /// endpoint connector. Hidden connectors keep their layout space, while the collapsed label
        /// and box free theirs.
        /// </summary>
        public void SetMap(bool visible)
        {
            if (visible)
            {
                trigToMapCon.Visibility = Visibility.Visible;
                mapLabel.Visibility = Visibility.Visible;
                map.Visibility = Visibility.Visible;
                mapToEndCon.Visibility = Visibility.Visible;
                trigToEndCon.Visibility = Visibility.Collapsed;
            }
            else
            {
                trigToMapCon.Visibility = Visibility.Hidden;
                mapLabel.Visibility = Visibility.Collapsed;
                map.Visibility = Visibility.Collapsed;
                mapToEndCon.Visibility = Visibility.Hidden;
                trigToEndCon.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The SQL Select layout of the return side, using the second inbound map label and the
        /// automation endpoint label.
        /// </summary>
        public void SetSelectReturnMap(bool visible)
        {
            var vis = visible ? Visibility.Visible : Visibility.Collapsed;
            endToInMapCon.Visibility = vis;
            inboundMapLabel2.Visibility = vis;
            inboundMap.Visibility = vis;
            inMapToInEndCon.Visibility = vis;
            automationEndpointLabel.Visibility = vis;
            inboundEndpoint.Visibility = vis;
            ignoreResponseButton.Visibility = vis;
        }

        /// <summary>
        /// The BiDirectional and Get Data layout of the return side, using the plain inbound map
        /// and endpoint labels.
        /// </summary>
        public void SetReturnMap(bool visible)
        {
            var vis = visible ? Visibility.Visible : Visibility.Collapsed;
            endToInMapCon.Visibility = vis;
            inboundMapLabel.Visibility = vis;
            inboundMap.Visibility = vis;
            inMapToInEndCon.Visibility = vis;
            inboundEndpointLabel.Visibility = vis;
            inboundEndpoint.Visibility = vis;
            ignoreResponseButton.Visibility = vis;
        }

        /// <summary>
        /// The Procedure/Function layout: one map box with connectors both to the procedure
        /// endpoint and from it to the inbound endpoint. The generic endpoint label is always
        /// collapsed.
        /// </summary>
        public void SetTwoWayMap(bool visible)
        {
            var vis = visible ? Visibility.Visible : Visibility.Collapsed;
            mapLabel.Visibility = vis;
            map.Visibility = vis;
            trigToMapCon.Visibility = vis;
            mapToInEndCon.Visibility = vis;
            mapToFromEndCon.Visibility = vis;
            procedurefunctionEndpointLabel.Visibility = vis;
            endpointLabel.Visibility = Visibility.Collapsed;
            automationEndpointLabel.Visibility = vis;
            inboundEndpoint.Visibility = vis;
            ignoreResponseButton.Visibility = vis;
        }

        /// <summary>
        /// Shows each database option independently. The database info group is only ever made
        /// visible here, never collapsed, and View SQL is hidden only for a NoSQL destination.
        /// </summary>
        public void SetDBOptions(bool where, bool orderby, bool maxrows)
        {
            if (where || orderby)
            {
                DatabaseInfo.Visibility = Visibility.Visible;
            }
            WhereClauseButton.Visibility = where ? Visibility.Visible : Visibility.Collapsed;
            WhereClause.Visibility = where ? Visibility.Visible : Visibility.Collapsed;
            OrderByClauseButton.Visibility = orderby ? Visibility.Visible : Visibility.Collapsed;
            OrderByClause.Visibility = orderby ? Visibility.Visible : Visibility.Collapsed;
            outputDatabaseInfo.Visibility = maxrows ? Visibility.Visible : Visibility.Collapsed;
            if (m_editPath != null && m_editPath.DestEndpoint.IsNoSQLDB)
            {
                viewSQLButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                viewSQLButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs the full apply validation and shows the SQL that would be sent: the destination
        /// schema's template or SQL command, followed by the WHERE template and then the ORDER BY
        /// text. Any failure is shown as an incomplete data message. This also fills in the edit
        /// copy's generated fields.
        /// </summary>
        private void viewSQLButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CreateEditPathData();
                string templateText = null;
                // An ASCII template is used as it is, a database operation contributes its SQL
                // command, and any other destination schema shows nothing.
                if (m_editPath.DestSchema is AsciiSchema asciiSchema)
                {
                    templateText = asciiSchema.Template;
                }
                else if (m_editPath.DestSchema is DbOperationSchema dbSchema)
                {
                    templateText = dbSchema.SqlCommand;
                }

                if (templateText != null)
                {
                    if (m_editPath.WhereSchema != null)
                    {
                        if (m_editPath.WhereSchema is AsciiSchema asciiWhereSchema)
                        {
                            // For example, a base text like SELECT * FROM T and a WHERE template
                            // like WHERE x = ? are joined with one space, and the ORDER BY text is
                            // then appended the same way.
                            templateText = $"{templateText} {asciiWhereSchema.Template}";
                        }
                    }
                    if (m_editPath.Operation != null && !string.IsNullOrEmpty(m_editPath.Operation.OrderBy))
                    {
                        templateText = $"{templateText} {m_editPath.Operation.OrderBy}";
                    }
                    AppContainer.configWindow.OpenTextDialog("View SQL", "The following SQL will be sent to the database:",
                        templateText, null, null, null, true, 450, 0, true);
                }
            }
            catch (Exception ex)
            {
                AppContainer.ShowMessageBox($"Message path data is not complete.\n{ex.Message}", "Error");
            }
        }

        private void checkboxCompressMsg_Checked(object sender, RoutedEventArgs e)
        {
            checkboxCompressMsg.IsChecked = true;
        }

        private void checkboxCompressMsg_Unchecked(object sender, RoutedEventArgs e)
        {
            checkboxCompressMsg.IsChecked = false;
        }
    }
}

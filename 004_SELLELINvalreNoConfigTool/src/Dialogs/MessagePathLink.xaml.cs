using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.ConfigTool.Dialogs
{
    /// <summary>
    /// Logic that is shared by both message path and message path group link dialogs.
    /// </summary>
    public partial class MessagePathLink : UserControl, IPaneContent
    {
        private IMessagePathLinkEdit parentEdit;
        /// <summary>
        /// Compared with the entered full path in OK to skip name checks when the path is
        /// unchanged.
        /// </summary>
        public String originalPath = ""; // not null so vs won't whine.
        public System.Windows.UIElement placementControl;
        public SELLELIN.valreNo.EditModel.Trigger trigger;
        public string projectName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentEdit"></param>
        public MessagePathLink(IMessagePathLinkEdit parentEdit)
        {
            this.parentEdit = parentEdit;

            InitializeComponent();

            // Message paths may be dropped on the path box and schema entries on the status tag
            // box.
            AppContainer.dragDropManager.SubscribeDrop(messagePathPath, typeof(MessagePath), OnPathDrop);
            AppContainer.dragDropManager.SubscribeDrop(statusTagName, typeof(SchemaDragObj), OnTagDrop);
        }

        #region Init
        /// <summary>
        /// The label shows the path when it is read-only; the status tag row shows only when asked
        /// for.
        /// </summary>
        public void InitializeContent(CMessagePathLink link, bool bPathSelectionEnabled, bool bShowStatusTag)
        {
            DataContext = link;

            // If the path can be edited, set up the combobox to allow dropping, selecting or entering
            // the MessagePath. If it cannot be edited, just display the name of the path
            if (bPathSelectionEnabled)
            {
                messagePathPath.Visibility = Visibility.Visible;
                messagePathPathLabel.Visibility = Visibility.Collapsed;
            }
            else
            {
                messagePathPath.Visibility = Visibility.Collapsed;
                messagePathPathLabel.Visibility = Visibility.Visible;
                messagePathPathLabel.Text = link.DisplayMessagePathPath;
            }

            if (bShowStatusTag == true)
            {
                statusTagGrid.Visibility = Visibility.Visible;
            }
            else
            {
                statusTagGrid.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region IPaneContent Members
        private SELLELIN.Controls.ViewPaneLibrary.ViewPane m_host;
        public SELLELIN.Controls.ViewPaneLibrary.ViewPane Host
        {
            get { return m_host; }
            // A null value throws, because the new host is subscribed without a check.
            set
            {
                // need to allow switching of hosts in certain situations.
                if ((m_host != null) && (value != m_host))
                {
                    m_host.Closing -= this.Closing;
                    m_host.Deactivated -= this.CloseWhenDeactivate;
                }

                m_host = value;
                m_host.Closing += this.Closing;
                m_host.Deactivated += this.CloseWhenDeactivate;
            }
        }

        /// <summary>
        /// Any host close counts as cancel, so the parent edit is cancelled even after OK has
        /// completed it.
        /// </summary>
        private void Closing(object sender, ClosingEventArgs e)
        {
            parentEdit.CancelMessagePathLinkEdit();
        }
        #endregion

        // ---------------------------------------------------------------
        // Handshake Control Setup
        // ---------------------------------------------------------------
        private void SetupHandshakeControl(String strPath)
        {
            // The current choice is saved so it can be restored after the list is rebuilt.
            string sel = HandshakeControl.Text;

            HandshakeControl.Items.Clear();

            // setup with the base values that all link types have
            ComboBoxItem tmp = new ComboBoxItem();
            tmp.Content = "Received from Src";
            HandshakeControl.Items.Add(tmp);
            tmp = new ComboBoxItem();
            tmp.Content = "In Queue";
            HandshakeControl.Items.Add(tmp);
            tmp = new ComboBoxItem();
            tmp.Content = "Sent to Dest";
            HandshakeControl.Items.Add(tmp);

            // Also see if this is a bi-directional link ...
            string strResolvePath = strPath;
            // A name without a backslash is taken as local to the active project, for example "P1"
            // becomes "\Proj\P1".
            if(strResolvePath.IndexOf('\\') == -1)
            {
                // partial path, let's see if it resolves
                strResolvePath = @"\" + AppContainer.Project.Name + @"\" + strResolvePath;
            }
            MessagePath mp = AppContainer.Config.ResolveMessagePath(strResolvePath);
            // The two response modes are offered only for paths that resolve and run both ways.
            if (mp != null && mp.IsBidirectional)
            {
                tmp = new ComboBoxItem();
                tmp.Content = "Response in Queue";
                HandshakeControl.Items.Add(tmp);
                tmp = new ComboBoxItem();
                tmp.Content = "Sent to Src";
                HandshakeControl.Items.Add(tmp);

                HandshakeControl.Text = sel;
            }
            else
            {
                // switch away from Response in Queue is needed
                if (sel == "Sent to Src" || sel == "Response in Queue" || sel == "")
                    HandshakeControl.Text = "In Queue";
                else
                    HandshakeControl.Text = sel;
            }
        }

        // ---------------------------------------------------------------
        // Drag/Drop
        // ---------------------------------------------------------------
        public void OnPathDrop(SELLELIN.Tools.DragDropUtility.DropArgs args)
        {
            ComboBox cb = args.SubscribedElement as ComboBox;
            MessagePath mp = args.Data as MessagePath;

            if (cb != null && mp != null)
            {
                // A path in the active project is entered by short name; any other path by its
                // full path.
                if (mp.Project.IsActive == true)
                {
                    cb.Text = mp.Name;
                }
                else
                {
                    cb.Text = mp.Path;
                }
                cb.Focus();
            }
        }

        public void OnTagDrop(SELLELIN.Tools.DragDropUtility.DropArgs args)
        {
            TextBox tb = args.SubscribedElement as TextBox;
            SchemaDragObj sdo = args.Data as SchemaDragObj;

            // Only the first entry of an Import schema is taken as the tag.
            if (tb != null &&
                sdo != null &&
                sdo.ParentSchema.SchemaType == SchemaType.Generic &&
                sdo.Entries.Any())
            {
                string requestedTagName = sdo.Entries[0].Name;

                // validate incoming tag name
                string msg;
                if (ProjectEditorUtil.ValidateStatusTag(requestedTagName, out msg) == false)
                {
                    AppContainer.ShowMessageBox(msg, "Invalid Status Tag");
                    return;
                }

                tb.Text = requestedTagName;
                tb.Focus();
            }
        }

        #region Button Event Handlers
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // validate messagePathPath entry
            string messagePathPathStr = messagePathPath.Text;

            // A name not starting with a backslash is prefixed with the project name, giving
            // "\Proj\Name".
            if (!string.IsNullOrEmpty(messagePathPathStr) && messagePathPathStr.ElementAt(0) != '\\')
            {
                // needs full path
                messagePathPathStr = "\\" + projectName + "\\" + messagePathPath.Text;
            }

            // The empty check comes after the prefixing, so an empty entry is still caught.
            if(string.IsNullOrEmpty(messagePathPath.Text))
            {
                AppContainer.ShowMessageBox("You must select a MessagePath for the link.", "Error");
                return;
            }
            
            // Also check the naming validation for this item. This is relevant because we are
            // exposing the contents of the config in the path selection combo box, and it is possible that
            // a user might type in a name that is not a "top level" path and is not scoped by project name, (i.e., 
            // dynamic generated path name.
            string msg;
            // Name rules are checked only when the full path differs from the one the link started
            // with.
            if (originalPath != messagePathPathStr &&
                parentEdit.ValidateMessagePathName(messagePathPathStr, out msg) == false)
            {
                AppContainer.ShowMessageBox(msg, "Error");
                return;
            }

            // verify the validity of the status tag
            // empty string is fine
            if (!string.IsNullOrEmpty(statusTagName.Text))
            {
                // validate tag name
                if (ProjectEditorUtil.ValidateStatusTag(statusTagName.Text, out msg) == false)
                {
                    AppContainer.ShowMessageBox(msg, "Invalid Status Tag");
                    return;
                }
            }

            // verify the validity of the handshake
            if (ValidateHandshake() == false)
                return;

            // verify the schema VS the trigger
            try
            {
                // The licence and schema checks report failure by throwing; the message is shown
                // and the pane stays open.
                ValidateSchema();
            } catch (Exception ex)
            {
                AppContainer.ShowMessageBox("Invalid message path link." + '\n' + ex.Message, "Error");
                return;
            }

            // Only reached when all checks pass; the host closes afterwards.
            parentEdit.CompleteMessagePathLinkEdit();
            if (m_host != null)
                m_host.Close();
        }

        private bool ValidateHandshake()
        {
            // The typed text is prefixed here unless it is already a full path.
            MessagePath mp = AppContainer.Config.ResolveMessagePath(messagePathPath.Text.StartsWith(@"\") ? messagePathPath.Text : @"\" + projectName + @"\" + messagePathPath.Text);

            switch (HandshakeControl.Text)
            {
                case "Received from Src":
                case "In Queue":
                case "Sent to Dest":
                    return true;

                case "Response in Queue":
                case "Sent to Src":
                    // An unresolved path is let through; only a known one-way path rejects the
                    // response modes.
                    if (mp != null && mp.IsBidirectional == false)
                    {
                        AppContainer.ShowMessageBox("Invalid handshake mode for the selected message path.", "Error");
                        return false;
                    }
                    break;

                default:
                    AppContainer.ShowMessageBox("Invalid handshake mode.", "Error");
                    return false;
            }

            return true;
        }

        private void ValidateSchema()
        {
            // With no trigger set, or an unresolved path, no schema or licence check is made.
            if (trigger != null)
            {
                // validate schema of message path
                MessagePath mp = AppContainer.Config.ResolveMessagePath(messagePathPath.Text.StartsWith(@"\") ? messagePathPath.Text : @"\" + projectName + @"\" + messagePathPath.Text);
                if (mp != null)
                {
                    switch (mp.Type)
                    {
                        // database to database, database to endpoint
                        case MessagePathType.SQLSelect:
                        case MessagePathType.SQLDatabase:
                            {
                                // With no resolved source schema, both the licence and
                                // compatibility checks are skipped.
                                UISchema mpSchema = AppContainer.Config.ResolveUISchema(mp.Map.SrcSchemaPath, mp.Map.SrcSchemaType);

                                if (mpSchema != null)
                                {
                                    // Check against transaction license, throw exception on failure
                                    AppContainer.LicenseActivation.ValidateTriggerToDatabaseTransactionLicense(trigger);

                                    // Request trigger's schema to check against destination's schema
                                    if (trigger.IsSchemaTypeCompatible(mpSchema.SchemaType) == false)
                                    {
                                        throw new ValidationException("Trigger '" + trigger.ShortPath +
                                            "' is not compatible with message path '" + mp.Name + "'.");
                                    }

                                    // Database to endpoint paths also need the trigger to be a
                                    // PLCTrigger.
                                    if (mp.Type == MessagePathType.SQLDatabase && (trigger as PLCTrigger) == null)
                                    {
                                        throw new ValidationException("Trigger '" + trigger.ShortPath +
                                            "' is not compatible with message path '" + mp.Name + "'.");
                                    }
                                }
                            }
                            break;

                        // composite to database
                        case MessagePathType.SQLInsert:
                            {
                                AppContainer.LicenseActivation.ValidateTriggerToDatabaseTransactionLicense(trigger);
                                // Only the licence is checked; composite maps skip schema checks.
                                return; // Composite maps do not validate schemas - all Database is OK with all Composite
                            }

                        // database to composite, database to composite use endpoint
                        case MessagePathType.SQLUpdate:
                        case MessagePathType.GetData:
                            {
                                UISchema mpSchema = AppContainer.Config.ResolveUISchema(mp.Map.SrcSchemaPath, mp.Map.SrcSchemaType);

                                if (mpSchema != null)
                                {
                                    // Licensed against the destination endpoint, not the database
                                    // licence used by the other cases.
                                    AppContainer.LicenseActivation.ValidateTriggerToEndpointTransactionLicense(trigger, mp.DestEndpoint);

                                    if (trigger.IsSchemaTypeCompatible(mpSchema.SchemaType) == false)
                                    {
                                        // Request trigger's schema to check against destination's schema
                                        throw new ValidationException("Trigger '" + trigger.ShortPath +
                                            "' is not compatible with the message path map's source schema type '" +
                                            mpSchema.SchemaType.ToString() + "'.");
                                    }
                                }
                            }
                            break;

                        // generic database to composite
                        case MessagePathType.UniDirectional:
                            {
                                UISchema mpSchema = AppContainer.Config.ResolveUISchema(mp.Map.SrcSchemaPath, mp.Map.SrcSchemaType);

                                if (mpSchema != null)
                                {
                                    AppContainer.LicenseActivation.ValidateTriggerToDatabaseTransactionLicense(trigger);
                                    
                                    if (trigger.IsSchemaTypeCompatible(mpSchema.SchemaType) == false)
                                    {
                                        // Request trigger's schema to check against destination's schema
                                        throw new ValidationException("Trigger '" + trigger.ShortPath +
                                            "' is not compatible with the message path map's source schema type '" +
                                            mpSchema.SchemaType.ToString() + "'.");
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            parentEdit.CancelMessagePathLinkEdit();
            
            if (m_host != null)
                m_host.Close();
        }
        #endregion

        #region Events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // focus on first edit field
            messagePathPath.Focus();
        }
        #endregion

        #region Help
        /// <summary>
        /// Subscribed to the host's Deactivated event, but does nothing.
        /// </summary>
        private void CloseWhenDeactivate(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The log entry is run as an edit command against the current config version.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // show help in Microsoft .htm viewer
            SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Message_Path_Links);

            // log this event
            string msg = "Help Page: Message Path Links, accessed from Message Path Link Dialog";
            LogMessageEditCommand log = new LogMessageEditCommand(
                AppContainer.Config.ConfigVersion,
                LogType.SYSTEM,
                msg);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(log, null, Dispatcher, null);
        }

        private void OpenTagList(object sender, RoutedEventArgs e)
        {
            // open the automation interface tag list
            AppContainer.layout.OpenAutomationSchema(OpenTagListButton);
        }
        #endregion

        /// <summary>
        /// Since the SelectionChanged event is handled by XAML binding we don't have a good way to
        /// stop the event from fighting with the update to the MessagePathPath in base source. But
        /// since it does not return a string but instead a MessagePath reference, we can simply
        /// check that first and then should be OK.
        /// </summary>
        private void messagePathPath_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only string items set up the handshake; MessagePath objects are ignored.
            if (e.AddedItems.Count > 0)
            {
                String newItem = e.AddedItems[0] as String;
                if (newItem != null)
                {
                    SetupHandshakeControl(newItem);
                }
            }
        }
    }
}

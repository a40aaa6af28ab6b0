using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using SELLELIN.Tools;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.HelpInterface;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for ProjectSettingsContent.xaml
    /// </summary>
    public partial class ProjectSettingsContent : System.Windows.Controls.UserControl, IEditableContent, IConfigToolCommand, IPaneContent, IKeyContent, IXMLConvertable, IXMLExportable
    {
        #region Members
        private Project m_original;
        private Project m_edit;
        private List<Lock> m_locks;
        private bool m_readonly;

        #endregion Members

        #region IPaneContent interface

        public ViewPane Host { get; set; }

        #endregion IPaneContent interface

        #region Constructor

        public ProjectSettingsContent()
        {
            InitializeComponent();
            Loaded += ProjectSettingsContent_Loaded;
        }

        private void ProjectSettingsContent_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, for example when the panel is re-hosted, so the drop
            // handler is only subscribed if it is not already.
            if (AppContainer.dragDropManager.IsTypeDropSubscribed(StatTagBox, typeof(SchemaDragObj)) == false)
            {
                AppContainer.dragDropManager.SubscribeDrop(StatTagBox, typeof(SchemaDragObj), OnTagDrop);
            }
        }

        public void OnTagDrop(DragDropUtility.DropArgs args)
        {
            // Check for proper drag source.
            var sourceElem = ((DragDropUtility.DragArgs)args).SubscribedElement as TextBox;
            // Validate the drag object since it could be any type (broad drop target bucket).
            var draggedSources = args.Data as SchemaDragObj;
            // Only drops from an automation schema with at least one entry are taken; any other
            // payload is ignored silently.
            if (sourceElem != null && draggedSources != null
                && draggedSources.ParentSchema is UIAutomationSchema && draggedSources.Entries.Any())
            {
                // Grab the first tag. Multi-selection works as long as the selected entries aren't children of the drop target.
                string newTag = draggedSources.Entries[0].Name;
                // Validate the tag.
                if (ProjectEditorUtil.ValidateStatusTag(newTag, out string errorMsg) == false)
                {
                    AppContainer.ShowMessageBox(errorMsg, "Invalid Status Tag");
                    return;
                }
                // Setting Text updates the bound StatusTagPath through the binding, so the dropped tag
                // goes into the current DataContext object.
                sourceElem.Text = newTag;
                // Focus the ident box.
                sourceElem.Focus();
            }
        }

        #endregion Constructor

        #region Public Methods

        public void InitializeContent(string projName)
        {
            // An unknown name throws, which Import turns into an XmlException.
            if (AppContainer.Config.Projects.TryGetValue(projName, out var proj) == false)
            {
                throw new ArgumentException("No project exists with the specified name.");
            }
            InitializeContent(proj);
        }

        public void InitializeContent(Project proj)
        {
            m_original = proj;
            DataContext = m_original;
        }


        public bool ReadOnly
        {
            get
            {
                return m_readonly;
            }
            set
            {
                m_readonly = value;
                IdBox.IsEnabled = !value;
                StatTagBox.IsEnabled = !value;
                // Leaving read-only mode starts a fresh edit copy each time, discarding any
                // earlier unapplied edits; entering read-only mode keeps the current DataContext.
                if (!m_readonly)
                {
                    // The boxes bind to m_edit from here on, so typing never changes m_original
                    // until the command is applied.
                    m_edit = new Project();
                    m_edit.CopySettings(m_original);
                    DataContext = m_edit;
                }
            }

        }

        /**** Edit/Cancel/Apply Methods ****/
        public List<Lock> AcquireLocks()
        {
            m_locks = new List<Lock>();

            // Add container lock since this is a child item.
            m_locks.Add(new Lock(LockType.Project, m_original.Name));

            return m_locks;
        }

        /// <summary>
        /// Handle Apply command.
        /// </summary>
        public EditCommand ApplyChanges()
        {
            // Binding errors are checked first so an ID the binding could not convert is reported
            // with its own message and the box is focused, before the parsed ID is checked for
            // range and reuse.
            if (IsInvalidFields(out string errmsg))
            {
                throw new ValidationException(errmsg);
            }

            // The ID is parsed again from the box text rather than read from m_edit, so the check
            // sees exactly what the user typed even if the binding did not push it.
            errmsg = ValidateID(IdBox.Text);
            if (!String.IsNullOrEmpty(errmsg))
            {
                throw new ValidationException(errmsg);
            }

            // Validate the tag.
            if (!String.IsNullOrEmpty(StatTagBox.Text) &&
                ProjectEditorUtil.ValidateStatusTag(StatTagBox.Text, out errmsg) == false)
            {
                throw new ValidationException(errmsg);
            }

            // m_edit is only a separate copy of m_original after ReadOnly was set to false; after
            // CancelChanges it is the original itself, so the command receives the same object
            // twice.
            EditCommand cmd = new EditProjectCommand(AppContainer.Config.ConfigVersion, m_original, m_edit);

            // Move locks to the new command.
            m_locks.ForEach(l => cmd.MoveLockToUIManagedLocks(l));

            return cmd;
        }


        private string ValidateID(string value)
        {
            // A non-integer ID fails here; a parsed ID is checked for reuse before its sign, so a
            // used ID reports "in use" even when it is zero or negative.
            if (int.TryParse(value, out int id))
            {
                // The project's own name is passed so its current ID does not count as a conflict
                // with itself.
                if (AppContainer.Config.CheckForProjectIDUsed(m_original.Name, id))
                {
                    return "The specified project ID is already in use.";
                }
                else
                {
                    // Zero and negative IDs are rejected; 1 is the smallest accepted value.
                    if (id > 0)
                        return null;
                    return "Project ID must be a value greater than zero";
                }
            }
            else
            {
                return "You must enter a unique integer greater than zero for the project ID.";
            }
        }

        /// <summary>
        /// Should be called by the top level frame when the edit that came from this panel
        /// is applied successfully. Panel can choose to release or acquire new locks.
        /// </summary>
        public List<Lock> ApplyChangesComplete()
        {
            return m_locks;
        }

        /// <summary>
        /// Cancel the changes to the settings, and load the settings from the original.
        /// </summary>
        public List<Lock> CancelChanges()
        {
            // Reset the m_edit settings.
            m_edit = m_original;
            DataContext = m_original;
            return m_locks;
        }

        /**** IObjectContent Implementation ****/
        /// <summary>
        /// Gets the focus for the specified object in the panel's content.
        /// </summary>
        public void GetObjectFocus()
        {
            IdBox.SelectAll();
            IdBox.Focus();
        }

        /// <summary>
        /// Retrieves the help info for a specified element in WPF content.
        /// </summary>
        /// <returns>The info ID for the element's specified help content, if available. Otherwise, 0.</returns>
        public int GetContextHelpID()
        {
            return 0;
        }

        /// <summary>
        /// Validates the string entries in this UserControls textbox entries.
        /// </summary>
        /// <param name="msg">Validation error msg, or successful validation msg, returned if entries are all valid.</param>
        /// <returns>True or False if there are validation errors in the bindings</returns>
        private bool IsInvalidFields(out string msg)
        {
            var bindingExpression = IdBox.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression.HasError)
            {
                IdBox.SelectAll();
                IdBox.Focus();
                msg = bindingExpression.ValidationError.ErrorContent.ToString();
                return true;
            }

            msg = "Validation successful.";
            return false;
        }

        #endregion

        #region IXMLExportable, IXMLConvertable Impelmentation, Key Methods
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            // Exports the edit copy, so unapplied changes are included; this needs m_edit to be
            // set.
            return m_edit.Export(xmlDoc);
        }
        public static string[] CreateKeyContent(string projName)
        {
            return new string[] { projName };
        }
        #endregion IXMLExportable, IXMLConvertable Impelmentation, Key Methods

        #region IKeyContent Implementation
        public string[] GetKeyContent()
        {
            // The key is the project name, matching CreateKeyContent and the Project attribute
            // written by Export.
            return new string[] { m_original.Name };
        }
        #endregion IKeyContent Implementation

        #region IXMLConvertable Implementation
        /// <summary>
        /// Used to force-load content into this content manager from its XmlNode content.
        /// </summary>
        public void Import(XmlElement elem)
        {
            try
            {
                // Import only restores which project is shown; the edit copy is not rebuilt until
                // ReadOnly is set to false.
                InitializeContent(elem.GetAttribute("Project"));
            }
            catch (Exception x)
            {
                // Any failure, including a missing Project attribute that yields an empty name, is
                // wrapped as an XML format error.
                throw new XmlException("Unexpected XML format at ProjectStatusContent.Import(XmlElement)", x);
            }
        }
        #endregion IXMLConvertable Implementation

        #region IXMLExportable Implementation
        /// <summary>
        /// Used to export content from this content manager to its XmlNode representation.
        /// </summary>
        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement(nameof(ProjectSettingsContent));
            elem.SetAttribute("Project", m_original.Name);

            return elem;
        }
        #endregion IXMLExportable Implementation

        #region IConfigToolCommand
        // Implement the Command interface.
        // Default command interface impelmentation does nothing.
        public void PerformNewCmd()
        {
        }

        // Default command interface impelmentation does nothing.
        public void PerformDeleteCmd()
        {
        }

        public void PerformEditCmd()
        {
        }

        public void PerformApplyCmd()
        {
        }

        public void PerformCopyCmd()
        {
        }

        public void PerformPasteCmd()
        {
        }

        public void PerformCutCmd()
        {
        }

        public void PerformCloseCmd()
        {
            if (Host != null)
                Host.Close();
        }
        #endregion

        public void ContextHelp_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Help opens first and the access is then logged as an edit command on the current
            // appliance's handler.
            Help.ShowContextHelp(AppContainer.configWindow, ContextIDs.Project_Settings);

            // Log context request.
            string logmsg = $"Help Page: Project Settings, accessed from Project Settings Content page";
            LogMessageEditCommand cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, logmsg);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
        }

        private void OpenTagList(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenAutomationSchema(OpenTagListButton);
        }
    }
}

using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using UserControl = System.Windows.Controls.UserControl;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Represents a user control that allows you to edit zDB2 adapter settings.
    /// </summary>
    public partial class zDB2AdapterContent : UserControl, IConnectionAdapterContent
    {
        /// <summary>
		/// Gets or sets the control managing this control.
		/// </summary>
		private SELLELIN.valreNo.ConfigTool.Content.AdapterControls.ConnectionAdapterControl ParentControl { get; set; }

        /// <summary>
        /// Indicates whether or not to check if this adapter has changed in the paths and endpoints tabs.
        /// </summary>
		public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="zDB2AdapterContent"/> class.
        /// </summary>
        public zDB2AdapterContent()
        {
            // CheckForAdapterChangeInPathsAndEndpoints is left at false here, unlike the WS
            // adapter contents, which set it to true.
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes the control with the specified adapter, which the parent control holds and binds.
        /// </summary>
        /// <param name="a">The adapter to edit.</param>
        /// <param name="parent">The parent control.</param>
        public void InitializeSpecificContent(Adapter a, ConnectionAdapterControl parent)
        {
            this.ParentControl = parent;
            this.ParentControl.HoldAdapter(a, (a as zDB2Adapter)?.DBName, this.ChangeDatabaseName);
        }

        /// <summary>
        /// Gets or sets a value that indicates whether or not the displayed object may be edited.  A value of true indicates that the 
        /// displayed object may be edited; a value of false indicates that the object is read-only.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return this.m_readonly;
            }
            set
            {
                // The Enumerate Database button's enabled state depends on permissions in
                // UserControl_Loaded, not on this value. An editable panel works on a copy of the
                // adapter, or on a new one.
                this.m_readonly = value;
                if (!value)
                {
                    this.ParentControl.m_editAdapter = this.ParentControl.m_editAdapter?.Clone() as zDB2Adapter ?? new zDB2Adapter(AppContainer.Project);
                }
            }
        }
        private bool m_readonly;

        /// <summary>
        /// Gets the ID of the Help topic for this control.
        /// </summary>
        /// <returns>The Help topic ID of this control.</returns>
        public int GetContextHelpID()
        {
            // The help topic ID is fixed for this adapter type.
            return SELLELIN.HelpInterface.ContextIDs.DB2_Adapters;
        }

        /// <summary>
        /// Performs additional validations on the specific content.
        /// </summary>
        public void ValidateSpecificContent()
        {
        }

        /// <summary>
        /// Exports the editable object.
        /// </summary>
        /// <param name="xmlDoc">The Xml document to create the element node in.</param>
        /// <returns>Always null; this adapter type exports no specific content.</returns>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            // Callers must handle a null element, since this adapter has nothing of its own to
            // export.
            return null;
        }

        /// <summary>
        /// Handles a change of the database name in the connection panel's custom field.
        /// </summary>
        /// <param name="newName">The database name.</param>
        public void ChangeDatabaseName(string newName)
        {
            (this.ParentControl.m_editAdapter as zDB2Adapter).DBName = newName;
        }

        /// <summary>
        /// Handles the Click event of the Enumerate Database button: enumerates the adapter, after
        /// applying unsaved changes.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="reArgs">The event arguments.</param>
        public void EnumerateDatabase_Click(object sender, RoutedEventArgs reArgs)
        {
            this.ParentControl.EnumerateDatabase(this.adapterChangesApplied);
        }

        /// <summary>
        /// Enumerates the applied adapter once the changes asked for by EnumerateDatabase_Click are applied.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event arguments.</param>
        public void adapterChangesApplied(object sender, EventArgs e)
        {
            DatabaseEnumeration.ExecuteEnum(this.ParentControl.m_editAdapter as DbAdapter, this.Dispatcher);
            this.ParentControl.EditDlg.ChangesApplied -= new EventHandler(this.adapterChangesApplied);
        }

        /// <summary>
        /// Performs additional processing after the control is loaded, such as disabling controls based on the permissions of the user.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event arguments.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The check runs on Loaded, after the button exists, and only disables it; a user with
            // edit permission keeps the XAML default of enabled.
            if (AppContainer.CheckPermission(ProjectPermission.EDIT) == false)
            {
                this.EnumerateDatabase.IsEnabled = false;
            }
        }
    }
}

using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Windows;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
	/// <summary>
	/// Represents a user control that allows you to edit WS adapter settings.
	/// </summary>
	public partial class WSAdapterContent : UserControl, IAdapterContent
	{
        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        /// <summary>
        /// The web service settings command is added before the caller's command, so the port
        /// change runs first within the same composite command and config version.
        /// </summary>
        public EditCommand CreateAdapterSpecificCommand(Config config, EditCommand cmd)
        {
            CompositeEditCommand compCmd = new CompositeEditCommand(cmd.ConfigVersion);
            // Only the port from the edited adapter is carried into the shared web service
            // settings.
            compCmd.AddCommand(new EditWebServiceSettingsCommand(config, new WebServiceSettings(m_editAdapter.Port))); 
            compCmd.AddCommand(cmd);
            return compCmd;
        }

        /// <summary>
		/// Represents the adapter to edit.
		/// </summary>
        private WSAdapter m_editAdapter;

        /// <summary>
        /// The control managing this control.
        /// </summary>
        private BaseAdapterControl ParentControl;

		/// <summary>
		/// Gets or sets the adapter to edit.
		/// </summary>
		public WSAdapter EditAdapter
        {
            get
            {
                return this.m_editAdapter;
            }
            set
            {
                this.m_editAdapter = value;
                // ParentControl must already be set, which InitializeSpecificContent does before
                // assigning here; setting EditAdapter earlier throws.
                this.ParentControl.m_editAdapter = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WSAdapterContent"/> class.
        /// </summary>
        public WSAdapterContent()
        {
            this.InitializeComponent();
            this.CheckForAdapterChangeInPathsAndEndpoints = true;
        }

        public void InitializeSpecificContent(Adapter a, BaseAdapterControl parent)
        {
            this.ParentControl = parent;
            // A non-WS adapter also ends up as null through the as cast, the same as passing null.
            if (a != null)
                this.EditAdapter = a as WSAdapter;
            else
                this.EditAdapter = null;
            this.DataContext = this.EditAdapter;
        }

        /// <summary>
		/// Indicates whether or not the displayed object is read-only.  true to indicate that the object displayed is read-only
		/// and cannot be edited; otherwise false.
		/// </summary>
		public bool ReadOnly
        {
            get
            {
                return this.m_readonly;
            }
            set
            {
                this.m_readonly = value;
                if (this.m_readonly == false)
                {
                    // Switching to editable replaces the adapter with a clone, or a new uniquely
                    // named "WS" adapter, so edits never touch the loaded object until saved.
                    if (this.EditAdapter != null)
                        this.EditAdapter = this.EditAdapter.Clone() as WSAdapter;
                    else
                    {
                        this.EditAdapter = AppContainer.Config.UIObjectFactory.CreateWSAdapter(AppContainer.Project);
                        this.EditAdapter.Name = StringUtility.GetUniqueName("WS", new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForAdapterNameUsed));
                    }
                    // The port always comes from the config's shared web service settings,
                    // overriding whatever the cloned adapter held.
                    this.EditAdapter.Port = AppContainer.Config.WebServiceSettings.Port;
                    this.DataContext = this.EditAdapter;
                }
            }
        }
        private bool m_readonly;

        /// <summary>
        /// Gets the ID of this adapter's help.
        /// </summary>
        /// <returns>The ID of this adapter's help.</returns>
        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.Web_Service_Adapter;
        }

        /// <summary>
        /// Validates the fields of the adapter, such as the property textbox values.
        /// </summary>
        /// <param name="msg">The message to be displayed if the method fails.</param>
        /// <returns>true, if a field is invalid; otherwise false.</returns>
        public bool IsInvalidFields(out string msg)
        {
            // Only the port is checked; it is bound with ValidatesOnExceptions, so a rejected
            // value shows up as a binding error.
            if (port.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                port.Focus();
                msg = "The port is invalid.";
                return true;
            }

            msg = "Validation successful.";
            return false;
        }

        /// <summary>
        /// Performs additional validations on the specific content.
        /// </summary>
        public void ValidateSpecificContent()
        {
        }

        /// <summary>
        /// Applies changes made.
        /// </summary>
        public void Save()
        {
        }

        /// <summary>
        /// Exports the adapter.
        /// </summary>
        /// <param name="xmlDoc">The Xml document to create the element node in.</param>
        /// <returns>The exported node, independent of the Xml document.</returns>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return this.m_editAdapter.Export(xmlDoc);
        }
	}
}

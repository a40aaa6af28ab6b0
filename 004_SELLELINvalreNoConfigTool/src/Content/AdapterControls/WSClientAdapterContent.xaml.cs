using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
	/// <summary>
	/// Represents a user control that allows you to edit WS client adapter settings.
	/// </summary>
	public partial class WSClientAdapterContent : UserControl, IAdapterContent
	{
        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }
        public EditCommand CreateAdapterSpecificCommand(Config config, EditCommand cmd)
        {
            return cmd;
        }
        /// <summary>
		/// Represents the adapter to edit.
		/// </summary>
        private WSClientAdapter m_editAdapter;

        /// <summary>
        /// The control managing this control.
        /// </summary>
        private BaseAdapterControl ParentControl;

		/// <summary>
		/// Gets or sets the adapter to edit.
		/// </summary>
		public WSClientAdapter EditAdapter
        {
            get
            {
                return this.m_editAdapter;
            }
            set
            {
                this.m_editAdapter = value;
                // ParentControl must already be assigned, which InitializeSpecificContent does
                // first; otherwise this setter throws.
                this.ParentControl.m_editAdapter = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WSClientAdapterContent"/> class.
        /// </summary>
        public WSClientAdapterContent()
        {
            this.InitializeComponent();
            this.CheckForAdapterChangeInPathsAndEndpoints = true;
        }

        public void InitializeSpecificContent(Adapter a, BaseAdapterControl parent)
        {
            this.ParentControl = parent;
            // An adapter of another type becomes null through the as cast, the same as passing
            // null.
            if (a != null)
                this.EditAdapter = a as WSClientAdapter;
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
                    // Becoming editable swaps in a clone or a fresh adapter, so the loaded adapter
                    // stays unchanged while editing.
                    if (this.EditAdapter != null)
                        this.EditAdapter = this.EditAdapter.Clone() as WSClientAdapter;
                    else
                    {
                        this.EditAdapter = AppContainer.Config.UIObjectFactory.CreateWSClientAdapter(AppContainer.Project);
                        // A new adapter gets a unique name based on "WSClient" and a default port
                        // of 2809; a cloned adapter keeps its own port.
                        this.EditAdapter.Name = StringUtility.GetUniqueName("WSClient", new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForAdapterNameUsed));
                        this.EditAdapter.Port = 2809;
                    }
                    // DataContext is reset only when switching to editable; setting ReadOnly to
                    // true leaves the current binding as it is.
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
            return SELLELIN.HelpInterface.ContextIDs.Web_Service_Client_Adapter;
        }

        /// <summary>
        /// Validates the fields of the adapter, such as the property textbox values.
        /// </summary>
        /// <param name="msg">The message to be displayed if the method fails.</param>
        /// <returns>true, if a field is invalid; otherwise false.</returns>
        public bool IsInvalidFields(out string msg)
        {
            // This content has no fields of its own, so it always reports valid.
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

/*
 * Supplies the REST web service client adapter section of an adapter editor.
 * InitializeSpecificContent stores the hosting BaseAdapterControl and binds the given adapter.
 * Setting ReadOnly to false then replaces that adapter with a clone or a new adapter for editing.
 * Each assignment to EditAdapter is also pushed into the parent's m_editAdapter. No extra edit
 * command is added and no field checks are made.
 */
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;
using SELLELIN.Tools;


namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for RESTWSClientAdapterContent.xaml
    /// </summary>
    public partial class RESTWSClientAdapterContent : UserControl, IAdapterContent
    {
        public RESTWSClientAdapter EditAdapter
        {
            get { return m_editAdapter; }
            set 
            { 
                m_editAdapter = value;
                // This requires ParentControl to be set, which InitializeSpecificContent does
                // before its first assignment.
                ParentControl.m_editAdapter = value;
            }
        }
        private RESTWSClientAdapter m_editAdapter;

        private BaseAdapterControl ParentControl;
        private bool m_readonly;

        public RESTWSClientAdapterContent()
        {
            InitializeComponent();
            CheckForAdapterChangeInPathsAndEndpoints = true;
        }

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        #region IAdapterContent Members

        public EditCommand CreateAdapterSpecificCommand(Config config, EditCommand cmd)
        {
            // The client adapter adds nothing of its own, so the caller's command is returned
            // unchanged.
            return cmd;
        }

        public void InitializeSpecificContent(Adapter a, BaseAdapterControl parent)
        {
            ParentControl = parent;

            if (a != null)
            {
                // An adapter of another type becomes null through the as cast.
                EditAdapter = a as RESTWSClientAdapter;
            }
            else
            {
                EditAdapter = null;
            }

            DataContext = EditAdapter;
        }

        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                // Switching to editable clones an existing adapter so the bindings change the
                // copy. Otherwise it creates a new adapter with a name that starts with
                // RESTWSClient and is not yet used in the project.
                if (!m_readonly)
                {
                    if (EditAdapter != null)
                    {
                        EditAdapter = EditAdapter.Clone() as RESTWSClientAdapter;
                    }
                    else
                    {
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreateRESTWSClientAdapter(AppContainer.Project);
                        EditAdapter.Name = StringUtility.GetUniqueName("RESTWSClient",
                                                                       new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForAdapterNameUsed));
                        // Only newly created adapters get this default port; clones keep their
                        // own.
                        EditAdapter.Port = 2809;
                    }

                    DataContext = EditAdapter;
                }
            }
        }


        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.REST_Web_Service_Client_Adapter;
        }

        public bool IsInvalidFields(out string msg)
        {
            // This always reports valid: false here means there are no invalid fields.
            msg = "Validation successful.";
            return false;
        }

        public void ValidateSpecificContent()
        {
        }

        public void Save() { }

        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return m_editAdapter.Export(xmlDoc);
        }

        #endregion
    }
}

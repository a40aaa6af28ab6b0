/*
 * Supplies the REST web service adapter section of an adapter editor. InitializeSpecificContent
 * receives the adapter and the hosting BaseAdapterControl, then setting ReadOnly to false swaps in
 * a clone or a newly created adapter for editing. Each edited adapter is mirrored into the
 * parent's m_editAdapter field and bound as DataContext. The port is read from the config-wide
 * REST web service settings, and CreateAdapterSpecificCommand adds a command that writes it back
 * there. Export serializes whichever edit copy is current.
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
    /// Interaction logic for RESTWSAdapterContent.xaml
    /// </summary>
    public partial class RESTWSAdapterContent : UserControl, IAdapterContent
    {
        public RESTWSAdapter EditAdapter
        {
            get { return m_editAdapter; }
            // This setter writes through ParentControl, so InitializeSpecificContent must have
            // assigned the parent first; otherwise the setter dereferences null.
            set 
            { 
                m_editAdapter = value;
                ParentControl.m_editAdapter = value;
            }
        }
        private RESTWSAdapter m_editAdapter;

        private BaseAdapterControl ParentControl;
        private bool m_readonly;

        public RESTWSAdapterContent()
        {
            InitializeComponent();
            CheckForAdapterChangeInPathsAndEndpoints = true;
        }

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        #region IAdapterContent Members

        public EditCommand CreateAdapterSpecificCommand(Config config, EditCommand cmd)
        {
            CompositeEditCommand compCmd = new CompositeEditCommand(cmd.ConfigVersion);
            // The port belongs to the shared settings as well as the adapter, so a settings
            // command holding the edited port is added ahead of the caller's command in one
            // composite.
            compCmd.AddCommand(new EditRESTWebServiceSettingsCommand(config, new RESTWebServiceSettings(m_editAdapter.Port)));
            compCmd.AddCommand(cmd);
            return compCmd;
        }

        public void InitializeSpecificContent(Adapter a, BaseAdapterControl parent)
        {
            ParentControl = parent;

            // An adapter of another type also ends up as null here, because of the as cast.
            if (a != null)
            {
                EditAdapter = a as RESTWSAdapter;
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
                // Only the switch to editable does any work; setting true just stores the flag and
                // leaves the bound adapter as it is.
                if (!m_readonly)
                {
                    if (EditAdapter != null)
                    {
                        // Editing a clone keeps the adapter passed to InitializeSpecificContent
                        // from being changed by the bindings.
                        EditAdapter = EditAdapter.Clone() as RESTWSAdapter;
                    }
                    else
                    {
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreateRESTWSAdapter(AppContainer.Project);
                        // GetUniqueName asks the project's name check for a name starting with
                        // RESTWS that no other adapter uses.
                        EditAdapter.Name = StringUtility.GetUniqueName("RESTWS", 
                                                                       new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForAdapterNameUsed));
                    }

                    // Both branches overwrite the port with the current config-wide setting, so
                    // the field always starts from the shared value.
                    EditAdapter.Port = AppContainer.Config.RESTWebServiceSettings.Port;
                    DataContext = EditAdapter;
                }
            }
        }


        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.REST_Web_Service_Adapter;
        }

        public bool IsInvalidFields(out string msg)
        {
            // This relies on the validation rules of the port text binding. A true return means
            // the fields are invalid, which is the opposite sense of Valid in the endpoint
            // controls.
            if (port.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                port.Focus();
                msg = "The port is invalid.";
                return true;
            }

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

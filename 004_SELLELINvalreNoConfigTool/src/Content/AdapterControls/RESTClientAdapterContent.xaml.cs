/*
 * Edits the port, SSL and authentication settings of a REST client adapter inside a
 * BaseAdapterControl, in the same way as MqttAdapterContent. The parent given to
 * InitializeSpecificContent receives every EditAdapter assignment. Switching read-only off moves
 * editing to a clone, or to a new adapter with a unique name. The password, which has no binding,
 * is filled on load and copied back in Save. The authentication choices are the values of
 * RESTClientAdapter.EAuthType.
 */
using System;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Adapters;
using System.Xml;
using SELLELIN.Tools;


namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for RESTClientAdapterContent.xaml: port, SSL and authentication of a
    /// REST client adapter.
    /// </summary>
    public partial class RESTClientAdapterContent : UserControl, IAdapterContent
    {
        public RESTClientAdapter EditAdapter
        {
            get { return m_editAdapter; }
            set 
            { 
                m_editAdapter = value;
                // Needs ParentControl, so InitializeSpecificContent must have run first.
                ParentControl.m_editAdapter = value;
            }
        }
        private RESTClientAdapter m_editAdapter;

        private BaseAdapterControl ParentControl;
        private bool m_readonly;

        public RESTClientAdapterContent()
        {
            InitializeComponent();
            // The combo box lists every EAuthType value and is filled once, before any adapter is
            // bound.
            authType.ItemsSource = Enum.GetValues(typeof(RESTClientAdapter.EAuthType));
            CheckForAdapterChangeInPathsAndEndpoints = true;
        }

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        #region IAdapterContent Members

        public EditCommand CreateAdapterSpecificCommand(Config config, EditCommand cmd)
        {
            // Returns the given command unchanged.
            return cmd;
        }

        public void InitializeSpecificContent(Adapter a, BaseAdapterControl parent)
        {
            ParentControl = parent;

            if (a != null)
            {
                // An adapter of any other type becomes null through the cast, which leaves the
                // fields unbound.
                EditAdapter = a as RESTClientAdapter;
            }
            else
            {
                EditAdapter = null;
            }

            DataContext = EditAdapter;
            password.Password = (EditAdapter != null) ? EditAdapter.Password : "";
        }

        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                port.IsEnabled = !m_readonly;
                useSSL.IsEnabled = !m_readonly;
                authType.IsEnabled = !m_readonly;
                username.IsEnabled = !m_readonly;
                password.IsEnabled = !m_readonly;
                token.IsEnabled = !m_readonly;
                certName.IsEnabled = !m_readonly;
                // Each switch to editable replaces EditAdapter. It becomes a clone of the current
                // adapter or, with none, a new project adapter named from the base "RESTClient",
                // so the adapter that was passed in is not edited through this control.
                if (!m_readonly)
                {
                    if (EditAdapter != null)
                    {
                        EditAdapter = EditAdapter.Clone() as RESTClientAdapter;
                    }
                    else
                    {
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreateRESTClientAdapter(AppContainer.Project);
                        EditAdapter.Name = StringUtility.GetUniqueName("RESTClient",
                                                                       new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForAdapterNameUsed));
                    }

                    DataContext = EditAdapter;
                    // Refilled because the password box is not bound to the new instance.
                    password.Password = EditAdapter.Password;
                }
            }
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.REST_Client_Adapter;
        }

        public bool IsInvalidFields(out string msg)
        {
            msg = "Validation successful.";
            // False means no field is invalid; nothing is checked.
            return false;
        }

        public void ValidateSpecificContent()
        {
        }

        /// <summary>
        /// The password box cannot be bound, so its text is copied to the adapter here.
        /// </summary>
        public void Save()
        {
            if (m_editAdapter != null)
                m_editAdapter.Password = password.Password;
        }

        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            // Exports the current edit copy; the password reaches it only through Save.
            return m_editAdapter.Export(xmlDoc);
        }

        #endregion
    }
}

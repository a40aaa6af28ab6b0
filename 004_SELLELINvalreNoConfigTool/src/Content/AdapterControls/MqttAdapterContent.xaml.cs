/*
 * Edits the broker and login settings of an MQTT adapter for a BaseAdapterControl, which must
 * first pass itself to InitializeSpecificContent. Every assignment to EditAdapter is copied into
 * that parent's m_editAdapter, so both refer to the same adapter. Turning read-only off swaps in a
 * clone of the adapter, or a newly created one with a unique name, and rebinds, so edits touch
 * that copy and not the adapter that was loaded. The password box is filled by hand and copied
 * back in Save. The advanced button opens a dialog pane with the protocol and certificate settings
 * and copies them back when it closes accepted.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Adapters;
using System.Xml;
using SELLELIN.Tools;


namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for MqttAdapterContent.xaml: the broker and login settings of an MQTT
    /// adapter; the protocol and certificate settings are edited in MqttAdvAdapterControl.
    /// </summary>
    public partial class MqttAdapterContent : UserControl, IAdapterContent
    {
        /// <summary>
        /// The setter dereferences ParentControl, so it may only run after
        /// InitializeSpecificContent has stored the parent.
        /// </summary>
        public MqttAdapter EditAdapter
        {
            get { return m_editAdapter; }
            set 
            { 
                m_editAdapter = value;
                ParentControl.m_editAdapter = value;
            }
        }
        private MqttAdapter m_editAdapter;

        private BaseAdapterControl ParentControl;
        private bool m_readonly;
        /// <summary>
        /// Non-null while the advanced dialog is open; it blocks a second dialog and is cleared
        /// when that pane closes.
        /// </summary>
        private MqttAdvAdapterControl m_advControl;

        public MqttAdapterContent()
        {
            InitializeComponent();
            CheckForAdapterChangeInPathsAndEndpoints = true;
        }

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        #region IAdapterContent Members

        public EditCommand CreateAdapterSpecificCommand(Config config, EditCommand cmd)
        {
            // The given command is returned unchanged; the MQTT settings add nothing to it.
            return cmd;
        }

        public void InitializeSpecificContent(Adapter a, BaseAdapterControl parent)
        {
            ParentControl = parent;

            // An adapter of another type also becomes null through the cast.
            if (a != null)
            {
                EditAdapter = a as MqttAdapter;
            }
            else
            {
                EditAdapter = null;
            }

            DataContext = EditAdapter;
            // The password is filled here rather than through DataContext, and is empty when there
            // is no adapter.
            password.Password = (EditAdapter != null) ? EditAdapter.Password : "";
        }

        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                host.IsEnabled = !m_readonly;
                port.IsEnabled = !m_readonly;
                cloudIoT.IsEnabled = !m_readonly;
                deviceID.IsEnabled = !m_readonly;
                username.IsEnabled = !m_readonly;
                password.IsEnabled = !m_readonly;
                // Only the switch to editable touches the adapter. Each assignment of false
                // replaces EditAdapter with a clone of the current one or, with no adapter, a new
                // project adapter, so the adapter that was loaded is not edited here. Switching
                // back to read-only keeps the current copy.
                if (!m_readonly)
                {
                    if (EditAdapter != null)
                    {
                        EditAdapter = EditAdapter.Clone() as MqttAdapter;
                    }
                    else
                    {
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreateMqttAdapter(AppContainer.Project);
                        // Named from the base "Mqtt" by GetUniqueName, which is given the
                        // project's adapter-name check.
                        EditAdapter.Name = StringUtility.GetUniqueName("Mqtt",
                                                                       new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForAdapterNameUsed));
                    }

                    // Rebinds to the new instance and refills the password box, which is not bound
                    // to it.
                    DataContext = EditAdapter;
                    password.Password = EditAdapter.Password;
                }
            }
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.MQTT_Adapter;
        }

        public bool IsInvalidFields(out string msg)
        {
            msg = "Validation successful.";
            // False means no field is invalid; nothing is checked, and the message is set anyway.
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
            // Exports whatever EditAdapter holds now, which is the clone once editing has begun;
            // the password box text reaches it only through Save.
            return m_editAdapter.Export(xmlDoc);
        }

        #endregion

        /// <summary>
        /// Opens the protocol and certificate settings with the adapter's current values; they are
        /// copied back when the dialog is accepted.
        /// </summary>
        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while a dialog is already open or when there is no adapter.
            if (m_advControl != null || m_editAdapter == null)
                return;

            m_advControl = new MqttAdvAdapterControl();
            m_advControl.MqttVersion = m_editAdapter.MqttVersion;
            m_advControl.EnableSslTls = m_editAdapter.EnableSslTls;
            m_advControl.Protocol = m_editAdapter.Protocol;
            m_advControl.NoCertificate = m_editAdapter.NoCertificate;
            m_advControl.CaSignedServerCertificate = m_editAdapter.CaSignedServerCertificate;
            m_advControl.CaCertificateFile = m_editAdapter.CaCertificateFile;
            m_advControl.UserCertificates = m_editAdapter.UserCertificates;
            m_advControl.CASignedCertCer = m_editAdapter.CASignedCertCer;
            m_advControl.UserCertCer = m_editAdapter.UserCertCer;
            m_advControl.UserCertPfx = m_editAdapter.UserCertPfx;
            // The dialog gets the same read-only state, and its results are dropped on close while
            // this control is read-only.
            m_advControl.ReadOnly = m_readonly;

            ViewPane pane = AppContainer.configWindow.OpenDialog("Advanced MQTT Adapter Settings", m_advControl);
            // InitializeContent runs after the control has been placed in the opened pane, and
            // receives the adapter name.
            m_advControl.InitializeContent(m_editAdapter.Name);
            pane.Closed += AdvancedPane_Closed;
        }

        private void AdvancedPane_Closed(object sender, RoutedEventArgs e)
        {
            (sender as ViewPane).Closed -= AdvancedPane_Closed;
            // ChangesAccepted must be exactly true; false or any other value leaves the adapter
            // untouched. The same ten settings that Advanced_Click copied out are copied back.
            if (m_advControl.ChangesAccepted == true && !m_readonly)
            {
                m_editAdapter.MqttVersion = m_advControl.MqttVersion;
                m_editAdapter.EnableSslTls = m_advControl.EnableSslTls;
                m_editAdapter.Protocol = m_advControl.Protocol;
                m_editAdapter.NoCertificate = m_advControl.NoCertificate;
                m_editAdapter.CaSignedServerCertificate = m_advControl.CaSignedServerCertificate;
                m_editAdapter.CaCertificateFile = m_advControl.CaCertificateFile;
                m_editAdapter.UserCertificates = m_advControl.UserCertificates;
                m_editAdapter.CASignedCertCer = m_advControl.CASignedCertCer;
                m_editAdapter.UserCertCer = m_advControl.UserCertCer;
                m_editAdapter.UserCertPfx = m_advControl.UserCertPfx;
            }
            // Cleared in every case, so the advanced button can open a new dialog.
            m_advControl = null;
        }
    }
}

/*
 * Supplies the adapter-specific fields for a JMS/XMS connection adapter inside a
 * ConnectionAdapterControl. InitializeSpecificContent must run first: it sets ParentControl, which
 * the EditAdapter setter writes to, binds the adapter and hides the parent's Validate button.
 * Setting ReadOnly to false then swaps in a clone of the adapter, or a new adapter filled with
 * defaults, and keeps the parent's reference in step. ValidateSpecificContent throws on the first
 * rule that fails. The selection handler keeps the server type and protocol consistent with the
 * chosen initial context factory.
 */
using System.Windows;
using System.Windows.Controls;

using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class JMSXMSAdapterContent : UserControl, IConnectionAdapterContent
    {
        #region Properties
        /// <summary>
        /// These constants are the defaults for a new adapter, and the values that validation and
        /// the selection handler compare against.
        /// </summary>
        private const string XMS_INITIAL_CONTEXT_FACTORY = "BootstrapBasicMessaging";
        private const string XMS_TYPE_VERSION = "WebSphere Application Server 6.x, 7.x (XMS)";
        private const string XMS_PROTOCOL = "InboundBasicMessaging";
        private const string XMS_BUS = "myBus";

        /// <summary>
        /// Used when any factory other than XMS_INITIAL_CONTEXT_FACTORY is selected.
        /// </summary>
        private const string UNKNOWN_TYPE_VERSION = "Unknown Application Server";
        private const string UNKNOWN_PROTOCOL = "unknown";

        private bool m_readonly;


        // The adapter we are editing
        private JmsXMSAdapter m_editAdapter;
        private JmsXMSAdapter EditAdapter
        {
            get { return m_editAdapter; }
            // Mirrors every assignment into the parent's field so both refer to the same adapter;
            // ParentControl must be set first, or this throws NullReferenceException.
            set { m_editAdapter = value; ParentControl.m_editAdapter = value; }
        }

        // Parent control 
        private ConnectionAdapterControl ParentControl { get; set; }

        #endregion Properties

        public JMSXMSAdapterContent()
        {
            this.InitializeComponent();
        }

        #region Public Methods

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        public void InitializeSpecificContent(Adapter a, ConnectionAdapterControl parent)
        {
            ParentControl = parent;

            // Tell parent whether or not to validate paths and endpoints (only need to do this when the
            //  adapter subtype is changed)
            CheckForAdapterChangeInPathsAndEndpoints = true;

            // The as-cast leaves EditAdapter null for an adapter of another type, the same as for
            // a null argument.
            if (a != null)
            {
                // Remember adapter
                EditAdapter = a as JmsXMSAdapter;
            }
            else
            {
                EditAdapter = null;
            }
            this.DataContext = EditAdapter;

            // don't validate
            ParentControl.Validate.Visibility = System.Windows.Visibility.Hidden;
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
                // Disable all controls on this content if read only
                this.initialContextFactory.IsEnabled = !m_readonly;
                this.protocol.IsEnabled = !m_readonly;
                this.bus.IsEnabled = !m_readonly;

                // Create a new adapter if not read only, copy the existing adapter if there is one
                if (!m_readonly)
                {
                    if (EditAdapter != null)
                        EditAdapter = EditAdapter.Clone() as JmsXMSAdapter;
                    else
                    {
                        // New adapter: its name is made unique against the project's adapter names
                        // starting from "JMSXMS", and the port and XMS values are filled with
                        // defaults.
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreateJmsXMSAdapter(AppContainer.Project);
                        EditAdapter.Name = StringUtility.GetUniqueName("JMSXMS",
                            AppContainer.Project.CheckForAdapterNameUsed);
                        EditAdapter.Port = 7276;
                        EditAdapter.InitialContextFactory = XMS_INITIAL_CONTEXT_FACTORY;
                        EditAdapter.AppSvrTypeVer = XMS_TYPE_VERSION;
                        EditAdapter.Protocol = XMS_PROTOCOL;
                        EditAdapter.Bus = XMS_BUS;
                    }
                    // Rebinds so the controls edit the clone or the new adapter instead of the
                    // previous object.
                    this.DataContext = EditAdapter;
                }
            }
        }

        /// <summary>
        /// Checks run in this order: factory present, licence, protocol present, protocol matching
        /// the XMS factory, bus present. Each failure throws at once.
        /// </summary>
        public void ValidateSpecificContent()
        {
            if (string.IsNullOrEmpty(m_editAdapter.InitialContextFactory))
            {
                throw new MissingNameException("The Provider Endpoint was not specified for your JMS adapter.");
            }
            
            // The licence option is required only for the XMS factory; any other factory value
            // passes this check.
            if(m_editAdapter.InitialContextFactory ==   XMS_INITIAL_CONTEXT_FACTORY
               && ! AppContainer.CurAppliance.licenseInfo.Options.ContainsKey("JMS (XMS)"))
                throw new ValidationException(
                    "JMS is not licensed for WebSphere Application Server 6.x, 7.x (XMS)");
            
            

            if (string.IsNullOrEmpty(m_editAdapter.Protocol))
            {
                throw new MissingNameException("The Transport Chain was not specified for your JMS adapter.");
            }
            // A substring test, so a protocol such as "InboundBasicMessagingSecure" also passes
            // for the XMS factory.
            if(m_editAdapter.InitialContextFactory ==   XMS_INITIAL_CONTEXT_FACTORY
               && ! (m_editAdapter.Protocol.Contains(XMS_PROTOCOL)))
                throw new ValidationException(
                    "The Transport Chain must be appropriate for WebSphere Application Server 6.x, 7.x (XMS) (e.g., InboundBasicMessaging)");
        

            if (string.IsNullOrEmpty(m_editAdapter.Bus))
            {
                throw new MissingNameException("The Service Bus was not specified for your JMS adapter.");
            }
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.JMS_Adapter;
        }
        public System.Xml.XmlElement ExportEditableObject(System.Xml.XmlDocument xmlDoc)
        {
            return m_editAdapter.Export(xmlDoc);
        }

        #endregion Public Methods

        private void initialContextFactory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Assumes that the added item is a ComboBoxItem; nothing is done when the selection
            // is cleared, e.g. by text typed into the box.
            if (e.AddedItems.Count == 0)
                return;
            // Compares the text of the chosen item exactly with the XMS factory name.
            if(string.Compare ((e.AddedItems[0]  as ComboBoxItem).Content.ToString(),
                XMS_INITIAL_CONTEXT_FACTORY) == 0 )
            {
                this.appsvrTypeVer.Text = XMS_TYPE_VERSION;
                // An existing protocol that already contains XMS_PROTOCOL is kept; otherwise both
                // the text box and the adapter are overwritten.
                if(! this.protocol.Text.Contains(XMS_PROTOCOL ))
                {
                    this.EditAdapter.Protocol = protocol.Text = XMS_PROTOCOL;
                }
            }
            else
            {
                this.appsvrTypeVer.Text = UNKNOWN_TYPE_VERSION;
                // Any other factory resets the adapter's protocol to UNKNOWN_PROTOCOL; the
                // protocol text box is not set directly here.
                this.EditAdapter.Protocol = UNKNOWN_PROTOCOL;
            }
        }
    }
}

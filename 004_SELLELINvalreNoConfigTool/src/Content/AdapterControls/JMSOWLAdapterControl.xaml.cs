/*
 * Supplies the JMS OWL settings panel that a ConnectionAdapterControl hosts when it edits a
 * connection adapter. InitializeSpecificContent must run first. It stores the parent and binds the
 * adapter, and every later assignment to EditAdapter also writes the parent's m_editAdapter, so
 * the two always hold the same instance. Turning ReadOnly off moves editing onto a clone of that
 * adapter, or onto a new adapter with OWL defaults when there is none. The factory combo box keeps
 * the server type and protocol in step with the chosen factory. ValidateSpecificContent and
 * ExportEditableObject both work on the current edit adapter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.Tools;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class JMSOWLAdapterContent : UserControl, IConnectionAdapterContent
    {

        /// <summary>
        /// Backing field shared with the parent through the EditAdapter setter;
        /// ValidateSpecificContent and ExportEditableObject read it directly.
        /// </summary>
        JmsOWLAdapter m_editAdapter;
        private JmsOWLAdapter EditAdapter
        {
            get
            { return m_editAdapter; }
            set
            {
                m_editAdapter = value;
                // Throws if ParentControl is still null, so nothing may assign EditAdapter before
                // InitializeSpecificContent has set the parent.
                ParentControl.m_editAdapter = value;
            }
        }

        private ConnectionAdapterControl ParentControl { get; set; }

        private const string OWL_INITIAL_CONTEXT_FACTORY = "weblogic.jndi.WLInitialContextFactory";
        private const string OWL_TYPE_VERSION = "Oracle WebLogic Server 10.3";
        private const string OWL_PROTOCOL = "t3";

        private const string UNKNOWN_TYPE_VERSION = "Unknown Application Server";
        private const string UNKNOWN_PROTOCOL = "unknown";

        public JMSOWLAdapterContent()
        {
            InitializeComponent();
        }

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        public void InitializeSpecificContent(Adapter a, ConnectionAdapterControl parent)
        {
            ParentControl = parent;
            CheckForAdapterChangeInPathsAndEndpoints = true;
            // The "as" cast also gives null when the adapter is of another type, so EditAdapter
            // can be null on either branch.
            if (a != null)
                EditAdapter = a as JmsOWLAdapter;
            else
                EditAdapter = null;
            DataContext = EditAdapter;
            // The parent's Validate button is hidden while this content is shown.
            ParentControl.Validate.Visibility = Visibility.Hidden;
        }

        private bool m_readonly;
        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                initialContextFactory.IsEnabled = !m_readonly;
                protocol.IsEnabled = !m_readonly;

                // Leaving read-only mode gives the bindings a fresh object: the result of Clone
                // when an adapter exists, otherwise a newly created one.
                if (!m_readonly)
                {
                    if (EditAdapter != null)
                        EditAdapter = EditAdapter.Clone() as JmsOWLAdapter;
                    else
                    {
                        // A new adapter gets a project-unique name built from the "JMSOWL" prefix
                        // and checked against used adapter names, port 7001, and the OWL factory,
                        // server type and protocol.
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreateJmsOWLAdapter(AppContainer.Project);
                        EditAdapter.Name = StringUtility.GetUniqueName("JMSOWL", AppContainer.Project.CheckForAdapterNameUsed);
                        EditAdapter.Port = 7001;
                        EditAdapter.InitialContextFactory = OWL_INITIAL_CONTEXT_FACTORY;
                        EditAdapter.AppSvrTypeVer = OWL_TYPE_VERSION;
                        EditAdapter.Protocol = OWL_PROTOCOL;
                    }
                    // DataContext is reset so the bindings follow the new instance instead of the
                    // one set in InitializeSpecificContent.
                    DataContext = EditAdapter;
                }
            }
        }

        /// <summary>
        /// Assumes the first added item is a ComboBoxItem; an event with no added items is ignored.
        /// </summary>
        private void initialContextFactory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
                return;
            if (String.Compare((e.AddedItems[0] as ComboBoxItem).Content.ToString(), OWL_INITIAL_CONTEXT_FACTORY) == 0)
            {
                appsvrTypeVer.Text = OWL_TYPE_VERSION;
                // The protocol is replaced only when it does not contain "t3". For example, "t3s"
                // is kept as it is, while "http" becomes "t3" in both the box and the adapter.
                if (!protocol.Text.Contains(OWL_PROTOCOL))
                    EditAdapter.Protocol = protocol.Text = OWL_PROTOCOL;
            }
            else
            {
                // Any factory other than the OWL one labels the server type as unknown and sets
                // the adapter's protocol to "unknown".
                appsvrTypeVer.Text = UNKNOWN_TYPE_VERSION;
                EditAdapter.Protocol = UNKNOWN_PROTOCOL;
            }
        }

        public void ValidateSpecificContent()
        {
            // The checks run in this order: factory present, OWL license option, protocol present,
            // protocol suitable for OWL. The first failure throws, so the caller sees one problem
            // at a time.
            if (String.IsNullOrEmpty(m_editAdapter.InitialContextFactory))
                throw new MissingNameException("The Initial Context Factory was not specified for your JMS adapter.");

            //check & warn for OWL license
            if (m_editAdapter.InitialContextFactory == OWL_INITIAL_CONTEXT_FACTORY && !AppContainer.CurAppliance.licenseInfo.Options.ContainsKey("JMS (OWL)"))
                throw new ValidationException("JMS is not licensed for " + OWL_TYPE_VERSION);

            // Reached only after the license check, so an unlicensed OWL factory is reported
            // before a missing protocol.
            if (String.IsNullOrEmpty(m_editAdapter.Protocol))
                throw new MissingNameException("The Protocol was not specified for your JMS adapter.");

            //check & warn if admin protocol isn't correct for OWL
            if (m_editAdapter.InitialContextFactory == OWL_INITIAL_CONTEXT_FACTORY && !m_editAdapter.Protocol.Contains(OWL_PROTOCOL))
                throw new ValidationException("The Protocol must be appropriate for " + OWL_TYPE_VERSION + " (e.g., " + OWL_PROTOCOL + ")");
        }

        public int GetContextHelpID()
        {
            // Every JMS OWL adapter maps to the shared JMS adapter help topic.
            return SELLELIN.HelpInterface.ContextIDs.JMS_Adapter;
        }

        public System.Xml.XmlElement ExportEditableObject(System.Xml.XmlDocument xmlDoc)
        {
            // Exports the adapter currently being edited, which after ReadOnly is turned off is
            // the clone or new adapter, not the one passed in.
            return m_editAdapter.Export(xmlDoc);
        }
    }
}

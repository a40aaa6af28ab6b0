/*
 * Edits a JMS connection adapter that targets one of three application-server families, each
 * identified by its initial context factory class name: WebSphere, JBoss or GlassFish.
 * InitializeSpecificContent stores the parent ConnectionAdapterControl, and the EditAdapter
 * property mirrors every new adapter into the parent's m_editAdapter. Leaving read-only mode swaps
 * in a clone, or a new adapter preset for WebSphere. Picking a factory updates the type label, the
 * example text and, when needed, the protocol. ValidateSpecificContent then checks the factory,
 * the license option for that family, the protocol format and the timeout binding, throwing on the
 * first failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.InterfaceControls;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
	/// <summary>
	/// Interaction logic for JMSAdapterContent.xaml
	/// </summary>
	public partial class JMSAdapterContent : UserControl, IConnectionAdapterContent
	{
        /// <summary>
        /// These are prefixes of protocol strings. Validation accepts them for the WebSphere
        /// factory, and they make protocol_SelectionChanged disable the host and port inputs.
        /// </summary>
        public const string WAS_CORBALOC = "corbaloc";
        public const string WAS_CORBANAME = "corbaname";

        /// <summary>
        /// protocol_SelectionChanged reaches the host and port inputs through this public field;
        /// while it is null, that handler does nothing.
        /// </summary>
        public ConnectionAdapterControl cac;

        private JmsAdapter m_editAdapter;
        /// <summary>
        /// The setter dereferences ParentControl, so it can only be used after
        /// InitializeSpecificContent has stored the parent.
        /// </summary>
        private JmsAdapter EditAdapter
        {
            get
            {
                return m_editAdapter;
            }

            set
            {
                m_editAdapter = value;
                ParentControl.m_editAdapter = value;
            }
        }

		private bool m_readonly = false;

        #region Edit Adapter Types Values

        private const string WAS_INITIAL_CONTEXT_FACTORY = "com.ibm.websphere.naming.WsnInitialContextFactory";
        private const string WAS_TYPE_VERSION = "WebSphere Application Server 6.1, 7.0";
        private const string WAS_PROTOCOL = "iiop";
        /// <summary>
        /// This text is shown in exampleProtocol when the WebSphere factory is picked; the JBoss
        /// and GlassFish example strings are used the same way.
        /// </summary>
        private const string WAS_EXAMPLE_PROTOCOL = "Examples:  iiop -or- corbaloc::host1:port,:host2:port";

        private const string JBOSS_INITIAL_CONTEXT_FACTORY = "org.jnp.interfaces.NamingContextFactory";
        private const string JBOSS_TYPE_VERSION = "JBoss Application Server 4.3, 5.0, 5.1";
        /// <summary>
        /// The Red Hat EAP labels appear only in validation messages; for the JBoss factory, the
        /// selection handler shows JBOSS_TYPE_VERSION.
        /// </summary>
        private const string JBOSSRH4_3_0_GA_CP02_TYPE_VERSION = "JBoss Red Hat EAP 4.3.0.GA CP02";
        private const string JBOSSRH4_3_0_GA_CP04_TYPE_VERSION = "JBoss Red Hat EAP 4.3.0.GA CP04";
        private const string JBOSSRH4_3_0_GA_CP08_TYPE_VERSION = "JBoss Red Hat EAP 4.3.0.GA CP08";
        private const string JBOSSRH5_0_0_GA_TYPE_VERSION = "JBoss Red Hat EAP 5.0.0.GA";
        private const string JBOSSRH5_1_0_GA_TYPE_VERSION = "JBoss Red Hat EAP 5.1.0.GA";
        private const string JBOSS_PROTOCOL = "jnp";
        private const string JBOSS_EXAMPLE_PROTOCOL = "Example:  jnp";

        private const string GF_INITIAL_CONTEXT_FACTORY = "com.sun.enterprise.naming.SerialInitContextFactory";
        private const string GF3_1_1_TYPE_VERSION = "GlassFish Server 3.1";
        /// <summary>
        /// This is the same text as WAS_PROTOCOL, but GlassFish validation checks it by exact
        /// equality only, with no corbaloc or corbaname forms allowed.
        /// </summary>
        private const string GF_PROTOCOL = "iiop";
        private const string GF_EXAMPLE_PROTOCOL = "Example:  iiop";

        private const string UNKNOWN_TYPE_VERSION = "Unknown Application Server";
        private const string UNKNOWN_PROTOCOL = "unknown";
        private ConnectionAdapterControl ParentControl { get; set; }

        #endregion

        public JMSAdapterContent()
        {
            this.InitializeComponent();
        }

        #region IConnectionAdapterContent Members

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        public void InitializeSpecificContent(Adapter a, ConnectionAdapterControl parent)
        {
            ParentControl = parent;
            CheckForAdapterChangeInPathsAndEndpoints = true;

            // An adapter of another type becomes null here, because the as cast yields null
            // instead of throwing.
            if (a != null)
            {
                EditAdapter = (a as JmsAdapter);
            }
            else
            {
                EditAdapter = null;
            }
            this.DataContext = EditAdapter;

            ParentControl.Validate.Visibility = System.Windows.Visibility.Hidden;
        }

		public bool ReadOnly
		{
			get { return m_readonly; }
			set
			{
				m_readonly = value;

				initialContextFactory.IsEnabled = !m_readonly;
                protocol.IsEnabled = !m_readonly;
                orbTO.IsEnabled = !m_readonly;

                // Setting ReadOnly to true only disables the three inputs; only the switch to
                // editable replaces the bound adapter.
                if (m_readonly == false)
                {
                    if (EditAdapter != null)
                    {
                        EditAdapter = EditAdapter.Clone() as JmsAdapter;
                    }
                    else
                    {
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreateJmsAdapter(AppContainer.Project);

                        EditAdapter.Name = Tools.StringUtility.GetUniqueName("JMS", AppContainer.Project.CheckForAdapterNameUsed);
                        // A new adapter starts with the WebSphere factory, type label and
                        // protocol, plus fixed default timeout and port values.
                        EditAdapter.OrbTO = 120;
                        EditAdapter.Port = 2809;
                        EditAdapter.InitialContextFactory = WAS_INITIAL_CONTEXT_FACTORY;
                        EditAdapter.AppSvrTypeVer = WAS_TYPE_VERSION;
                        EditAdapter.Protocol = WAS_PROTOCOL;
                    }

                    this.DataContext = EditAdapter;
                }
            }
		}

        public void ValidateSpecificContent()
        {
            // A JMS adapter must have an Initial Context Factory class name
            if (string.IsNullOrEmpty(m_editAdapter.InitialContextFactory))
            {
                throw new MissingNameException("The Initial Context Factory was not specified for your JMS adapter.");
            }
            else  // verify against license (WAS vs. JBoss vs. GF)
            {
                // Each family needs its own license option; a factory that matches none of the
                // three constants skips the license check entirely.
                if (m_editAdapter.InitialContextFactory == WAS_INITIAL_CONTEXT_FACTORY)
                {
                    if (!AppContainer.CurAppliance.licenseInfo.Options.ContainsKey("JMS (WAS)"))
                        throw new ValidationException(string.Format("JMS is not licensed for {0}", WAS_TYPE_VERSION));
                }
                else if (m_editAdapter.InitialContextFactory == JBOSS_INITIAL_CONTEXT_FACTORY)
                {
                    // JBoss passes if any one of its six license options is present, and fails
                    // only when all six are absent.
                    if (!AppContainer.CurAppliance.licenseInfo.Options.ContainsKey("JMS (JBoss)") &&
                        !AppContainer.CurAppliance.licenseInfo.Options.ContainsKey("JMS (JBoss RH EAP 4.3.0.GA CP02)") &&
                        !AppContainer.CurAppliance.licenseInfo.Options.ContainsKey("JMS (JBoss RH EAP 4.3.0.GA CP04)") &&
                        !AppContainer.CurAppliance.licenseInfo.Options.ContainsKey("JMS (JBoss RH EAP 4.3.0.GA CP08)") &&
                        !AppContainer.CurAppliance.licenseInfo.Options.ContainsKey("JMS (JBoss RH EAP 5.0.0.GA)") &&
                        !AppContainer.CurAppliance.licenseInfo.Options.ContainsKey("JMS (JBoss RH EAP 5.1.0.GA)"))

                        throw new ValidationException(string.Format("JMS is not licensed for {0}, {1}, {2}, {3}, {4} nor {5}", 
                            JBOSS_TYPE_VERSION,
                            JBOSSRH4_3_0_GA_CP02_TYPE_VERSION,
                            JBOSSRH4_3_0_GA_CP04_TYPE_VERSION,
                            JBOSSRH4_3_0_GA_CP08_TYPE_VERSION,
                            JBOSSRH5_0_0_GA_TYPE_VERSION,
                            JBOSSRH5_1_0_GA_TYPE_VERSION));
                }
                else if (m_editAdapter.InitialContextFactory == GF_INITIAL_CONTEXT_FACTORY)
                {
                    if (!AppContainer.CurAppliance.licenseInfo.Options.ContainsKey("JMS (GF 3.1.1)"))
                        throw new ValidationException(string.Format("JMS is not licensed for {0}", GF3_1_1_TYPE_VERSION));
                }
            } // end else verify against license

            // A JMS adapter must have a Protocol
            // The Protocol is determined by which app server the user chooses
            if (string.IsNullOrEmpty(m_editAdapter.Protocol))
            {
                throw new MissingNameException("The Protocol was not specified for your JMS adapter.");
            }
            else // verify that the Protocol is appropriate for the initial context factory
            {
                // WebSphere accepts the plain protocol or any string that starts with a prefix.
                // For example, "corbaloc::host1:2809" passes, while "IIOP" fails because these
                // comparisons are case-sensitive.
                if (m_editAdapter.InitialContextFactory == WAS_INITIAL_CONTEXT_FACTORY)
                {
                    if (!m_editAdapter.Protocol.StartsWith(WAS_CORBALOC) && !m_editAdapter.Protocol.StartsWith(WAS_CORBANAME) && !m_editAdapter.Protocol.Equals(WAS_PROTOCOL))
                    {
                        throw new ValidationException(string.Format("The Protocol must be appropriate for {0} (e.g., {1})",
                            WAS_TYPE_VERSION,
                            WAS_PROTOCOL));
                    }
                }
                else if (m_editAdapter.InitialContextFactory == JBOSS_INITIAL_CONTEXT_FACTORY)
                {
                    if (!m_editAdapter.Protocol.Equals(JBOSS_PROTOCOL))
                    {
                        throw new ValidationException(string.Format("The Protocol must be appropriate for {0}, {1}, {2}, {3}, {4} or {5} (e.g., {6})",
                            JBOSS_TYPE_VERSION,
                            JBOSSRH4_3_0_GA_CP02_TYPE_VERSION,
                            JBOSSRH4_3_0_GA_CP04_TYPE_VERSION,
                            JBOSSRH4_3_0_GA_CP08_TYPE_VERSION,
                            JBOSSRH5_0_0_GA_TYPE_VERSION,
                            JBOSSRH5_1_0_GA_TYPE_VERSION,
                            JBOSS_PROTOCOL));
                    }
                }
                else if (m_editAdapter.InitialContextFactory == GF_INITIAL_CONTEXT_FACTORY)
                {
                    if (!m_editAdapter.Protocol.Equals(GF_PROTOCOL))
                    {
                        throw new ValidationException(string.Format("The Protocol must be appropriate for {0} (e.g., {1})",
                            GF3_1_1_TYPE_VERSION,
                            GF_PROTOCOL));
                    }
                }
            } // end else verify that ...

            // A JMS adapter must have an Orb Timeout
            // Check this last, as it has the binding
            // which ensures a valid value
            if (this.orbTO.GetBindingExpression(TextBox.TextProperty).HasError)
			{
                throw new MissingNameException("The Protocol Connection Timeout must be set to at least 60 seconds for your JMS adapter.");
            }
        } // end ValidateSpecificContent

        #endregion

        #region IComponentContent Members

        public int GetContextHelpID()
        {
			return SELLELIN.HelpInterface.ContextIDs.JMS_Adapter;		// ContextHelpID for JMS Settings
        }

        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            // m_editAdapter is the same object that EditAdapter returns and that the parent holds.
            return m_editAdapter.Export(xmlDoc);
        }

        #endregion

        /// <summary>
        /// Only the first added item is read; an event with no added items is ignored.
        /// </summary>
        private void initialContextFactory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
                return;

            var item = e.AddedItems[0] as ComboBoxItem;

            // The item's content text is compared with the class-name constants, so the combo box
            // entries must be exactly those strings; anything else falls into the unknown branch.
            if (string.Compare(item.Content.ToString(), WAS_INITIAL_CONTEXT_FACTORY) == 0)
            {
                appsvrTypeVer.Text = WAS_TYPE_VERSION;
                exampleProtocol.Text = WAS_EXAMPLE_PROTOCOL;
                
                // A WebSphere-style protocol that is already set is kept. For example,
                // "corbaname:..." stays as it is, while "jnp" is replaced by "iiop".
                if (!EditAdapter.Protocol.Equals(WAS_PROTOCOL)
                    && !EditAdapter.Protocol.StartsWith(WAS_CORBALOC)
                    && !EditAdapter.Protocol.StartsWith(WAS_CORBANAME))
                {
                    // The chained assignment writes the same value to the adapter and to the
                    // protocol text box.
                    EditAdapter.Protocol = this.protocol.Text = WAS_PROTOCOL;
                }
            }
            else if (string.Compare(item.Content.ToString(), JBOSS_INITIAL_CONTEXT_FACTORY) == 0)
            {
                appsvrTypeVer.Text = JBOSS_TYPE_VERSION;
                exampleProtocol.Text = JBOSS_EXAMPLE_PROTOCOL;
                
                // JBoss and GlassFish keep any protocol that contains their name, so "iiop" stays
                // when switching from WebSphere to GlassFish.
                if (!EditAdapter.Protocol.Contains(JBOSS_PROTOCOL))
                {
                    EditAdapter.Protocol = this.protocol.Text = JBOSS_PROTOCOL;
                }
            }
            else if (string.Compare(item.Content.ToString(), GF_INITIAL_CONTEXT_FACTORY) == 0)
            {
                appsvrTypeVer.Text = GF3_1_1_TYPE_VERSION;
                exampleProtocol.Text = GF_EXAMPLE_PROTOCOL;
                
                if (!EditAdapter.Protocol.Contains(GF_PROTOCOL))
                {
                    EditAdapter.Protocol = this.protocol.Text = GF_PROTOCOL;
                }
            }
            else
            {
                // For an unknown factory, exampleProtocol keeps its previous text and the protocol
                // box is not set directly.
                appsvrTypeVer.Text = UNKNOWN_TYPE_VERSION;
                EditAdapter.Protocol = UNKNOWN_PROTOCOL;
            }
        }

        private void protocol_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (cac != null)
            {
                // A protocol starting with corbaloc or corbaname disables the host and port inputs
                // of the parent's connect control; any other text re-enables both.
                if (protocol.Text.StartsWith(WAS_CORBALOC) || protocol.Text.StartsWith(WAS_CORBANAME))
                {
                    cac.connect.enableHost(false);
                    cac.connect.enablePort(false);
                }
                else
                {
                    cac.connect.enableHost(true);
                    cac.connect.enablePort(true);
                }
            }
        }
    }
}

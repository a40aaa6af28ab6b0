/*
 * Edits the settings of an ActiveMQ JMS connection adapter inside a ConnectionAdapterControl.
 * InitializeSpecificContent must run first: it stores the parent and binds the given adapter.
 * Every later assignment to EditAdapter is mirrored into the parent's m_editAdapter, so both refer
 * to the same object. Turning ReadOnly off replaces that object with a clone, or with a new
 * adapter filled with ActiveMQ defaults, so edits land on a separate object.
 * ValidateSpecificContent checks the factory class, the appliance license and the protocol,
 * throwing on the first failure, and ExportEditableObject serialises whichever adapter is current.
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
	/// Interaction logic for JMSAMQAdapterContent.xaml
	/// </summary>
	public partial class JMSAMQAdapterContent : UserControl, IConnectionAdapterContent
	{
		private JmsAMQAdapter m_editAdapter;
		/// <summary>
		/// The setter dereferences ParentControl, so assigning EditAdapter before
		/// InitializeSpecificContent has stored the parent throws a NullReferenceException.
		/// </summary>
		private JmsAMQAdapter EditAdapter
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

		/// <summary>
		/// This factory name selects the ActiveMQ rules both in validation and in the selection
		/// handler, and it must match exactly, case included.
		/// </summary>
		private const string AMQ_INITIAL_CONTEXT_FACTORY = "org.apache.activemq.jndi.ActiveMQInitialContextFactory";
		private const string AMQ_TYPE_VERSION = "Apache ActiveMQ JMS Message Broker 5.x";
		private const string AMQ_PROTOCOL = "activemq:tcp";

		private const string UNKNOWN_TYPE_VERSION = "Unknown Application Server";
		private const string UNKNOWN_PROTOCOL = "unknown";
		private ConnectionAdapterControl ParentControl { get; set; }

		#endregion

		public JMSAMQAdapterContent()
		{
			this.InitializeComponent();
		}

		#region IConnectionAdapterContent Members

		public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

		public void InitializeSpecificContent(Adapter a, ConnectionAdapterControl parent)
		{
			ParentControl = parent;
			CheckForAdapterChangeInPathsAndEndpoints = true;

			// An adapter of another type also ends up as null here, because the as cast yields
			// null rather than throwing.
			if (a != null)
			{
				EditAdapter = (a as JmsAMQAdapter);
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

				// Only the switch to editable changes the bound object; setting ReadOnly to true
				// just disables the two inputs and keeps the current adapter.
				if (m_readonly == false)
				{
					if (EditAdapter != null)
					{
						// Edits go to the copy, and the DataContext is rebound to it below so that
						// the controls show the copy and write to it.
						EditAdapter = EditAdapter.Clone() as JmsAMQAdapter;
					}
					else
					{
						EditAdapter = AppContainer.Config.UIObjectFactory.CreateJmsAMQAdapter(AppContainer.Project);

						// GetUniqueName is given the prefix and the project's name-in-use check,
						// so a new adapter gets a name that no other adapter in the project
						// already uses.
						EditAdapter.Name = Tools.StringUtility.GetUniqueName("JMSAMQ", AppContainer.Project.CheckForAdapterNameUsed);
						EditAdapter.Port = 61616;
						EditAdapter.InitialContextFactory = AMQ_INITIAL_CONTEXT_FACTORY;
						EditAdapter.AppSvrTypeVer = AMQ_TYPE_VERSION;
						EditAdapter.Protocol = AMQ_PROTOCOL;
					}

					this.DataContext = EditAdapter;
				}
			}
		}

		public void ValidateSpecificContent()
		{
			// A JMS AMQ adapter must have an Initial Context Factory class name
			if (string.IsNullOrEmpty(m_editAdapter.InitialContextFactory))
			{
				throw new MissingNameException("The Initial Context Factory was not specified for your JMS adapter.");
			}
			else	// verify against license
			{
				// The license check applies only to the ActiveMQ factory, so any other non-empty
				// factory name passes this step.
				if (m_editAdapter.InitialContextFactory == AMQ_INITIAL_CONTEXT_FACTORY)
				{
					if (!AppContainer.CurAppliance.licenseInfo.Options.ContainsKey("JMS (AMQ)"))
						throw new ValidationException(string.Format("JMS is not licensed for {0}", AMQ_TYPE_VERSION));
				}
			}

			// A JMS AMQ adapter must have a Protocol
			if (string.IsNullOrEmpty(m_editAdapter.Protocol))
			{
				throw new MissingNameException("The Protocol was not specified for your JMS adapter.");
			}
			else // verify that the Protocol is appropriate for the initial context factory
			{
				if (m_editAdapter.InitialContextFactory == AMQ_INITIAL_CONTEXT_FACTORY)
				{
					// The protocol only has to contain activemq:tcp rather than equal it; for
					// example, "activemq:tcp" passes and "tcp" fails.
					if (!m_editAdapter.Protocol.Contains(AMQ_PROTOCOL))
					{
						throw new ValidationException(string.Format("The Protocol must be appropriate for {0} (e.g., {1})",
							AMQ_TYPE_VERSION,
							AMQ_PROTOCOL));
					}
				}
			} // end else verify that ...
		}

		#endregion

		#region IComponentContent Members

		public int GetContextHelpID()
		{
			return SELLELIN.HelpInterface.ContextIDs.JMS_Adapter;		// ContextHelpID for JMS Settings
		}

		public XmlElement ExportEditableObject(XmlDocument xmlDoc)
		{
			return EditAdapter.Export(xmlDoc);
		}

		#endregion

		private void initialContextFactory_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// An event with no added items is ignored.
			if (e.AddedItems.Count == 0)
				return;
			var item = e.AddedItems[0] as ComboBoxItem;

			// For the ActiveMQ factory, a protocol that lacks activemq:tcp is replaced in both the
			// adapter and the text box. Any other factory writes "unknown" to the adapter but not
			// directly to the protocol box.
			if (string.Compare(item.Content.ToString(), AMQ_INITIAL_CONTEXT_FACTORY) == 0)
			{
				appsvrTypeVer.Text = AMQ_TYPE_VERSION;

				if (!protocol.Text.Contains(AMQ_PROTOCOL))
				{
					EditAdapter.Protocol = this.protocol.Text = AMQ_PROTOCOL;
				}
			}
			else
			{
				appsvrTypeVer.Text = UNKNOWN_TYPE_VERSION;
				EditAdapter.Protocol = UNKNOWN_PROTOCOL;
			}
		}
	}
}

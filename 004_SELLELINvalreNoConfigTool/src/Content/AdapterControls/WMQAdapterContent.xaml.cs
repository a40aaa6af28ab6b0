/*
 * Supplies the WmqAdapter part of a ConnectionAdapterControl editor. InitializeSpecificContent
 * records the parent, binds the adapter and collapses the parent's Validate element. Turning
 * ReadOnly off replaces the bound adapter with a clone, or with a new adapter carrying a unique
 * name, the default port and the default queue manager. The EditAdapter setter mirrors each
 * assignment into the parent, and ValidateSpecificContent reports a queue manager binding error by
 * throwing.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
	public partial class WMQAdapterContent : UserControl, IConnectionAdapterContent
	{
        private ConnectionAdapterControl ParentControl { get; set; }

        /// <summary>
        /// The setter writes through ParentControl, so ReadOnly must not be set before
        /// InitializeSpecificContent.
        /// </summary>
        private WmqAdapter EditAdapter
        {
            get { return m_editAdapter; }
            set { m_editAdapter = value; ParentControl.m_editAdapter = value; }
        }
        private WmqAdapter m_editAdapter;


        public WMQAdapterContent()
        {
            InitializeComponent();
        }
       
        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        public void InitializeSpecificContent(SELLELIN.valreNo.EditModel.Adapters.Adapter a, ConnectionAdapterControl parent)
        {
            this.ParentControl = parent;

            this.CheckForAdapterChangeInPathsAndEndpoints = true;

            if (a != null)
            {
                this.EditAdapter = a as WmqAdapter;
            }
            else
            {
                this.EditAdapter = null;
            }


            this.DataContext = this.EditAdapter;

            this.ParentControl.Validate.Visibility = Visibility.Collapsed;
        }


        private bool m_readonly;
        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                // Only the queue manager box is enabled or disabled here.
                this.queueManager.IsEnabled = !m_readonly;

                if (!m_readonly)
                {
					if (EditAdapter != null)
					{
						// Editing works on a copy, so the original adapter is unchanged while the
						// copy is edited and exported.
						this.EditAdapter = this.EditAdapter.Clone() as WmqAdapter;
					}
					else
					{
						this.EditAdapter = AppContainer.Config.UIObjectFactory.CreateWmqAdapter(AppContainer.Project);
						// The name is built from "WMQ" and made unique against the adapter names
						// already used in the project.
						this.EditAdapter.Name = StringUtility.GetUniqueName("WMQ", new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForAdapterNameUsed));
						this.EditAdapter.Port = WmqAdapter.DefaultPort;
                        this.EditAdapter.QueueManager = WmqAdapter.DefaultQueueManager;
					}								

                    this.DataContext = this.EditAdapter;

                }
            }
        }

        /// <summary>
        /// Signals failure by focusing the box and throwing ValidationException with the binding's
        /// error text instead of returning a flag. With no binding error it returns without doing
        /// anything.
        /// </summary>
        public void ValidateSpecificContent()
        {
            BindingExpression be = this.queueManager.GetBindingExpression(TextBox.TextProperty);
            if (be.HasError == true)
            {
                this.queueManager.Focus();
                throw new ValidationException(be.ValidationError.ErrorContent.ToString());
            }
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.WMQ_Adapter;
        }

        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return m_editAdapter.Export(xmlDoc);
        }
	}
}

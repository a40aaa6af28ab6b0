/*
 * Supplies the TCP-specific part of an adapter editor hosted by a BaseAdapterControl.
 * InitializeSpecificContent records the parent and binds the given adapter. Switching ReadOnly off
 * swaps in either a clone of that adapter or a new one with a unique name and the default port, so
 * edits are made on a separate object. The EditAdapter setter copies every assignment into the
 * parent's field, keeping both on the same object, and ExportEditableObject writes whichever
 * adapter is current.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
	public partial class TCPAdapterContent : UserControl, IAdapterContent
	{
        /// <summary>
        /// The setter writes through ParentControl, so InitializeSpecificContent must run before
        /// EditAdapter or ReadOnly is set.
        /// </summary>
        public TCPAdapter EditAdapter
        {
            get { return m_editAdapter; }
            set { m_editAdapter = value; ParentControl.m_editAdapter = value; }
        }
        private TCPAdapter m_editAdapter;

        public TCPAdapterContent()
        {
            InitializeComponent();
            this.CheckForAdapterChangeInPathsAndEndpoints = true;
        }
       

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        public EditCommand CreateAdapterSpecificCommand(Config config, EditCommand cmd)
        {
            return cmd;
        }


        BaseAdapterControl ParentControl;
        public void InitializeSpecificContent(SELLELIN.valreNo.EditModel.Adapters.Adapter a, BaseAdapterControl parent)
        {
            this.ParentControl = parent;

            if (a != null)
            {
                // A non-TCP adapter yields null here, as does a null argument.
                this.EditAdapter = a as TCPAdapter;
            }
            else
            {
                this.EditAdapter = null;
            }

            this.DataContext = this.EditAdapter;
        }

        private bool m_readonly;
        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;

                if (!m_readonly)
                {
                    if (EditAdapter != null)
                    {
                        // Each switch to editable clones the current adapter again and rebinds to
                        // the copy.
                        this.EditAdapter = this.EditAdapter.Clone() as TCPAdapter;
                    }
                    else
                    {
                        this.EditAdapter = AppContainer.Config.UIObjectFactory.CreateTCPAdapter(AppContainer.Project);
                        // The name is built from "TCP" and made unique against the adapter names
                        // already used in the project.
                        this.EditAdapter.Name = StringUtility.GetUniqueName("TCP", new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForAdapterNameUsed));
                        this.EditAdapter.Port = TCPAdapter.DefaultPort;
                    }


                    this.DataContext = this.EditAdapter;
                }
            }
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.TCP_IP_Adapter;
        }

        public bool IsInvalidFields(out string msg)
        {
            msg = "Validation successful.";
            return false;
        }

		public void ValidateSpecificContent()
		{
		}

        public void Save()
        {
        }

        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            // Exports the clone or new adapter after editing starts, otherwise the adapter that
            // was passed in.
            return m_editAdapter.Export(xmlDoc);
        }
	}
}

/*
 * Provides the MSMQ-specific part of a connection adapter editor that sits inside a
 * ConnectionAdapterControl. InitializeSpecificContent must run first: it stores the parent, binds
 * the given adapter as DataContext and hides the parent's Validate button. Switching ReadOnly off
 * then puts an editable adapter in place, either the result of Clone on the current one or a newly
 * created, uniquely named one, and rebinds the view to it. ExportEditableObject writes whichever
 * adapter is current at that moment to XML.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.InterfaceControls;
using Microsoft.Win32;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for MSMQAdapterContent.xaml
    /// </summary>
    public partial class MSMQAdapterContent: UserControl, IConnectionAdapterContent
    {
        private MsMqAdapter m_editAdapter = null;
        private ConnectionAdapterControl ParentControl { get; set; }

        /// <summary>
        /// Every assignment is mirrored into the parent's m_editAdapter, so ParentControl must
        /// already be set; InitializeSpecificContent assigns it before its first use.
        /// </summary>
        private MsMqAdapter EditAdapter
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

        public MSMQAdapterContent()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Inidicate whether to check if adapter changed.
        /// </summary>
        public Boolean CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        public void InitializeSpecificContent(Adapter a, ConnectionAdapterControl parent )
        {
            ParentControl = parent;
            CheckForAdapterChangeInPathsAndEndpoints = true; 

            if (a != null)
            {
                // as yields null for an adapter of another type, so a non-MSMQ adapter leaves
                // nothing bound.
                EditAdapter = a as MsMqAdapter;
            }
            else
            {
                EditAdapter = null;
            }

            this.DataContext = EditAdapter;
            ParentControl.Validate.Visibility = Visibility.Hidden;
        }

        private Boolean m_readonly = false;

        public Boolean ReadOnly
        {
            get
            {
                return m_readonly;
            }
            set
            {
                m_readonly = value;
                // Only the switch to editable does work; setting true just records the flag.
                if (m_readonly == false)
                {
                    if (EditAdapter != null)
                    {
                        EditAdapter = EditAdapter.Clone() as MsMqAdapter;
                    }
                    else
                    {
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreateMsMqAdapter(AppContainer.Project);
                       

                        // The name is built from MSMQ and checked against the project's existing
                        // adapter names so it does not collide with one.
                        EditAdapter.Name = StringUtility.GetUniqueName("MSMQ", new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForAdapterNameUsed));
                    }
                    this.DataContext = EditAdapter;                  
                }
            }
        }
        public void ValidateSpecificContent( )
        {          
        }
        
        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.MSMQ_Adapter;
        }

        #region IEditableListContent Members
        public System.Xml.XmlElement ExportEditableObject(System.Xml.XmlDocument xmlDoc)
        {
            return m_editAdapter.Export(xmlDoc);
        }
        #endregion
    }
}

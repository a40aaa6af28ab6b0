/*
 * Editing panel for an FtpAdapter, shown inside a ConnectionAdapterControl.
 * InitializeSpecificContent must run first. It stores the parent, which the EditAdapter setter
 * writes to so both controls refer to the same adapter, and it hides the parent's connection
 * timeout fields. Leaving read-only mode swaps in a copy of the adapter, or a newly created one,
 * and rebinds the form to it.
 */
using System.Windows.Controls;
using System.Windows;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;


namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for FtpAdapterContent.xaml
    /// </summary>
    public partial class FtpAdapterContent : UserControl, IConnectionAdapterContent
    {
        FtpAdapter m_editAdapter;
        bool m_readonly = false;

        private ConnectionAdapterControl ParentControl { get; set; }


        public FtpAdapter EditAdapter { 
            get
            {
                return m_editAdapter;
            }
            
           set
            {
                m_editAdapter = value;
                // Keeps the parent's field in step with this one; it throws if ParentControl has
                // not been set yet.
                ParentControl.m_editAdapter = value;
            }
        }

        public FtpAdapterContent()
        {
            InitializeComponent();
        }

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        public void InitializeSpecificContent(Adapter a, ConnectionAdapterControl parent)
        {
            ParentControl = parent;

            CheckForAdapterChangeInPathsAndEndpoints = true;

            if (a != null)
            {
                // An adapter that is not an FtpAdapter gives null here, the same as passing null.
                EditAdapter = a as FtpAdapter;
            }
            else
            {
                EditAdapter = null;
            }

            // Collapse the connection timeout label and field of the parent control
            ParentControl.ConnTimeoutLabel.Visibility = Visibility.Collapsed;
            ParentControl.ConnectionTimeout.Visibility = Visibility.Collapsed;

            this.DataContext = this.EditAdapter;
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

                if (!m_readonly)
                {
                    if (this.EditAdapter != null)
                    {
                        // Each switch out of read-only replaces the adapter with a fresh clone,
                        // and DataContext is reset so the form binds to that clone.
                        EditAdapter = this.EditAdapter.Clone() as FtpAdapter;
                    }
                    else
                    {
                        // With no adapter to copy, a new one is created in the project. It is
                        // named through StringUtility.GetUniqueName with "Ftp" and the project's
                        // adapter-name check.
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreateFtpAdapter(AppContainer.Project);
                        EditAdapter.Name = Tools.StringUtility.GetUniqueName("Ftp", AppContainer.Project.CheckForAdapterNameUsed);
                    }
                    this.DataContext = this.EditAdapter;
                }
            }
        }

        public void ValidateSpecificContent()
        {

        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.FTP_Adapter;
        }

        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            // Exports whatever adapter is current, so EditAdapter must be set.
            return m_editAdapter.Export(xmlDoc);
        }
    }
}

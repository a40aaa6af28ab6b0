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
    /// Interaction logic for iDB2AdapterContent.xaml
    /// </summary>
    public partial class iDB2AdapterContent : UserControl, IConnectionAdapterContent
    {
        private bool m_readonly = false;
        
        /// <summary>
        /// Set only by the host screen through the interface; this stub never assigns it, so it
        /// stays null here.
        /// </summary>
        private ConnectionAdapterControl ParentControl { get; set; }

        public iDB2AdapterContent()
        {
            InitializeComponent();
        }

        #region IConnectionAdapterContent Members

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        /// <summary>
        /// Left empty: this screen binds no adapter and keeps no reference to the parent control.
        /// </summary>
        public void InitializeSpecificContent(Adapter a, ConnectionAdapterControl parent)
        {
        }

        /// <summary>
        /// Only records the flag; no control on this screen reacts to it.
        /// </summary>
        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
            }
        }

        public void ValidateSpecificContent()
        {
        }

        #endregion

        #region IComponentContent Members

        public int GetContextHelpID()
        {
            return 59;      // ContextHelpID for iDB2 Settings
        }

        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            // Returns null, so this screen contributes no XML when the host exports the edited
            // object.
            return null;
        }

        #endregion


        public void ChangeDatabaseName(string newName)
        {
        }

        public void EnumerateDatabase_Click(object sender, RoutedEventArgs reArgs)
        {
        }

        #region Events

        public void adapterChangesApplied(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Without edit permission the enumerate button stays disabled whatever ReadOnly is set to.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                EnumerateDatabase.IsEnabled = false;
            }
        }

        #endregion
    }
}

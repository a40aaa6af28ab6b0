/*
 * An edit panel for an iDB2 database adapter that keeps no adapter of its own: the parent
 * ConnectionAdapterControl holds and binds it, and this class reads and writes
 * ParentControl.m_editAdapter. HoldAdapter receives the database name along with
 * ChangeDatabaseName, the callback that writes a new name back. Database enumeration is started
 * through the parent, runs once the parent's edit dialog reports applied changes, and then the
 * handler unsubscribes itself.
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
    /// Interaction logic for iDB2AdapterContent.xaml
    /// </summary>
    public partial class iDB2AdapterContent : UserControl, IConnectionAdapterContent
    {
        private bool m_readonly = false;
        
        private ConnectionAdapterControl ParentControl { get; set; }

        public iDB2AdapterContent()
        {
            InitializeComponent();
        }

        #region IConnectionAdapterContent Members

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        /// <summary>
        /// The adapter is held by the parent control, which binds it.
        /// </summary>
        public void InitializeSpecificContent(Adapter a, ConnectionAdapterControl parent)
        {
            ParentControl = parent;
            // The null-conditional cast passes a null name when the adapter is null or of another
            // type.
            ParentControl.HoldAdapter(a, (a as iDB2Adapter)?.DBName, ChangeDatabaseName);
        }

        /// <summary>
        /// An editable panel works on a copy of the adapter, or on a new one.
        /// </summary>
        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                if (!value)
                {
                    // The result is a clone of the held adapter or, when none is held or the clone
                    // is not an iDB2Adapter, a new adapter for the current project.
                    ParentControl.m_editAdapter = ParentControl.m_editAdapter?.Clone() as iDB2Adapter ?? new iDB2Adapter(AppContainer.Project);
                }
            }
        }

        public void ValidateSpecificContent()
        {
        }

        #endregion

        #region IComponentContent Members

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.DB2_Adapters;      // ContextHelpID for iDB2 Settings
        }

        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return null;
        }

        #endregion


        /// <summary>
        /// The callback writes to whichever adapter the parent holds at the time of the call, so
        /// once ReadOnly is switched off it edits the copy.
        /// </summary>
        public void ChangeDatabaseName(string newName)
        {
            (ParentControl.m_editAdapter as iDB2Adapter).DBName = newName;
        }

        public void EnumerateDatabase_Click(object sender, RoutedEventArgs reArgs)
        {
            ParentControl.EnumerateDatabase(adapterChangesApplied);
        }

        #region Events

        public void adapterChangesApplied(object sender, EventArgs e)
        {
            DatabaseEnumeration.ExecuteEnum(ParentControl.m_editAdapter as DbAdapter, this.Dispatcher);
            // Removing the handler here means each click leads to a single enumeration, not one on
            // every later apply.
            ParentControl.EditDlg.ChangesApplied -= new EventHandler(adapterChangesApplied);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without edit permission, the enumerate button is disabled as soon as the control
            // loads.
            if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                EnumerateDatabase.IsEnabled = false;
            }
        }

        #endregion
    }
}

/*
 * Fills in the DB2-specific part of a connection adapter panel and keeps no adapter of its own:
 * the edit adapter lives in ParentControl.m_editAdapter. InitializeSpecificContent hands the
 * parent the adapter, its database name and a rename callback; the enumerate button goes through
 * the parent too.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using System.Data.Odbc;

using MessageBox = System.Windows.MessageBox;
using SELLELIN.HelpInterface;
using System.Net.Security;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
	public partial class DB2AdapterContent
		: UserControl, IConnectionAdapterContent
	{
		private bool m_readonly = false;
        private ConnectionAdapterControl ParentControl { get; set; }

		public DB2AdapterContent()
		{
			InitializeComponent();
		}

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        public void InitializeSpecificContent(Adapter a, ConnectionAdapterControl parent)
        {
            ParentControl = parent;
            // The ?. yields a null DBName when the adapter is null or not a DB2Adapter;
            // ChangeDatabaseName is passed as the callback that stores a new name.
            ParentControl.HoldAdapter(a, (a as DB2Adapter)?.DBName, ChangeDatabaseName);
        }

		public bool ReadOnly
		{
			get
			{
				return m_readonly;

			}
			set
			{
				this.m_readonly = value;
				// An editable panel works on a copy of the adapter, or on a new one.
				if (!value)
				{
					// A null field, or a clone that is not a DB2Adapter, falls back to a new
					// UIDB2Adapter.
					ParentControl.m_editAdapter = ParentControl.m_editAdapter?.Clone() as DB2Adapter ?? new UIDB2Adapter(AppContainer.Project);
				}
			}
		}

        public void ValidateSpecificContent()
        {
            
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.DB2_Adapters;
        }

        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
           // Returns null, so this panel produces no XML of its own.
           return null;
        }

		/// <summary>
		/// Casts without a check, so the edit adapter must be a DB2Adapter when this runs.
		/// </summary>
		public void ChangeDatabaseName(string newName)
		{
			(ParentControl.m_editAdapter as DB2Adapter).DBName = newName;
		}


        public void EnumerateDatabase_Click(object sender, RoutedEventArgs reArgs)
        {
            // Passes adapterChangesApplied to the parent's EnumerateDatabase as its callback.
            ParentControl.EnumerateDatabase(adapterChangesApplied);
        }

        public void adapterChangesApplied(object sender, EventArgs e)
        {
            DatabaseEnumeration.ExecuteEnum(ParentControl.m_editAdapter as DbAdapter, this.Dispatcher);
            // Unsubscribes after starting enumeration so a later apply does not repeat it.
            ParentControl.EditDlg.ChangesApplied -= new EventHandler(adapterChangesApplied);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without EDIT permission the enumerate button is disabled once the control loads.
            if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                EnumerateDatabase.IsEnabled = false;
            }
        }
    }

}

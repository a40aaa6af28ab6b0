/*
 * Backs the MySQL-specific panel of a connection adapter editor. It binds a MySqlAdapter as its
 * DataContext and copies every assignment of that adapter into the parent
 * ConnectionAdapterControl, so both always refer to the same object. InitializeSpecificContent
 * must run first, because the EditAdapter setter and the click handler dereference ParentControl.
 * Turning ReadOnly off swaps in an editable clone, or a new adapter with a unique name and port
 * 3306. Enumerating first saves through the parent; if the edit dialog reports unapplied changes,
 * it asks to apply them and runs the enumeration from the ChangesApplied callback.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class MySQLAdapterContent : UserControl, IConnectionAdapterContent
    {
        private ConnectionAdapterControl ParentControl { get; set; }
        private MySqlAdapter m_editAdapter;
        private MySqlAdapter EditAdapter
        {
            get { return m_editAdapter; }
            set
            {
                m_editAdapter = value;
                // Keeps the parent's adapter field on the same object; ParentControl must already
                // be set or this throws a NullReferenceException.
                ParentControl.m_editAdapter = value;
            }
        }
        private bool m_readonly;

        public MySQLAdapterContent()
        {
            InitializeComponent();
        }
        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; } = false;
        public void InitializeSpecificContent(Adapter a, ConnectionAdapterControl parent)
        {
            ParentControl = parent;
            // Reset on every initialization; this content leaves the flag false.
            CheckForAdapterChangeInPathsAndEndpoints = false;
            if (a != null)
            {
                // A non-MySQL adapter casts to null, so nothing is bound.
                EditAdapter = a as MySqlAdapter;
            }
            else
            {
                EditAdapter = null;
            }
            DataContext = EditAdapter;
        }

        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                // Setting true only records the flag; it does not bring back the adapter passed at
                // initialization.
                if (!m_readonly)
                {
                    if (EditAdapter != null)
                    {
                        // Edits go to a clone, so the adapter handed to InitializeSpecificContent
                        // is not changed directly.
                        EditAdapter = EditAdapter.Clone() as MySqlAdapter;
                    }
                    else
                    {
                        // With no adapter yet, a new one is built by the factory and given a name
                        // not yet used in the project; 3306 is the standard MySQL port.
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreateMySqlAdapter(AppContainer.Project);

                        EditAdapter.Name = StringUtility.GetUniqueName("MySQL", AppContainer.Project.CheckForAdapterNameUsed);
                        EditAdapter.Port = 3306;
                    }
                    DataContext = EditAdapter;
                }
            }
        }

        /// <summary>
        /// Nothing MySQL-specific is validated.
        /// </summary>
        public void ValidateSpecificContent()
        {
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.MySQL_Adapter;
        }
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            // Reads the field directly, so this throws if no adapter is bound.
            return m_editAdapter.Export(xmlDoc);
        }
        public void EnumerateDatabase_Click(object sender, RoutedEventArgs reArgs)
        {
            if (m_editAdapter != null)
            {
                // Saves the edited adapter into the parent before asking the dialog whether
                // anything changed.
                ParentControl.Save(EditAdapter);
                // Read-only or unchanged content enumerates right away; otherwise enumeration
                // waits until the changes are applied, and is dropped if the user cancels.
                if ((!ReadOnly) && (ParentControl.EditDlg.AnyChangesMade()))
                {
                    if (AppContainer.ShowMessageBox("You must save your changes before enumerating.\nSelect \"OK\" if you want to save and continue.",
                        "Enumeration", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                    {
                        // Subscribed before ApplyChanges so the handler still runs if the event is
                        // raised during that call.
                        ParentControl.EditDlg.ChangesApplied += new EventHandler(adapterChangesApplied);
                        ParentControl.EditDlg.ApplyChanges();
                    }
                }
                else
                {
                    DatabaseEnumeration.ExecuteEnum(EditAdapter, this.Dispatcher);
                }
            }
        }
        public void adapterChangesApplied(object sender, EventArgs e)
        {
            // Runs the deferred enumeration, then unsubscribes so later applies do not repeat it;
            // removing a fresh delegate works because delegates compare equal by target and
            // method.
            DatabaseEnumeration.ExecuteEnum(m_editAdapter, this.Dispatcher);
            ParentControl.EditDlg.ChangesApplied -= new EventHandler(adapterChangesApplied);
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Users without edit permission cannot start an enumeration.
            if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                EnumerateDatabase.IsEnabled = false;
            }
        }
    }
}

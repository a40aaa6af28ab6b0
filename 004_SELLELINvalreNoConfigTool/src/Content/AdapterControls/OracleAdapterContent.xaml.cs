/*
 * Edits an OracleAdapter in the connection adapter editor and keeps the parent
 * ConnectionAdapterControl's adapter field on the same object. It repurposes the parent's
 * connection details custom field as a "Database Name" input, and every change to that field is
 * written into ServiceName. Turning ReadOnly off clones the parent's adapter, or creates a new one
 * with a unique name and port 1521. Enumeration saves through the parent and, when changes are
 * pending and the user agrees, waits for the dialog's ChangesApplied event. The Advanced button
 * opens a modal child pane on a clone and, if that pane is accepted, copies only
 * ConnectionStringExtras back.
 */
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.InterfaceControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class OracleAdapterContent : UserControl, IConnectionAdapterContent
    {
        /// <summary>
        /// Keeps the open advanced pane so AdvancedDialog_Closed can read its result; each Advanced
        /// click replaces it.
        /// </summary>
        OracleAdvAdapterControl m_advControl = null;

        private ConnectionAdapterControl ParentControl { get; set; }
        private OracleAdapter m_editAdapter;
        private OracleAdapter EditAdapter
        {
            get { return m_editAdapter; }
            set
            {
                m_editAdapter = value;
                ParentControl.m_editAdapter = value;
            }
        }
        /// <summary>
        /// Starts true, so until ReadOnly is set to false the bound adapter is the one passed in,
        /// not a clone.
        /// </summary>
        private bool m_readonly = true;

        public OracleAdapterContent()
        {
            InitializeComponent();
        }

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; } = false;

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.Oracle_Adapter;
        }

        public void InitializeSpecificContent(Adapter a, ConnectionAdapterControl myParent)
        {
            ParentControl = myParent;
            ParentControl.connect.showCustomField = true;
            ParentControl.connect.CustomLabel = "Database Name:";
            // Each call adds another handler to the parent's CustomChanged event.
            ParentControl.connect.CustomChanged += new ConnectionDetailsControl.CustomPropertyChangedEventHandler(ChangeServiceName);
            // Oracle content sets this flag to true; its default is false.
            CheckForAdapterChangeInPathsAndEndpoints = true;
            if (a != null)
            {
                EditAdapter = a as OracleAdapter;
                // The custom field shows the current service name; a non-Oracle adapter would cast
                // to null and throw here.
                ParentControl.connect.CustomText = EditAdapter.ServiceName;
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
                if (!m_readonly)
                {
                    if (EditAdapter != null)
                    {
                        // Clones the parent's field, which the EditAdapter setter keeps identical
                        // to m_editAdapter.
                        EditAdapter = ParentControl.m_editAdapter.Clone() as OracleAdapter;
                    }
                    else
                    {
                        // A new adapter gets a name not yet used in the project and port 1521, the
                        // usual Oracle listener port.
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreateOracleAdapter(AppContainer.Project);

                        EditAdapter.Name = StringUtility.GetUniqueName("Oracle", AppContainer.Project.CheckForAdapterNameUsed);
                        EditAdapter.Port = 1521;
                    }
                    DataContext = EditAdapter;
                }
            }
        }
        public void ValidateSpecificContent()
        {
            // A null or empty ServiceName, meaning the Database Name field was left blank, fails
            // with MissingNameException.
            if (string.IsNullOrEmpty(m_editAdapter.ServiceName))
            {
                throw new MissingNameException("No database was specified for your adapter.");
            }
        }
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return m_editAdapter.Export(xmlDoc);
        }

        // Used when the User has changed the Service name
        public void ChangeServiceName(string newName)
        {
            // Hooked to CustomChanged in InitializeSpecificContent; writes straight into the bound
            // adapter.
            EditAdapter.ServiceName = newName;
        }

        public void EnumerateDatabase_Click(object sender, RoutedEventArgs e)
        {
            if (m_editAdapter != null)
            {
                // ParentControl.m_editAdapter is the same object as EditAdapter, so this saves the
                // current edits.
                ParentControl.Save(ParentControl.m_editAdapter);
                // If the content is read-only or nothing changed, enumeration runs at once;
                // otherwise it waits for the user to confirm and for the changes to be applied.
                if ((!ReadOnly) && (ParentControl.EditDlg.AnyChangesMade()))
                {
                    if (AppContainer.ShowMessageBox("You must save your changes before enumerating.\nSelect \"OK\" if you want to save and continue.",
                        "Enumeration", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                    {
                        // Subscribed before ApplyChanges so a synchronously raised ChangesApplied
                        // still reaches the handler.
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
            DatabaseEnumeration.ExecuteEnum(EditAdapter, this.Dispatcher);
            // Removes the one-shot handler; delegate equality by target and method lets a new
            // delegate match the one that was added.
            ParentControl.EditDlg.ChangesApplied -= new EventHandler(adapterChangesApplied);
        }
        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            ViewPane popup = new ViewPane();
            popup.Title = "Advanced Oracle Settings";
            popup.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            popup.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            // Serialize is switched off for this temporary pane.
            popup.Serialize = false;
            popup.Width = 540;

            m_advControl = new OracleAdvAdapterControl();
            m_advControl.HelpContextID = GetContextHelpID();
            m_advControl.Host = popup;
            m_advControl.Host.Closed += new RoutedEventHandler(AdvancedDialog_Closed);
            popup.Content = m_advControl;
            // The pane edits a clone, so Cancel leaves the adapter untouched; accepted values are
            // copied back in AdvancedDialog_Closed.
            m_advControl.Settings = m_editAdapter.Clone() as OracleAdapter;
            // Passes read-only mode on, which disables the extras field and OK in the pane.
            m_advControl.ReadOnly = ReadOnly;

            // Hosting in the current view layout
            AppContainer.layout.AddPaneWithoutPositioning(m_advControl.Host);

            // Match location to calling dialog
            if (ParentControl.Host != null)
            {
                // Places the pane beside the Advanced button, anchored top-right. For example,
                // host offsets (50, 40), button offset (200, 80), desired width 540 and actual
                // height 0 give XOffset 50-200-540 = -690 and YOffset 40+80+0 = 120.
                Vector offset = VisualUtility.GetOffset(ParentControl.Host, Advanced);
                m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Right;
                m_advControl.Host.VerticalAlignment = VerticalAlignment.Top;
                m_advControl.Host.XOffset = ParentControl.Host.XOffset - offset.X - m_advControl.DesiredSize.Width;
                m_advControl.Host.YOffset = ParentControl.Host.YOffset + offset.Y + m_advControl.ActualHeight;

                // If the pane's bottom would come within 200 units of the primary screen height,
                // it is moved up by 120.
                if (m_advControl.Host.YOffset + m_advControl.DesiredSize.Height > SystemParameters.FullPrimaryScreenHeight - 200)
                {
                    m_advControl.Host.YOffset = m_advControl.Host.YOffset - 120;
                }
                // Layout is updated before IsOnScreen is checked, so the check reflects the
                // offsets just set.
                m_advControl.UpdateLayout();

                // An off-screen pane falls back to zero offsets, centered.
                if (!m_advControl.Host.IsOnScreen)
                {
                    m_advControl.Host.XOffset = (double)0;
                    m_advControl.Host.YOffset = (double)0;
                    m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Center;
                    m_advControl.Host.VerticalAlignment = VerticalAlignment.Center;
                }

                // Modal child dialog
                ParentControl.Host.OpenModalChild(m_advControl.Host);
            }
        }
        private void AdvancedDialog_Closed(object sender, RoutedEventArgs e)
        {
            // A null result means the pane closed without OK or Cancel; only true copies back, and
            // only ConnectionStringExtras.
            if ((m_advControl.ChangesAccepted != null) && (m_advControl.ChangesAccepted == true))
            {
                m_editAdapter.ConnectionStringExtras = m_advControl.Settings.ConnectionStringExtras;
            }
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

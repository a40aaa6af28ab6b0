/*
 * Supplies the MSSQL-specific part of a connection adapter editor hosted by a
 * ConnectionAdapterControl. InitializeSpecificContent must run first: it sets ParentControl, which
 * the EditAdapter setter uses to keep the parent's m_editAdapter on the same object. It also wires
 * the parent's custom field to the database name. Setting ReadOnly to false switches editing to a
 * clone, or to a new adapter when there is none. Database enumeration runs at once or after the
 * dialog's pending changes are applied. The Advanced button opens a new pane on a clone and copies
 * back only ConnectionStringExtras on acceptance.
 */
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for MSSQLAdapterContent.xaml
    /// </summary>
    public partial class MSSQLAdapterContent : System.Windows.Controls.UserControl, IConnectionAdapterContent
    {
        #region Private Variables
        /// <summary>
        /// Replaced by a new control on every Advanced click.
        /// </summary>
        private MSSQLAdvAdapterControl m_advControl;
        #endregion

        #region Constructor and Properties
        public MSSQLAdapterContent()
        {
            InitializeComponent();
        }

        private ConnectionAdapterControl ParentControl { get; set; }
 
        private MsSqlAdapter m_editAdapter;
        /// <summary>
        /// The setter writes through to the parent, so ParentControl must already be set.
        /// </summary>
        private MsSqlAdapter EditAdapter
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

        private bool m_readonly;
        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                // Each switch to editable replaces the adapter with a fresh clone, so edits go to
                // a copy; switching to read-only keeps the current adapter.
                if (!m_readonly)
                {
                    if (EditAdapter != null)
                    {
                        EditAdapter = (EditAdapter.Clone() as MsSqlAdapter);
                    }
                    else
                    {
                        // With no adapter loaded, a new one is created with a unique name built
                        // from "MSSQL" and the project's name check, and SQL Server's usual port
                        // 1433.
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreateMsSqlAdapter(AppContainer.Project);
                        EditAdapter.Name = StringUtility.GetUniqueName("MSSQL", AppContainer.Project.CheckForAdapterNameUsed);
                        EditAdapter.Port = 1433; // default port
                    }
                    this.DataContext = EditAdapter;
                }
            }
        }

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }
        #endregion

        #region IConnectionAdapterContent Members

        /// <summary>
        /// The adapter passed in must be an MsSqlAdapter, since a null result of the cast is
        /// dereferenced when the database name is copied into the field.
        /// </summary>
        public void InitializeSpecificContent(Adapter a, ConnectionAdapterControl parent)
        {
            ParentControl = parent;
            ParentControl.connect.showCustomField = true;
            ParentControl.connect.CustomLabel = "Database Name:";
            // Edits to the parent's custom field flow into EditAdapter.DBName through
            // ChangeDatabaseName.
            ParentControl.connect.CustomChanged += new ConnectionDetailsControl.CustomPropertyChangedEventHandler(ChangeDatabaseName);
            CheckForAdapterChangeInPathsAndEndpoints = false;
            if (a != null)
            {
                EditAdapter = a as MsSqlAdapter;
                ParentControl.connect.CustomText = m_editAdapter.DBName;
            }
            else
            {
                EditAdapter = null;
            }
            this.DataContext = EditAdapter;
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.MSSQL_Adapter;  // mssql adapter page
        }

        /// <summary>
        /// A null or empty database name throws MissingNameException; any other name, even blank
        /// spaces, passes.
        /// </summary>
        public void ValidateSpecificContent()
        {

            if (String.IsNullOrEmpty(m_editAdapter.DBName))
            {
                throw new MissingNameException("No database was specified for your adapter.");
            }
        }
        #endregion

        #region Override Command Methods
        public System.Xml.XmlElement ExportEditableObject(System.Xml.XmlDocument xmlDoc)
        {
            // Exports whichever adapter is current, i.e. the clone once the control is editable.
            return m_editAdapter.Export(xmlDoc);
        }
        #endregion

        #region Event Handlers

       
        public void ChangeDatabaseName(string newName)
        {
            EditAdapter.DBName = newName;
        }

        public void EnumerateDatabase_Click(object sender, RoutedEventArgs reArgs)
        {
            if (m_editAdapter != null)
            {
                ParentControl.Save(EditAdapter);
                // When editable with unsaved dialog changes, the user must confirm (Cancel is the
                // default); on OK enumeration is deferred to adapterChangesApplied, and on Cancel
                // nothing runs.
                if (!ReadOnly && ParentControl.EditDlg.AnyChangesMade())
                {
                    if (AppContainer.ShowMessageBox("You must save your changes before enumerating.\n" +
                        "Select \"OK\" if you want to save and continue.", "Enumeration", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                    {
                        // Subscribing before ApplyChanges means the event is not missed if it is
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
            DatabaseEnumeration.ExecuteEnum(EditAdapter, this.Dispatcher);
            // Removal with a new delegate works because delegates compare equal by target and
            // method, so enumeration fires once per request.
            ParentControl.EditDlg.ChangesApplied -= new EventHandler(adapterChangesApplied);
        }

        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            // A new pane and control are built on every click, so the Closed handler is attached
            // once per pane.
            ViewPane settingsPane = new ViewPane();
            settingsPane.Title = "Advanced MSSQL Settings";
            settingsPane.HorizontalAlignment = HorizontalAlignment.Right;
            settingsPane.VerticalAlignment = VerticalAlignment.Center;
            settingsPane.Serialize = false;
            settingsPane.Width = 540;
            m_advControl = new MSSQLAdvAdapterControl();
            m_advControl.HelpContextID = GetContextHelpID();
            m_advControl.Host = settingsPane;
            m_advControl.Host.Closed += new RoutedEventHandler(AdvancedDialog_Closed);
            settingsPane.Content = m_advControl;
            m_advControl.Settings = m_editAdapter.Clone() as MsSqlAdapter;
            m_advControl.ReadOnly = ReadOnly;
            AppContainer.layout.AddPaneWithoutPositioning(m_advControl.Host);
            // Without a parent Host the pane is added to the layout but neither anchored nor
            // opened as a modal child.
            if (ParentControl.Host != null)
            {
                Vector anchorOffset = VisualUtility.GetOffset(ParentControl.Host, Advanced);
                m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Right;
                m_advControl.Host.VerticalAlignment = VerticalAlignment.Top;
                m_advControl.Host.XOffset = ParentControl.Host.XOffset + anchorOffset.X;
                m_advControl.Host.YOffset = ParentControl.Host.YOffset + anchorOffset.Y + Advanced.ActualHeight;

                // The container size comes from the pane's parent after it was added to the
                // layout.
                double containerWidth = (double)m_advControl.Host.Parent.GetValue(FrameworkElement.ActualWidthProperty);
                double containerHeight = (double)m_advControl.Host.Parent.GetValue(FrameworkElement.ActualHeightProperty);

                m_advControl.Host.Measure(new Size(containerWidth, containerHeight));
                Point topLeft = this.PointToScreen(new Point(m_advControl.Host.XOffset, m_advControl.Host.YOffset));
                Point bottomRight = this.PointFromScreen(new Point(containerWidth - m_advControl.Host.DesiredSize.Width,
                    containerHeight - m_advControl.Host.DesiredSize.Height));

                // If the pane would come within 250 of the container's right or bottom edge, that
                // offset is reset; e.g. width 1200, pane 540, topLeft.X 500 gives 1040 > 950, so
                // XOffset becomes 0.
                int threshold = 250;
                if (topLeft.X + m_advControl.Host.DesiredSize.Width > (containerWidth - threshold))
                {
                    m_advControl.Host.XOffset = 0;
                }
                if (topLeft.Y + m_advControl.Host.DesiredSize.Height > (containerHeight - threshold))
                {
                    m_advControl.Host.YOffset = bottomRight.Y;
                }

                //  Make sure position is valid.
                m_advControl.UpdateLayout();
                m_advControl.Host.GetVisiblePercentage(this);
                // If still off screen, the pane falls back to zero offsets, right-aligned and
                // vertically centred.
                if (!m_advControl.Host.IsOnScreen)
                {
                    m_advControl.Host.XOffset = 0;
                    m_advControl.Host.YOffset = 0;
                    m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Right;
                    m_advControl.Host.VerticalAlignment = VerticalAlignment.Center;
                }
                ParentControl.Host.OpenModalChild(m_advControl.Host);
            }
        }

        private void AdvancedDialog_Closed(object sender, RoutedEventArgs e)
        {
            if (m_advControl.ChangesAccepted != null && (bool)m_advControl.ChangesAccepted)
            {
                // Only the connection string extras are copied back from the advanced clone.
                m_editAdapter.ConnectionStringExtras = m_advControl.Settings.ConnectionStringExtras;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                // Users without edit permission cannot start enumeration.
                EnumerateDatabase.IsEnabled = false;
            }
        }
        #endregion
    }

}

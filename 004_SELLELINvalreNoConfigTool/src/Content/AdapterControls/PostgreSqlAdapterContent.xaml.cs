/*
 * Supplies the PostgreSQL-specific part of a connection adapter editor hosted by a
 * ConnectionAdapterControl. InitializeSpecificContent links the parent, adds a "Database Name"
 * custom field whose edits write into the adapter, and binds the adapter being edited. Setting
 * ReadOnly to false then swaps in a clone, or a new adapter with a generated name and default
 * port, so edits stay off the original until saved, and the EditAdapter property keeps the
 * parent's m_editAdapter on the same object. Database enumeration may first make the parent dialog
 * apply changes, and an advanced pane edits connection string extras on a further clone, copying
 * them back only when accepted.
 */
using System;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using Comm = SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.Tools;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class PostgreSqlAdapterContent : UserControl, IConnectionAdapterContent
    {
        /// <summary>
        /// The advanced pane most recently opened; AdvancedDialog_Closed reads its result, and each
        /// click on Advanced replaces it with a new one.
        /// </summary>
        private PostgreSqlAdvAdapterControl m_advControl;

        public PostgreSqlAdapterContent()
        {
            InitializeComponent();
        }

        private ConnectionAdapterControl ParentControl { get; set; }

        private PostgreSqlAdapter m_editAdapter;
        /// <summary>
        /// Writing through this property requires ParentControl to be set, since the setter also
        /// assigns the parent's m_editAdapter; InitializeSpecificContent sets ParentControl before
        /// its first assignment.
        /// </summary>
        private PostgreSqlAdapter EditAdapter
        {
            get { return m_editAdapter; }
            set 
            {
                m_editAdapter = value;
                ParentControl.m_editAdapter = value;
            }
        }

        
        /// <summary>
        /// Handler for the parent's custom field; each change writes the new text straight into
        /// DBName of the adapter being edited.
        /// </summary>
        public void ChangeDatabaseName(string newName)
        {
            EditAdapter.DBName = newName;
        }

        /// <summary>
        /// Does nothing when no adapter is bound. When the control is editable and the parent
        /// dialog reports unsaved changes, the user must confirm: on OK enumeration waits until the
        /// dialog raises ChangesApplied, and on Cancel nothing runs. Otherwise enumeration starts
        /// at once on the adapter being edited.
        /// </summary>
        public void EnumerateDatabase_Click(object sender, RoutedEventArgs reArgs)
        {
           
            if (m_editAdapter != null)
            {
                //- You must save changes before enumeration runs            
                //- Use editAdapter for enumeration
                ParentControl.Save(EditAdapter);
                //if readOnly or no changes have been made, the enumeration can start
                if(!ReadOnly && ParentControl.EditDlg.AnyChangesMade())
                {
                     if (AppContainer.ShowMessageBox("You must save your changes before enumerating.\nSelect \"OK\" if you want to save and continue.", "Enumeration", MessageBoxButton.OKCancel, MessageBoxImage.Question,MessageBoxResult.Cancel) == MessageBoxResult.OK)
                     {
                         // Subscribing before ApplyChanges means the event raised by this apply
                         // reaches AdapterChangesApplied.
                         ParentControl.EditDlg.ChangesApplied += new EventHandler(AdapterChangesApplied);
                         ParentControl.EditDlg.ApplyChanges(); 
                     }                
                }
                else
                {
                     //no changes have been made and we start the enumeration.
                     DatabaseEnumeration.ExecuteEnum(EditAdapter, this.Dispatcher);
                }
            }
        }

        /// <summary>
        /// Unsubscribes after running, so later applies of the same dialog do not start another
        /// enumeration.
        /// </summary>
        public void AdapterChangesApplied(object sender, System.EventArgs e)
        {
            DatabaseEnumeration.ExecuteEnum(EditAdapter, this.Dispatcher);
            ParentControl.EditDlg.ChangesApplied -= AdapterChangesApplied;
        }

        /// <summary>
        /// Opens the advanced pane on a clone of the adapter, so Cancel leaves the edited adapter
        /// untouched; only ConnectionStringExtras is copied back, in AdvancedDialog_Closed. The
        /// pane starts right-aligned, vertically centred and 540 wide, is added to the layout, and
        /// is repositioned and opened modally only when the parent has a host.
        /// </summary>
        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            ViewPane child = new ViewPane();

            child.Title = "Advanced PostgreSql Settings";
            child.HorizontalAlignment = HorizontalAlignment.Right;
            child.VerticalAlignment = VerticalAlignment.Center;
            child.Serialize = false;
            child.Width = 540;

            m_advControl = new PostgreSqlAdvAdapterControl();
            m_advControl.HelpContextID = GetContextHelpID();
            m_advControl.Host = child;
            m_advControl.Host.Closed += AdvancedDialog_Closed;
            child.Content = m_advControl;
            m_advControl.Settings = EditAdapter.Clone() as PostgreSqlAdapter;
            m_advControl.ReadOnly = ReadOnly;

            AppContainer.layout.AddPaneWithoutPositioning(m_advControl.Host);

            if (ParentControl.Host != null)
            {
                // I have to play some games here to get the control to be showed right below the "Advanced" button.
                // I determine the position relative to my parent (the ConnectionAdapterControl.xaml) and then adjust
                // myself to be at the parent location + any offset
                Vector offset = VisualUtility.GetOffset(ParentControl.Host, this.Advanced);
                m_advControl.Host.HorizontalAlignment = HorizontalAlignment.Right;
                m_advControl.Host.VerticalAlignment = VerticalAlignment.Top;
                m_advControl.Host.XOffset = ParentControl.Host.XOffset + offset.X;
                // Adding the button height puts the pane's top edge just below the Advanced button
                // instead of over it.
                m_advControl.Host.YOffset = ParentControl.Host.YOffset + offset.Y + this.Advanced.ActualHeight;

                // Determine if the new move would result in the host window going off screen. 
                // If so, then I move it back to an edge of the screen
                double parentWidth = (double)m_advControl.Host.Parent.GetValue(FrameworkElement.ActualWidthProperty);
                double parentHeight = (double)m_advControl.Host.Parent.GetValue(FrameworkElement.ActualHeightProperty);

                // Need to update Desired Size, so getting ActualWidth() and ActualHeight is correct.
                m_advControl.Host.Measure(new Size(parentWidth, parentHeight));
                Point pt = this.PointToScreen(new Point(m_advControl.Host.XOffset, m_advControl.Host.YOffset));
                Point pt2 = this.PointFromScreen(new Point(parentWidth - m_advControl.Host.DesiredSize.Width, parentHeight - m_advControl.Host.DesiredSize.Height));

                // Valid position requirements
                int AnchorDistance = 250;

                // Force it back to the screen if needed, allowing for some extra padding (AnchorDistance) to make sure the underlying edit dialog is visible.
                if (pt.X + m_advControl.Host.DesiredSize.Width > parentWidth - AnchorDistance)
                {
                    // For example, with a parent 1200 wide and a pane whose desired width is 540,
                    // any screen X above 410 exceeds 1200 − 250 − 540 and resets XOffset to 0.
                    m_advControl.Host.XOffset = 0;
                }

                if (pt.Y + m_advControl.Host.DesiredSize.Height > parentHeight - AnchorDistance)
                {
                    // The Y offset becomes the parent height less the pane's desired height,
                    // converted by PointFromScreen into this control's coordinates.
                    m_advControl.Host.YOffset = pt2.Y;
                }

                // Layout is updated so the on-screen check below sees the new offsets.
                m_advControl.UpdateLayout();


                // Final check if the control goes off left side of screen or off top of screen
                m_advControl.Host.GetVisiblePercentage(this);

                // If the pane is still not on screen, its offsets are cleared and it returns to
                // the right-aligned, vertically centred placement it was created with.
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

        /// <summary>
        /// Only an explicit OK copies back; Cancel leaves ChangesAccepted false and closing the
        /// pane any other way leaves it null, so both discard the advanced edits.
        /// </summary>
        void AdvancedDialog_Closed(object sender, RoutedEventArgs e)
        {
            if (m_advControl.ChangesAccepted == true)
            {
                m_editAdapter.ConnectionStringExtras = m_advControl.Settings.ConnectionStringExtras;
            }
        }

        #region IConnectionAdapterContent Members

        /// <summary>
        /// Without edit permission on the project the enumerate button is disabled whatever
        /// ReadOnly says.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                EnumerateDatabase.IsEnabled = false;
            }
        }

        private bool m_readonly;
        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;

                // Turning ReadOnly on only records the flag and leaves the bound adapter as it is;
                // each time it is turned off the current adapter is replaced by a fresh clone of
                // itself.
                if (!m_readonly)
                {
                    // Create a copy of our adapter so we don't touch the database
                    if (EditAdapter != null)
                    {
                        EditAdapter = (PostgreSqlAdapter)EditAdapter.Clone();
                    }
                    else
                    {
                        // With no adapter given, a new one is created for the project, named from
                        // "PostgreSql" so that CheckForAdapterNameUsed does not report it as
                        // taken, and given the standard PostgreSQL port 5432.
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreatePostgreSqlAdapter(AppContainer.Project);
                        EditAdapter.Name = StringUtility.GetUniqueName("PostgreSql", AppContainer.Project.CheckForAdapterNameUsed);
                        EditAdapter.Port = 5432;
                    }

                    DataContext = EditAdapter;
                }

                
            }
        }

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        /// <summary>
        /// Must run before ReadOnly is set, since it supplies ParentControl for the EditAdapter
        /// setter; a null adapter leaves EditAdapter null, so a later ReadOnly = false creates a
        /// new one.
        /// </summary>
        public void InitializeSpecificContent(Adapter a, ConnectionAdapterControl parent)
        {
            ParentControl = parent;
            ParentControl.connect.showCustomField = true;
            ParentControl.connect.CustomLabel = "Database Name:";
            ParentControl.connect.CustomChanged += new valreNo.InterfaceControls.ConnectionDetailsControl.CustomPropertyChangedEventHandler(ChangeDatabaseName);
            CheckForAdapterChangeInPathsAndEndpoints = false;

            if (a != null)
            {
                EditAdapter = a as PostgreSqlAdapter;
                ParentControl.connect.CustomText = m_editAdapter.DBName;
            }
            else
            {
                EditAdapter = null;
            }

            DataContext = EditAdapter;
            
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.PostgreSql_Adapter;
        }

        /// <summary>
        /// A missing or empty database name is reported by throwing MissingNameException rather
        /// than by a return value.
        /// </summary>
        public void ValidateSpecificContent()
        {
            if (String.IsNullOrEmpty(m_editAdapter.DBName))
                throw new MissingNameException("No database was specified for your adapter.");
        }

        /// <summary>
        /// Exports the adapter being edited, which after ReadOnly = false is the clone rather than
        /// the adapter first passed in.
        /// </summary>
        public System.Xml.XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return ((ConfigObject)m_editAdapter).Export(xmlDoc);
        }

        #endregion

       

    }
}

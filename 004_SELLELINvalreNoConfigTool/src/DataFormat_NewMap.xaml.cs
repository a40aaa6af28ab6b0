/*
 * Wizard page that opens three panes for building a unidirectional map: a map editor at the top,
 * with destination and source schema panes below it, placed relative to the wizard pane. The
 * editor dialog decides the outcome. Applying closes all three panes, records the map's name on
 * the wizard and moves to DataFormat_ApplyChanges. Canceling closes them and moves to
 * DataFormat_CancelChanges. Closing the page closes whichever panes were opened and stops the
 * wizard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ViewPaneLibrary = SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Interaction logic for DataFormat_NewMap.xaml
    /// </summary>
    public partial class DataFormat_NewMap : Page, IWizardPage
    {
        public const string TITLE = "Create New Data Map";

        #region Data members
        private DataFormatWizard m_parent;
        private ViewPaneLibrary.ViewPane m_sourcePane;
        private ViewPaneLibrary.ViewPane m_mapPane;
        private Content.MapEditContent m_mapContent;
        private ViewPaneLibrary.ViewPane m_destinationPane;
        #endregion

        public DataFormat_NewMap()
        {
            InitializeComponent();

            Title = TITLE;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {            
        }

        /// <summary>
        /// Called by the wizard's Next before the page is shown. It reads the adapter type and name
        /// from both sub-wizards to open their schema panes.
        /// </summary>
        public void SetWizard(TaskWizard parent)
        {
            m_parent = parent as DataFormatWizard;

            if (m_parent == null)
                throw new NullReferenceException("DataFormat_NewMap: Parent wizard is not a DataFormatWizard object.");

            ViewPaneLibrary.ViewPane parentPane = m_parent.DisplayPane;

            m_mapPane = AppContainer.layout.OpenMapperNewPane(Mapper.ViewModel.MapType.UNIDIRECTIONAL);
            m_mapPane.HorizontalAlignment = HorizontalAlignment.Right; // Align to the right of the layout so all of the move panes can be aligned side by side on the same axis
            m_mapPane.YOffset = 0;
            m_mapPane.Height = 300;
            Content.EditDialog editDlg = m_mapPane.Content as Content.EditDialog;
            editDlg.ChangesApplied += new EventHandler(editDlg_ChangesApplied);
            editDlg.ChangesCanceled += new EventHandler(editDlg_ChangesCanceled);
            m_mapContent = editDlg.EditableContent as Content.MapEditContent;
            // UpdateLayout forces a measure and arrange pass so that ActualWidth and ActualHeight
            // hold real values for the offset arithmetic below.
            m_mapPane.UpdateLayout();
            double mapPaneHeight = (m_mapPane.Content as FrameworkElement).ActualHeight;

            m_destinationPane = AppContainer.layout.OpenGenericSchemaPane(m_parent.DestinationWizard.AdapterType, m_parent.DestinationWizard.AdapterName);
            m_destinationPane.HorizontalAlignment = HorizontalAlignment.Right;
            // The destination pane's offset is the wizard pane's width negated; the source and map
            // panes are then placed from this offset.
            m_destinationPane.XOffset = parentPane.Width * -1;
            m_destinationPane.YOffset = 300;
            m_destinationPane.UpdateLayout();

            m_sourcePane = AppContainer.layout.OpenGenericSchemaPane(m_parent.SourceWizard.AdapterType, m_parent.SourceWizard.AdapterName);
            m_sourcePane.HorizontalAlignment = HorizontalAlignment.Right;
            // Example: with a destination XOffset of -300 and an ActualWidth of 400, the source
            // pane gets -300 - 200 = -500.
            m_sourcePane.XOffset = m_destinationPane.XOffset - m_destinationPane.ActualWidth / 2;
            m_sourcePane.YOffset = 300;
            m_sourcePane.Height = 300;
            m_sourcePane.UpdateLayout();

            // Shifts the map pane by half the difference between the two pane widths. Example:
            // destination XOffset -300, destination ActualWidth 400 and map ActualWidth 200 give
            // -300 - (200 - 100) = -400.
            m_mapPane.XOffset = m_destinationPane.XOffset - (m_destinationPane.ActualWidth / 2 - m_mapPane.ActualWidth / 2);
        }

        public string GetTitle()
        {
            return TITLE;
        }

        #region Event handlers
        /// <summary>
        /// Each pane is checked for null because SetWizard may have stopped before opening it.
        /// </summary>
        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (m_sourcePane != null)
                Layout.PaneManager.ClosePane(m_sourcePane);

            if (m_mapPane != null)
                Layout.PaneManager.ClosePane(m_mapPane);

            if (m_destinationPane != null)
                Layout.PaneManager.ClosePane(m_destinationPane);

            m_parent.Stop();
        }

        private void editDlg_ChangesApplied(object sender, EventArgs e)
        {
            Layout.PaneManager.ClosePane(m_sourcePane);
            Layout.PaneManager.ClosePane(m_mapPane);
            Layout.PaneManager.ClosePane(m_destinationPane);

            // The name comes from the map content captured in SetWizard. It is stored before Next,
            // so DataFormat_ApplyChanges can already read it.
            m_parent.MapName = m_mapContent.MapName;

            m_parent.Next(new DataFormat_ApplyChanges());
        }

        private void editDlg_ChangesCanceled(object sender, EventArgs e)
        {
            Layout.PaneManager.ClosePane(m_sourcePane);
            Layout.PaneManager.ClosePane(m_mapPane);
            Layout.PaneManager.ClosePane(m_destinationPane);

            m_parent.Next(new DataFormat_CancelChanges());
        }
        #endregion
    }
}

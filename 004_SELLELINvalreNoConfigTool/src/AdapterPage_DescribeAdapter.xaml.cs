namespace SELLELIN.valreNo.ConfigTool
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using EditModel.Services;
    using EditModel.EditCommands;
    using Content;
    using Layout;
    using EditModel.UISchemas;
    using Controls.ViewPaneLibrary;
    using InterfaceControls;
    using Content.AdapterControls;

    /// <summary>
    /// Interaction logic for AdapterPage_DescribeAdapter.xaml
    /// </summary>
    public partial class AdapterPage_DescribeAdapter : Page, IWizardPage
    {
        public const String TITLE = "Create New Data Adapter";

        private AdapterWizard m_parent;
        private EditDialog m_dlg;
        
        public AdapterPage_DescribeAdapter()
        {
            InitializeComponent();

            Title = TITLE;
        }

        /// <summary>
        /// Opens the adapter editor next to the wizard pane. SetWizard must already have been
        /// called, because m_parent is used here.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ViewPane editor = AppContainer.layout.OpenAdapterByTypePath(m_parent.AdapterType, "", true);

            ViewPane pane = m_parent.DisplayPane;
            editor.HorizontalAlignment = HorizontalAlignment.Right;
            // The negative offset moves the editor left by the width of the wizard pane, and with
            // right alignment it sits alongside that pane.
            editor.XOffset = -pane.Width;
            editor.YOffset = 0;
            editor.Margin = pane.Margin;

            m_dlg = editor.Content as EditDialog;
            m_dlg.ReadOnly = false;
            m_dlg.ChangesApplied += new EventHandler(m_dlg_ChangesApplied);
            m_dlg.ChangesCanceled += new EventHandler(m_dlg_ChangesCanceled);
        }

        void m_dlg_ChangesApplied(object sender, EventArgs e)
        {
            // The adapter name is read before the pane is closed; this assumes the editor content
            // is a ConnectionAdapterControl.
            m_parent.AdapterName = (m_dlg.EditableContent as ConnectionAdapterControl).name.Text;
            PaneManager.ClosePane(m_dlg.EditableContent.Host);
            m_parent.Next(new AdapterPage_ApplyChanges());
        }

        void m_dlg_ChangesCanceled(object sender, EventArgs e)
        {
            PaneManager.ClosePane(m_dlg.EditableContent.Host);
            m_parent.Next(new AdapterPage_CancelChanges());
        }

        public void SetWizard(TaskWizard parent)
        {
            // This page needs the adapter-specific wizard for AdapterType and DisplayPane.
            m_parent = parent as AdapterWizard;
            if (m_parent == null)
            {
                throw new NullReferenceException("Parent wizard is not an adapter wizard!");
            }
        }

        public string GetTitle() { return TITLE; }

        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_parent.Finished();
        }
    }
}

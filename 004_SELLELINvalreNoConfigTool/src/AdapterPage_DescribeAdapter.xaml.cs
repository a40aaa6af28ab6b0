/*
 * First step of the adapter wizard. On load it opens an editor pane for a new adapter of the type
 * named on the wizard, places it next to the wizard's display pane, and listens to the editor's
 * apply and cancel events. Applying stores the adapter name on the wizard and moves to the
 * completion page. Cancelling, or an unlicensed or unknown type, moves to the cancel page.
 * SetWizard must run before the page loads, because Page_Loaded reads the parent.
 */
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

        /// <summary>
        /// Parent cast to AdapterWizard in SetWizard, which throws when the cast fails.
        /// </summary>
        private AdapterWizard m_parent;
        /// <summary>
        /// Edit dialog inside the opened editor pane; it is set in Page_Loaded and used by both
        /// event handlers and by the close click.
        /// </summary>
        private EditDialog m_dlg;
        
        public AdapterPage_DescribeAdapter()
        {
            InitializeComponent();

            Title = TITLE;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ViewPane editor = OpenNewAdapterPane();
            if (editor == null)
            {
                // No editor pane means the type is unknown or unlicensed, so the wizard goes
                // straight to the cancel page.
                m_parent.Next(new AdapterPage_CancelChanges());
                return;
            }

            ViewPane pane = m_parent.DisplayPane;
            editor.HorizontalAlignment = HorizontalAlignment.Right;
            // The editor is right-aligned and shifted left by the display pane's width, with the
            // same margin as that pane.
            editor.XOffset = -pane.Width;
            editor.YOffset = 0;
            editor.Margin = pane.Margin;

            m_dlg = editor.Content as EditDialog;
            m_dlg.ReadOnly = false;
            m_dlg.ChangesApplied += new EventHandler(m_dlg_ChangesApplied);
            m_dlg.ChangesCanceled += new EventHandler(m_dlg_ChangesCanceled);
        }

        /// <summary>
        /// Opens the editor of a new adapter of the chosen type after the licence check, as the
        /// New menu does; null when the type is not licensed.
        /// </summary>
        private ViewPane OpenNewAdapterPane()
        {
            // Each known type name has its own licence check and pane opener; a name not listed
            // falls to default and yields null.
            switch (m_parent.AdapterTypeName)
            {
                case "OracleAdapter":
                    return AppContainer.LicenseActivation.IsOracleLicensed(true) ? AppContainer.layout.OpenNewOracleAdapterPane() : null;
                case "MsSqlAdapter":
                    return AppContainer.LicenseActivation.IsMSSQLLicensed(true) ? AppContainer.layout.OpenNewMSSQLAdapterPane() : null;
                case "MySqlAdapter":
                    return AppContainer.LicenseActivation.IsMySQLLicensed(true) ? AppContainer.layout.OpenNewMySQLAdapterPane() : null;
                case "PostgreSqlAdapter":
                    return AppContainer.LicenseActivation.IsPostgreSqlLicensed(true) ? AppContainer.layout.OpenNewPostgreSqlAdapterPane() : null;
                case "iDB2Adapter":
                    return AppContainer.LicenseActivation.IsiDB2Licensed(true) ? AppContainer.layout.OpenNewiDB2AdapterPane() : null;
                case "zDB2Adapter":
                    return AppContainer.LicenseActivation.IszDB2Licensed(true) ? AppContainer.layout.OpenNewzDB2AdapterPane() : null;
                case "DB2Adapter":
                    return AppContainer.LicenseActivation.IsDB2Licensed(true) ? AppContainer.layout.OpenNewDB2AdapterPane() : null;
                case "AccessAdapter":
                    return AppContainer.LicenseActivation.IsAccessLicensed(true) ? AppContainer.layout.OpenNewAccessAdapterPane() : null;
                default:
                    return null;
            }
        }

        void m_dlg_ChangesApplied(object sender, EventArgs e)
        {
            // The adapter name is read before the pane is closed, from either editor type (the
            // Access/Excel editor is a BaseAdapterControl, the databases' a ConnectionAdapterControl).
            m_parent.AdapterName = m_dlg.EditableContent is BaseAdapterControl baseEditor
                ? baseEditor.name.Text : (m_dlg.EditableContent as ConnectionAdapterControl).name.Text;
            // The pane is closed only after the name has been read, and the wizard advances to the
            // completion page after that.
            PaneManager.ClosePane(m_dlg.EditableContent.Host);
            m_parent.Next(new AdapterPage_ApplyChanges());
        }

        void m_dlg_ChangesCanceled(object sender, EventArgs e)
        {
            // The editor pane is closed before the wizard moves on to the cancel page.
            PaneManager.ClosePane(m_dlg.EditableContent.Host);
            m_parent.Next(new AdapterPage_CancelChanges());
        }

        public void SetWizard(TaskWizard parent)
        {
            m_parent = parent as AdapterWizard;
            if (m_parent == null)
            {
                // Failing here keeps the page from running without a parent, since every handler
                // dereferences m_parent.
                throw new NullReferenceException("Parent wizard is not an adapter wizard!");
            }
        }

        public string GetTitle() { return TITLE; }

        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The editor pane is closed before the wizard stops; m_dlg must already have been set
            // by Page_Loaded.
            PaneManager.ClosePane(m_dlg.EditableContent.Host);
            m_parent.Stop();
        }
    }
}

/*
 * Final wizard page shown after an adapter is created; its title is fixed, and clicking the finish
 * element tells the owning wizard it is done. SetWizard must be called before that click, because
 * the handler uses the stored parent.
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

    /// <summary>
    /// Interaction logic for AdapterPage_ApplyChanges.xaml
    /// </summary>
    public partial class AdapterPage_ApplyChanges : Page, IWizardPage
    {
        public const String TITLE = "Task Complete";

        /// <summary>
        /// Owning wizard, stored by SetWizard and null until then.
        /// </summary>
        private TaskWizard m_parent;
        public AdapterPage_ApplyChanges()
        {
            InitializeComponent();
            
            Title = TITLE;
        }

        public void SetWizard(TaskWizard parent)
        {
            m_parent = parent;
        }

        public string GetTitle() { return TITLE; }

        private void Finsh_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_parent.Finished();
        }
    }
}

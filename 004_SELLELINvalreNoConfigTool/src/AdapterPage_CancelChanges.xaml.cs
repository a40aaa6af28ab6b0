/*
 * Wizard page shown when adapter creation is abandoned; it offers closing the wizard or going back
 * a page. Both handlers use the parent stored by SetWizard, so that call must come first.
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
    /// Interaction logic for AdapterPage_CancelChanges.xaml
    /// </summary>
    public partial class AdapterPage_CancelChanges : Page, IWizardPage
    {
        public const String TITLE = "Data Adapter Incomplete!";

        private TaskWizard m_parent;
        public AdapterPage_CancelChanges()
        {
            InitializeComponent();
            
            Title = TITLE;
        }

        public void SetWizard(TaskWizard parent)
        {
            m_parent = parent;
        }

        public string GetTitle() { return TITLE; }

        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stops the whole wizard rather than only leaving this page.
            m_parent.Stop();
        }

        private void Back_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Returns through the wizard's navigator to the page shown before this one.
            m_parent.Navigator.GoBack();
        }
    }
}

/*
 * Handles the tree of appliance images and their projects. Double-clicking an appliance node
 * connects the main window to it if its version is compatible. Double-clicking a project node, or
 * using its context menu's edit item, opens that project in the editor. The chosen appliance and
 * project are kept in currentApp and currentProject so they survive a login dialog, whose
 * acceptance finishes the login and then starts the edit. Delete removes the selected appliance
 * node.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;

using SELLELIN.valreNo.valreNoManager.ViewModels;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// Interaction logic for ApplianceListControl.xaml
    /// </summary>
    public partial class ApplianceListControl : UserControl
    {
        public ApplianceListControl()
        {
            InitializeComponent();
        }

        void SELLELINTreeView_SELLELINMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject DepObj = e.OriginalSource as DependencyObject;



            // Without this check, a double-click on an expander toggle would also connect or start
            // an edit.
            if (VisualUtility.FindVisualParent<ToggleButton>(DepObj) != null)
            {
                return; //ignore mouse clicks on the expander buttons...
            }


            // Walks up from the clicked element to its tree item; a click outside any item does
            // nothing.
            TreeViewItem tvi = VisualUtility.FindVisualParent<TreeViewItem>(DepObj);
            if (tvi == null) return;

            if (tvi.DataContext is ApplianceImageViewModel)
            {
                ApplianceImageViewModel vm = tvi.DataContext as ApplianceImageViewModel;
                if (vm != null)
                {
                    if (vm.IsApplianceVersionCompatibleWithUIVersion())
                    {
                        currentApp = vm.Image;
                        ConnectToImage();
                    }
                    else
                    {
                        App.ShowMessageBox("Cannot connect to appliance. " + vm.VersionIncompatibleMessage, "Error");
                    }
                }
                return;
            }
            else if (tvi.DataContext is ProjectStatus)
            {
                ProjectStatus ps = tvi.DataContext as ProjectStatus;
                // The parent tree item of a project node carries the appliance view model that
                // supplies the image to edit.
                tvi = VisualUtility.FindVisualParent<TreeViewItem>(tvi);

                ApplianceImageViewModel vm = tvi.DataContext as ApplianceImageViewModel;
                
                ApplianceImage app = vm.Image;
                currentApp = app;
                currentProject = ps;

                EditProject();
            }
        }

        private void ConnectToImage()
        {
             App.MainWindow.Connect(currentApp.Address.ToString(), currentApp.Port);                
        }

        private void EditProject_Click(object sender, RoutedEventArgs e)
        {
            MenuItem clicked = sender as MenuItem;
            // The menu's PlacementTarget lies inside the project item. The inner call finds that
            // item, and the outer call climbs to the appliance item above it.
            ApplianceImage app = ((VisualUtility.FindVisualParent<TreeViewItem>(VisualUtility.FindVisualParent<TreeViewItem>
                                   (((ContextMenu)clicked.Parent).PlacementTarget))).DataContext as ApplianceImageViewModel).Image;
            ProjectStatus ps = clicked.DataContext as ProjectStatus;
            currentApp = app;
            currentProject = ps;

            EditProject();
        }

        private void EditProject()
        {
            // A known username means the user has logged in already, so the stored credentials are
            // reused. Otherwise a login dialog opens and the edit waits for LoginProjectAccepted.
            if (App.CurAppliance.Username != null)
            {
                App.DoEditProject(currentApp.HostName, currentApp.Address.ToString(), currentApp.Port, currentProject.ProjectName, App.CurAppliance.Username, App.CurAppliance.Password);
            }
            else //no username and password, get them!
            {
                LoginDlg ld = new LoginDlg();
                ld.ChangesAccepted += LoginProjectAccepted;
                ld.Username = App.CurAppliance.Username;
                ld.Password = App.CurAppliance.Password;

                App.MainWindow.OpenDialog("Login", ld);
            }
        }

        void LoginProjectAccepted(object sender, EventArgs e)
        {
            LoginDlg ld = sender as LoginDlg;
            // Unsubscribing first keeps a later acceptance of the same dialog from starting the
            // edit a second time.
            ld.ChangesAccepted -= LoginProjectAccepted;
 
            // The main window records the new credentials before the edit starts; the edit itself
            // uses the dialog's values directly.
            App.MainWindow.FinishLogin(ld.Username, ld.Password);
            App.DoEditProject(currentApp.HostName, currentApp.Address.ToString(), currentApp.Port, currentProject.ProjectName, ld.Username, ld.Password);
        }

        private void Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Delete is enabled only when the selected node is an appliance, not a project.
            e.CanExecute = appliances.SelectedItem is ApplianceImageViewModel;
            e.Handled = true;
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ApplianceImageViewModel vm = appliances.SelectedItem as ApplianceImageViewModel;
            if (vm != null)
            {
                vm.RemoveApp();
            }
        }

        ApplianceImage currentApp;
        ProjectStatus currentProject;
    }
}

/*
 * Provides a tabbed detail panel for one appliance. Three toggle buttons swap DetailArea between
 * status, admin and project views, which are looked up from resources when the control loads.
 * Setting Appliance uses the user's permissions to decide which tabs are visible and which is
 * checked. It hands the appliance to the views that apply and clears the others. The context-help
 * handlers act only for the checked tab; the status and projects handlers open help and log the
 * access as a command on the current appliance, and the admin handler passes the call to the admin
 * view.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.Security;
using System.Windows.Input;
using System;
using SELLELIN.Tools;
using SELLELIN.HelpInterface;
using System.Windows.Threading;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// Interaction logic for ApplianceDetails.xaml
    /// </summary>
    public partial class ApplianceDetails : UserControl
    {
        #region Constructors

        public ApplianceDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The views are looked up rather than created, and the Appliance setter uses these fields,
        /// so it relies on Loaded having run first. Checking StatusButton raises
        /// StatusButton_Checked, which shows the status view.
        /// </summary>
        private void AppDetails_Loaded(object sender, RoutedEventArgs e)
        {
            StatusDetails = FindResource("StatusDetails") as Dashboard;
            AdminDetails = FindResource("AdminDetails") as AdminDetails;
            ProjectDetails = FindResource("ProjectDetails") as ProjectDetails;
            StatusButton.IsChecked = true;
        }


        #endregion Constructors


        #region Methods

        /// <summary>
        /// Move focus to the control in the window that requires focus.  May have to check other channels in future.
        /// </summary>
        public void FocusChild()
        {
            // Workaround for an issue where focus occasionally isn't set to a window when it's opened.
            if (StatusButton.Visibility == Visibility.Visible)
            {
                // Render priority runs after work queued at Normal and DataBind priority, so focus
                // is requested once the pending updates have been processed.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                    (Action)delegate()
                    {
                        StatusButton.Focus();
                    });
            }
        }

        /// <summary>
        /// DetailArea holds a single child, so each Checked handler replaces whichever view was
        /// shown before.
        /// </summary>
        private void StatusButton_Checked(object sender, RoutedEventArgs e)
        {
            DetailArea.Child = StatusDetails;
        }

        private void AdminButton_Checked(object sender, RoutedEventArgs e)
        {
            DetailArea.Child = AdminDetails;
        }

        private void ProjectsButton_Checked(object sender, RoutedEventArgs e)
        {
            DetailArea.Child = ProjectDetails;
        }

        #endregion Methods

        #region Properties

        public Appliance Appliance
        {
            get
            {
                return m_appliance;
            }
            set
            {
                m_appliance = value;

                // When the value is null or the main window's PreserveUIContext is set, tab
                // visibility and selection stay as they were and all three views lose their
                // appliance.
                if (value != null && !App.MainWindow.PreserveUIContext)
                {
                    // if there is anythind else than ITADMIN we can assume they have at least one project, so show
                    // the status button by default.
                    if (value.UserPermissions.Permissions.Any(permission => permission.Name != Permission.ITADMIN.Name))
                    {
                        StatusButton.Visibility = System.Windows.Visibility.Visible;
                        StatusDetails.Appliance = value;
                        StatusButton.IsChecked = true;

                        spacer1.Visibility = System.Windows.Visibility.Visible;

                        ProjectsButton.Visibility = System.Windows.Visibility.Visible;
                        ProjectDetails.Appliance = value;
                    }
                    else
                    {
                        StatusButton.Visibility = System.Windows.Visibility.Collapsed;
                        StatusDetails.Appliance = null;

                        spacer1.Visibility = System.Windows.Visibility.Collapsed;
                        spacer2.Visibility = System.Windows.Visibility.Collapsed;

                        ProjectsButton.Visibility = System.Windows.Visibility.Collapsed;
                        ProjectDetails.Appliance = null;

                        AdminButton.IsChecked = true;
                    }

                    // Show Admin tab only if user has Admin privileges
                    if (value.UserPermissions.CheckPermission(value.Username, Permission.ADMIN.Name)
                        || value.UserPermissions.CheckPermission(value.Username, Permission.ITADMIN.Name))
                    {
                        AdminButton.Visibility = System.Windows.Visibility.Visible;
                        AdminDetails.Appliance = value;

                        // If the status button is visible, show the spacer2
                        if (StatusButton.Visibility == System.Windows.Visibility.Visible)
                        {
                            // spacer2 is shown only when both Status and Admin are visible.
                            spacer2.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        spacer2.Visibility = System.Windows.Visibility.Collapsed;
                        AdminButton.Visibility = System.Windows.Visibility.Collapsed;
                        AdminDetails.Appliance = null;
                    }
                }
                else
                {
                    StatusDetails.Appliance = null;
                    AdminDetails.Appliance = null;
                    ProjectDetails.Appliance = null;
                }
            }
        }

        #endregion Properties

        #region Fields

        Appliance m_appliance;

        /// <summary> Details for the appliance status. </summary>
        internal Dashboard StatusDetails;

        /// <summary> Details for the appliance administration. </summary>
        internal AdminDetails AdminDetails;

        /// <summary> Show the appliance project lists. </summary>
        ProjectDetails ProjectDetails;

        #endregion Fields

        /// <summary>
        /// Acts only when the Status tab is checked. It opens the status help page and logs the
        /// access through CurAppliance's edit handler, tagged with the current config version.
        /// </summary>
        public void ContextStatusHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if( StatusButton.IsChecked == true )
            {
                Help.ShowContextHelp(App.MainWindow, ContextIDs.Appliance_Status);
                String msg = "Help Page: Appliance Status, accessed from Status page";
                App.CurAppliance.EditHandler.ExecuteCommand(new LogMessageEditCommand(App.CurAppliance.Config.ConfigVersion, LogType.SYSTEM, msg), null, Dispatcher);
            }
        }

        public void ContextAdminHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (AdminButton.IsChecked == true)
            {
                // Help for the admin tab is handled by AdminDetails, which receives the same
                // arguments.
                AdminDetails.ContextHelp_Executed(sender, e);
            }
        }

        public void ContextProjectsHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ProjectsButton.IsChecked == true)
            {
                // The log entry goes through App.CurAppliance, not this control's Appliance
                // property.
                Help.ShowContextHelp(App.MainWindow, ContextIDs.Projects);
                String msg = "Help Page: Projects, accessed from Projects page";
                App.CurAppliance.EditHandler.ExecuteCommand(new LogMessageEditCommand(App.CurAppliance.Config.ConfigVersion, LogType.SYSTEM, msg), null, Dispatcher);
            }
        }
    }
}

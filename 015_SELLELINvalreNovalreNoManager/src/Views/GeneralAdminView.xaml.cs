/*
 * Code-behind for the general information admin view. Init builds a GeneralAdminVM for the current
 * appliance, hooks its notifications and queries to the message-box service, and makes it the data
 * context. Through DataContextChanged, that subscribes the view to the view model's edit events.
 * Those events switch the Edit, Apply and Cancel buttons between read-only and edit states, and
 * block the main window while settings are saved.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.valreNoManager.Views
{
    /// <summary>
    /// Interaction logic for GeneralAdminView.xaml
    /// </summary>
    public partial class GeneralAdminView : UserControl
    {
        public GeneralAdminView()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(UserControl_Loaded);
            DataContextChanged += new DependencyPropertyChangedEventHandler(GeneralAdminView_DataContextChanged);
        }
        
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts keyboard focus on the appliance name field when the control is shown.
            ApplianceName.Focus();
        }

        public void Init()
        {
            ViewModels.GeneralAdminVM vm = new ViewModels.GeneralAdminVM(App.CurAppliance, Dispatcher);
            vm.NotifyBehavior.Notify += Tools.Services.MessageBoxQueryService.NotifyService;
            vm.QueryBehavior.QueryService = Tools.Services.MessageBoxQueryService.GetService();
            // Assigning the data context moves the edit-event subscriptions to this view model;
            // the view then starts in read-only mode.
            DataContext = vm;
            GotoReadOnlyMode();
        }
        
        void GeneralAdminView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Handlers are removed from the outgoing view model before being added to the incoming
            // one, so only the current view model drives the buttons and the blocking overlay.
            ViewModels.GeneralAdminVM nextVM = e.OldValue as ViewModels.GeneralAdminVM;
            if (nextVM != null)
            {
                nextVM.EditBehavior.EditingChanged -= EditingChanged;
                nextVM.EditBehavior.InProgressChanged -= InProgressChanged;
            }
            nextVM = e.NewValue as ViewModels.GeneralAdminVM;
            if (nextVM != null)
            {
                nextVM.EditBehavior.EditingChanged += EditingChanged;
                nextVM.EditBehavior.InProgressChanged += InProgressChanged;
            }
        }

        void EditingChanged(object obj, bool editing)
        {
            if (editing)
            {
                GotoEditMode();
            }
            else
            {
                GotoReadOnlyMode();
            }
        }

        void InProgressChanged(object obj, bool inProgress)
        {
            if (inProgress)
            {
                // The main window stays blocked until the view model reports the save is no longer
                // in progress.
                App.MainWindow.StartBlocking("Saving general information settings...");
            }
            else
            {
                App.MainWindow.StopBlocking();
            }
        }

        /// <summary>
        /// Apply and Cancel appear at once while the GotoEdit storyboard plays; Edit is hidden only
        /// in GotoEdit_Completed.
        /// </summary>
        void GotoEditMode()
        {
            (ButtonArea.FindResource("GotoEdit") as System.Windows.Media.Animation.Storyboard).Begin(this);

            Apply.Visibility = Visibility.Visible;
            Cancel.Visibility = Visibility.Visible;
        }

        private void GotoEdit_Completed(object sender, System.EventArgs e)
        {
            Apply.Visibility = Visibility.Visible;
            Cancel.Visibility = Visibility.Visible;
            Edit.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Edit reappears at once, while Apply and Cancel stay visible until GotoReadOnly_Completed
        /// hides them.
        /// </summary>
        void GotoReadOnlyMode()
        {
            (ButtonArea.FindResource("GotoReadOnly") as System.Windows.Media.Animation.Storyboard).Begin(this);

            Edit.Visibility = Visibility.Visible;
        }

        private void GotoReadOnly_Completed(object sender, System.EventArgs e)
        {
            Edit.Visibility = Visibility.Visible;
            Apply.Visibility = Visibility.Hidden;
            Cancel.Visibility = Visibility.Hidden;
        }
    }
}

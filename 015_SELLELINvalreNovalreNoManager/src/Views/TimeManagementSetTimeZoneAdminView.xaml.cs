using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.valreNoManager.ViewModels;

namespace SELLELIN.valreNo.valreNoManager.Views
{
    /// <summary>
    /// This view displays the Set Time Zone - Administration item of the
    /// Time Management tree.
    /// </summary>
    public partial class TimeManagementSetTimeZoneAdminView : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public TimeManagementSetTimeZoneAdminView()
        {
            InitializeComponent();

            Loaded += UserControl_Loaded;

            DataContextChanged += TimeManagementSetTimeZoneAdminView_DataContextChanged;
        }

        /// <summary>
        /// Called when the window is loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Initializes the window.
        /// </summary>
        public void Init()
        {
            // Each Init builds a fresh view model; setting the DataContext rewires the edit events
            // and drops those of the old one.
            TimeManagementSetTimeZoneAdminVM timeMgtMsg = new TimeManagementSetTimeZoneAdminVM(App.CurAppliance, App.MainWindow, Dispatcher, this);
            (timeMgtMsg.NotifyBehavior as INotify).Notify += MessageBoxQueryService.NotifyService;
            timeMgtMsg.QueryBehavior.QueryService = MessageBoxQueryService.GetService();
            this.DataContext = timeMgtMsg;
            // Always start in read-only mode, whatever the previous model's state.
            GotoReadOnlyMode();
        }

        private void TimeManagementSetTimeZoneAdminView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TimeManagementSetTimeZoneAdminVM prevVm = e.OldValue as TimeManagementSetTimeZoneAdminVM;
            // Unhook the old model so its edit and commit events no longer toggle these buttons or
            // the main window's blocking.
            if (prevVm != null)
            {
                prevVm.EditBehavior.EditingChanged -= EditingChanged;
                prevVm.EditBehavior.InProgressChanged -= InProgressChanged;
            }

            TimeManagementSetTimeZoneAdminVM curVm = e.NewValue as TimeManagementSetTimeZoneAdminVM;
            if (curVm != null)
            {
                curVm.EditBehavior.EditingChanged += EditingChanged;
                curVm.EditBehavior.InProgressChanged += InProgressChanged;
            }
        }

        /// <summary>
        /// The timezone editing started or finished.
        /// </summary>
        /// <param name="obj">The edit behavior.</param>
        /// <param name="editing">True if editing has started.</param>
        public void EditingChanged(object obj, bool editing)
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

        /// <summary>
        /// A save of the timezone is in progress.
        /// We will display blocking while in a commit operation.
        /// </summary>
        /// <param name="obj">The edit behavior.</param>
        /// <param name="inProgress">True if a commit operation is in progress.</param>
        private void InProgressChanged(object obj, bool inProgress)
        {
            if (inProgress)
            {
                App.MainWindow.StartBlocking("Saving timezone on the appliance...");
            }
            else
            {
                // Either finish or cancel.
                App.MainWindow.StopBlocking();
            }
        }

        private void GotoEditMode()
        {
            // Get animations
            Storyboard gotoEditAnim = ButtonArea.FindResource("GotoEdit") as Storyboard;
            // Apply and Cancel start Hidden in XAML, so they are made visible here for the fade-in
            // to show.
            gotoEditAnim.Begin(this);
            Apply.Visibility = Visibility.Visible;
            Cancel.Visibility = Visibility.Visible;
            TimezoneControl.IsEnabled = true;
            // The DST checkbox stays disabled in both modes; only the time zone list becomes
            // editable.
            AutoDst.IsEnabled = false;
        }

        private void GotoEdit_Completed(object sender, EventArgs e)
        {
            Apply.Visibility = Visibility.Visible;
            Cancel.Visibility = Visibility.Visible;
            // Edit is hidden only after its fade-out ends, so it stays visible during the
            // transition.
            Edit.Visibility = Visibility.Hidden;   
        }

        private void GotoReadOnlyMode()
        {
            // Get animations
            Storyboard gotoReadOnlyAnim = ButtonArea.FindResource("GotoReadOnly") as Storyboard;
            gotoReadOnlyAnim.Begin(this);
            // Edit is shown at once for its fade-in; Apply and Cancel are hidden only when the
            // fade-out completes.
            Edit.Visibility = Visibility.Visible;
            TimezoneControl.IsEnabled = false;
            AutoDst.IsEnabled = false;
        }

        private void GotoReadOnly_Completed(Object sender, EventArgs e)
        {
            Edit.Visibility = Visibility.Visible;
            Apply.Visibility = Visibility.Hidden;
            Cancel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Fills the controls based on received info.
        /// </summary>
        /// <param name="timezoneList">The list of timezones.</param>
        public void SetTimezoneInfo(List<string> timezoneList)
        {
            // Populate list of timezones.
            TimezoneControl.Items.Clear();
            // Existing entries are cleared first, so calling this again replaces the list rather
            // than adding duplicates.
            foreach (string tz in timezoneList)
            {
                TimezoneControl.Items.Add(tz);
            }
        }
    }
}

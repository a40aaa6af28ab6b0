/*
 * Code-behind for a view that edits the appliance's computer name through a ComputerNameVM data
 * context. When the data context changes, the view moves its subscriptions from the old view
 * model's edit behavior to the new one. After that, EditingChanged switches the button area
 * between edit and read-only states, and InProgressChanged blocks the main window while a rename
 * runs. The Edit, Apply and Cancel buttons are switched by a storyboard together with direct
 * visibility changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.valreNoManager.Views
{
    /// <summary>
    /// Interaction logic for ComputerNameView.xaml
    /// </summary>
    public partial class ComputerNameView : UserControl
    {
        public ComputerNameView()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(UserControl_Loaded);
            DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(ComputerNameView_DataContextChanged);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focuses the host name box and selects its text, so typing replaces the current name
            // instead of appending to it.
            HostName.Focus();
            HostName.SelectAll();
        }

        void ComputerNameView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The same local first holds the old view model so its handlers can be removed;
            // without this, a replaced view model would keep driving this view alongside the new
            // one.
            ViewModels.ComputerNameVM nextVM = e.OldValue as ViewModels.ComputerNameVM;
            if (nextVM != null)
            {
                nextVM.EditBehavior.EditingChanged -= EditingChanged;
                nextVM.EditBehavior.InProgressChanged -= InProgressChanged;
            }
            nextVM = e.NewValue as ViewModels.ComputerNameVM;
            if (nextVM != null)
            {
                nextVM.EditBehavior.EditingChanged += EditingChanged;
                nextVM.EditBehavior.InProgressChanged += InProgressChanged;
            }
        }

        /// <summary>
        /// Follows the view model's edit state: true enters edit mode, false returns to read-only
        /// mode.
        /// </summary>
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
                // The overlay stays until the view model reports the operation is no longer in
                // progress, which calls StopBlocking.
                App.MainWindow.StartBlocking("Changing appliance name... Appliance will soon restart");
            }
            else
            {
                App.MainWindow.StopBlocking();
            }
        }

        /// <summary>
        /// Apply and Cancel are made visible right away so they appear while the storyboard plays;
        /// Edit is hidden only in GotoEdit_Completed.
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

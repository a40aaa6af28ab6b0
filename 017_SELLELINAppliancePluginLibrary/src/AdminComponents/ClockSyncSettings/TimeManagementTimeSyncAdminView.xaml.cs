/*
 * Code-behind for the time synchronisation admin control. The ShowDevSync dependency property
 * shows or collapses the destination and device selection parts of the markup together. A change
 * of data context passes two of the control's buttons to a TimeManagementTimeSyncAdminVM so the
 * view model can work with those controls directly.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.CommBase;
using System.Collections.ObjectModel;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.ClockSyncSettings
{
    /// <summary>
    /// Interaction logic for TimeManagementTimeSyncAdminView.xaml
    /// </summary>
    public partial class TimeManagementTimeSyncAdminView : UserControl
    {
        /// <summary>
        /// The default is true, and the change callback runs only when the value actually changes.
        /// Until ShowDevSync is set to false, both elements keep whatever visibility the markup
        /// gives them.
        /// </summary>
        public static readonly DependencyProperty ShowDevSyncProperty =
            DependencyProperty.Register("ShowDevSync",
                typeof(bool),
                typeof(TimeManagementTimeSyncAdminView),
                new UIPropertyMetadata(true, OnShowDevSyncChanged));


        private ObservableCollection<SyncDest> m_timeSyncDests;

        public TimeManagementTimeSyncAdminView()
        {
            m_timeSyncDests = new ObservableCollection<SyncDest>();
            InitializeComponent();
        }

        public bool ShowDevSync
        {
            get { return (bool)GetValue(ShowDevSyncProperty); }
            set { SetValue(ShowDevSyncProperty, value); }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var dataContext = DataContext as TimeManagementTimeSyncAdminVM;
            if (dataContext != null)
            {
                // This runs only when the new data context is a TimeManagementTimeSyncAdminVM; any
                // other data context is ignored and no buttons are handed over.
                dataContext.AddSourceDeviceButton = this.AddSourceDeviceButton;
                dataContext.AddDestDeviceButton = this.AddDestDeviceButton;
            }
        }

        private static void OnShowDevSyncChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var view = depObj as TimeManagementTimeSyncAdminView;
            // Both elements always get the same visibility, so device selection is never shown
            // without the time destination or the other way round.
            if (view.ShowDevSync)
            {
                view.timeDestination.Visibility = Visibility.Visible;
                view.DeviceSelection.Visibility = Visibility.Visible;
            }
            else
            {
                view.timeDestination.Visibility = Visibility.Collapsed;
                view.DeviceSelection.Visibility = Visibility.Collapsed;
            }
        }
    }
}

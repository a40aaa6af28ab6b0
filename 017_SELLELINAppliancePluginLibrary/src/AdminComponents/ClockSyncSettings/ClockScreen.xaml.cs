using System.Windows;
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary.Appliance;
using MvvmPearls.Utilities;
using System;
using System.Windows.Input;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.ClockSyncSettings
{
    public partial class ClockScreen: UserControl, IDisposable
    {
        /// <summary>
        /// Add the ShowDevSync DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ShowDevSyncProperty =
                DependencyProperty.Register("ShowDevSync", typeof(bool), typeof(ClockScreen),
                new UIPropertyMetadata(true, new PropertyChangedCallback(OnShowDevSyncChanged)));

        /// <summary>
        /// Each section gets its own view model, created in Init, disposed in Dispose.
        /// </summary>
        private TimeAdminViewModel timeAdmin;
        private TimeZoneViewModel timeZoneVM;
        private TimeManagementTimeSyncAdminVM timeSyncVM;
        private DirtyAggregator m_dirty;

        public ClockScreen()
        {
            // Init must be called after construction; until then the sections have no DataContext
            // and ClockDirty is null.
            InitializeComponent();
        }

        /// <summary>
        /// Add the initialization method
        /// </summary>
        public void Init(IAppliance app)
        {
            // Instantiate the pages to a datacontext
            timeAdmin = new TimeAdminViewModel(app);
            timeManagementSetTimeAdmin.DataContext = timeAdmin;

            timeZoneVM = new TimeZoneViewModel(app);
            timeManagementSetTimeZone.DataContext = timeZoneVM;

            timeSyncVM = new TimeManagementTimeSyncAdminVM(app);
            timeManagementSetTimeSync.DataContext = timeSyncVM;

            // Setup our m_dirty to check for changes on our page
            m_dirty = new DirtyAggregator();
            // timeAdmin is left out of the aggregate, so changes in the set-time section do not
            // count as unsaved work.
            m_dirty.Add( timeZoneVM );
            m_dirty.Add( timeSyncVM );
        }

        /// <summary>
        /// OnDispose - make sure that nothing hangs around
        /// </summary>
        public void Dispose()
        {
            // Null checks let Dispose run safely even when Init was never called.
            if(timeAdmin != null)
                timeAdmin.Dispose();
            if(timeZoneVM != null)
                timeZoneVM.Dispose();
            if(timeSyncVM != null)
                timeSyncVM.Dispose();
        }
        /// <summary>
        /// Retrieve the ShowDevSyncProperty dependency property
        /// </summary>
        public bool ShowDevSync
        {
            get { return (bool)GetValue(ShowDevSyncProperty); }
            set { SetValue(ShowDevSyncProperty, value); }
        }

        /// <summary>
        /// OnShowDevSyncChanged - this method handles setting the property.
        /// </summary>
        private static void OnShowDevSyncChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // We can't bind this property since the SetTimeSync does not know anything about
            // this, so the value is pushed through to it here.
            var obj = depObj as ClockScreen;
            // The callback can fire with the default value before Init; the named child already
            // exists by then, because InitializeComponent runs in the constructor.
            obj.timeManagementSetTimeSync.ShowDevSync = obj.ShowDevSync;
        }

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), Help.ContextIDs.Clock_Settings);
        }

        /// <summary>
        /// Method to return the Aggregate Dirty .. to indicate Unsaved work has been done.
        /// </summary>
        public IDirty ClockDirty
        {
            get { return m_dirty; }
        }
    }
}

/*
 * Edits an appliance's time synchronization settings: the mode (none, enterprise SNTP servers or
 * device paths), ordered lists of sources and destinations, and a sync period. RestoreSettings
 * copies clones of the settings in m_appliance.Config into the observable working collections. It
 * runs at construction if the appliance is already loaded, and again whenever a load finishes
 * successfully. Commands edit those collections and set IsDirty. Save starts a CommandOperation
 * that builds a SetTimeSyncCommand from CreateTimeSettings at run time. On a successful response,
 * HandleResponse executes the command against the local config and reloads the view on the UI
 * thread.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Windows.Threading;

using MvvmPearls.ViewModels;
using MvvmPearls.Metadata;
using MvvmPearls.Threading;
using MvvmPearls.Controls;

using SELLELIN;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.Tools;
using SELLELIN.Tools.Tasking;
using SELLELIN.Tools.DataStructures;
using SELLELIN.valreNo.CommBase;
using DeviceModel = SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace;

#endregion Using Directives


namespace SELLELIN.AppliancePluginLibrary.AdminComponents.ClockSyncSettings
{
    internal class TimeManagementTimeSyncAdminVM : ViewModel< TimeSyncSettings >
    {
        #region Constants and Data Members

        /// <summary>
        /// Sync periods in milliseconds, written to TimeSyncSettings.SyncPeriod. For example,
        /// 3600000 is 60 × 60 × 1000, one hour, and 28800000 is eight times that. Zero means no
        /// periodic sync.
        /// </summary>
        public const int timeSyncNever = 0;
        public const int timeSyncHourly = 3600000;
        public const int timeSyncEvery8Hours = 28800000;
        public const int timeSyncEvery12Hours = 43200000;
        public const int timeSyncDaily = 86400000;

        /// <summary>
        /// Set from outside and used as placement targets for the device-picker context menu in
        /// AddDevice. If null, the menu opens without a target.
        /// </summary>
        public UIElement AddSourceDeviceButton;
        public UIElement AddDestDeviceButton;

        /// <summary>
        /// Event args are cached once per property, so RaisePropertyChanged does not rebuild them
        /// from the expression on every change.
        /// </summary>
        private static PropertyChangedEventArgs _noSyncSourceArgs = ObservableHelper.CreateArgs< TimeManagementTimeSyncAdminVM >( x => x.NoSyncSource );
        private static PropertyChangedEventArgs _enterpriseSourceArgs = ObservableHelper.CreateArgs<TimeManagementTimeSyncAdminVM>( x => x.EnterpriseSource );
        private static PropertyChangedEventArgs _devSourceArgs = ObservableHelper.CreateArgs<TimeManagementTimeSyncAdminVM>( x => x.DeviceSource );
        private static PropertyChangedEventArgs _syncModeArgs = ObservableHelper.CreateArgs<TimeManagementTimeSyncAdminVM>( x => x.SynchronizationMode );
        private static PropertyChangedEventArgs _syncPeriodArgs = ObservableHelper.CreateArgs<TimeManagementTimeSyncAdminVM>( x => x.SyncPeriod );

        private bool m_noSyncSource;
        /// <summary>
        /// These are the working copies shown in the UI. They are ObservableCollections, so adds,
        /// removes and reorders reach bound views. The IEnumerable properties below expose them
        /// read-only.
        /// </summary>
        public IList< SyncSource > m_enterpriseTimeSources;
        public IList< SyncSource > m_deviceTimeSources;
        public IList< SyncDest > m_deviceTimeDestinations;
        /// <summary>
        /// Display labels for the period picker. The strings must match the cases in the SyncPeriod
        /// setter and in SetTimeManagementSettings exactly, or they map to Never.
        /// </summary>
        private string[] m_syncPeriods;

        /// <summary>
        /// Save operation that builds, sends and applies the settings command. It is exposed as
        /// SaveSettings.
        /// </summary>
        CommandOperation m_syncOperation;

        bool m_enterpriseSource;
        bool m_devSource;
        SyncMode m_syncMode;
        string m_strSyncPeriod;
        /// <summary>
        /// Milliseconds derived from m_strSyncPeriod by the SyncPeriod setter. CreateTimeSettings
        /// reads this value, not the string.
        /// </summary>
        int m_syncPeriod;

        IAppliance m_appliance;

        #endregion Constants and Data Members


        #region Construction / Initialization

        public TimeManagementTimeSyncAdminVM( IAppliance app )
        {
            m_appliance = app;

            m_noSyncSource = true;
            m_enterpriseTimeSources = new ObservableCollection< SyncSource >();
            m_deviceTimeSources = new ObservableCollection< SyncSource >();
            m_deviceTimeDestinations = new ObservableCollection< SyncDest >();
            m_syncPeriods = new string[] { "Never", "Hourly", "Every 8 Hours", "Every 12 Hours", "Daily" };

            // Settings load now only if the appliance already has its config. Otherwise
            // OnApplianceLoaded fills them once Load finishes. The handler is detached again in
            // OnDispose.
            if( m_appliance.IsLoaded )
            {
                RestoreSettings();
            }
            m_appliance.Load.Finished += OnApplianceLoaded;


            // The factory lambda defers CreateTimeSettings until the operation runs, so the
            // command carries the edits present at Save time, not those at construction.
            m_syncOperation = new CommandOperation( this, m_appliance.Comm, () => new SetTimeSyncCommand( CreateTimeSettings() ), HandleResponse );
            m_syncOperation.Description = "Saving time synchronization settings...";
            m_syncOperation.OperationDescription = new CommandOperationDescription()
            {
                SuccessMessage = "Appliance time synchronization settings update was successfull.",
                ErrorMessage = "Time synchronization settings update failed.",
            };

            UseDirty = true;
        }

        /// <summary>
        /// Builds a fresh TimeSyncSettings from the current edits. Every source and destination is
        /// cloned, so the command does not share objects with the editable collections. Only the
        /// list for the active mode is sent. In NoSync mode no sources are added, but destinations
        /// are always added whatever the mode.
        /// </summary>
        private TimeSyncSettings CreateTimeSettings()
        {
            // Set sources.
            TimeSyncSettings tss = new TimeSyncSettings();
            tss.SyncPeriod = m_syncPeriod;
            SyncSource src;
            switch( SynchronizationMode )
            {
            case SyncMode.EnterpriseSync:
                foreach( SyncSource source in EnterpriseTimeSources )
                {
                    src = source.Clone() as SyncSource;
                    tss.Sources.Add( src );
                }
                break;
            case SyncMode.DeviceSync:
                foreach( SyncSource source in DeviceTimeSources )
                {
                    tss.Sources.Add( source.Clone() as SyncSource );
                }
                break;
            }


            // Set destinations.
            foreach( SyncDest dest in DeviceTimeDestinations )
            {
                tss.Dests.Add( dest.Clone() as SyncDest );
            }

            return tss;
        }

        private StatusResult HandleResponse( Command cmd, CommandResponse response )
        {
            // The first check is the appliance's reply to the command. Only then is the same
            // command executed against the local m_appliance.Config, so both sides change only
            // when the remote save succeeded.
            if( response.WasSuccessful() )
            {
                response = cmd.Execute( "user", m_appliance.Config );
                if( response.WasSuccessful() )
                {
                    // The reload touches UI-bound collections, so it is marshalled to the UI
                    // thread. Save and Revert are refreshed afterwards because IsDirty is cleared
                    // by the reload.
                    Execute.OnUIThread( () => 
                    {
                        RestoreSettings();
                        UpdateCommand( "Save" );
                        UpdateCommand( "Revert" );
                    } );
                    return new StatusResult( StatusResult.Type.Success, SaveSettings.Message );
                }
            }

            // Reached if either the appliance response or the local execution fails. The working
            // copies are then left as edited.
            return new StatusResult( StatusResult.Type.Error, SaveSettings.ErrorMessage );
        }

        /// <summary>
        /// Ignores failed loads, so the view keeps whatever it showed before. Success is marshalled
        /// to the UI thread because the Load event may be raised elsewhere.
        /// </summary>
        private void OnApplianceLoaded( object sender, SELLELIN.Tools.EventArgs<SELLELIN.Tools.DataStructures.StatusResult> e )
        {
            if( e.Value.Successful )
            {
                Execute.OnUIThread( new Action( RestoreSettings ) );
            }
        }

        /// <summary>
        /// Unsubscribes from the appliance's Load event so the appliance no longer holds a
        /// reference to this view model after disposal.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            if( m_appliance != null )
            {
                m_appliance.Load.Finished -= OnApplianceLoaded;
            }
        }

        #endregion Construction / Initialization


        #region Properties

        public IOperation SaveSettings { get { return m_syncOperation; } }

        /// <summary>
        /// NoSyncSource, EnterpriseSource, DeviceSource and SynchronizationMode keep each other in
        /// step. Setting one flag true sets the matching mode and clears the other two flags.
        /// Setting a flag false changes nothing else. Each setter returns early when the value is
        /// unchanged, which ends the mutual recursion.
        /// </summary>
        public bool NoSyncSource
        {
            get { return m_noSyncSource; }
            set
            {
                if( m_noSyncSource != value )
                {
                    m_noSyncSource = value;
                    if( m_noSyncSource )
                    {
                        SynchronizationMode = SyncMode.NoSync;
                        EnterpriseSource = false;
                        DeviceSource = false;
                    }
                    RaisePropertyChanged( _noSyncSourceArgs );
                }
            }
        }

        public bool EnterpriseSource
        {
            get { return m_enterpriseSource; }
            set
            {
                if( m_enterpriseSource != value )
                {
                    m_enterpriseSource = value;
                    if( m_enterpriseSource )
                    {
                        // Trace: EnterpriseSource = true stores true, then sets
                        // SynchronizationMode to EnterpriseSync. That setter assigns
                        // EnterpriseSource = true again, which is now a no-op. The next two lines
                        // then clear the other flags.
                        SynchronizationMode = SyncMode.EnterpriseSync;
                        NoSyncSource = false;
                        DeviceSource = false;
                    }
                    RaisePropertyChanged( _enterpriseSourceArgs );
                }
            }
        }

        public bool DeviceSource
        {
            get { return m_devSource; }
            set
            {
                if( m_devSource != value )
                {
                    m_devSource = value;
                    if( m_devSource )
                    {
                        SynchronizationMode = SyncMode.DeviceSync;
                        NoSyncSource = false;
                        EnterpriseSource = false;
                    }
                    RaisePropertyChanged( _devSourceArgs );
                }
            }
        }

        /// <summary>
        /// Setting the mode drives the matching flag true, and that flag clears the other two. A
        /// mode outside the three cases changes no flag.
        /// </summary>
        public SyncMode SynchronizationMode
        {
            get { return m_syncMode; }
            set
            {
                if( m_syncMode != value )
                {
                    m_syncMode = value;
                    switch( m_syncMode )
                    {
                    case SyncMode.NoSync:
                        NoSyncSource = true;
                        break;
                    case SyncMode.EnterpriseSync:
                        EnterpriseSource = true;
                        break;
                    case SyncMode.DeviceSync:
                        DeviceSource = true;
                        break;
                    }
                    RaisePropertyChanged( _syncModeArgs );
                }
            }
        }

        public IEnumerable< SyncSource > EnterpriseTimeSources
        {
            get { return m_enterpriseTimeSources; }
        }

        public IEnumerable< SyncSource > DeviceTimeSources
        {
            get { return m_deviceTimeSources; }
        }

        public IEnumerable< SyncDest > DeviceTimeDestinations
        {
            get { return m_deviceTimeDestinations; }
        }

        public IEnumerable< string > SyncPeriods
        {
            get { return m_syncPeriods; }
        }

        public string SyncPeriod
        {
            get { return m_strSyncPeriod; }
            set
            {
                // Unknown strings, null included, fall to the default case and give 0, the same as
                // Never. For example, "Every 8 Hours" gives 28800000.
                if( m_strSyncPeriod != value )
                {
                    m_strSyncPeriod = value;
                    switch( m_strSyncPeriod )
                    {
                    case "Hourly":
                        m_syncPeriod = timeSyncHourly;
                        break;
                    case "Every 8 Hours":
                        m_syncPeriod = timeSyncEvery8Hours;
                        break;
                    case "Every 12 Hours":
                        m_syncPeriod = timeSyncEvery12Hours;
                        break;
                    case "Daily":
                        m_syncPeriod = timeSyncDaily;
                        break;
                        
                    case "Never":
                    default:
                        m_syncPeriod = timeSyncNever;
                        break;
                    }
                    RaisePropertyChanged( _syncPeriodArgs );
                }
            }
        }

        #endregion Properties


        #region Event Handlers

        /// <summary>
        /// Attached to each cloned device source and destination, so edits made inside an item, not
        /// only list changes, mark the settings dirty. Enterprise sources are not subscribed.
        /// </summary>
        public void Child_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            IsDirty = true;
        }

        #endregion Event Handlers


        #region Public Interface Methods

        #region Recomposed Setters / Getters

        void RestoreSettings()
        {
            // Restore sources.
            SetTimeManagementSettings();
        }
        
        /// <summary>
        /// Reloads sources, then destinations, then the period from the appliance config. Dirty is
        /// cleared last, after all the setters have run, so the freshly loaded state counts as
        /// unchanged. A stored period that matches no constant is shown as "Never".
        /// </summary>
        void SetTimeManagementSettings()
        {
            SetTimeSources();
            SetTimeDestinations();

            switch( m_appliance.Config.TimeSyncSettings.SyncPeriod )
            {
            case timeSyncHourly:
                SyncPeriod = "Hourly";
                break;
            case timeSyncEvery8Hours:
                SyncPeriod = "Every 8 Hours";
                break;
            case timeSyncEvery12Hours:
                SyncPeriod = "Every 12 Hours";
                break;
            case timeSyncDaily:
                SyncPeriod = "Daily";
                break;

            case timeSyncNever:
            default:
                SyncPeriod = "Never";
                break;
            }

            IsDirty = false;
        }

        /// <summary>
        /// Handlers are detached from the old device clones before the list is cleared, so
        /// discarded items can no longer set IsDirty. Enterprise clones never had handlers, so
        /// clearing them is enough.
        /// </summary>
        private void SetTimeSources()
        {
            // Clear collections and remove events handlers.
            m_enterpriseTimeSources.Clear();
            foreach( SyncSource syncSource in DeviceTimeSources )
            {
                syncSource.PropertyChanged -= Child_PropertyChanged;
            }

            m_deviceTimeSources.Clear();

            // An empty source list from the config means no sync. Both working lists stay empty.
            if( m_appliance.Config.TimeSyncSettings.Sources.Count == 0 )
            {
                SynchronizationMode = SyncMode.NoSync;
                return;
            }

            SyncSource src;
            // The first stored source decides the mode. A non-empty SNTPServer gives enterprise
            // mode, otherwise a non-empty DevPath gives device mode. If neither is set, the mode
            // is left as it was and both lists stay empty.
            if( m_appliance.Config.TimeSyncSettings.Sources[ 0 ].SNTPServer != null &&
                m_appliance.Config.TimeSyncSettings.Sources[ 0 ].SNTPServer.Length > 0 )
            {
                SynchronizationMode = SyncMode.EnterpriseSync;
                foreach( SyncSource source in m_appliance.Config.TimeSyncSettings.Sources )
                {
                    // Only entries with a non-empty server are copied. Entries of the other kind
                    // in the stored list are dropped from the view.
                    if( source.SNTPServer.Length > 0 )
                    {
                        src = source.Clone() as SyncSource;
                        m_enterpriseTimeSources.Add( src );
                    }
                }
            }
            else if( m_appliance.Config.TimeSyncSettings.Sources[ 0 ].DevPath.Length > 0 )
            {
                SynchronizationMode = SyncMode.DeviceSync;
                foreach( SyncSource source in m_appliance.Config.TimeSyncSettings.Sources )
                {
                    if( source.DevPath.Length > 0 )
                    {
                        src = source.Clone() as SyncSource;
                        src.PropertyChanged += Child_PropertyChanged;
                        m_deviceTimeSources.Add( src );
                    }
                }
            }
        }

        /// <summary>
        /// Detaches handlers from the old destination clones, then rebuilds the list from config.
        /// Only destinations with a non-empty DevPath are kept, and each new clone is subscribed to
        /// Child_PropertyChanged.
        /// </summary>
        private void SetTimeDestinations()
        {
            foreach( SyncDest syncDest in DeviceTimeDestinations )
            {
                syncDest.PropertyChanged -= Child_PropertyChanged;
            }
            m_deviceTimeDestinations.Clear();
            SyncDest dest;
            foreach( SyncDest destination in m_appliance.Config.TimeSyncSettings.Dests )
            {
                if( destination.DevPath.Length > 0 )
                {
                    dest = destination.Clone() as SyncDest;
                    dest.PropertyChanged += Child_PropertyChanged;
                    m_deviceTimeDestinations.Add( dest );
                }
            }
        }

        #endregion Recomposed Setters / Getters


        #region Source Commands

        /// <summary>
        /// For a source, the list checked is chosen by the active mode. With neither
        /// EnterpriseSource nor DeviceSource set, a source cannot be removed. Destinations are
        /// checked regardless of mode. Any other parameter type returns false.
        /// </summary>
        private bool CanRemove( object param )
        {
            if( param is SyncSource )
            {
                SyncSource src = param as SyncSource;
                if( EnterpriseSource )
                {
                    return m_enterpriseTimeSources.Contains( src );
                }
                else if( DeviceSource )
                {
                    return m_deviceTimeSources.Contains( src );
                }
            }
            else if( param is SyncDest )
            {
                SyncDest dest = param as SyncDest;
                return m_deviceTimeDestinations.Contains( dest );
            }
            return false;
        }

        /// <summary>
        /// IndexOf returns -1 for an item not in the list, so both an absent item and the first
        /// item give false.
        /// </summary>
        private bool CanMoveUp( object param )
        {
            if( param is SyncSource )
            {
                SyncSource src = param as SyncSource;
                if( EnterpriseSource )
                {
                    int index = m_enterpriseTimeSources.IndexOf( src );
                    return ( index > 0 );
                }
                else if( DeviceSource )
                {
                    int index = m_deviceTimeSources.IndexOf( src );
                    return ( index > 0 );
                }
            }
            else if( param is SyncDest )
            {
                SyncDest dest = param as SyncDest;
                int index = m_deviceTimeDestinations.IndexOf( dest );
                return ( index > 0 );
            }
            return false;
        }

        /// <summary>
        /// The item must be present and not last. With three items, indexes 0 and 1 give true, and
        /// index 2 or -1 gives false.
        /// </summary>
        private bool CanMoveDown( object param )
        {
            if( param is SyncSource )
            {
                SyncSource src = param as SyncSource;
                if( EnterpriseSource )
                {
                    int index = m_enterpriseTimeSources.IndexOf( src );
                    return ( ( index >= 0 ) && ( index < m_enterpriseTimeSources.Count - 1 ) );
                }
                else if( DeviceSource )
                {
                    int index = m_deviceTimeSources.IndexOf( src );
                    return ( ( index >= 0 ) && ( index < m_deviceTimeSources.Count - 1 ) );
                }
            }
            else if( param is SyncDest )
            {
                SyncDest dest = param as SyncDest;
                int index = m_deviceTimeDestinations.IndexOf( dest );
                return ( ( index >= 0 ) && ( index < m_deviceTimeDestinations.Count - 1 ) );
            }
            return false;
        }

        /// <summary>
        /// Marks the settings dirty only when something was actually removed, so a stale item does
        /// not enable Save.
        /// </summary>
        [Command( Preview = "CanRemove" )]
        public void Remove( object param )
        {
            if( param is SyncSource )
            {
                SyncSource src = param as SyncSource;
                if( EnterpriseSource )
                {
                    bool removed = m_enterpriseTimeSources.Remove( src );
                    if( removed )
                    {
                        IsDirty = true;
                    }
                }
                else if( DeviceSource )
                {
                    bool removed = m_deviceTimeSources.Remove( src );
                    if( removed )
                    {
                        IsDirty = true;
                    }
                }
            }
            else if( param is SyncDest )
            {
                SyncDest dest = param as SyncDest;
                bool removed = m_deviceTimeDestinations.Remove( dest );
                if( removed )
                {
                    IsDirty = true;
                }
            }
        }

        [Command( Preview = "CanMoveUp" )]
        public void MoveUp( object param )
        {
            if( param is SyncSource )
            {
                SyncSource src = param as SyncSource;
                if( EnterpriseSource )
                {
                    // The same mode selection as CanMoveUp, re-checked here so a direct call
                    // cannot move an item past the front.
                    int index = m_enterpriseTimeSources.IndexOf( src );
                    if( index > 0 )
                    {
                        // Moving is done as remove then insert. In [A, B, C], moving C (index 2)
                        // removes it to give [A, B], and inserting at 1 gives [A, C, B].
                        m_enterpriseTimeSources.RemoveAt( index );
                        m_enterpriseTimeSources.Insert( index - 1, src );
                        IsDirty = true;
                    }
                }
                else if( DeviceSource )
                {
                    int index = m_deviceTimeSources.IndexOf( src );
                    if( index > 0 )
                    {
                        m_deviceTimeSources.RemoveAt( index );
                        m_deviceTimeSources.Insert( index - 1, src );
                        IsDirty = true;
                    }
                }
            }
            else if( param is SyncDest )
            {
                SyncDest dest = param as SyncDest;
                int index = m_deviceTimeDestinations.IndexOf( dest );
                if( index > 0 )
                {
                    m_deviceTimeDestinations.RemoveAt( index );
                    m_deviceTimeDestinations.Insert( index - 1, dest );
                    IsDirty = true;
                }
            }
        }

        [Command( Preview = "CanMoveDown" )]
        public void MoveDown( object param )
        {
            if( param is SyncSource )
            {
                SyncSource src = param as SyncSource;
                if( EnterpriseSource )
                {
                    int index = m_enterpriseTimeSources.IndexOf( src );
                    // The upper bound stops the last item from moving. In [A, B, C], moving A
                    // (index 0) removes it to give [B, C], and inserting at 1 gives [B, A, C].
                    if( ( index >= 0 ) && ( index < m_enterpriseTimeSources.Count - 1 ) )
                    {
                        m_enterpriseTimeSources.RemoveAt( index );
                        m_enterpriseTimeSources.Insert( index + 1, src );
                        IsDirty = true;
                    }
                }
                else if( DeviceSource )
                {
                    int index = m_deviceTimeSources.IndexOf( src );
                    if( ( index >= 0 ) && ( index < m_deviceTimeSources.Count - 1 ) )
                    {
                        m_deviceTimeSources.RemoveAt( index );
                        m_deviceTimeSources.Insert( index + 1, src );
                        IsDirty = true;
                    }
                }
            }
            else if( param is SyncDest )
            {
                SyncDest dest = param as SyncDest;
                int index = m_deviceTimeDestinations.IndexOf( dest );
                if( ( index >= 0 ) && ( index < m_deviceTimeDestinations.Count - 1 ) )
                {
                    m_deviceTimeDestinations.RemoveAt( index );
                    m_deviceTimeDestinations.Insert( index + 1, dest );
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Does nothing outside enterprise mode. Otherwise it opens a text-entry overlay, and the
        /// result is handled when the overlay closes.
        /// </summary>
        [Command]
        public void AddEnterpriseSource()
        {
            if( EnterpriseSource == false )
                return;

            // Add new source.
            TextBoxControl newControl = new TextBoxControl
            {
                InterpretReturnAsOk = true,
                Description = "Enter time source address:",
            };

            OverlayDetails od = new OverlayDetails( newControl );
            od.Width = 310;

            // The Closed handler is attached to this particular overlay instance and removes
            // itself when it runs.
            var overlay = ServicesContainer.ScreenOverlays.Open( od );
            overlay.Closed += AddEnterpriseSource_Closed;
        }

        /// <summary>
        /// Detaches itself first so the overlay no longer references this view model. Nothing is
        /// added unless the editor reports its changes as accepted.
        /// </summary>
        void AddEnterpriseSource_Closed( object sender, EventArgs e )
        {
            IOverlay overlay = sender as IOverlay;
            overlay.Closed -= AddEnterpriseSource_Closed;

            TextBoxControl editor = overlay.Content as TextBoxControl;
            if( editor.ChangesAccepted == true )
            {
                SyncSource newSource = new SyncSource();
                newSource.SNTPServer = editor.TextBody;

                // Check if one of the sources is the same as this one.
                if( m_enterpriseTimeSources.Any( source => source.SNTPServer == newSource.SNTPServer ) )
                {
                    ServicesContainer.MessageBox.Show( "The specified time source is already in the list.",
                                                       "Source already exists", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK );
                    return;
                }

                m_enterpriseTimeSources.Add( newSource );
                IsDirty = true;
            }
        }

        /// <summary>
        /// Opens a 600×500 overlay with a diagnostics control initialized with this appliance,
        /// through FindOrOpen.
        /// </summary>
        [Command]
        public void ShowNetworkDiagnostics()
        {
            NetworkDiagnosticsCtrl ctrl = new NetworkDiagnosticsCtrl();
            ctrl.Init( m_appliance );
            OverlayDetails od = new OverlayDetails( ctrl )
            {
                Width = 600,
                Height = 500
            };

            ServicesContainer.ScreenOverlays.FindOrOpen< NetworkDiagnosticsCtrl >( od );
        }

        #endregion Source Commands


        #region Destination Commands

        /// <summary>
        /// Collects the DevPaths already used as sources so AddDevice offers only devices not yet
        /// in the list. The dictionary values are unused, and only the keys matter.
        /// </summary>
        [Command]
        public void AddDeviceSource()
        {
            // Setup dictionary with current sources.
            Dictionary<string, object> curDevs = new Dictionary<string, object>();
            foreach( SyncSource src in DeviceTimeSources )
            {
                curDevs.Add( src.DevPath, null );
            }

            AddDevice( curDevs, AddSourceDeviceButton, SourceDevSelectComplete );
        }

        /// <summary>
        /// The clicked menu item's header is the device key from GlobalDevs, so it becomes the new
        /// source's path.
        /// </summary>
        private void SourceDevSelectComplete( object sender, RoutedEventArgs e )
        {
            // Add new device as a source.
            MenuItem mi = sender as MenuItem;
            SyncSource src = new SyncSource();
            src.DevPath = mi.Header as string;
            m_deviceTimeSources.Add( src );
            IsDirty = true;
        }

        /// <summary>
        /// Offers every key in the appliance's GlobalDevs that is not in curDevs as a context-menu
        /// item. If none remain, it returns without showing a menu. Each item's Click calls
        /// devSelectComplete with the MenuItem as sender, so the callback reads the chosen device
        /// from Header.
        /// </summary>
        public void AddDevice( Dictionary< string, object > curDevs, UIElement control, RoutedEventHandler devSelectComplete  )
        {
            // Make a list of available devices.
            Dictionary<string, object> avaDevs = new Dictionary<string, object>();
            foreach( KeyValuePair<string, DeviceModel.DevInst> kvp in m_appliance.Config.GlobalDevs )
            {
                if( curDevs.ContainsKey( kvp.Key ) == false )
                {
                    avaDevs.Add( kvp.Key, null );
                }
            }
            if( avaDevs.Count == 0 )
            {
                return;
            }

            // Construct menu.
            ContextMenu cm = new ContextMenu();

            MenuItem mi;
            foreach( KeyValuePair<string, object> kvp in avaDevs )
            {
                mi = new MenuItem();
                mi.Header = kvp.Key;

                mi.Click += devSelectComplete.Invoke;

                cm.Items.Add( mi );
            }

            // Set placement and show contextMenu.
            if( control != null )
            {
                // When a control is given, the menu opens just below it. Otherwise it opens at
                // WPF's default placement.
                cm.PlacementTarget = control;
                cm.Placement = PlacementMode.Bottom;
            }
            cm.IsOpen = true;
        }

        /// <summary>
        /// Same flow as AddDeviceSource, but it excludes devices already used as destinations and
        /// anchors the menu to AddDestDeviceButton.
        /// </summary>
        [Command]
        public void AddDeviceDest()
        {
            // Setup dictionary with current destinations.
            Dictionary<string, object> curDevs = new Dictionary<string, object>();
            foreach( SyncDest dest in DeviceTimeDestinations )
            {
                curDevs.Add( dest.DevPath, null );
            }

            AddDevice( curDevs, AddDestDeviceButton, DestDevSelectComplete );
        }

        /// <summary>
        /// Adds the chosen device as a new destination. This object is not subscribed to
        /// Child_PropertyChanged until the next reload.
        /// </summary>
        private void DestDevSelectComplete( object sender, RoutedEventArgs e )
        {
            // Add new device as a destination.
            MenuItem mi = sender as MenuItem;
            SyncDest dest = new SyncDest();
            dest.DevPath = mi.Header as string;
            m_deviceTimeDestinations.Add( dest );
            IsDirty = true;
        }

        #endregion Destination Commands


        #region Setting Commands

        /// <summary>
        /// Discards all edits by reloading from m_appliance.Config, which also clears IsDirty.
        /// </summary>
        [Command( Preview = "IsDirty" )]
        public void Revert()
        {
            RestoreSettings();
        }

        /// <summary>
        /// Sends the current edits asynchronously through m_syncOperation. The outcome is decided
        /// in HandleResponse, which reloads the view only on success.
        /// </summary>
        [Command( Preview = "IsDirty" )]
        public void Save()
        {
            m_syncOperation.Start();
        }

        #endregion Setting Commands

        #endregion Public Interface Methods
    }
}

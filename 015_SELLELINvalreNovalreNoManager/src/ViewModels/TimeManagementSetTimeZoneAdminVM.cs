/*
 * Two administration view models for appliance time settings. TimeManagementSetTimeZoneAdminVM
 * asks the appliance for its time-zone list and fills the static parallel lists TzDisplayNames and
 * TzIds. It hands a sorted copy of the display names to its view, and on apply sends a composite
 * command that sets running mode and then the chosen zone. TimeManagementTimeSyncAdminVM edits
 * cloned copies of the configured sync sources, destinations and period. On apply it sends them
 * with the zone id found through those same static lists, so a time-zone listing must have
 * completed before it can apply. Both send commands through SendCommandAsync, passing the
 * dispatcher they were given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

using SELLELIN.Tools.ViewModels;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;

using SELLELIN.valreNo.valreNoManager.Services;
using SELLELIN.valreNo.valreNoManager.Views;
using SELLELIN.valreNo.valreNoManager;

using TimeZoneInfo = System.TimeZoneInfo;

namespace SELLELIN.valreNo.valreNoManager.ViewModels
{
    #region TimeSetTimeZone

    /// <summary>
    /// This view model is used to manipulate the time zone settings in the 
    /// administration perspective
    /// </summary>
    internal class TimeManagementSetTimeZoneAdminVM : ViewModelBase
    {
        #region Fields
        private Appliance m_appliance;
        private IMainServices m_reconnect;
        private Dispatcher m_dispatcher;
        private TimeManagementSetTimeZoneAdminView m_parent;
        private bool _editMode;
        #endregion

        #region EditMode
        /// <summary>
        /// Get/Set app in edit mode.
        /// </summary>
        public bool EditMode
        {
            get { return _editMode; }
            set
            {
                if (_editMode != value)
                {
                    _editMode = value;
                    OnPropertyChanged("EditMode");
                }
            }
        }
        #endregion

        #region Private Members

        /// <summary>
        /// These are the values last reported by the appliance in a time-zone listing. They are
        /// copied into Timezone and DST when the listing arrives.
        /// </summary>
        private string m_applianceCurrentTimezone;
        private bool m_applianceCurrentDST;
        private string m_timezone;
        private bool m_DST;
        #endregion

        #region Static Public Members
        /// <summary>
        /// Parallel lists in the appliance's listing order: TzIds[i] is the identifier for display
        /// name TzDisplayNames[i]. They are static, so every instance, including the time-sync view
        /// model, sees the last listing received. They stay null until the first successful
        /// listing.
        /// </summary>
        public static List<string> TzDisplayNames;
        public static List<string> TzIds;
        #endregion

        #region Construction

        public TimeManagementSetTimeZoneAdminVM(Appliance app, IMainServices reconnectService, Dispatcher disp, TimeManagementSetTimeZoneAdminView parent)
        {
            // Timezone and DST are registered as significant properties. The apply, cancel and
            // end-edit hooks are wired before RestoreSettings starts the time-zone request.
            DataEditBehavior editBehavior = new DataEditBehavior(this);
            base.NotifyBehavior = new NotifyBehavior(this);
            base.QueryBehavior = new QueryBehavior(this);
            base.EditBehavior = editBehavior;

            // Register properties that will determine if the data was changed

            editBehavior.RegisterSignificantProperty("Timezone");
            editBehavior.RegisterSignificantProperty("DST");

            editBehavior.ExecuteApply += new Action<object>(OnApplyChanges);

            editBehavior.OnCancelEdit = OnCancelEdit;
            editBehavior.OnEndEdit = OnEndEdit;

            this.m_appliance = app;
            this.m_reconnect = reconnectService;
            this.m_dispatcher = disp;
            this.m_parent = parent;

            // RestoreSettings only sends the listing request. Its reply is handled in
            // ListTimeZonesFinished, the callback given to SendCommandAsync, which clears Dirty
            // again after loading.
            this.RestoreSettings();

            editBehavior.Dirty = false;
        }
        #endregion

        #region Bindings

        #region Timezone

        /// <summary>
        /// This holds a display name, not an identifier; OnApplyChanges translates it through
        /// TzDisplayNames and TzIds.
        /// </summary>
        public string Timezone
        {
            get { return m_timezone; }
            set
            {
                if (m_timezone != value)
                {
                    m_timezone = value;
                    OnPropertyChanged("Timezone");
                }
            }
        }

        #endregion

        #region DST
        public bool DST
        {
            get { return m_DST; }
            set
            {
                if (m_DST != value)
                {
                    m_DST = value;
                    OnPropertyChanged("DST");
                }
            }
        }

        #endregion
        #endregion

        #region Event Handlers

        /// <summary>
        /// Event handler for apply button.
        /// </summary>
        /// <param name="sender"></param>
        private void OnApplyChanges(object sender)
        {
            TimeSyncSettings tss = ((Config)m_appliance.Config).TimeSyncSettings;

            string timeZone = Timezone;
            bool dst = DST;
            // The display name is mapped to its identifier by position. For example, if it is the
            // fifth entry of TzDisplayNames, the fifth entry of TzIds is sent.
            int timeZoneIdIndex = TzDisplayNames.IndexOf(timeZone);
            string apTimeZone = TzIds[timeZoneIdIndex];
            
            EditTimeSettingsCommand cmdEditTimeSettings = new EditTimeSettingsCommand(tss, apTimeZone, dst);
            cmdEditTimeSettings.RequiresRestart = false;

            // The mode command is added first and the time settings command last.
            // SaveTimeSettingsFinished relies on that order when it reads Responses[0] and the
            // last response.
            CompositeCommand compCmd = new CompositeCommand();
            SetModeCommand CmdSetMode = new SetModeCommand(Config.Mode.Running);
            compCmd.AddCommand(CmdSetMode);
            compCmd.AddCommand(cmdEditTimeSettings);

            // With no connection nothing is sent and the in-progress flag is simply cleared, since
            // no reply will come to clear it.
            if (m_appliance.Comm != null)
            {
                App.MainWindow.StartBlocking("Saving timezone on the appliance...");
                m_appliance.Comm.SendCommandAsync(compCmd, null, SaveTimeSettingsFinished, this.m_dispatcher);
            }
            else
                this.EditBehavior.IsInProgress = false;
        }

        /// <summary>
        /// Callback for the time settings command
        /// </summary>
        /// <param name="resp"></param>
        /// <param name="contextObj"></param>
        private void SaveTimeSettingsFinished(CommandResponse resp, object contextObj)
        {
            // Completion callback for the composite command. On success the config takes the view
            // model's Timezone (a display name) and DST. On failure the message is picked from the
            // response. Either way the edit is ended.
            string msgStr;

            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                ((Config)m_appliance.Config).CurrentTimezone = Timezone;
                ((Config)m_appliance.Config).DST = DST;
                msgStr = "Appliance timezone was set successfully.";
                NotifyBehavior.OnNotify(true, "Notify", msgStr);
            }
            else
            {
                CompositeCommandResponse compResp = resp as CompositeCommandResponse;

                if (compResp != null)
                {
                    // Responses[0] belongs to the set-mode command. If it succeeded, the failure
                    // came from the time settings command, which is the last response.
                    if (compResp.Responses[0].Status != CommandResponse.CommandStatus.Success)
                    {
                        msgStr = "Failed to stop appliance. Failure response = " + compResp.Responses[0].Status.ToString();
                    }
                    else
                    {
                        msgStr = "Timezone update failed.";
                        msgStr += " Failure response = " + compResp.Responses[compResp.Responses.Count - 1].Status.ToString();
                    }
                }
                else
                {
                    msgStr = "The appliance has thrown an exception. See the system log for more details.";
                }

                NotifyBehavior.OnNotify(false, "Error", msgStr);
            }
            // Cleared on both success and failure before EndEdit closes the edit session.
            EditBehavior.IsInProgress = false;
            (this.EditBehavior as IEditableObject).EndEdit();
        }


        #endregion

        #region Public Methods

        /// <summary>
        /// Starts the listing request whose reply is handled by ListTimeZonesFinished. This is also
        /// how RestoreSettings reloads the values on cancel.
        /// </summary>
        public void SetTimeZone()
        {
            ListTimeZonesCommand cmdListTimeZones = new ListTimeZonesCommand();
            // As in OnApplyChanges, nothing is sent when there is no connection.
            if (m_appliance.Comm != null)
                m_appliance.Comm.SendCommandAsync(cmdListTimeZones, null, ListTimeZonesFinished, this.m_dispatcher);
        }

        private void ListTimeZonesFinished(CommandResponse resp, object contextObj)
        {
            List<string> sortedTimezones = new List<string>();

            ListTimeZonesResponse ltzResp = resp as ListTimeZonesResponse;

            // Only a ListTimeZonesResponse with the ListedTimeZones status is used. Anything else
            // shows an error box and leaves the static lists and current values untouched.
            if (ltzResp != null && ltzResp.Status == CommandResponse.CommandStatus.ListedTimeZones)
            {
                // The static lists keep the appliance's order so TzDisplayNames and TzIds stay
                // aligned. Only the separate sortedTimezones copy is reordered for the view.
                TzDisplayNames = new List<string>(ltzResp.TimeZones);
                TzIds = new List<string>(ltzResp.TimeZoneIds);

                // Insertion sort: each name goes before the first entry that compares greater,
                // otherwise at the end, so names that compare equal keep their arrival order. For
                // example, "(GMT+01:00) A" then "(GMT-05:00) B" yields B first, since -500 is less
                // than 100.
                foreach (string tz in ltzResp.TimeZones)
                {
                    bool inserted = false;

                    for (int i = 0; i < sortedTimezones.Count; i++)
                    {
                        if (CompareTimeZones(tz, sortedTimezones[i]) < 0)
                        {
                            sortedTimezones.Insert(i, tz);
                            inserted = true;
                            break;
                        }
                    }
                    if (!inserted)
                        sortedTimezones.Add(tz);
                }
                m_applianceCurrentTimezone = ltzResp.CurrentTimeZone;
                m_applianceCurrentDST = ltzResp.AutoUpdateDST;

                m_parent.SetTimezoneInfo(sortedTimezones);

                // If no configuration has been loaded yet, this calls LoginCommand and
                // LoadOnlineConfig with the current thread's dispatcher before the config is
                // written below.
                if (m_appliance.Config == null)
                {
                    m_appliance.LoginCommand();
                    m_appliance.LoadOnlineConfig(Dispatcher.CurrentDispatcher);
                }

                ((Config)m_appliance.Config).DST = DST = m_applianceCurrentDST;
                ((Config)m_appliance.Config).CurrentTimezone = Timezone = m_applianceCurrentTimezone;

                // Assigning Timezone and DST above changes registered significant properties, so
                // Dirty is reset to make the loaded values the unedited baseline.
                this.EditBehavior.Dirty = false;
            }
            else
            {
                App.ShowMessageBox("Failed to get time zones from appliance.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Orders first by the numeric offset from GetTimeZoneDetails. Ties are broken by the
        /// culture-sensitive string.Compare on the text after the closing parenthesis.
        /// </summary>
        private int CompareTimeZones(string timezone1, string timezone2)
        {
            int tz1Delta;
            string tz1Name;
            GetTimeZoneDetails(timezone1, out tz1Delta, out tz1Name);
            int tz2Delta;
            string tz2Name;
            GetTimeZoneDetails(timezone2, out tz2Delta, out tz2Name);


            if (tz1Delta < tz2Delta)
                return -1;
            else if (tz1Delta > tz2Delta)
                return 1;

            return string.Compare(tz1Name, tz2Name);
        }

        /// <summary>
        /// Splits a name of the form "(GMT&lt;offset&gt;)&lt;name&gt;" into a number and the
        /// trailing text. For "(GMT+05:30) Name" the ')' is at index 10 and the offset text is
        /// "+05:30". The result is 5 * 100 + 30 = 530, with name " Name". Text that does not start
        /// with "(GMT", or that lacks ')', gives offset 0 and the whole string as the name.
        /// </summary>
        private static void GetTimeZoneDetails(string timezone, out int timeZoneDelta, out string timeZoneName)
        {
            const string GMTTYPE = "(GMT";

            //--- This condition must hold
            if (timezone.IndexOf(GMTTYPE) == 0)
            {
                // The search starts at index 3. A ')' right after the prefix, as in "(GMT)", gives
                // an empty offset string.
                int endDeltaIndex = timezone.IndexOf(')', GMTTYPE.Length - 1);

                // Take only the delta and the timzeone name
                if (endDeltaIndex != -1)
                {
                    string timezoneDeltaStr = timezone.Substring(GMTTYPE.Length, endDeltaIndex - GMTTYPE.Length);
                    timeZoneName = timezone.Substring(endDeltaIndex + 1);

                    //--- The timezone strig is of type "(GMT)..."
                    if (timezoneDeltaStr.Length == 0)
                    {
                        timeZoneDelta = 0;
                        return;
                    }

                    //--- At this stage we have either a deltastring or "-Delta:Min" or "+Delta:Min"
                    int colonIndex = timezoneDeltaStr.IndexOf(':');
                    if (colonIndex != -1)
                    {
                        //--- Format = +Delta:Min or -Delta:Min
                        string deltaStr = timezoneDeltaStr.Substring(0, colonIndex);
                        string minStr = timezoneDeltaStr.Substring(colonIndex + 1);

                        int delta;
                        int.TryParse(deltaStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out delta);

                        int mins;
                        int.TryParse(minStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out mins);

                        // The sign is taken from the text, not from delta, because hours of "-00"
                        // parse to 0. So "-00:30" gives 0 * 100 - 30 = -30, and "-03:30" gives
                        // -300 - 30 = -330.
                        timeZoneDelta = deltaStr.StartsWith("-") ? delta * 100 - mins : delta * 100 + mins;
                    }
                    else
                    {
                        //--- Format = (+Delta:Min or -Delta:Min)
                        timeZoneDelta = 0;
                        // Offsets written without a colon are parsed whole, so "+2" gives 2; a
                        // failed parse leaves 0.
                        int.TryParse(timezoneDeltaStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out timeZoneDelta);
                    }

                    // If we got to this stage we already know the timezone name
                    // No need to do anything
                    return;
                }
            }
            timeZoneDelta = 0;
            timeZoneName = timezone;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Cancelling reloads the zone from the appliance rather than from a local copy.
        /// </summary>
        private bool OnCancelEdit()
        {
            RestoreSettings();
            return true;
        }

        private bool OnEndEdit()
        {
            return true;
        }

        /// <summary>
        /// Restore the time zone settings as they are on the appliance
        /// </summary>
        private void RestoreSettings()
        {
            SetTimeZone();   
        }

        #endregion
    }

    #endregion

    #region TimeAppliance

    /// <summary>
    /// Edits the appliance's time synchronization. SyncSource selects no source (0), SNTP servers
    /// (1) or device sources (2). The three collections hold clones of the configured entries, so
    /// edits do not touch the config until a successful apply replaces it.
    /// </summary>
    internal class TimeManagementTimeSyncAdminVM : ViewModelBase
    {
        #region Fields

        private Appliance m_appliance;
        private Dispatcher m_dispatcher;
        private int m_syncSource;
        private int m_syncPeriod;
        /// <summary>
        /// These are ObservableCollections, so bound grids follow the Clear and Add calls made when
        /// settings are restored.
        /// </summary>
        public IList<SyncSource> m_enterpriseTimeSources = new System.Collections.ObjectModel.ObservableCollection<SyncSource>();
        public IList<SyncSource> m_deviceTimeSources = new System.Collections.ObjectModel.ObservableCollection<SyncSource>();
        public IList<SyncDest> m_deviceTimeDestinations = new System.Collections.ObjectModel.ObservableCollection<SyncDest>();

        #endregion

        #region Construction

        public TimeManagementTimeSyncAdminVM(Appliance app, Dispatcher disp)
        {
            DataEditBehavior editBehavior = new DataEditBehavior(this);
            base.NotifyBehavior = new NotifyBehavior(this);
            base.QueryBehavior = new QueryBehavior(this);
            base.EditBehavior = editBehavior;

            // Register properties that will determine if the data was changed

            editBehavior.RegisterSignificantProperty("EnterpriseTimeSources");
            editBehavior.RegisterSignificantProperty("DeviceTimeSources");
            editBehavior.RegisterSignificantProperty("DeviceTimeDestinations");
            editBehavior.RegisterSignificantProperty("SyncPeriod");
            editBehavior.RegisterSignificantProperty("SyncSource");

            editBehavior.ExecuteApply += new Action<object>(OnApplyChanges);

            editBehavior.OnCancelEdit = OnCancelEdit;
            editBehavior.OnEndEdit = OnEndEdit;

            this.m_appliance = app;
            this.m_dispatcher = disp;

            // Unlike the time-zone view model, this loads synchronously from m_appliance.Config,
            // so the values are in place before Dirty is cleared below.
            this.RestoreSettings();

            editBehavior.Dirty = false;
        }
        #endregion

        #region Bindings
        #region ntpServer

        public int SyncSource
        {
            get { return m_syncSource; }
            set
            {
                if (m_syncSource != value)
                {
                    m_syncSource = value;
                    OnPropertyChanged("SyncSource");
                }
            }
        }

        #endregion
       
        
        // The sntp servers currently found in the Sync settings are shown in the grid
        public IList<SyncSource> EnterpriseTimeSources
        {
            get { return m_enterpriseTimeSources; }
        }

        // The current device sync sources
        public IList<SyncSource> DeviceTimeSources
        {
            get { return m_deviceTimeSources; }
        }

        // The current device sync destinations
        public IList<SyncDest> DeviceTimeDestinations
        {
            get { return m_deviceTimeDestinations; }
        }

        
        #region syncPeriod
        public int SyncPeriod
        {
            get { return m_syncPeriod; }
            set
            {
                if (m_syncPeriod != value)
                {
                    m_syncPeriod = value;
                    OnPropertyChanged("SyncPeriod");
                }
            }
        }

        #endregion
        #endregion

        #region Event Handlers

        /// <summary>
        /// Event handler for the Apply button
        /// </summary>
        /// <param name="sender"></param>
        private void OnApplyChanges(object sender)
        {
            // Create a copy of the working collection before sending it back to the appliance
            TimeSyncSettings sendToAppliance = new TimeSyncSettings();
			// A fresh TimeSyncSettings is filled with clones, so the working collections stay
			// separate from what is sent and later stored in the config.
			sendToAppliance.SyncPeriod = SyncPeriod;

            // Only the list matching the selected source kind is sent; with SyncSource 0 the new
            // settings carry no sources. Destinations are always copied.
            if (SyncSource == 1)
	            foreach (SyncSource syncSource in EnterpriseTimeSources)
	            {
	                sendToAppliance.Sources.Add(syncSource.Clone() as SyncSource);
	            }
            else if (SyncSource == 2)
                foreach (SyncSource syncSource in DeviceTimeSources)
                {
                    sendToAppliance.Sources.Add(syncSource.Clone() as SyncSource);
                }

            foreach (SyncDest syncDest in DeviceTimeDestinations)
            {
                sendToAppliance.Dests.Add(syncDest.Clone() as SyncDest);
            }
            // The zone id comes from the static lists of TimeManagementSetTimeZoneAdminVM, looked
            // up by the config's current display name, so a time-zone listing must already have
            // filled them. The sent settings object travels as the context argument.
            EditTimeSettingsCommand theCommand = new EditTimeSettingsCommand(sendToAppliance, TimeManagementSetTimeZoneAdminVM.TzIds[TimeManagementSetTimeZoneAdminVM.TzDisplayNames.IndexOf(((Config)m_appliance.Config).CurrentTimezone)], ((Config)m_appliance.Config).DST);
            this.m_appliance.Comm.SendCommandAsync(theCommand, sendToAppliance, SaveTimeSettingsFinished, this.m_dispatcher);
        }

        /// <summary>
        /// Callback for the time settings command
        /// </summary>
        /// <param name="resp"></param>
        /// <param name="contextObj"></param>
        private void SaveTimeSettingsFinished(CommandResponse resp, object contextObj)
        {
            string msgStr;

            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                // contextObj is the TimeSyncSettings built in OnApplyChanges, which now becomes
                // the configuration's sync settings.
                SELLELIN.valreNo.EditModel.TimeSyncSettings newTss = contextObj as TimeSyncSettings;
                ((Config)App.CurAppliance.Config).TimeSyncSettings = newTss;
                msgStr = "Appliance time synchronization settings update was successfull.";
                NotifyBehavior.OnNotify(true, "Notify", msgStr);
                (this.EditBehavior as IEditableObject).EndEdit();
            }
            else
            {
                CompositeCommandResponse compResp = resp as CompositeCommandResponse;

                if (compResp != null)
                {
                    if (compResp.Responses[0].Status != CommandResponse.CommandStatus.Success)
                    {
                        msgStr = "Failed to stop appliance. Failure response = " + compResp.Responses[0].Status.ToString();
                    }
                    else {
                        msgStr = "Time synchronization settings update failed.";
                        msgStr += " Failure response = " + compResp.Responses[compResp.Responses.Count - 1].Status.ToString();
                    }

                    
                }
                else
                {
                    msgStr = "The appliance has thrown an exception. See the system log for more details.";
                }

                NotifyBehavior.OnNotify(false, "Error", msgStr);
                // On failure the edit stays open with its working values and only the in-progress
                // flag is cleared; EndEdit is called only on success.
                EditBehavior.IsInProgress = false;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Child PropertyChanged event handler.  Set the backing store dirty flag.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Child_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // This handler is subscribed on each cloned device source and destination, so editing
            // any field of those rows marks the data dirty.
            EditBehavior.Dirty = true;
        }

        #endregion

        #region Private Methods

        private bool OnCancelEdit()
        {
            RestoreSettings();
            return true;
        }

        private bool OnEndEdit()
        {
            return true;
        }

        /// <summary>
        /// Restore the time synchronization settings as they were when the application started
        /// </summary>
        private void RestoreSettings()
        {
            SetTimeManagementSettings();
        }

        private void SetTimeManagementSettings()
        {
            // Reloads sources first, then destinations, then the period, all from the appliance's
            // configuration.
            SetTimeSources();
            SetTimeDestinations();

            SyncPeriod = ((Config)m_appliance.Config).TimeSyncSettings.SyncPeriod;
        }
        private void SetTimeSources()
        {
            EnterpriseTimeSources.Clear();
            // Handlers are detached from the old device clones before clearing, so discarded rows
            // can no longer mark the view model dirty.
            foreach (SyncSource tempSource in this.DeviceTimeSources)
            {
                tempSource.PropertyChanged -= Child_PropertyChanged;
            }
            DeviceTimeSources.Clear();

            // The kind is decided from the first configured source. A non-empty SntpServer selects
            // 1, a non-empty DevPath selects 2, and an empty list selects 0. Only sources of the
            // chosen kind are cloned. For example, sources [SNTP a, device d] give SyncSource 1
            // and a single enterprise entry.
            if (((Config)m_appliance.Config).TimeSyncSettings.Sources.Count == 0)
            {
                SyncSource = 0;
            }
            else
            {
                if (((Config)m_appliance.Config).TimeSyncSettings.Sources[0].SntpServer != null && ((Config)m_appliance.Config).TimeSyncSettings.Sources[0].SntpServer.Length > 0)
                {
                    SyncSource = 1;
                    foreach (SyncSource tempSource in ((Config)m_appliance.Config).TimeSyncSettings.Sources)
                    {
                        if (tempSource.SntpServer.Length > 0)
                        {
                            SyncSource tsource = tempSource.Clone() as SyncSource;
                            EnterpriseTimeSources.Add(tsource);
                        }
                    }
                }
                else if (((Config)m_appliance.Config).TimeSyncSettings.Sources[0].DevPath.Length > 0)
                {
                    SyncSource = 2;
                    foreach (SyncSource tempSource in ((Config)App.CurAppliance.Config).TimeSyncSettings.Sources)
                    {
                        if (tempSource.DevPath.Length > 0)
                        {
                            SyncSource tSource = tempSource.Clone() as SyncSource;
                            // Only device source clones are subscribed; the enterprise clones are
                            // added without a change handler.
                            tSource.PropertyChanged += Child_PropertyChanged;
                            DeviceTimeSources.Add(tSource);
                        }
                    }
                }
            }
        }

        private void SetTimeDestinations()
        {
            foreach (SyncDest tempDest in this.DeviceTimeDestinations)
            {
                tempDest.PropertyChanged -= Child_PropertyChanged;
            }


            DeviceTimeDestinations.Clear();

            // Destinations with an empty DevPath are skipped; each kept one is cloned and
            // subscribed to Child_PropertyChanged.
            foreach (SyncDest tempDest in ((Config)m_appliance.Config).TimeSyncSettings.Dests)
            {
                if (tempDest.DevPath.Length > 0)
                {
                    SyncDest tDest = tempDest.Clone() as SyncDest;
                    tDest.PropertyChanged += new PropertyChangedEventHandler(Child_PropertyChanged);
                    DeviceTimeDestinations.Add(tDest);
                }
            }
        }
        #endregion
    }

    #endregion
}

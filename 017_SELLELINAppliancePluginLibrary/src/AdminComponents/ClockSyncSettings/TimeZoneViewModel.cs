/*
 * Keeps an appliance's timezone name and DST flag editable for a settings view, and fills a sorted
 * list of the timezones the appliance offers. The constructor builds a list operation and an edit
 * operation, then runs Init at once if the appliance is already loaded, or on the UI thread after
 * a later successful load. Init shows the appliance model's cached values and starts the list
 * operation. Its response replaces the editable values and writes them back to the model, while
 * failures restart the list before finally showing an error and disconnecting. Save sends old and
 * new values through the edit operation, and Revert reapplies the model's values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using MvvmPearls.Metadata;
using MvvmPearls.Threading;
using MvvmPearls.ViewModels;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Logging;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.Tasking;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Commands.System;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.ClockSyncSettings
{
    /// <summary>
    /// This class is the view model for the time zone settings component.
    /// </summary>
    public class TimeZoneViewModel : ViewModelBase
    {
        /// <summary>
        /// The maximum number of times to retry if an error occurs.
        /// </summary>
        public const int MAX_RETRIES = 3;

        /// <summary>
        /// Built once for the type and reused by the setter for every Timezone change notification.
        /// </summary>
        private static readonly PropertyChangedEventArgs _timezoneArgs = ObservableHelper.CreateArgs<TimeZoneViewModel>(x => x.Timezone);
        private string m_timezone;
        /// <summary>
        /// Gets or sets the current timezone of this appliance.
        /// </summary>
        public string Timezone
        {
            get
            {
                return m_timezone;
            }
            set
            {
                // Equal assignments are ignored, so a refresh that sets the value the property
                // already holds raises no PropertyChanged.
                if(m_timezone != value)
                {
                    m_timezone = value;
                    RaisePropertyChanged(_timezoneArgs);
                }
            }
        }

        private static readonly PropertyChangedEventArgs _DSTArgs = ObservableHelper.CreateArgs<TimeZoneViewModel>(x => x.DST);
        private bool m_DST;
        /// <summary>
        /// Gets or sets whether DST adjustments are to be made for this appliance.
        /// </summary>
        public bool DST
        {
            get
            {
                return m_DST;
            }
            set
            {
                if(m_DST != value)
                {
                    m_DST = value;
                    RaisePropertyChanged(_DSTArgs);
                }
            }
        }

        /// <summary>
        /// Backing store bound through AvailableTimezones; only LoadTimeZones changes it, always on
        /// the UI thread, keeping it ordered by GMT offset and then by name.
        /// </summary>
        private readonly ObservableCollection<string> m_timezones = new ObservableCollection<string>();
        /// <summary>
        /// Gets a list of all known timezones for the appliance.
        /// </summary>
        public IEnumerable<string> AvailableTimezones
        {
            get
            {
                return m_timezones;
            }
        }

        private static readonly PropertyChangedEventArgs _gettingTimezoneOptionsArgs = ObservableHelper.CreateArgs<TimeZoneViewModel>(x => x.IsGettingTimezoneOptions);
        private bool m_gettingTimezoneOptions;
        /// <summary>
        /// Gets whether or not the list of timezones is currently being retrieved.
        /// </summary>
        public bool IsGettingTimezoneOptions
        {
            get
            {
                return m_gettingTimezoneOptions;
            }
            private set
            {
                if(m_gettingTimezoneOptions != value)
                {
                    m_gettingTimezoneOptions = value;
                    RaisePropertyChanged(_gettingTimezoneOptionsArgs);
                }
            }
        }

        private CommandOperation m_getTimeOp;
        /// <summary>
        /// Gets the time zone operation that retrieves the list of known timezones
        /// on the appliance.
        /// </summary>
        public IOperation GetTimeZoneOperation
        {
            get
            {
                return m_getTimeOp;
            }
        }

        private CommandOperation m_editTimeOp;
        /// <summary>
        /// Gets the command operation to use to apply new timezone settings.
        /// </summary>
        public IOperation EditTimeZoneOperation
        {
            get
            {
                return m_editTimeOp;
            }
        }

        private IAppliance m_appliance;

        /// <summary>
        /// Initializes a new TimeZoneViewModel using the specified appliance.
        /// </summary>
        /// <param name="app">Appliance to retrieve the initial values from
        /// and to use to apply any changes to.</param>
        public TimeZoneViewModel(IAppliance app)
        {
            // Both properties are registered by their name strings, so renaming Timezone or DST
            // requires updating these literals too.
            RegisterSignificantProperty("Timezone");
            RegisterSignificantProperty("DST");

            // Each start builds a fresh ListTimeZonesCommand and passes its response to
            // SaveTimeZoneOptions; duplicate starts use the QUEUE mode, which is what retries from
            // SaveTimeZoneOptions call Start into.
            m_getTimeOp = new CommandOperation(this, app.Comm,
                () => new ListTimeZonesCommand(), SaveTimeZoneOptions, null, DuplicateProcessMode.QUEUE);
            m_getTimeOp.Description = "Getting timezone options...";
            m_getTimeOp.OperationDescription = new CommandOperationDescription
                {
                    ErrorMessage = "Failed to get timezone options! ",
                    SuccessMessage = "Timezone options updated."
                };

            // The factory lambda reads m_appliance only when the operation runs, which is why it
            // can use the field before it is assigned below; it pairs the model's current timezone
            // and DST with the edited ones.
            m_editTimeOp = new CommandOperation(this, app.Comm,
                () => new SetTimeCommand(m_appliance.CurrentTimezone, Timezone,
                                         m_appliance.DST, DST))
                               {
                                   Description = "Changing appliance timezone...",
                                   OperationDescription = new CommandOperationDescription
                                       {
                                           CancelledMessage =
                                               "Changes to timezone have been cancelled.",
                                           ErrorMessage =
                                               "An error occurred while changing the timezone. ",
                                           RestartReason =
                                               "Changing appliance timezone...",
                                           RestartRequest =
                                               "The appliance must be restarted before the timezone can be changed. Are you sure you want to restart the appliance?",
                                           SuccessMessage =
                                               "Changes to appliance timezone saved."
                                       }
                               };

            m_appliance = app;
            // The handler stays attached until OnDispose, so every later successful load reruns
            // Init and resets the values shown.
            m_appliance.Load.Finished += OnApplianceLoaded;
            if(m_appliance.IsLoaded)
            {
                Init();
            }

            // Dirty tracking is switched on only after Init may have assigned Timezone and DST,
            // and then cleared, so the initial values never count as edits.
            UseDirty = true;
            IsDirty = false;
        }

        private void OnApplianceLoaded(object sender, EventArgs<StatusResult> e)
        {
            // Failed loads are ignored; Init is marshalled to the UI thread because it sets bound
            // properties.
            if(e.Value.Successful)
            {
                Execute.OnUIThread(Init);
            }
        }
        private void Init()
        {
            // The cached model values appear first, then the list response overwrites them with
            // what the appliance reports.
            RestoreSettings();
            m_getTimeOp.Start();
        }

        private int m_retries;
        private CancellationTokenSource m_changeTimezoneTimeout;

        /// <summary>
        /// Releases any unmanaged and - optionally - un-managed resources 
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            // Nulling the appliance makes a second dispose harmless and turns later
            // RestoreSettings calls and model write-backs into no-ops.
            if(m_appliance != null)
            {
                m_appliance.Load.Finished -= OnApplianceLoaded;
                m_appliance = null;
            }
        }

        /// <summary>
        /// Saves the timezone settings to the appliance that is being monitored.
        /// </summary>
        [Command(Preview = "IsDirty")]
        public void Save()
        {
            // Without a communications object nothing is sent; the error is only logged and
            // IsDirty stays set, so the edits remain pending.
            if(m_appliance.Comm == null)
            {
                ServicesContainer.Log.Write(LogLevel.ERROR,
                                            "Appliance does not have a communications object! Error occurred when trying to save time zone settings.");
                return;
            }

            m_editTimeOp.Start();
        }

        /// <summary>
        /// Reverts timezone settings to what is currently configured on the appliance.
        /// </summary>
        [Command(Preview = "IsDirty")]
        public void Revert()
        {
            // The appliance is not queried again; values come from the model as last updated by a
            // successful list response.
            m_getTimeOp.ClearLastResult();
            m_editTimeOp.ClearLastResult();
            RestoreSettings();
        }

        private void RestoreSettings()
        {
            if(m_appliance == null)
            {
                return;
            }

            Timezone = m_appliance.CurrentTimezone;
            DST = m_appliance.DST;

            // Cleared after assigning, because the values now match the appliance model.
            IsDirty = false;
        }

        private StatusResult SaveTimeZoneOptions(CommandResponse response)
        {
            // A response of any other type, or an unsuccessful one, takes the failure branch
            // below.
            var listResponse = response as ListTimeZonesResponse;
            if(listResponse != null && listResponse.WasSuccessful())
            {
                LoadTimeZones(listResponse.TimeZones);
                // Overwrites the editable values with what the appliance reports, discarding any
                // unsaved edits.
                Timezone = listResponse.CurrentTimeZone;
                DST = listResponse.AutoUpdateDST;
                IsDirty = false;

                if(m_appliance != null)
                {
                    // Keeping the model in step means Revert and the edit command's old values
                    // both match what the appliance last reported.
                    m_appliance.CurrentTimezone = Timezone;
                    m_appliance.DST = DST;
                }
            }
            else
            {
                // The fixed prefix ends in a space so the failure reason reads as a second
                // sentence.
                var err = m_getTimeOp.OperationDescription.ErrorMessage +
                               response.FailureReason;

                // The counter is kept for the view model's lifetime: with MAX_RETRIES at 3,
                // failures one to three each restart the list, and the fourth shows the message
                // box.
                if(m_retries < MAX_RETRIES)
                {
                    m_retries++;
                    m_getTimeOp.Start();
                }
                else
                {
                    // NOTE: This is a really bad way of doing error handling, but for right now this kind of stuff
                    // isn't supported well at all in MvvmPearls.
                    ServicesContainer.MessageBox.Show(err, "Error",
                                  MessageBoxButton.OK, MessageBoxImage.Hand,
                                  MessageBoxResult.OK);

                    if(m_appliance != null)
                    {
                        m_appliance.Disconnect.Start();
                    }
                }
                // Both the retry path and the final failure report CANCELLED with the built
                // message rather than an error type.
                return new StatusResult(StatusResult.Type.CANCELLED, err);
            }

            return new StatusResult(StatusResult.Type.SUCCESSFUL, "Timezone options updated");
        }

        private void LoadTimeZones(IList<string> timezones)
        {
            // The collection is bound through AvailableTimezones, so the rebuild runs on the UI
            // thread.
            Execute.OnUIThread(() =>
                {
                    var tzs = m_timezones;
                    tzs.Clear();
                    // Insertion sort: each entry goes before the first existing one that compares
                    // greater, or at the end; equal entries keep arrival order. For example,
                    // "(GMT+01:00) B" and then "(GMT+00:00) A" places A at index 0.
                    foreach(var tz in timezones)
                    {
                        var added = false;
                        for(int i = 0; i < tzs.Count; i++)
                        {
                            if(CompareTimeZones(tz, tzs[i]) < 0)
                            {
                                tzs.Insert(i, tz);
                                added = true;
                                break;
                            }
                        }

                        if(!added)
                        {
                            tzs.Add(tz);
                        }
                    }
                });
        }

        /// <summary>
        /// Orders by the parsed offset first and falls back to string.Compare on the remaining name
        /// only when offsets are equal.
        /// </summary>
        private int CompareTimeZones(string timezone1, string timezone2)
        {
            string timeZone1Name;
            int timezone1Delta;
            GetTimeZoneDetails(timezone1, out timezone1Delta, out timeZone1Name);
            string timeZone2Name;
            int timezone2Delta;
            GetTimeZoneDetails(timezone2, out timezone2Delta, out timeZone2Name);

            if(timezone1Delta < timezone2Delta)
            {
                return -1;
            }
            else if(timezone1Delta > timezone2Delta)
            {
                return 1;
            }
            else
            {
                return string.Compare(timeZone1Name, timeZone2Name);
            }
        }

        /// <summary>
        /// Splits "(GMT&lt;offset&gt;)&lt;name&gt;" into a numeric offset and a name. Example:
        /// "(GMT+05:30) X" finds ')' at 10, delta "+05:30", name " X" (leading space kept), offset
        /// 5*100+30 = 530.
        /// </summary>
        private static void GetTimeZoneDetails(string timezone,
                                               out int timeZoneDelta,
                                               out string timeZoneName)
        {
            const string gmt = @"(GMT";
            // Only strings beginning with "(GMT" are parsed; anything else drops to the fallback
            // at the end.
            if(timezone.IndexOf(gmt) == 0)
            {
                var deltaEndIndex = timezone.IndexOf(')', gmt.Length - 1);
                if(deltaEndIndex != -1)
                {
                    var delta = timezone.Substring(gmt.Length, deltaEndIndex - gmt.Length);
                    timeZoneName = timezone.Substring(deltaEndIndex + 1);

                    // "(GMT)" yields an empty delta and offset 0.
                    if(delta.Length == 0)
                    {
                        // This should only occur for GMT +/- 0
                        timeZoneDelta = 0;
                        return;
                    }

                    // A colon splits hours from minutes, which are combined as hours*100+minutes.
                    var idxDecimal = delta.IndexOf(':');
                    if(idxDecimal != -1)
                    {
                        var strHead = delta.Substring(0, idxDecimal);
                        var strTail = delta.Substring(idxDecimal + 1);

                        var headTd = 0;
                        var tailTd = 0;
                        // A part that fails to parse contributes 0, since TryParse sets its out
                        // value to 0.
                        int.TryParse(strHead, NumberStyles.Integer,
                                     CultureInfo.InvariantCulture, out headTd);

                        int.TryParse(strTail, NumberStyles.Integer,
                                     CultureInfo.InvariantCulture, out tailTd);
                        timeZoneDelta = headTd*100 + tailTd;
                        return;
                    }
                    else
                    {
                        // Without a colon the whole delta is parsed as one integer, for example
                        // "+3" gives 3, and an unparsable delta gives 0.
                        timeZoneDelta = 0;
                        int.TryParse(delta, NumberStyles.Integer,
                                     CultureInfo.InvariantCulture,
                                     out timeZoneDelta);
                        return;
                    }
                }
            }

            // If all else fails just use 0
            timeZoneDelta = 0;
            // Unparsed strings get offset 0, so they sort among the zero-offset entries by their
            // full text.
            timeZoneName = timezone; // No time zone name, just sort by full time zone 'name'
        }
    }
}

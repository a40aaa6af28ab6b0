/*
 * Shows an appliance's current clock and lets the user edit and send a new date and time. The
 * read-only display strings come from the status model's CurrentTime through a property observer.
 * The editable Set* fields hold separate state that is filled from the local clock or the
 * appliance clock and validated field by field. SetApplianceTime joins those fields into a
 * DateTime, sends it as a SetTimeCommand and reports progress, success or failure through four
 * status properties. The model is attached when the appliance finishes loading, or at once if it
 * is already loaded.
 */
namespace SELLELIN.AppliancePluginLibrary.AdminComponents.ClockSyncSettings {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Globalization;

  using MvvmPearls.ViewModels;
  using MvvmPearls.Metadata;
  using MvvmPearls.Threading;
  using MvvmPearls.Utilities;

  using SELLELIN.Tools;
  using SELLELIN.Tools.DataStructures;
  using SELLELIN.valreNo.CommBase.Commands.System;
  using SELLELIN.AppliancePluginLibrary.Appliance;

  /// <remarks>
  /// Comments on class design: Year, Month, Day, Hour, Minute, and Meridiem are public dependent properties, that work independently from
  /// the properties to set the appliance time.  This allows for immediate help when entering into the appropriate
  /// fields.  Also, the fields can reset to their original values if the properties are not set to anything different.
  /// This way, toggling between get and set time fields can all be done from the client fields (assuming that no
  /// properties are actually set).
  /// </remarks>
  public class TimeAdminViewModel : ViewModel<ApplianceStatus> {
    /// <remarks>
    /// The max year is based on the fact that the subtraction function will overflow at around 2038 or this year.
    /// Appliance epoch is between 1/1/1969 and 1/1/1970, so the min year is set to 1969.
    /// </remarks>
    public const int MAX_YEAR = 2037,
                     MIN_YEAR = 1969;

    public TimeAdminViewModel(IAppliance appliance) {
      m_appliance = appliance;
      m_appliance.Load.Finished += Appliance_Loaded;

      // Both load states are covered: an appliance still loading attaches the model later through
      // the Finished event subscribed above, and one already loaded attaches it here.
      if (m_appliance.IsLoaded) {
        InitModel();
      }

      // The editable fields start from this machine's clock whether or not the model is loaded
      // yet.
      UpdateSetControls(DateTime.Now);
    }

    /// <summary>
    /// Failed loads are ignored and leave the model unset; a successful load runs InitModel on the
    /// UI thread.
    /// </summary>
    void Appliance_Loaded(object sender, EventArgs<StatusResult> e) {
      if (e.Value.Successful) {
        Execute.OnUIThread(InitModel);
      }
    }

    /// <summary>
    /// The handler is detached from Load.Finished before the appliance reference is dropped, so a
    /// later load event no longer reaches this disposed instance.
    /// </summary>
    protected override void OnDispose() {
      base.OnDispose();

      Model = null;
      m_appliance.Load.Finished -= Appliance_Loaded;
      m_appliance = null;
    }

    void InitModel() {
      Model = m_appliance.Status;
    }

    protected override void OnLoadModel() {
      base.OnLoadModel();

      // Registers for CurrentTime changes, then calls the handler once so the display strings show
      // the present value at once rather than after the next change.
      if (Model != null) {
        m_obs = new PropertyObserver<ApplianceStatus>(Model);
        m_obs.RegisterHandler("CurrentTime", OnCurrentTimeChanged);

        OnCurrentTimeChanged(Model);
      }
    }

    protected override void OnClearModel() {
      base.OnClearModel();

      if (Model != null) {
        m_obs = null;
      }
    }

    /// <summary>
    /// Splits the appliance time into display strings in the UI culture; in an English culture,
    /// 15:05 gives "3", "05" and "PM". The % turns the lone h into a custom specifier instead of a
    /// standard format.
    /// </summary>
    void OnCurrentTimeChanged(ApplianceStatus appliance) {
      var dt = appliance.CurrentTime;

      DateString = dt.ToString("MMMM d, yyyy", CultureInfo.CurrentUICulture);
      HourString = dt.ToString("%h", CultureInfo.CurrentUICulture);
      MinuteString = dt.ToString("mm", CultureInfo.CurrentUICulture);
      MeridiemString = dt.ToString("tt", CultureInfo.CurrentUICulture);
    }

    #region Get Time
    /// <summary>
    /// These display-only strings are written by OnCurrentTimeChanged and are never read back when
    /// the time is set.
    /// </summary>
    public string DateString {
      get {
        return m_date;
      }

      set {
        if (m_date != value) {
          m_date = value;
          RaisePropertyChanged(_dateArgs);
        }
      }
    }

    public string HourString {
      get {
        return m_hour;
      }

      set {
        if (m_hour != value) {
          m_hour = value;
          RaisePropertyChanged(_hourArgs);
        }
      }
    }

    public string MinuteString {
      get {
        return m_minute;
      }

      set {
        if (m_minute != value) {
          m_minute = value;
          RaisePropertyChanged(_minuteArgs);
        }
      }
    }

    public string MeridiemString {
      get {
        return m_meridiem;
      }

      set {
        if (m_meridiem != value) {
          m_meridiem = value;
          RaisePropertyChanged(_meridiemArgs);
        }
      }
    }
    #endregion

    #region SetTime field of reference
    /// <summary>
    /// For twelve-month calendars MonthNames has an empty thirteenth entry, which is filtered out
    /// so only real months can be chosen.
    /// </summary>
    public IEnumerable<string> Months {
      get {
        return CultureInfo.CurrentUICulture.DateTimeFormat.MonthNames.Where(month => !String.IsNullOrEmpty(month));
      }
    }

    // The month as a string is stored in order to get synced to the Months belonging to the users culture
    public string SetMonth {
      get {
        return m_setMonth;
      }

      set {
        DateTime dt;

        // Only a value that parses as a full month name in the UI culture is accepted; anything
        // else is ignored and raises no notification. The parsed month number feeds
        // UpdateDaysInMonth.
        if (m_setMonth != value && DateTime.TryParseExact(value, "MMMM", CultureInfo.CurrentUICulture, 
                                                          DateTimeStyles.AllowLeadingWhite|DateTimeStyles.AllowTrailingWhite|DateTimeStyles.AllowInnerWhite|DateTimeStyles.AssumeLocal, 
                                                          out dt)) {
          m_setMonthInt = dt.Month;
          m_setMonth = value;
          UpdateDaysInMonth();

          RaisePropertyChanged(_setMonthArgs);
        }
      }
    }

    /// <summary>
    /// Recomputed whenever the year or the month changes, so February in a leap year gives 29 and
    /// the day limit follows.
    /// </summary>
    void UpdateDaysInMonth() {
      DaysInMonth = DateTime.DaysInMonth(m_setYear, m_setMonthInt);
    }

    public int DaysInMonth {
      get {
        return m_daysInMonth;
      }

      set {
        if (m_daysInMonth != value) {
          m_daysInMonth = value;
          RaisePropertyChanged(_daysInMonthArgs);
        }
      }
    }

    public int SetDay {
      get {
        return m_setDay;
      }

      set {
        // Days above the current month's length are rejected. Because m_daysInMonth starts at 0,
        // every day is rejected until a year or month has been set.
        if (m_setDay != value && value >= 1 && value <= m_daysInMonth) {
          m_setDay = value;
          RaisePropertyChanged(_setDayArgs);
        }
      }
    }

    public int MaxYear {
      get {
        return MAX_YEAR;
      }
    }

    public int MinYear {
      get {
        return MIN_YEAR;
      }
    }

    public int SetYear {
      get {
        return m_setYear;
      }

      set {
        // Years outside MIN_YEAR to MAX_YEAR are dropped without notice, and the previous year
        // stays in place.
        if (m_setYear != value && value >= MIN_YEAR && value <= MAX_YEAR) {
          m_setYear = value;
          UpdateDaysInMonth();
          RaisePropertyChanged(_setYearArgs);
        }
      }
    }

    public int SetHour {
      get {
        return m_setHour;
      }

      set {
        if (m_setHour != value) {
          // An out-of-range hour is not stored, but the change notification is still raised, so a
          // bound control re-reads and shows the stored hour again.
          if (value >= 1 && value <= 12) {
            m_setHour = value;
          }

          RaisePropertyChanged(_setHourArgs);
        }
      }
    }

    public int SetMinute {
      get {
        return m_setMinute;
      }

      set {
        if (m_setMinute != value) {
          // Same pattern as SetHour: a value outside 0 to 59 is not stored but still notifies, so
          // the control shows the minute that was kept.
          if (value >= 0 && value <= 59) {
            m_setMinute = value;
          }

          RaisePropertyChanged(_setMinuteArgs);
        }
      }
    }

    /// <summary>
    /// These are the designators that tt formatting and parsing use in the UI culture, so a chosen
    /// option round-trips through GetSetTime.
    /// </summary>
    public IEnumerable<string> MeridiemOptions {
      get {
        return new[] { CultureInfo.CurrentUICulture.DateTimeFormat.AMDesignator, 
                       CultureInfo.CurrentUICulture.DateTimeFormat.PMDesignator };
      }
    }

    public string SetMeridiem {
      get {
        return m_setMeridiem;
      }

      set {
        // No check against MeridiemOptions happens here; a designator the culture does not know
        // makes the parse in GetSetTime throw FormatException.
        if (m_setMeridiem != value) {
          m_setMeridiem = value;
          RaisePropertyChanged(_setMeridiemArgs);
        }
      }
    }

    #region Set Time Operation State
    /// <summary>
    /// These four properties report the send started by SetApplianceTime, and each command first
    /// resets the last three.
    /// </summary>
    public bool IsSettingTime {
      get {
        return m_settingTime;
      }

      set {
        if (m_settingTime != value) {
          m_settingTime = value;
          RaisePropertyChanged(_settingTimeArgs);
        }
      }
    }

    public bool SetTimeWasSuccessful {
      get {
        return m_setTimeSuccess;
      }

      set {
        if (m_setTimeSuccess != value) {
          m_setTimeSuccess = value;
          RaisePropertyChanged(_setTimeSuccessArgs);
        }
      }
    }

    public bool SetTimeHasError {
      get {
        return m_setTimeHasErr;
      }

      set {
        if (m_setTimeHasErr != value) {
          m_setTimeHasErr = value;
          RaisePropertyChanged(_setTimeHasErrArgs);
        }
      }
    }

    public string SetTimeErrorMessage {
      get {
        return m_setTimeErrMsg;
      }

      set {
        if (m_setTimeErrMsg != value) {
          m_setTimeErrMsg = value;
          RaisePropertyChanged(_setTimeErrMsgArgs);
        }
      }
    }
    #endregion
    #endregion

    [Command]
    public void GetApplianceTime() {
      // Clears any result of an earlier send before loading the appliance's time into the editable
      // fields.
      SetTimeHasError = false;
      SetTimeWasSuccessful = false;
      SetTimeErrorMessage = null;

      UpdateSetControls(Model.CurrentTime);
    }

    [Command]
    public void SetApplianceTime() {
      SetTimeHasError = false;
      SetTimeWasSuccessful = false;
      SetTimeErrorMessage = null;

      // A day that no longer fits the month (31 after switching to April) is reported, and
      // nothing is sent.
      DateTime time;
      try {
        time = GetSetTime();
      } catch (FormatException) {
        SetTimeHasError = true;
        SetTimeErrorMessage = "Failed to set appliance time. The date is not valid.";
        return;
      }
      // IsSettingTime stays true until the send's continuation runs, whatever the outcome.
      IsSettingTime = true;
      var cmd = new SetTimeCommand(m_appliance.CurrentTimezone, m_appliance.CurrentTimezone, m_appliance.DST, m_appliance.DST, time);
      var task = m_appliance.Comm.Send(cmd, false);

      task.ContinueWith(op => {
        IsSettingTime = false;

        // If the result has Error set, the message uses the flattened exception when there is one,
        // else the result detail. If Successful is set but the reply reports failure, its reason
        // is shown. A confirmed success writes the time into the model, and the observer turns it
        // into new display strings. If neither flag is set, only IsSettingTime is cleared.
        if (op.Result.Error) {
          SetTimeHasError = true;
          SetTimeErrorMessage = "Failed to set appliance time. " + (op.Exception != null ? op.Exception.FlattenAndGenerateMessage(" ") : op.Result.Detail);
        } else if (op.Result.Successful) {
          if (op.Result.Data.WasSuccessful()) {
            SetTimeWasSuccessful = true;
            Model.CurrentTime = time;
          } else {
            SetTimeHasError = true;
            SetTimeErrorMessage = "Failed to set appliance time. " + op.Result.Data.FailureReason;
          }
        }
      });
    }

    /// <summary>
    /// Refills the editable fields from this machine's clock and clears earlier results.
    /// </summary>
    [Command]
    public void GetLocalTime() {
      SetTimeHasError = false;
      SetTimeWasSuccessful = false;
      SetTimeErrorMessage = null;

      UpdateSetControls(DateTime.Now);
    }

    /// <summary>
    /// Order matters: the year and then the month are set first, so DaysInMonth is current before
    /// SetDay is checked against it. Setting the day first could reject the 31st while the limit
    /// still belonged to a shorter month. An out-of-range year is ignored, so the other fields may
    /// be joined with the previous year.
    /// </summary>
    void UpdateSetControls(DateTime time) {
      SetYear = time.Year;
      SetMonth = time.ToString("MMMM", CultureInfo.CurrentUICulture);
      SetDay = time.Day;
      // %h gives the 12-hour hour without padding, so 15:05 gives 3 and 00:30 gives 12, which
      // SetHour accepts.
      SetHour =  Int32.Parse(time.ToString("%h", CultureInfo.CurrentUICulture));
      SetMinute = time.Minute;
      SetMeridiem = time.ToString("tt", CultureInfo.CurrentUICulture);
    }

    /// <summary>
    /// Rebuilds the fields into one string and parses it strictly. Hour 3, minute 5 and PM give
    /// "3:5 PM", which the single h and m specifiers accept, producing 15:05. An impossible day
    /// throws FormatException, which SetApplianceTime catches.
    /// </summary>
    DateTime GetSetTime() {
      string str = String.Format("{0} {1}, {2} {3}:{4} {5}",
                                 SetMonth,
                                 SetDay,
                                 SetYear,
                                 SetHour,
                                 SetMinute,
                                 SetMeridiem);
      return DateTime.ParseExact(str, "MMMM d, yyyy h:m tt", CultureInfo.CurrentUICulture);
    }

    #region Get Appliance Time

    // date is in format like "January 20, 2014"
    static PropertyChangedEventArgs _dateArgs = ObservableHelper.CreateArgs<TimeAdminViewModel>(x => x.DateString);
    string m_date;

    /// <summary>
    /// Each property has one static event-args instance, built once for the type, that every
    /// notification for that property reuses.
    /// </summary>
    static PropertyChangedEventArgs _hourArgs = ObservableHelper.CreateArgs<TimeAdminViewModel>(x => x.HourString);
    string m_hour;

    static PropertyChangedEventArgs _minuteArgs = ObservableHelper.CreateArgs<TimeAdminViewModel>(x => x.MinuteString);
    string m_minute;

    static PropertyChangedEventArgs _meridiemArgs = ObservableHelper.CreateArgs<TimeAdminViewModel>(x => x.MeridiemString);
    string m_meridiem;

    #endregion

    #region Set Appliance Time
    /// <summary>
    /// Defaults are January and year 2000, so UpdateDaysInMonth always gets a valid month and year.
    /// The constructor's first SetYear calls DateTime.DaysInMonth before any month has been set,
    /// and a month of 0 would throw.
    /// </summary>
    int m_setMonthInt = 1;
    static PropertyChangedEventArgs _setMonthArgs = ObservableHelper.CreateArgs<TimeAdminViewModel>(x => x.SetMonth);
    string m_setMonth;

    static PropertyChangedEventArgs _daysInMonthArgs = ObservableHelper.CreateArgs<TimeAdminViewModel>(x => x.DaysInMonth);
    int m_daysInMonth;

    static PropertyChangedEventArgs _setDayArgs = ObservableHelper.CreateArgs<TimeAdminViewModel>(x => x.SetDay);
    int m_setDay;

    int m_setYear = 2000;
    static PropertyChangedEventArgs _setYearArgs = ObservableHelper.CreateArgs<TimeAdminViewModel>(x => x.SetYear);

    static PropertyChangedEventArgs _setHourArgs = ObservableHelper.CreateArgs<TimeAdminViewModel>(x => x.SetHour);
    int m_setHour;

    static PropertyChangedEventArgs _setMinuteArgs = ObservableHelper.CreateArgs<TimeAdminViewModel>(x => x.SetMinute);
    int m_setMinute;

    static PropertyChangedEventArgs _setMeridiemArgs = ObservableHelper.CreateArgs<TimeAdminViewModel>(x => x.SetMeridiem);
    string m_setMeridiem;

    static PropertyChangedEventArgs _settingTimeArgs = ObservableHelper.CreateArgs<TimeAdminViewModel>(x => x.IsSettingTime);
    bool m_settingTime;

    static PropertyChangedEventArgs _setTimeSuccessArgs = ObservableHelper.CreateArgs<TimeAdminViewModel>(x => x.SetTimeWasSuccessful);
    bool m_setTimeSuccess;

    static PropertyChangedEventArgs _setTimeHasErrArgs = ObservableHelper.CreateArgs<TimeAdminViewModel>(x => x.SetTimeHasError);
    bool m_setTimeHasErr;

    static PropertyChangedEventArgs _setTimeErrMsgArgs = ObservableHelper.CreateArgs<TimeAdminViewModel>(x => x.SetTimeErrorMessage);
    string m_setTimeErrMsg;
    #endregion

    /// <summary>
    /// Created in OnLoadModel when a model is present, and set to null in OnClearModel.
    /// </summary>
    PropertyObserver<ApplianceStatus> m_obs;

    IAppliance m_appliance;
  }
}

/*
 * Log filter that keeps entries whose time of day falls inside a window set on a 12-hour clock.
 * The window is held in six bound fields, giving From and To as an hour 1–12, a minute 0–59 and
 * the current UI culture's AM or PM designator. Each setter constrains or replaces out-of-range
 * input before raising change notifications. The constructor starts the window at the last hour.
 * Filter rebuilds StartTime and EndTime from the fields on every call, cuts the entry's seconds,
 * and tests an inclusive range that wraps past midnight when the end is not after the start.
 */
namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using MvvmPearls.ViewModels;
    using SELLELIN.Tools;
    using SELLELIN.AppliancePluginLibrary.Navigation;

    public class TimeFilter : ViewModelBase, ILogFilter, IDisplayItem
    {
        #region Binding indices
        private static PropertyChangedEventArgs _fromHourArgs = ObservableHelper.CreateArgs<TimeFilter>(x => x.FromHour);
        private static PropertyChangedEventArgs _fromMinuteArgs = ObservableHelper.CreateArgs<TimeFilter>(x => x.FromMinute);
        private static PropertyChangedEventArgs _fromMeridiemArgs = ObservableHelper.CreateArgs<TimeFilter>(x => x.FromMeridiem);
        private static PropertyChangedEventArgs _toHourArgs = ObservableHelper.CreateArgs<TimeFilter>(x => x.ToHour);
        private static PropertyChangedEventArgs _toMinuteArgs = ObservableHelper.CreateArgs<TimeFilter>(x => x.ToMinute);
        private static PropertyChangedEventArgs _toMeridiemArgs = ObservableHelper.CreateArgs<TimeFilter>(x => x.ToMeridiem);
        #endregion
        #region FromHour variables
        private int m_fromHour;
        #endregion
        #region FromMinute variables
        private int m_fromMinute;
        #endregion
        #region FromMeridiem variables
        private string m_fromMeridiem;
        #endregion
        #region ToHour variables
        private int m_toHour;
        #endregion
        #region ToMinute variables
        private int m_toMinute;
        #endregion
        #region ToMeridiem variables
        private string m_toMeridiem;
        #endregion
        public TimeFilter()
        {
            // Now is read once, so both ends of the default window come from the same instant.
            DateTime now = DateTime.Now;
            DateTime hourAgo = now.AddHours(-1);

            // "hh" gives the 12-hour hour padded to two digits, so parsing yields 1–12; at 14:05
            // this gives "02", which parses to 2, with the PM designator from "tt".
            string nowHr = now.ToString("hh", CultureInfo.CurrentUICulture.DateTimeFormat);
            string nowMn = now.ToString("mm", CultureInfo.CurrentUICulture.DateTimeFormat);
            string nowMd = now.ToString("tt", CultureInfo.CurrentUICulture.DateTimeFormat);

            ToHour = int.Parse(nowHr);
            // The start hour and designator come from an hour earlier; at 00:30 that is 23:30 the
            // previous day, so the window is 11:30 PM to 12:30 AM and wraps midnight in Filter.
            FromHour = int.Parse(hourAgo.ToString("hh", CultureInfo.CurrentUICulture.DateTimeFormat));

            ToMinute = int.Parse(nowMn);
            // Subtracting a whole hour leaves the minute unchanged, so both ends share it.
            FromMinute = ToMinute;

            ToMeridiem = nowMd;
            FromMeridiem = hourAgo.ToString("tt", CultureInfo.CurrentUICulture.DateTimeFormat);
        }

        #region Helper properties
        // all items, the filter uses this to validate string -> Meridiem
        public IEnumerable<string> MeridiemOptions { get { return new string[] { CultureInfo.CurrentUICulture.DateTimeFormat.AMDesignator, CultureInfo.CurrentUICulture.DateTimeFormat.PMDesignator }; } }
        #endregion
        #region FromHour properties
        public int FromHour
        {
            get
            {
                return m_fromHour;
            }
            set
            {
                // Constrained to the 1–12 range before comparing, so only the constrained value is
                // stored and notified.
                value = MathUtility.Constrain(value, 1, 12);
                if (m_fromHour != value)
                {
                    m_fromHour = value;
                    RaisePropertyChanged(_fromHourArgs);
                }
            }
        }
        #endregion
        #region FromMinute properties
        public int FromMinute
        {
            get
            {
                return m_fromMinute;
            }
            set
            {
                value = MathUtility.Constrain(value, 0, 59);
                if (m_fromMinute != value)
                {
                    m_fromMinute = value;
                    RaisePropertyChanged(_fromMinuteArgs);
                }
            }
        }
        #endregion
        #region FromMeridiem properties
        public string FromMeridiem
        {
            get
            {
                return m_fromMeridiem;
            }
            set
            {
                // A designator not in the culture's AM/PM pair, null included, becomes the first
                // option, the AM designator.
                if (!MeridiemOptions.Contains(value))
                {
                    value = MeridiemOptions.First();
                }
                if (m_fromMeridiem != value)
                {
                    m_fromMeridiem = value;
                    RaisePropertyChanged(_fromMeridiemArgs);
                }
            }
        }
        #endregion
        #region ToHour properties
        public int ToHour
        {
            get
            {
                return m_toHour;
            }
            set
            {
                value = MathUtility.Constrain(value, 1, 12);
                if (m_toHour != value)
                {
                    m_toHour = value;
                    RaisePropertyChanged(_toHourArgs);
                }
            }
        }
        #endregion
        #region ToMinute properties
        public int ToMinute
        {
            get
            {
                return m_toMinute;
            }
            set
            {
                value = MathUtility.Constrain(value, 0, 59);
                if (m_toMinute != value)
                {
                    m_toMinute = value;
                    RaisePropertyChanged(_toMinuteArgs);
                }
            }
        }
        #endregion
        #region ToMeridiem properties
        public string ToMeridiem
        {
            get
            {
                return m_toMeridiem;
            }
            set
            {
                if (!MeridiemOptions.Contains(value))
                {
                    value = MeridiemOptions.First();
                }
                if (m_toMeridiem != value)
                {
                    m_toMeridiem = value;
                    RaisePropertyChanged(_toMeridiemArgs);
                }
            }
        }
        #endregion
        /// <summary>
        /// Both are overwritten from the six fields on every Filter call, so setting them directly
        /// does not change what is filtered.
        /// </summary>
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        #region ILogFilter implementation
        public bool Filter(LogEntry entry)
        {
            // The hour is written without padding to match "h", and the minute with two digits to
            // match "mm"; 2, 5 and PM become "2:05 PM", which parses to 14:05:00.
            StartTime = DateTime.ParseExact(string.Format("{0:0}:{1:00} {2}", FromHour, FromMinute, FromMeridiem), "h:mm tt", CultureInfo.CurrentUICulture.DateTimeFormat).TimeOfDay;
            EndTime = DateTime.ParseExact(string.Format("{0:0}:{1:00} {2}", ToHour, ToMinute, ToMeridiem), "h:mm tt", CultureInfo.CurrentUICulture.DateTimeFormat).TimeOfDay;
            TimeSpan lt = entry.TimeStamp.TimeOfDay;
            // The seconds and then the milliseconds components are subtracted, so 14:05:59.800
            // becomes 14:05:00 and still passes a window that ends at 2:05 PM.
            lt = lt.Subtract(TimeSpan.FromSeconds(lt.Seconds));
            lt = lt.Subtract(TimeSpan.FromMilliseconds(lt.Milliseconds));
            // When the end is not after the start, the window wraps midnight: 11 PM to 1 AM
            // accepts 23:30 and 00:30. Equal ends accept every entry, because one of the two tests
            // always holds.
            if (EndTime > StartTime)
                return lt >= StartTime && lt <= EndTime;
            else
                return lt >= StartTime || lt <= EndTime;
        }

        #endregion
        #region IDisplayItem
        /// <summary>
        /// Fixed display text; the filter has no icons, so every icon flag is false and both icon
        /// getters return null.
        /// </summary>
        public string Name { get { return "Time of day filter"; } }
        public string Description { get { return "Filter log messages by the time day in the message timestamp"; } }
        public bool HasIcon { get { return false; } }
        public bool HasSmallIcon { get { return false; } }
        public object SmallIcon { get { return null; } }
        public bool HasLargeIcon { get { return false; } }
        public object LargeIcon { get { return null; } }
        #endregion
    }
}

/*
 * Describes a repeating schedule point whose frequency decides which time fields count. Minute
 * uses only the second. Hour adds the minute. Day adds the hour. Week and Month add a day, which
 * is a weekday number for Week and a day of the month for Month. ToString writes the meaningful
 * fields joined by colons, and FromString infers the frequency from how many fields it finds. The
 * property setters ignore out-of-range values and any field that the current frequency does not
 * use, so Frequency must be set before the finer fields. FromString, Clone and ToString all keep
 * to that order.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Globalization;
using System.Runtime.CompilerServices;


namespace SELLELIN.valreNo.EditModel
{
    public class ScheduledPeriod : ICloneable, INotifyPropertyChanged
    {
        public enum ScheduledFrequency
        {
            /// <summary>
            /// The numbers are ordered so that comparisons like (int)m_frequency &gt; 2 mean the
            /// hour field is in use.
            /// </summary>
            Minute = 1, Hour, Day, Week, Month
        }
        public enum WeekDays
        {
            Sun = 1, Mon, Tues, Wed, Thurs, Fri, Sat
        }

        /// <summary>
        /// The day starts at 1 because the Day setter never accepts 0.
        /// </summary>
        private int m_day = 1, m_hour, m_minute, m_second;
        private ScheduledFrequency m_frequency;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propName));
            }
        }



        public ScheduledPeriod() { m_frequency = ScheduledFrequency.Day; }

        public ScheduledPeriod(String str) { FromString(str); }
        /// <summary>
        /// Values are given from the coarsest field down to seconds and are matched from the end.
        /// For example, (Hour, 5, 30) sets minute 5 and second 30, and (Day, 8, 0, 0) sets hour 8.
        /// They are written to the fields directly, so the setters' range and frequency checks are
        /// skipped. More than four values means only the first four are used.
        /// </summary>
        public ScheduledPeriod(ScheduledFrequency frequency, params int[] time)
        {
            Frequency = frequency;
            if (time.Length > 3)
            {
                m_day = time[0];
                m_hour = time[1];
                m_minute = time[2];
                m_second = time[3];
            }
            else if (time.Length > 2)
            {
                m_hour = time[0];
                m_minute = time[1];
                m_second = time[2];
            }
            else if (time.Length > 1)
            {
                m_minute = time[0];
                m_second = time[1];
            }
            else if (time.Length > 0)
            {
                m_second = time[0];
            }
        }

        /// <summary>
        /// Only the fields that the frequency uses are compared. For example, two Hour periods with
        /// the same minute and second are equal even when their stored hours differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ScheduledPeriod other)
            {
                if (other.m_frequency != m_frequency || other.m_second != m_second
                    || ((int)m_frequency > 1 && other.m_minute != m_minute)
                    || ((int)m_frequency > 2 && other.m_hour != m_hour)
                    || ((int)m_frequency > 3 && other.m_day != m_day))
                    return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each field that the frequency uses shifts the result further, and unused fields are left
        /// out. This matches Equals, so equal periods get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int c = (int)m_frequency;
            c = c << (6 + m_second);
            if ((int)m_frequency > 1)
                c = c << (6 + m_minute);
            if ((int)m_frequency > 2)
                c = c << (3 + m_hour);
            if ((int)m_frequency > 3)
                c = c << (6 + m_day);
            return c;
        }

        public int Second
        {
            get { return m_second; }
            set
            {
                // A second outside 0..59 is ignored without error, and no notification is raised.
                if (value >= 0 && value < 60)
                {
                    m_second = value;
                    OnPropertyChanged("StrSecond");
                    OnPropertyChanged("Second");
                }
            }
        }
        public String StrSecond
        {
            get { return m_second.ToString(); }
            // A non-numeric string throws FormatException from Int32.Parse before the setter runs.
            set { this.Second = Int32.Parse(value, CultureInfo.InvariantCulture); }
        }

        public int Minute
        {
            get { return m_minute; }
            set
            {
                // Ignored unless the frequency is Hour or coarser, so on a Minute period any
                // assignment is lost.
                if ((int)m_frequency > 1 && value >= 0 && value < 60)
                {
                    m_minute = value;
                    OnPropertyChanged("StrMinute");
                    OnPropertyChanged("Minute");
                }
            }
        }
        public String StrMinute
        {
            get { return m_minute.ToString(); }
            set { this.Minute = Int32.Parse(value, CultureInfo.InvariantCulture); }
        }
        public int Hour
        {
            get { return m_hour; }
            set
            {
                // Ignored unless the frequency is Day or coarser and the value is in 0..23.
                if ((int)m_frequency > 2 && value >= 0 && value < 24)
                {
                    m_hour = value;
                    OnPropertyChanged("StrHour");
                    OnPropertyChanged("Hour");
                }
            }
        }
        public String StrHour
        {
            get { return m_hour.ToString(); }
            set { this.Hour = Int32.Parse(value, CultureInfo.InvariantCulture); }
        }
        public int Day
        {
            get { return m_day; }
            set
            {
                // The allowed range depends on the frequency: 1..7 for Week, 1..31 otherwise.
                // Values outside it are ignored.
                if (value >= 1)
                    if ((m_frequency == ScheduledFrequency.Week && value <= 7) ||
                        (m_frequency != ScheduledFrequency.Week && value <= 31))
                {
                    m_day = value;
                    OnPropertyChanged("StrDay");
                    OnPropertyChanged("Day");
                }
            }
        }
        public String StrDay
        {
            get
            {
                // For Week the day is shown as a weekday name, so 2 gives Mon. Otherwise it is
                // shown as a plain number.
                if (m_frequency == ScheduledFrequency.Week)
                    return Enum.GetName(typeof(WeekDays), (WeekDays)m_day);
                else
                    return m_day.ToString();
            }
            set
            {
                if (m_frequency == ScheduledFrequency.Week)
                {
                    // The name is matched without regard to case, so mon and MON both give 2.
                    this.Day = (int)Enum.Parse(typeof(WeekDays), value, true);
                }
                else
                    this.Day = Int32.Parse(value, CultureInfo.InvariantCulture);
            }
        }
        public ScheduledFrequency Frequency
        {
            get { return m_frequency; }
            set
            {
                if (value != m_frequency)
                {
                    // A day above 7 is reset to 1 before switching to Week. Day is set while
                    // the frequency is not yet Week, so the check uses the 31 limit.
                    if (value == ScheduledFrequency.Week && m_day > 7)
                    {
                        this.Day = 1;
                    }
                    // A value outside 0..Month is ignored.
                    if ((int)value >= 0 && (int)value <= (int)ScheduledFrequency.Month)
                    {
                        m_frequency = value;
                        OnPropertyChanged("Frequency");
                    }
                }
            }
        }

        /// <summary>
        /// The field count picks the frequency. Four fields give Month if the first is an integer,
        /// or Week if it is a weekday name. Three give Day, two give Hour, and one gives Minute.
        /// For example, Mon:8:30:0 becomes Week, day 2, 8:30:00, and 15:8:30:0 becomes Month, day
        /// 15. The frequency is set before the other fields, because the Hour and Minute setters
        /// reject values until the frequency allows them.
        /// </summary>
        public void FromString(String str)
        {
            String[] tmp = str.Split(':');
            if (tmp.Length > 3)
            {
                int d;
                if (int.TryParse(tmp[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out d))
                {
                    this.Frequency = ScheduledFrequency.Month;
                    this.Day = d;
                }
                else
                {
                    this.Frequency = ScheduledFrequency.Week;
                    this.Day = (int)Enum.Parse(typeof(WeekDays), tmp[0], true);
                }
                this.StrHour = tmp[1];
                this.StrMinute = tmp[2];
                this.StrSecond = tmp[3];
            }
            else if (tmp.Length > 2)
            {
                this.Frequency = ScheduledFrequency.Day;
                this.StrHour = tmp[0];
                this.StrMinute = tmp[1];
                this.StrSecond = tmp[2];
            }
            else if (tmp.Length > 1)
            {
                this.Frequency = ScheduledFrequency.Hour;
                this.StrMinute = tmp[0];
                this.StrSecond = tmp[1];
            }
            else if (tmp.Length > 0)
            {
                this.Frequency = ScheduledFrequency.Minute;
                this.StrSecond = tmp[0];
            }
        }

        public override String ToString()
        {
            // The string is built from the seconds outward, with each coarser field inserted in
            // front. Numbers are not zero-padded, so Day at 8:05:00 gives 8:5:0. Week periods
            // begin with the weekday name, which lets FromString read the result back.
            StringBuilder sb = new StringBuilder(m_second.ToString());
            if ((int)m_frequency > 1)
                sb.Insert(0, this.StrMinute + ':');
            if ((int)m_frequency > 2)
                sb.Insert(0, this.StrHour + ':');
            if ((int)m_frequency > 3)
                sb.Insert(0, this.StrDay + ':');

            return sb.ToString();
        }

        #region ICloneable Members

        public object Clone()
        {
            // The initializer sets Frequency first, so the later Minute, Hour and Day assignments
            // pass the frequency checks in their setters.
            return new ScheduledPeriod() { Frequency = this.Frequency, Second = this.Second, Minute = this.Minute, Hour = this.Hour, Day = this.Day };
        }

        #endregion
    }
}

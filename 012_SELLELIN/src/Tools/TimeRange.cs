using System;
using System.Linq;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Represents a range of <see cref="DateTime"/> values.
    /// </summary>
    public class TimeRange : ValueRange<DateTime>
    {
        /// <summary>
        /// Initializes an instance of <see cref="TimeRange"/>.
        /// </summary>
        public TimeRange() {}

        /// <summary>
        /// Initializes an instance of <see cref="TimeRange"/>
        /// with the specified range of values.
        /// </summary>
        public TimeRange(DateTime dt1, DateTime dt2) : base(dt1, dt2) {}

        /// <summary>
        /// Gets the <see cref="TimeSpan"/> between the ends of the range.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return High - Low;
            }
        }

        /// <summary>
        /// Gets the <see cref="TimeSpan"/> between the specified value and the range.
        /// </summary>
        /// <param name="time"></param>
        /// <returns>The <see cref="TimeSpan"/> away from the range. A positive value indicates
        /// the specified time value is newer than the most recent time of the range. A negative
        /// value indicates that the time value is older than the least recent time in the range.
        /// A time value within the range returns <see cref="TimeSpan.Zero"/>.</returns>
        public TimeSpan Deviation(DateTime time)
        {
            // CompareTo reports 1 when time lies after High and -1 when it lies before Low.
            int ret = this.CompareTo(time);
            if (ret > 0)
                return time - High;
            else if (ret < 0)
                return time - Low;
            else
                return TimeSpan.Zero;
        }

        /// <summary>
        /// Gets the <see cref="DateTime"/> time common to both ends of
        /// the range using an integral division of <see cref="TimeSpan.Ticks"/>
        /// from <see cref="Duration"/>.
        /// </summary>
        public DateTime MidPoint
        {
            get
            {
                // Half the duration in whole ticks, with odd tick counts rounded toward Low. For
                // example, 5 ticks gives Low plus 2 ticks.
                return Low.AddTicks(Duration.Ticks / 2);
            }
        }
    }
}

using System;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Generic base class for representing a range of values.
    /// </summary>
    /// <typeparam name="T">Type of value contained in the range.</typeparam>
    public class ValueRange<T> : IComparable<T> where T : IComparable<T>
    {
        /// <summary>
        /// The lowest value of the range.
        /// </summary>
        public T Low { get; set; }
        /// <summary>
        /// The highest value of the range.
        /// </summary>
        public T High { get; set; }

        /// <summary>
        /// Initialized a new instance of <see cref="ValueRange{T}"/>.
        /// </summary>
        public ValueRange() {}

        /// <summary>
        /// Initializes a new instance of <see cref="ValueRange{T}"/>
        /// with the specified values.
        /// </summary>
        public ValueRange(T v1, T v2)
        {
            // The two values may come in either order; afterwards Low is never above High.
            if (v1.CompareTo(v2) < 0)
            {
                Low = v1;
                High = v2;
            }
            else
            {
                Low = v2;
                High = v1;
            }
        }

        /// <summary>
        /// Determines whether a specific value is within the range.
        /// </summary>
        public bool InRange(T v)
        {
            // Both ends count as inside the range.
            int c1 = v.CompareTo(Low);
            int c2 = v.CompareTo(High);
            return c1 >= 0 && c2 <= 0;
        }

        /// <summary>
        /// Compares a specific value with the range: 1 if it is above the range,
        /// -1 if it is below the range and 0 if it is within the range.
        /// </summary>
        public int CompareTo(T other)
        {
            // These are the operators declared below: above means past High, below means before
            // Low.
            if (other > this)
                return 1;
            else if (other < this)
                return -1;
            else
                return 0;
        }

        /// <summary>
        /// Determines whether a specific value is greater than the range.
        /// Equivilent to <c>value.CompareTo(range.High) &gt; 0</c>.
        /// </summary>
        public static bool operator >(T value, ValueRange<T> range)
        {
            return value.CompareTo(range.High) > 0;
        }

        /// <summary>
        /// Determines whether a specific value is lesser than the range.
        /// Equivilent to <c>value.CompareTo(range.Low) &lt; 0</c>.
        /// </summary>
        public static bool operator <(T value, ValueRange<T> range)
        {
            return value.CompareTo(range.Low) < 0;
        }

        /// <summary>
        /// Determines whether another ValueRange lies within the current range.
        /// </summary>
        public bool Contains(ValueRange<T> range)
        {
            // A range with the same ends counts as contained.
            return range.Low.CompareTo(Low) >= 0 && range.High.CompareTo(High) <= 0;
        }

        /// <summary>
        /// Ranges that touch only at one end point still count as intersecting.
        /// </summary>
        public bool Intersects(ValueRange<T> range)
        {
            return range.Low.CompareTo(High) <= 0 && range.High.CompareTo(Low) >= 0;     // within range
        }
    }

}

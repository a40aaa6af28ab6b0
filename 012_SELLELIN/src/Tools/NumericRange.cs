/*
 * Integer range built on ValueRange<int> that adds the span between its bounds, the distance of a
 * value from the range, and its midpoint as a double.
 */
using System;

namespace SELLELIN.Tools
{
    public class NumericRange : ValueRange<int>
    {
        public NumericRange()
            : base()
        { }

        public NumericRange(int v1, int v2)
            : base(v1, v2)
        { }

        public int Range
        {
            get
            {
                return High - Low;
            }
        }

        public int Deviation(int val)
        {
            // A positive comparison returns val - High, a negative one returns Low - val, and zero
            // returns 0. For example, with Low 3, High 8 and val 10 in the positive case, the
            // result is 2.
            int comp = CompareTo(val);
            if(comp > 0)
            {
                return val - High;
            }
            else if (comp < 0)
            {
                return Low - val;
            }
            else // comp == 0
            {
                return 0;
            }
        }

        public double MidPoint
        {
            get
            {
                // The int sum is converted before halving, so odd sums keep the half: 3 and 8 give
                // 5.5.
                return (Convert.ToDouble(High + Low)) / 2;
            }
        }
    }
}

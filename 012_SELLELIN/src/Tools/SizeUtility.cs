using System.Windows;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Provides utility methods for manipulating Size.
    /// </summary>
    public class SizeUtility
    {
        /// <summary>
        /// The size with each dimension cut down to the limit's.
        /// </summary>
        public static Size ConstrainWithin(Size size, Size limits)
        {
            return size.ConstrainWithin(limits);
        }
    }
}

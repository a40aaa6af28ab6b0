using System.Windows;

namespace SELLELIN.Tools
{
    public static class SizeExtensions
    {
        /// <summary>
        /// Calculates the area (Width * Height) of a Size.
        /// </summary>
        /// <param name="sz">Size instance.</param>
        /// <returns>The area (Width * Height) of <see cref="System.Windows.Size"/>.</returns>
        public static double Area(this Size sz)
        {
            // Area of the size; with Width 3 and Height 4 this gives 12.
            return sz.Width * sz.Height;
        }

        /// <summary>
        /// The size with each dimension cut down to the limit's.
        /// </summary>
        public static Size ConstrainWithin(this Size sz, Size limits)
        {
            return new Size(System.Math.Min(sz.Width, limits.Width), System.Math.Min(sz.Height, limits.Height));
        }

        /// <summary>
        /// The size with each dimension raised to at least the minimum's.
        /// </summary>
        public static Size ConstrainAbove(this Size sz, Size min)
        {
            return new Size(System.Math.Max(sz.Width, min.Width), System.Math.Max(sz.Height, min.Height));
        }
    }

}

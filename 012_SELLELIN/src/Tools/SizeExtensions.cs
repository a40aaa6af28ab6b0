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
    }

}

/*
 * Each method passes its arguments unchanged to the VisualUtility method of the same name, so the
 * results and exceptions are VisualUtility's.
 */
using System.Windows;
using System.Windows.Media;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Extension forms of VisualUtility's tree searches.
    /// </summary>
    public static class VisualExtensions
    {
        public static T FindVisualChild<T>(this DependencyObject obj) where T : DependencyObject
        {
            return VisualUtility.FindVisualChild<T>(obj);
        }

        public static T FindVisualParent<T>(this DependencyObject obj) where T : DependencyObject
        {
            return VisualUtility.FindVisualParent<T>(obj);
        }

        /// <summary>
        /// The extended object is passed as the parent and the argument as the child.
        /// </summary>
        public static Vector GetOffset(this Visual parent, Visual child)
        {
            return VisualUtility.GetOffset(parent, child);
        }
    }
}

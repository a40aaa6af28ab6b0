using System.Windows;
using System.Windows.Media;

namespace SELLELIN.Controls.DateControls
{
    internal static class DatePickerHelper
    {
        /// <summary>
        /// True when reference is node itself or any ancestor of it. Each step prefers the logical
        /// parent and falls back to the visual parent when there is none or it is not a Visual. The
        /// walk ends at a null parent.
        /// </summary>
        internal static bool IsDescendant(Visual reference, Visual node)
        {
            bool returnValue = false;
            Visual current = node;

            while (current != null)
            {
                if (current == reference)
                {
                    returnValue = true;
                    break;
                }

                // "Visual" does not have a Parent. (It's a visual, remember, not part
                // of the logical tree.) That is why we try the logical parent first 
                // and use that if found.
                Visual parent;
                FrameworkElement fe = current as FrameworkElement;

                // Logic that searches logical and visual trees
                if (fe != null)
                {
                    parent = fe.Parent as Visual;
                }
                else
                {
                    parent = null;
                }

                if (parent == null)
                {
                    current = VisualTreeHelper.GetParent(current) as Visual;
                }
                else
                {
                    current = parent;
                }
            }

            return returnValue;
        }
    }
}

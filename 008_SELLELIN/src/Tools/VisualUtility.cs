using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Utility for searching the visual tree.  
    /// </summary>
    public class VisualUtility
    {
        /// <summary>
        /// Defaults search tree to true so as to not break existing code
        /// </summary>
        public VisualUtility()
        {
            // Only the hit-testing members use an instance; the static helpers ignore
            // SearchVisualTree.
            SearchVisualTree = true;
        }

        /// <summary>
        /// Search visual tree for first child of provded type
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject
        {
            // Depth-first in child order, so a deep match under an early child wins over a shallow
            // match under a later one. obj itself is not tested. Null means no match, including
            // before a template has produced any children.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Find parent by type
        /// </summary>
        public static parentItem FindVisualParent<parentItem>(DependencyObject obj)
            where parentItem : DependencyObject
        {
            if (obj == null) return null;
            // Starts at the parent, so obj is never returned even when it is of the requested
            // type.
            do
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            while (obj != null && !(obj is parentItem));
            return obj as parentItem;
        }

        /// <summary>
        /// Look up if a given UI element for a given ItemsControl is not a wrapper and actually belongs
        /// to it. This becomes important when Virtualization is turned on, because in that case it does not
        /// matter if the wrapper object has template, the mouse handler will be assiged to it anyways.
        /// </summary>
        public static bool ContainsItem(ItemsControl itemControl, FrameworkElement childItem)
        {
            // An element inside the item template shares the container's DataContext but is not
            // the container, so it gives false. An item whose container has been virtualized away
            // also gives false.
            if (childItem != null && childItem.DataContext != null)
            {
                var container = itemControl.ItemContainerGenerator.ContainerFromItem(childItem.DataContext) as FrameworkElement;

                if (childItem == container)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Traverses a given visual tree an returns an accumulated offset of a child to its 
        /// given parent. The supplied child must be a visual as well to be a part of the same 
        /// visual tree and the given parent must be an visual ancestor of it. If the given 
        /// child object is not a UIElement, it probably means an offset caused by a transform 
        /// in the visual tree, therefore use the parent transform of the Visual instead.
        /// </summary>
        /// <param name="parent">The parent to traverse from.</param>
        /// <param name="child">The child to traverse to.</param>
        public static Vector GetOffset(Visual parent, Visual child)
        {
            // Sums each element's offset from its visual parent, up to parent; other transforms on
            // the way are not included. A child at (5,3) inside a panel at (10,20) within parent
            // gives (15,23).
            Vector offset = VisualTreeHelper.GetOffset(child);
            DependencyObject currentParent = VisualTreeHelper.GetParent(child);
            if (parent == currentParent)
            {
                return offset;
            }
            else if (currentParent == null)
            {
                throw new InvalidOperationException("Specified parent object is not a visual ancestory of the specific child visual.");
            }
            else if (currentParent is Visual)
            {
                return Vector.Add(offset, GetOffset(parent, currentParent as Visual));
            }
            else
            {
                // A parent that is not a Visual, such as a Visual3D, ends the walk with the offset
                // so far.
                return offset;
            }
        }

        /// <summary>
        /// Bring the specified item to the front but pushing the others back.
        /// </summary>
        public static void BringChildToFront(Panel parent, UIElement elem)
        {
            if (!parent.Children.Contains(elem))
            {
                throw new ArgumentException("Child is not contained within parent argument.");
            }
            // Every sibling above elem steps down one and elem takes the freed top slot. With A=0,
            // B=1, C=2, bringing A forward gives B=0, C=1, A=2. Siblings tied with elem are not
            // moved.
            int startZ = Canvas.GetZIndex(elem);
            int count = 0;
            foreach (UIElement entry in parent.Children)
            {
                int zIndex = Canvas.GetZIndex(entry);
                if (zIndex > startZ)
                {
                    Canvas.SetZIndex(entry, zIndex - 1);
                    count++;
                }
            }
            Canvas.SetZIndex(elem, startZ + count);
        }

        /// <summary>
        /// Measure the ideal size of a text string.
        /// </summary>
        public static Size MeasureText(FontDetails details, string label)
        {
            // Measured in device-independent units with the current UI culture; the brush does not
            // affect the size. Width excludes trailing spaces.
            Typeface typeface = new Typeface(details.FontFamily, details.FontStyle, details.FontWeight, details.FontStretch);

            var conversion = new FormattedText(
                label,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                typeface,
                details.FontSize,
                Brushes.Black);

            return new Size(conversion.Width, conversion.Height);
        }

        /// <summary>
        /// Gets the item on which the mouse is hovering.
        /// </summary>
        public DependencyObject HitItem
        {
            get
            {
                return m_hitItem;
            }
        }

        /// <summary>
        /// Gets or sets the items to be ignored when searching
        /// for mouse hits.
        /// </summary>
        public DependencyObject IgnoreItem
        {
            get
            {
                return m_ignoreItem;
            }
            set
            {
                m_ignoreItem = value;
            }
        }

        /// <summary>
        /// The items for which to search for hits.
        /// </summary>
        public Type[] AllowedTypes
        {
            get
            {
                return m_allowedTypes;
            }
            set
            {
                m_allowedTypes = value;
            }
        }

        public bool SearchVisualTree { get; set; }

        DependencyObject m_hitItem;

        DependencyObject m_ignoreItem;

        Type[] m_allowedTypes;

        /// <summary>
        /// Gets the possible hit item at the specified location.
        /// </summary>
        /// <param name="container">The container to use to perform the hit test.</param>
        /// <param name="location">The exact point within the container which was hit.</param>
        public void CalcHitItem(UIElement container, Point location)
        {
            // Cleared first so that a miss leaves HitItem null instead of the previous hit.
            m_hitItem = null;
            // Hit testing reports the topmost visual first, so the first accepted result is the
            // frontmost one.
            VisualTreeHelper.HitTest(container,
                FilterHitItems,
                GetHitItem,
                new PointHitTestParameters(location));
        }

        /// <summary>
        /// Find the HitItems for the specified location and the specified allowed types.
        /// </summary>
        /// <param name="container">The container to search within. The allowed parameters that
        /// fall within this container are the ones that will be hit tested.</param>
        /// <param name="location">The location to test to see if the allowed items are contained
        /// are hit for this container parameter.</param>
        /// <param name="allowedTypes">The allowed types to test hit parameters.</param>
        public void CalcHitItem(UIElement container, Point location, params Type[] allowedTypes)
        {
            m_allowedTypes = allowedTypes;
            // Passes null for ignore, which clears any IgnoreItem set earlier.
            CalcHitItem(container, location, null, allowedTypes);
        }

        /// <summary>
        /// Find the HitItems for the specified location and the specified allowed types.
        /// </summary>
        /// <param name="container">The container to search within. The allowed parameters that
        /// fall within this container are the ones that will be hit tested.</param>
        /// <param name="location">The location to test to see if the allowed items are contained
        /// are hit for this container parameter.</param>
        /// <param name="ignore">The allowed hit item to ignore.</param>
        /// <param name="allowedTypes">The allowed types to test hit parameters.</param>
        public void CalcHitItem(UIElement container, Point location, DependencyObject ignore, params Type[] allowedTypes)
        {
            m_allowedTypes = allowedTypes;
            m_ignoreItem = ignore;

            CalcHitItem(container, location);
        }

        /// <summary>
        /// Filter the hit element to the first that can be searched.
        /// </summary>
        /// <param name="obj">The hit object.</param>
        /// <returns>The filter flags.</returns>
        HitTestFilterBehavior FilterHitItems(DependencyObject obj)
        {
            // Each visited element is mapped to its nearest allowed ancestor. Elements with none
            // are skipped, but their children are still visited. An element whose nearest allowed
            // ancestor is the ignored item is skipped together with its whole subtree.
            obj = SearchForAllowedType(obj);
            if (null != obj)
            {
                if (obj == m_ignoreItem)
                {
                    return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                }
                return HitTestFilterBehavior.Continue;
            }
            return HitTestFilterBehavior.ContinueSkipSelf;
        }

        /// <summary>
        /// Gets the hit item behavior.
        /// </summary>
        /// <param name="result">The hit test result.</param>
        /// <returns>The behavior to use when a hit item is found.</returns>
        HitTestResultBehavior GetHitItem(HitTestResult result)
        {
            if (null != result)
            {
                // Only elements the filter passed reach here, so hit is their nearest allowed
                // ancestor.
                DependencyObject hit = SearchForAllowedType(result.VisualHit);
                if (hit != m_ignoreItem)
                {
                    m_hitItem = hit;
                    return HitTestResultBehavior.Stop;
                }
            }
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Searches the visual tree to find any allowed types.
        /// </summary>
        /// <param name="obj">The starting point for the search.</param>
        /// <param name="allowedTypes">The allowed types for which to search.</param>
        /// <returns>Returns the first allowed type that was found.</returns>
        public DependencyObject SearchForAllowedType(DependencyObject obj, params Type[] allowedTypes)
        {
            // Replaces AllowedTypes for later searches as well.
            AllowedTypes = allowedTypes;
            return SearchForAllowedType(obj);
        }

        /// <summary>
        /// Searches the tree to find any allowed items. The step to find a parent uses the
        /// visual tree, or the element's TemplatedParent when SearchVisualTree is false.
        /// </summary>
        /// <param name="obj">The starting point for the search.</param>
        /// <returns>Returns the first allowed item that was found.</returns>
        public DependencyObject SearchForAllowedType(DependencyObject obj)
        {
            // AllowedTypes must be set. With an empty array nothing matches and null is returned.
            while (null != obj)
            {
                foreach (Type type in m_allowedTypes)
                {
                    if (type.IsInstanceOfType(obj))
                    {
                        return obj;
                    }
                }
                if (SearchVisualTree)
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }
                else
                {
                    // This climbs only from template parts to the controls whose templates created
                    // them. It ends at an element that is not a FrameworkElement or has no
                    // templated parent.
                    FrameworkElement elem = obj as FrameworkElement;
                    if (null == elem) return null;
                    obj = elem.TemplatedParent;
                }
            }
            return null;
        }
    }
}

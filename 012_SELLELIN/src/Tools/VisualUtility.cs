/*
 * Visual-tree helpers for WPF: static methods find descendants or ancestors of a type, sum offsets
 * up to an ancestor, reorder z-indexes in a Panel and measure text. An instance is a configurable
 * hit tester: AllowedTypes, IgnoreItem and SearchVisualTree decide how a hit element is mapped to
 * its nearest ancestor of an allowed type, CalcHitItem runs the test, and HitItem holds the
 * result. The filter and result callbacks read that shared instance state during the test.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Allows utility methods to be applied to <see cref="Visual"/>
    /// including locating child types within the visual tree.
    /// </summary>
    public class VisualUtility
    {
        /// <summary>
        /// Locates the first child of type <typeparamref name="childItem"/>
        /// within the visual tree.
        /// </summary>
        /// <typeparam name="childItem">A DependencyObject of type <typeparamref name="childItem"/> or DerivedType.</typeparam>
        /// <param name="obj">Parent of childItem of type.</param>
        /// <returns>First visual child of childItem of type.</returns>
        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            // Search each child, then its descendants (depth-first)
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                // A match deep under an earlier child wins over a direct match on a later child;
                // null is returned when no descendant matches.
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem)
                    return (childItem)child;

                else
                {
                    childItem childOfChild = VisualUtility.FindVisualChild<childItem>(child);

                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }
        
        public static parentItem FindVisualParent<parentItem>(DependencyObject obj) where parentItem : DependencyObject
        {
            if( obj == null )
                return default(parentItem);

            //go up the tree
            do
            {
                // The search starts at the parent, so obj itself is never returned even if it has
                // the wanted type; null when the root is passed without a match.
                obj = VisualTreeHelper.GetParent(obj);
            }
            while (obj != null && !(obj is parentItem));

            return (obj as parentItem);
        }

        public static bool ContainsItem(ItemsControl itemControl, FrameworkElement childItem)
        {
            if (childItem != null && childItem.DataContext != null)
            {
                FrameworkElement elem = itemControl.ItemContainerGenerator.ContainerFromItem(childItem.DataContext) as FrameworkElement;
                // True only when the element is the container generated for its own DataContext
                // item; descendants of a container usually share that DataContext but are not the
                // container, so they give false.
                return childItem == elem;
            }

            return false;
        }

        public static Vector GetOffset(Visual parent, Visual child)
        {
            Vector off = VisualTreeHelper.GetOffset(child);
            DependencyObject descentantParent = VisualTreeHelper.GetParent(child);
            // Offsets are summed up the parent chain: a child at (5, 5) inside a panel at (10, 0)
            // inside parent yields (15, 5). Reaching the root throws, and a parent that is not a
            // Visual ends the sum early.
            if (parent == descentantParent)
                return off;
            else if (descentantParent == null)
                throw new InvalidOperationException("Specified parent object is not a visual ancestory of the specific child visual.");
            else if (descentantParent is Visual)
                return Vector.Add(off, GetOffset(parent, descentantParent as Visual));
            else
                return off;
        }

        public static void BringChildToFront(Panel parent, UIElement elem)
        {
            if (!parent.Children.Contains(elem))
                throw new System.ArgumentException("Child is not contained within parent argument.");

            // Every sibling above the element moves down by one and the element takes the top:
            // with z-indexes 0 for the element and 1 and 2 for the others, the others become 0 and
            // 1 and the element becomes 2.
            int elemZIndex = Panel.GetZIndex(elem);
            int numChild = 0;
            foreach (UIElement child in parent.Children)
            {
                int zIndex = Panel.GetZIndex(child);
                if (zIndex > elemZIndex)
                {
                    Panel.SetZIndex(child, zIndex - 1);
                    numChild++;
                }
            }

            Panel.SetZIndex(elem, elemZIndex + numChild);
        }

        public static Size MeasureText(FontDetails details, string label)
        {
            Typeface tf = new Typeface(details.FontFamily, details.FontStyle, details.FontWeight, details.FontStretch);

            // No width limit is set, so the size is that of unwrapped text; the brush does not
            // affect the result, and the pixels-per-dip factor is fixed at 1.0.
            FormattedText ft = new FormattedText(label, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, tf, details.FontSize, Brushes.Black, 1.0);
            return new Size(ft.Width, ft.Height);
        }

        public VisualUtility()
        {
            // Hit results are mapped through visual parents by default; false switches to the
            // TemplatedParent chain.
            SearchVisualTree = true;
        }

        /// <summary>
        /// Result of the last CalcHitItem; null when nothing matched.
        /// </summary>
        DependencyObject m_hitItem;
        public DependencyObject HitItem { get { return m_hitItem; } }

        /// <summary>
        /// Element whose subtree the hit test skips and which is never reported as the hit.
        /// </summary>
        DependencyObject m_ignoreItem;
        public DependencyObject IgnoreItem { get { return m_ignoreItem; } set { m_ignoreItem = value; } }

        private Type[] m_allowedTypes;
        /// <summary>
        /// Must be set before any search, since SearchForAllowedType loops over it.
        /// </summary>
        public Type[] AllowedTypes { get { return m_allowedTypes; } set { m_allowedTypes = value; } }

        public bool SearchVisualTree { get; set; }

        public void CalcHitItem(UIElement container, Point location)
        {
            // The previous result is cleared first, so a test that hits nothing leaves null; the
            // current AllowedTypes and IgnoreItem apply.
            m_hitItem = null;
            VisualTreeHelper.HitTest(
                container,
                new HitTestFilterCallback(FilterHitItems),
                new HitTestResultCallback(GetHitItem),
                new PointHitTestParameters(location));
        }

        public void CalcHitItem(UIElement container, Point location, params Type[] allowedTypes)
        {
            m_allowedTypes = allowedTypes;
            // Passing null as the ignored element clears any IgnoreItem left from an earlier call.
            CalcHitItem(container, location, null, allowedTypes);
        }

        public void CalcHitItem(UIElement container, Point location, DependencyObject ignore, params Type[] allowedTypes)
        {
            m_allowedTypes = allowedTypes;
            m_ignoreItem = ignore;
            CalcHitItem(container, location);
        }

        private HitTestFilterBehavior FilterHitItems(DependencyObject obj)
        {
            // Each visited element is mapped to itself or its nearest allowed ancestor. With none,
            // only that element is skipped and its children are still tested; if the match is
            // IgnoreItem, its whole subtree is skipped.
            obj = SearchForAllowedType(obj);
            if( obj != null )
            {
                if (obj == m_ignoreItem)
                    return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                return HitTestFilterBehavior.Continue;
            }
            return HitTestFilterBehavior.ContinueSkipSelf;
        }

        private HitTestResultBehavior GetHitItem(HitTestResult result)
        {
            if (result != null)
            {
                // WPF reports hits from the topmost visual down, so the first hit whose allowed
                // ancestor is not IgnoreItem is kept and the test stops.
                DependencyObject hit = SearchForAllowedType(result.VisualHit);
                if (hit != m_ignoreItem)
                {
                    m_hitItem = hit;
                    return HitTestResultBehavior.Stop;
                }
            }
            return HitTestResultBehavior.Continue;
        }

        public DependencyObject SearchForAllowedType(DependencyObject obj, params Type[] allowedTypes)
        {
            // The types are stored on the instance and stay in effect for later hit tests.
            AllowedTypes = allowedTypes;
            return SearchForAllowedType(obj);
        }
        
        public DependencyObject SearchForAllowedType(DependencyObject obj)
        {
            while (obj != null)
            {
                foreach (Type t in m_allowedTypes)
                {
                    // At each level the element itself is checked against every allowed type
                    // before the walk moves up.
                    if (t.IsInstanceOfType(obj))
                        return obj;
                }

                if (SearchVisualTree)
                    obj = VisualTreeHelper.GetParent(obj);
                else // search templated parents
                {
                    FrameworkElement felem = obj as FrameworkElement;
                    // In templated-parent mode an element that is not a FrameworkElement ends the
                    // search with null, as does a chain that runs out.
                    if (felem == null)
                        return null;
                    obj = felem.TemplatedParent;
                }
            }

            return null;
        }
    }
}

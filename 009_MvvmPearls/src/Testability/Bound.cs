/*
 * Factory overloads that wrap dependency objects, templates, styles, group styles and enumerables
 * as IBoundElement instances for the binding validators. The shorter overloads fill in an empty
 * base name and, for dependency objects, also checking of logical children.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace MvvmPearls.Testability
{
    /// <summary>
    /// Creates bound elements that can be handed to the binding validators.
    /// </summary>
    public static class Bound
    {
        public static IBoundElement DependencyObject(System.Windows.DependencyObject element, BoundType boundType)
        {
            return DependencyObject(element, boundType, string.Empty);
        }

        public static IBoundElement DependencyObject(System.Windows.DependencyObject element, BoundType boundType, string baseName)
        {
            return DependencyObject(element, boundType, baseName, true);
        }

        /// <summary>
        /// Only this overload sets CheckLogicalChildren; the shorter ones pass true.
        /// </summary>
        public static IBoundElement DependencyObject(System.Windows.DependencyObject element, BoundType boundType, string baseName, bool checkLogicalChildren)
        {
            var boundElement = new DependencyObjectElement(element, boundType, baseName);
            boundElement.CheckLogicalChildren = checkLogicalChildren;
            return boundElement;
        }

        public static IBoundElement DataTemplate(System.Windows.DataTemplate dataTemplate, BoundType boundType)
        {
            return DataTemplate(dataTemplate, boundType, string.Empty);
        }

        public static IBoundElement DataTemplate(System.Windows.DataTemplate dataTemplate, BoundType boundType, string baseName)
        {
            // Data templates are sealed in place before wrapping, which also makes the caller's
            // template read-only from then on.
            if (!dataTemplate.IsSealed)
            {
                dataTemplate.Seal();
            }

            return new DataTemplateElement(dataTemplate, boundType, baseName);
        }

        /// <summary>
        /// Unlike the data template and style paths, this one neither seals the template nor offers
        /// a default-name overload.
        /// </summary>
        public static IBoundElement ControlTemplate(System.Windows.Controls.ControlTemplate template, BoundType boundType, string baseName)
        {
            return new ControlTemplateElement(template, boundType, baseName);
        }

        public static IBoundElement Style(System.Windows.Style style, BoundType type)
        {
            return Style(style, type, string.Empty);
        }

        public static IBoundElement Style(System.Windows.Style style, BoundType type, string name)
        {
            // Sealing makes the caller's style read-only as well; later changes to it throw.
            if (!style.IsSealed)
            {
                style.Seal();
            }

            return new StyleElement(style, type, name);
        }

        public static IBoundElement GroupStyle(System.Windows.Controls.GroupStyle groupStyle, BoundType type)
        {
            return GroupStyle(groupStyle, type, string.Empty);
        }

        public static IBoundElement GroupStyle(System.Windows.Controls.GroupStyle groupStyle, BoundType type, string name)
        {
            return new GroupStyleElement(groupStyle, type, name);
        }

        public static IBoundElement Enumerable(IEnumerable enumerable, BoundType boundType, string name)
        {
            return new EnumerableElement(enumerable, boundType, name);
        }
    }
}

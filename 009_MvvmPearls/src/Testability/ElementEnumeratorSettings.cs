using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace MvvmPearls.Testability
{
    /// <summary>
    /// What the enumeration looks into: GetBoundProperty turns a value met on the way (a
    /// template, style, group style, element or collection) into an element to check.
    /// </summary>
    public class ElementEnumeratorSettings
    {
        public ElementEnumeratorSettings()
        {
            CheckTemplates = true;
            CheckStyles = true;
        }

        public bool CheckTemplates { get; set; }

        public bool CheckStyles { get; set; }

        /// <summary>
        /// The element to check for a value, or null when the value holds no bindings to check.
        /// A data template with a DataType is checked against that type.
        /// </summary>
        public IElement GetBoundProperty(object value, BoundType type, string name)
        {
            if (value is DataTemplate)
            {
                if (!CheckTemplates)
                    return null;
                var template = (DataTemplate)value;
                var dataType = template.DataType as Type;
                return Bound.DataTemplate(template, dataType != null ? new BoundType(dataType) : type, name);
            }
            if (value is ControlTemplate)
                return CheckTemplates ? Bound.ControlTemplate((ControlTemplate)value, type, name) : null;
            if (value is Style)
                return CheckStyles ? Bound.Style((Style)value, type, name) : null;
            if (value is GroupStyle)
                return CheckStyles ? Bound.GroupStyle((GroupStyle)value, type, name) : null;
            if (value is DependencyObject)
                return Bound.DependencyObject((DependencyObject)value, type, name);
            if (value is IEnumerable && !(value is string))
                return Bound.Enumerable((IEnumerable)value, type, name);
            return null;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace MvvmPearls.Testability
{
    /// <summary>
    /// The type an element is bound to (its DataContext): the paths of bindings that read the
    /// DataContext must name properties of it. A hint gives the type of a path whose declared
    /// type says too little (object, an interface).
    /// </summary>
    public class BoundType
    {
        private readonly Dictionary<string, Type> _hints = new Dictionary<string, Type>();

        public BoundType(Type type)
        {
            Type = type;
        }

        public Type Type { get; private set; }

        public void AddHint(string propertyPath, Type hint)
        {
            _hints[propertyPath] = hint;
        }

        /// <summary>
        /// Checks the binding's path against the type, one step at a time. Bindings with their own
        /// source (Source, ElementName, RelativeSource), attached or indexed steps and an unknown
        /// type are not checked.
        /// </summary>
        public ValidationResult ValidateAgainst(IElement element, DependencyProperty property, Binding binding)
        {
            var result = new ValidationResult();
            if (Type == null || binding.Source != null || binding.ElementName != null || binding.RelativeSource != null
                || binding.Path == null || string.IsNullOrEmpty(binding.Path.Path) || binding.Path.Path == ".")
                return result;

            string path = binding.Path.Path;
            Type current = Type;
            string walked = null;
            foreach (string step in path.Split('.'))
            {
                if (step.StartsWith("(") || step.Contains("["))
                    break;

                walked = walked == null ? step : walked + "." + step;
                PropertyInfo info = FindProperty(current, step);
                if (info == null)
                {
                    result.Add(new BindingError(element, this, property, binding,
                        string.Format("{0}: '{1}' of path '{2}' is not a property of {3}", element.Name, step, path, current.Name)));
                    break;
                }

                Type hint;
                current = _hints.TryGetValue(walked, out hint) ? hint : info.PropertyType;
            }
            return result;
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            PropertyInfo info = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
            if (info == null && type.IsInterface)
            {
                foreach (Type parent in type.GetInterfaces())
                {
                    info = parent.GetProperty(name);
                    if (info != null)
                        break;
                }
            }
            return info;
        }
    }
}

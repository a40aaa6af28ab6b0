using System.Windows;
using System.Windows.Data;

namespace MvvmPearls.Testability
{
    /// <summary>
    /// A binding and the property it sets.
    /// </summary>
    public class BindingInfo
    {
        public BindingInfo(Binding binding, DependencyProperty property)
        {
            Binding = binding;
            Property = property;
        }

        public Binding Binding { get; private set; }

        public DependencyProperty Property { get; private set; }
    }
}

using System.Collections.Generic;
using System.Windows.Data;

namespace MvvmPearls.Testability
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// The plain bindings a binding stands for: itself, or those of a MultiBinding or
        /// PriorityBinding; none for null.
        /// </summary>
        public static IEnumerable<Binding> GetActualBindings(BindingBase bindingBase)
        {
            var binding = bindingBase as Binding;
            if (binding != null)
            {
                yield return binding;
                yield break;
            }

            IEnumerable<BindingBase> parts = null;
            if (bindingBase is MultiBinding)
                parts = ((MultiBinding)bindingBase).Bindings;
            else if (bindingBase is PriorityBinding)
                parts = ((PriorityBinding)bindingBase).Bindings;

            if (parts != null)
            {
                foreach (BindingBase part in parts)
                    foreach (Binding actual in GetActualBindings(part))
                        yield return actual;
            }
        }
    }
}

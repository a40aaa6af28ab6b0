/*
 * Checks the bindings a style applies to an element against that element's type. Each binding
 * found in the style's setters is validated through the element type's ValidateAgainst. The
 * style's triggers are then checked by a TriggerValidator. All results are gathered into one
 * ValidationResult.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace MvvmPearls.Testability {
    public class StyleValidator {
        private readonly ElementEnumeratorSettings _settings;
        private readonly StyleElement _element;

        public StyleValidator(ElementEnumeratorSettings settings, StyleElement element) {
            _settings = settings;
            _element = element;
        }

        public ValidationResult ValidateBindings() {
            var result = new ValidationResult();

            foreach (var bindingInfo in GetBindings()) {
                var validatedProperty = _element.Type.ValidateAgainst(_element, bindingInfo.Property, bindingInfo.Binding);
                result.Add(validatedProperty);
            }

            // The triggers are validated after the setters, and their results are appended to the
            // same result.
            var triggerValidator = new TriggerValidator(_element.Type, _element, _element.Style.Triggers);
            result.Add(triggerValidator.ValidateBindings());

            return result;
        }

        /// <summary>
        /// Yields lazily, one BindingInfo for each Binding that GetActualBindings returns for a
        /// setter's value. Setter bases that are not Setter are skipped.
        /// </summary>
        private IEnumerable<BindingInfo> GetBindings() {
            foreach (SetterBase setterBase in _element.Style.Setters) {
                var setter = setterBase as Setter;
                if (setter != null) {
                    var bindingBase = setter.Value as BindingBase;
                    foreach (Binding actualBinding in ExtensionMethods.GetActualBindings(bindingBase)) {
                        yield return new BindingInfo(actualBinding, setter.Property);
                    }
                }
            }
        }
    }
}

namespace MvvmPearls.Testability
{
    /// <summary>
    /// Collects the binding errors of every element the enumeration shows it.
    /// </summary>
    public class ValidationVisitor : IElementVisitor
    {
        private ElementEnumeratorSettings _settings;

        public ValidationVisitor()
        {
            Result = new ValidationResult();
        }

        public ValidationResult Result { get; private set; }

        public bool ShouldStopVisiting
        {
            get { return false; }
        }

        public void Prepare(ElementEnumeratorSettings settings)
        {
            _settings = settings;
        }

        public void Visit(DependencyObjectElement element)
        {
            Result.Add(new DependencyObjectValidator(_settings, element).ValidateBindings());
        }

        public void Visit(StyleElement element)
        {
            Result.Add(new StyleValidator(_settings, element).ValidateBindings());
        }

        public void Visit(GroupStyleElement element)
        {
            // Its parts are shown to the visitor as children.
        }

        public void Visit(DataTemplateElement element)
        {
            Result.Add(new TriggerValidator(element.Type, element, element.DataTemplate.Triggers).ValidateBindings());
        }

        public void Visit(ControlTemplateElement element)
        {
            Result.Add(new ControlTemplateValidator(_settings, element).ValidateBindings());
        }
    }
}

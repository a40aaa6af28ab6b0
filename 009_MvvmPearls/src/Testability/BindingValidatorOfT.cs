namespace MvvmPearls.Testability
{
    /// <summary>
    /// A BindingValidator of an element bound to TArgs.
    /// </summary>
    public class BindingValidator<TArgs> : BindingValidator
    {
        public BindingValidator(IBoundElement element)
            : base(element)
        {
        }
    }
}

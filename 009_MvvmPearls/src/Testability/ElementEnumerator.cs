namespace MvvmPearls.Testability
{
    /// <summary>
    /// Walks a bound element and everything under it (depth first), showing each to a visitor.
    /// </summary>
    public class ElementEnumerator
    {
        private readonly IBoundElement _root;

        public ElementEnumerator(IBoundElement root)
        {
            _root = root;
            Settings = new ElementEnumeratorSettings();
        }

        public ElementEnumeratorSettings Settings { get; private set; }

        public void Enumerate(IElementVisitor visitor)
        {
            visitor.Prepare(Settings);
            Enumerate(_root, visitor);
        }

        private void Enumerate(IElement element, IElementVisitor visitor)
        {
            if (visitor.ShouldStopVisiting)
                return;

            element.Accept(visitor);
            foreach (IElement child in element.GetChildren(Settings))
                Enumerate(child, visitor);
        }
    }
}

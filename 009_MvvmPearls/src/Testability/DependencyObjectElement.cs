using System.Collections.Generic;
using System.Windows;

namespace MvvmPearls.Testability
{
    /// <summary>
    /// An element of a visual or logical tree (or a template's content) checked against a bound
    /// type: its own bindings, then its logical children and the templates and styles it holds.
    /// </summary>
    public class DependencyObjectElement : IBoundElement
    {
        private readonly DependencyObject _element;
        private readonly BoundType _type;

        internal DependencyObjectElement(DependencyObject element, BoundType boundType)
            : this(element, boundType, string.Empty)
        {
        }

        internal DependencyObjectElement(DependencyObject element, BoundType boundType, string baseName)
        {
            _element = element;
            _type = boundType;
            BaseName = baseName;
            CheckLogicalChildren = true;
        }

        public DependencyObject Element
        {
            get { return _element; }
        }

        public BoundType Type
        {
            get { return _type; }
        }

        public bool CheckLogicalChildren { get; set; }

        protected string BaseName { get; set; }

        public string Name
        {
            get
            {
                var named = _element as FrameworkElement;
                string name = named != null && !string.IsNullOrEmpty(named.Name) ? named.Name : _element.GetType().Name;
                return BaseName + name;
            }
        }

        public IEnumerable<IElement> GetChildren(ElementEnumeratorSettings settings)
        {
            // Templates, styles and collections held in local values.
            LocalValueEnumerator values = _element.GetLocalValueEnumerator();
            while (values.MoveNext())
            {
                object value = values.Current.Value;
                if (value is FrameworkTemplate || value is Style || value is System.Windows.Controls.GroupStyle)
                {
                    IElement bound = settings.GetBoundProperty(value, _type, Name + "." + values.Current.Property.Name + " ");
                    if (bound != null)
                        yield return bound;
                }
            }

            if (CheckLogicalChildren)
            {
                foreach (object child in LogicalTreeHelper.GetChildren(_element))
                {
                    var childObject = child as DependencyObject;
                    if (childObject != null)
                        yield return new DependencyObjectElement(childObject, _type, BaseName);
                }
            }
        }

        public virtual void Accept(IElementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}

using System.Collections.Generic;
using System.Windows;

namespace MvvmPearls.Testability
{
    /// <summary>
    /// A data template: its content is checked against the bound type, its triggers by the
    /// visitor.
    /// </summary>
    public class DataTemplateElement : IBoundElement
    {
        private readonly DataTemplate _dataTemplate;
        private readonly BoundType _type;
        private readonly string _name;

        internal DataTemplateElement(DataTemplate dataTemplate, BoundType boundType, string name)
        {
            _dataTemplate = dataTemplate;
            _type = boundType;
            _name = name + " [DataTemplate] ";
        }

        public string Name
        {
            get { return _name; }
        }

        public DataTemplate DataTemplate
        {
            get { return _dataTemplate; }
        }

        public BoundType Type
        {
            get { return _type; }
        }

        public IEnumerable<IElement> GetChildren(ElementEnumeratorSettings settings)
        {
            DependencyObject content = _dataTemplate.LoadContent();
            if (content != null)
                yield return new DependencyObjectElement(content, _type, _name);
        }

        public void Accept(IElementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}

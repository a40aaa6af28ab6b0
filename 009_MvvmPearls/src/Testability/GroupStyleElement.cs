using System.Collections.Generic;
using System.Windows.Controls;

namespace MvvmPearls.Testability
{
    /// <summary>
    /// A group style: its header template and container style are checked against the bound type.
    /// </summary>
    public class GroupStyleElement : IBoundElement
    {
        private readonly GroupStyle _groupStyle;
        private readonly BoundType _type;
        private readonly string _name;

        internal GroupStyleElement(GroupStyle groupStyle, BoundType boundType, string name)
        {
            _groupStyle = groupStyle;
            _type = boundType;
            _name = name + " [GroupStyle] ";
        }

        public string Name
        {
            get { return _name; }
        }

        public GroupStyle GroupStyle
        {
            get { return _groupStyle; }
        }

        public BoundType Type
        {
            get { return _type; }
        }

        public IEnumerable<IElement> GetChildren(ElementEnumeratorSettings settings)
        {
            foreach (object part in new object[] { _groupStyle.HeaderTemplate, _groupStyle.ContainerStyle })
            {
                IElement bound = part != null ? settings.GetBoundProperty(part, _type, _name) : null;
                if (bound != null)
                    yield return bound;
            }
        }

        public void Accept(IElementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}

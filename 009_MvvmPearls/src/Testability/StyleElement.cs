/*
 * Wraps a WPF Style as a bound element so that a visitor-based walk can reach the values its
 * setters assign. GetChildren lazily scans the style's setters and asks the enumerator settings to
 * turn each usable value into a child element, dropping nulls. Accept hands this instance to the
 * visitor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace MvvmPearls.Testability
{
    public class StyleElement : IBoundElement
    {
        #region Fields (3) 

        private readonly Style _style;
        private readonly BoundType _type;
        private readonly string _name;

        #endregion Fields 

        #region Constructors (1) 

        internal StyleElement(Style style, BoundType boundType, string name)
        {
            _style = style;
            _type = boundType;
            // The suffix tags the name as belonging to a style, so "Button" becomes "Button
            // [Style] ", and child elements receive this tagged name.
            _name = name + " [Style] ";
        }

        #endregion Constructors 

        #region Properties (3) 

        public string Name
        {
            get { return _name; }
        }

        public Style Style
        {
            get { return _style; }
        }

        public BoundType Type
        {
            get { return _type; }
        }

        #endregion Properties 

        #region Methods (2) 

        public IEnumerable<IElement> GetChildren(ElementEnumeratorSettings settings)
        {
            foreach (SetterBase setterBase in _style.Setters)
            {
                Setter setter = setterBase as Setter;
                // Setter-derived entries such as event setters fail the cast, and values that are
                // themselves bindings are skipped; only plain setter values are turned into
                // children.
                if (setter != null && (!(setter.Value is BindingBase)))
                {
                    IElement dataBound = settings.GetBoundProperty(setter.Value, Type, Name);
                    if (dataBound != null)
                    {
                        yield return dataBound;
                    }
                }
            }
        }

        public void Accept(IElementVisitor visitor)
        {
            visitor.Visit(this);
        }

        #endregion Methods 
    }
}

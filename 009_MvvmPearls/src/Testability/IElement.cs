/*
 * Named tree node whose children depend on enumeration settings and which accepts visitors.
 */
using System.Collections.Generic;

namespace MvvmPearls.Testability
{
    public interface IElement
    {
        string Name { get; }
        IEnumerable<IElement> GetChildren(ElementEnumeratorSettings settings);
        void Accept(IElementVisitor visitor);
    }
}

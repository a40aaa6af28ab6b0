/*
 * An element that also exposes a BoundType classifying it.
 */
using System;

namespace MvvmPearls.Testability
{
    public interface IBoundElement : IElement
    {
        BoundType Type { get; }
    }
}

/*
 * Describes a problem found on an element, with its BoundType and a message.
 */
using System;

namespace MvvmPearls.Testability
{
    public interface IError
    {
        IElement Element { get; }
        BoundType Type { get; }
        string Message { get; }
    }
}

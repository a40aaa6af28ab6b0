using System.Collections.Generic;

namespace SELLELIN
{
    /// <summary>
    /// A collection that items are pushed onto and popped off (queue or stack order is the
    /// implementer's).
    /// </summary>
    public interface ISimpleCollection<T> : IEnumerable<T>
    {
        void Push(T item);
        T Pop();
        T Peek();
        int Size { get; }
        void Clear();
    }
}

using System.Collections;
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.EvriRoUtils
{
    /// <summary>
    /// A collection that holds each item once, in the order the items were added.
    /// </summary>
    public class Set<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Adds the item unless an equal item is already held; returns whether it was added.
        /// </summary>
        public bool Add(T item)
        {
            if (items.Contains(item))
                return false;
            items.Add(item);
            return true;
        }

        public bool Remove(T item)
        {
            return items.Remove(item);
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

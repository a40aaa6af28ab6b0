using System.Collections;
using System.Collections.Generic;

namespace SELLELIN.Tools
{
    /// <summary>
    /// A collection that holds each item once, in the order the items were added.
    /// </summary>
    public class Set<T> : IEnumerable<T>
    {
        private readonly List<T> m_items = new List<T>();
        private readonly HashSet<T> m_lookup = new HashSet<T>();

        public int Count
        {
            get { return m_items.Count; }
        }

        /// <summary>
        /// Adds the item unless an equal item is already held; returns whether it was added.
        /// </summary>
        public bool Add(T item)
        {
            if (!m_lookup.Add(item))
                return false;
            m_items.Add(item);
            return true;
        }

        public bool Remove(T item)
        {
            if (!m_lookup.Remove(item))
                return false;
            m_items.Remove(item);
            return true;
        }

        public bool Contains(T item)
        {
            return m_lookup.Contains(item);
        }

        public void Clear()
        {
            m_items.Clear();
            m_lookup.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

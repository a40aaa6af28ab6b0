/*
 * Pool of reusable T instances kept as a stack, newest first: Push returns an object to the
 * buffer, Pop hands back the most recently pushed one or makes a new T when the buffer is empty,
 * and Clean ages the buffer so entries left unused for MaxAge calls are dropped. Size counts the
 * objects the pool accounts for, including those handed out, while Buffer counts only the ones
 * waiting to be reused. Enumeration walks the buffered items front to back through
 * RecycleEnumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.Tools
{
    public class RecyclingCollection<T> : ISimpleCollection<T> where T : new()
    {
        #region Fields...
        private static int id;
        private List<RecycleItem<T>> m_col = new List<RecycleItem<T>>();
        /// <summary>
        /// Largest number of objects the pool accounts for: raised when the buffer grows past it or
        /// when Pop has to create an object, and lowered by Clean for each dropped entry.
        /// </summary>
        private int totalSize;
        #endregion Fields...

        public RecyclingCollection()
        {
            // With 2, an entry is dropped by the Clean call at which its Generation reaches 2,
            // unless it is popped before then.
            MaxAge = 2;
        }

        public RecyclingCollection(IEnumerable<T> items) : this()
        {
            foreach (T item in items)
                Push(item);
        }

        #region ISimpleCollection<T> Members...

        public void Push(T item)
        {
            // Inserting at the front keeps the newest entry at index 0, which is where Pop takes
            // from and where Clean starts walking.
            m_col.Insert(0, new RecycleItem<T>(item));
            totalSize = Math.Max(totalSize, m_col.Count);
        }

        public T Pop()
        {
            if (m_col.Any())
            {
                T ret = m_col[0].Item;
                m_col.RemoveAt(0);
                return ret;
            }
            else
            {
                // A freshly created object is counted here because it never came from the buffer;
                // pushing it back later leaves Size unchanged as long as Size already covers the
                // buffer.
                totalSize++;
                return new T();
            }
        }

        public T Peek()
        {
            // Peek always throws NotSupportedException; Pop is the only way to read from the pool.
            throw new NotSupportedException();
        }

        public int Size { get { return totalSize; } }

        public int Buffer { get { return m_col.Count; } }

        public void Clear()
        {
            // Only the Size counter is reset; buffered entries stay and are still returned by Pop.
            totalSize = 0;
        }

        public void Clean()
        {
            int n = m_col.Count;
            for (int i = 0; i < n; i++)
            {
                RecycleItem<T> item = m_col[i];
                // Older entries sit further back, so at the first entry whose Generation reaches
                // MaxAge, that entry and every one behind it are removed. Example with MaxAge 2
                // and two entries at generations 0 and 1: they become 1 and 2, the second is
                // removed, and Size drops by one.
                if (++item.Generation >= MaxAge)
                {
                    int count = m_col.Count - i;
                    m_col.RemoveRange(i, count);
                    totalSize -= count;
                    break;
                }
            }
        }
        #endregion ISimpleCollection<T> Members...

        public int MaxAge { get; set; }

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // Wraps the list's own enumerator, so pushing or popping during enumeration makes the
            // next MoveNext throw.
            return new RecycleEnumerator<T>(m_col);
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new RecycleEnumerator<T>(m_col);
        }
        #endregion
    }

    /// <summary>
    /// Adapts an enumerator over RecycleItem entries into one over the items they hold, passing
    /// MoveNext, Reset and Dispose straight through.
    /// </summary>
    internal class RecycleEnumerator<T> : IEnumerator<T>
    {
        private IEnumerator<RecycleItem<T>> m_iter;

        public RecycleEnumerator(IEnumerable<RecycleItem<T>> col)
        {
            m_iter = col.GetEnumerator();
        }

        public RecycleEnumerator(IEnumerator<RecycleItem<T>> iter)
        {
            m_iter = iter;
        }

        #region IEnumerator<T> Members

        public T Current
        {
            get { return m_iter.Current.Item; }
        }

        #endregion

        public void Dispose()
        {
            m_iter.Dispose();
        }

        #region IEnumerator Members

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            return m_iter.MoveNext();
        }

        public void Reset()
        {
            m_iter.Reset();
        }
        #endregion
    }
}

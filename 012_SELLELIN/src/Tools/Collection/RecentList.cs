using System.Collections.ObjectModel;

namespace SELLELIN.Tools.Collection
{
    /// <summary>
    /// Most-recently-used list: Set puts an item first (moving it if already listed) and drops
    /// items beyond Recent.
    /// </summary>
    public class RecentList<T> : ObservableCollection<T>
    {
        private int m_recent = int.MaxValue;

        /// <summary>
        /// How many items are kept.
        /// </summary>
        public int Recent
        {
            get { return m_recent; }
            set
            {
                m_recent = value;
                Trim();
            }
        }

        public void Set(T item)
        {
            int index = IndexOf(item);
            if (index > 0)
                Move(index, 0);
            else if (index < 0)
                Insert(0, item);
            Trim();
        }

        private void Trim()
        {
            while (Count > m_recent && Count > 0)
                RemoveAt(Count - 1);
        }
    }
}

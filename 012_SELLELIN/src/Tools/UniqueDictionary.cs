/*
 * Dictionary wrapper whose adds ignore a key that is already present instead of throwing, keeping
 * the first value; every other member forwards to an inner Dictionary.
 */
using System;
using System.Collections.Generic;

namespace SELLELIN.Tools
{
    public class UniqueDictionary<Key, Value> : IDictionary<Key, Value>
    {
        Dictionary<Key, Value> m_dict = new Dictionary<Key, Value>();

        /// <summary>
        /// Typed views of the inner dictionary that reach its explicitly implemented ICollection
        /// and non-generic IEnumerable members.
        /// </summary>
        ICollection<KeyValuePair<Key, Value>> AsCollection { get { return m_dict; } }
        System.Collections.IEnumerable AsEnumerable { get { return m_dict; } }


        #region IDictionary<Key,Value> Members

        public void Add(Key key, Value value)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key; here a duplicate leaves
            // the stored value unchanged, so Add("a", 1) followed by Add("a", 2) keeps 1.
            if (!m_dict.ContainsKey(key))
                m_dict.Add(key, value);
        }

        public bool ContainsKey(Key key)
        {
            return m_dict.ContainsKey(key);
        }

        public ICollection<Key> Keys
        {
            get { return m_dict.Keys; }
        }

        public bool Remove(Key key)
        {
            return m_dict.Remove(key);
        }

        public bool TryGetValue(Key key, out Value value)
        {
            return m_dict.TryGetValue(key, out value);
        }

        public ICollection<Value> Values
        {
            get { return m_dict.Values; }
        }

        public Value this[Key key]
        {
            get
            {
                return m_dict[key];
            }
            // The setter still overwrites, so the indexer is the way to replace a stored value.
            set
            {
                m_dict[key] = value;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<Key,Value>> Members

        void ICollection<KeyValuePair<Key, Value>>.Add(KeyValuePair<Key, Value> item)
        {
            // Same duplicate rule as Add, for pairs added through the collection interface.
            if (!m_dict.ContainsKey(item.Key))
                AsCollection.Add(item);
        }

        public void Clear()
        {
            m_dict.Clear();
        }

        public bool Contains(KeyValuePair<Key, Value> item)
        {
            // Matches only when both the key and the value equal a stored pair.
            return AsCollection.Contains(item);
        }

        public void CopyTo(KeyValuePair<Key, Value>[] array, int arrayIndex)
        {
            AsCollection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return m_dict.Count; }
        }

        public bool IsReadOnly
        {
            get { return AsCollection.IsReadOnly; }
        }

        public bool Remove(KeyValuePair<Key, Value> item)
        {
            return AsCollection.Remove(item);
        }

        #endregion

        #region IEnumerable<KeyValuePair<Key,Value>> Members

        public IEnumerator<KeyValuePair<Key, Value>> GetEnumerator()
        {
            // The cast boxes the Dictionary's struct enumerator.
            return (IEnumerator<KeyValuePair<Key, Value>>)m_dict.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return AsEnumerable.GetEnumerator();
        }

        #endregion

    }
}

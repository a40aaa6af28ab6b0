using System;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Container which maps two unique keys 'one to one'.
    /// This conserves uniqueness of the keys, and should be used to relate instead of any data container.
    /// </summary>
    /// <typeparam name="Key1">Type of the first key</typeparam>
    public partial class RelationSet<Key1, Key2> : ICollection<Tuple<Key1, Key2>>
    {
        /// <summary>
        /// The two dictionaries mirror each other: every pair in one is held inverted in the other,
        /// so any change to one must be made to the other as well.
        /// </summary>
        private Dictionary<Key1, Key2> m_firstDict = new Dictionary<Key1, Key2>();
        private Dictionary<Key2, Key1> m_secondDict = new Dictionary<Key2, Key1>();

        /// <summary>
        /// Create a symmetrical relationship between first and second.
        /// Adding a relation where either key exists will overwrite any existing relation for that key.
        /// This will maintain symmetry by also creating an inversely-identical relationship.
        /// </summary>
        public void SetRelation(Key1 first, Key2 second)
        {
            // Clearing both keys first drops any pair either key belonged to, with its mirror
            // entry. Example: with (a,1) and (b,2), SetRelation(a,2) removes both pairs and leaves
            // only (a,2); without this a stale 1→a or b→2 entry would remain.
            First_ClearRelation(first);
            Second_ClearRelation(second);
            m_firstDict[first] = second;
            m_secondDict[second] = first;
        }

        /// <summary>
        /// Clear any existing relationship between the first and second type, if both exist, and are related.
        /// </summary>
        /// <returns>True if both keys were found to be related, and the relationship removed</returns>
        public bool ClearRelation(Key1 first, Key2 second)
        {
            Key2 related;
            // Removes only when first is related to exactly this second; if first is paired with
            // some other key, nothing changes and false is returned.
            if (!m_firstDict.TryGetValue(first, out related) || !EqualityComparer<Key2>.Default.Equals(related, second))
                return false;

            // Removing second directly is valid because the mirror invariant guarantees second
            // maps back to first.
            m_firstDict.Remove(first);
            m_secondDict.Remove(second);
            return true;
        }

        /// <summary>
        /// Clear any existing relation of the first input type.
        /// This will maintain symmetry by also removing the opposing relationship.
        /// </summary>
        public bool First_ClearRelation(Key1 first)
        {
            Key2 key2;

            //If the first key is found to be related to a second key...
            if (m_firstDict.TryGetValue(first, out key2))
            {
                //Remove both sided relationships; the first and second keys are  no longer related
                m_firstDict.Remove(first);
                // The partner key taken from this side is removed from the other side, so no half
                // pair is left behind.
                m_secondDict.Remove(key2);
                return true;
            }

            //No relationship found to remove.
            return false;
        }

        /// <summary>
        /// Clear any existing relation of the second input type.
        /// This will maintain symmetry by also removing the opposing relationship.
        /// </summary>
        public bool Second_ClearRelation(Key2 second)
        {
            Key1 key1;

            //If the second key is found to be related to a first key...
            if (m_secondDict.TryGetValue(second, out key1))
            {
                //Remove both sided relationships; the first and second keys are no longer related
                m_firstDict.Remove(key1);
                // The partner key taken from this side is removed from the other side, so no half
                // pair is left behind.
                m_secondDict.Remove(second);
                return true;
            }

            //No relationship found to remove.
            return false;
        }

        /// <summary>
        /// Test whether a first key existed in the set, and if so, what it related to.
        /// </summary>
        public bool TryGetFirst(Key2 second, out Key1 first)
        {
            return m_secondDict.TryGetValue(second, out first);
        }

        /// <summary>
        /// Test whether a second key existed in the set, and if so, what it related to.
        /// </summary>
        public bool TryGetSecond(Key1 first, out Key2 second)
        {
            return m_firstDict.TryGetValue(first, out second);
        }

        /// <summary>
        /// Returns the element which the inputted element is related to.
        /// This assumes that the returned value is relevant and wants to be read from; if the element does not exist, it will raise an exception.
        /// </summary>
        public Key1 GetFirst(Key2 second)
        {
            // Throws KeyNotFoundException when the key is absent; use TryGetFirst when absence is
            // expected.
            return m_secondDict[second];
        }

        /// <summary>
        /// Returns the element which the inputted element is related to.
        /// This assumes that the returned value is relevant and wants to be read from; if the element does not exist, it will raise an exception.
        /// </summary>
        public Key2 GetSecond(Key1 first)
        {
            return m_firstDict[first];
        }

        /// <summary>
        /// Test whether a key of the first type has been inserted into the set.
        /// </summary>
        public bool HasFirst(Key1 first)
        {
            return m_firstDict.ContainsKey(first);
        }

        /// <summary>
        /// Test whether a key of the second type has been inserted into the set.
        /// </summary>
        public bool HasSecond(Key2 second)
        {
            return m_secondDict.ContainsKey(second);
        }

        #region ICollection implementation

        /// <summary>
        /// Unlike Dictionary.Add, a duplicate key does not throw; it replaces the existing pair
        /// through SetRelation.
        /// </summary>
        public void Add(Tuple<Key1, Key2> item)
        {
            SetRelation(item.Item1, item.Item2);
        }

        public void Clear()
        {
            m_firstDict.Clear();
            m_secondDict.Clear();
        }

        public bool Contains(Tuple<Key1, Key2> item)
        {
            Key2 related;
            return m_firstDict.TryGetValue(item.Item1, out related) && EqualityComparer<Key2>.Default.Equals(related, item.Item2);
        }

        public int Count
        {
            // Both dictionaries always hold the same number of entries, so either one gives the
            // pair count.
            get { return m_firstDict.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(Tuple<Key1, Key2> item)
        {
            return ClearRelation(item.Item1, item.Item2);
        }

        public System.Collections.Generic.IEnumerator<Tuple<Key1, Key2>> GetEnumerator()
        {
            // Each pair is yielded once, as a new tuple built from the first dictionary.
            return m_firstDict.Select(pair => Tuple.Create(pair.Key, pair.Value)).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_firstDict.Select(pair => Tuple.Create(pair.Key, pair.Value)).GetEnumerator();
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Data container which maps two unique keys 'one to one'; this stores the relationship but does not conserve data uniqueness.
    /// The data container is linked to the key of the same type, and accessed from that key. multiple keys can read from the same data object.
    /// Changing the data from either key will generate a reflective change from the opposite key.
    /// </summary>
    /// <typeparam name="Key1">Type of the first key</typeparam>
    public partial class RelationSet<Key1, Key2, Item> : ICollection<Tuple<Key1, Key2, Item>>
    {
        /// <summary>
        /// Each side stores the opposite key together with the data, so the data is held in both
        /// dictionaries and both entries must stay in step.
        /// </summary>
        private Dictionary<Key1, Tuple<Key2, Item>> m_firstDict = new Dictionary<Key1, Tuple<Key2, Item>>();
        private Dictionary<Key2, Tuple<Key1, Item>> m_secondDict = new Dictionary<Key2, Tuple<Key1, Item>>();

        /// <summary>
        /// Create a symmetrical relationship between first and second, which each contain a data element.
        /// Adding any relation where either key exists will overwrite any existing relation, and the stored data; both sets will be completely overwritten.
        /// This will maintain symmetry by also creating an inversely-identical relationship for the opposite key.
        /// </summary>
        public void SetRelation(Key1 first, Key2 second, Item data)
        {
            // Clearing both keys first removes any pair either key belonged to, including its
            // data. Example: with (a,1,x) and (b,2,y), SetRelation(a,2,z) leaves only (a,2,z).
            First_ClearRelation(first);
            Second_ClearRelation(second);
            // Both tuples receive the same data value. For a reference type that is one shared
            // object, so changes to its members show from either key; a value type is copied into
            // each entry. Tuples cannot be modified, so replacing the data itself needs another
            // SetRelation.
            m_firstDict[first] = Tuple.Create(second, data);
            m_secondDict[second] = Tuple.Create(first, data);
        }

        /// <summary>
        /// Clear any existing relationship between the first and second type, if both exist, and are related.
        /// </summary>
        /// <returns>True if both keys were found to be related, and the relationship removed</returns>
        public bool ClearRelation(Key1 first, Key2 second)
        {
            Tuple<Key2, Item> related;
            // Only the keys are compared; the stored data plays no part in deciding whether the
            // pair is removed.
            if (!m_firstDict.TryGetValue(first, out related) || !EqualityComparer<Key2>.Default.Equals(related.Item1, second))
                return false;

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
            Tuple<Key2, Item> keyData;

            //If the first key is found to be related to a second key...
            if (m_firstDict.TryGetValue(first, out keyData))
            {
                //Remove both sided relationships; the first and second keys are  no longer related
                m_firstDict.Remove(first);
                // The partner key held in the tuple is removed from the other side, so no half
                // pair is left behind.
                m_secondDict.Remove(keyData.Item1);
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
            Tuple<Key1, Item> keyData;

            //If the second key is found to be related to a first key...
            if (m_secondDict.TryGetValue(second, out keyData))
            {
                //Remove both sided relationships; the first and second keys are no longer related
                m_firstDict.Remove(keyData.Item1);
                // The partner key held in the tuple is removed from the other side, so no half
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
            Tuple<Key1, Item> keyData;

            if(m_secondDict.TryGetValue(second, out keyData))
            {
                first = keyData.Item1;
                return true;
            }
            else
            {
                // On a miss the out value is default(Key1), which may equal a real key, so the
                // return value must be checked.
                first = default(Key1);
                return false;
            }
        }

        /// <summary>
        /// Test whether a second key existed in the set, and if so, what the data it related to.
        /// </summary>
        public bool TrySecond_GetData(Key2 second, out Item data)
        {
            Tuple<Key1, Item> keyData;

            if (m_secondDict.TryGetValue(second, out keyData))
            {
                data = keyData.Item2;
                return true;
            }
            else
            {
                // On a miss the out value is default(Item), which cannot be told apart from stored
                // default data without the return value.
                data = default(Item);
                return false;
            }
        }
        
        /// <summary>
        /// Test whether a second key existed in the set, and if so, what it is related to, plus its associated data.
        /// </summary>
        public bool TryGetFirstAndData(Key2 second, out Tuple<Key1, Item> data)
        {
            // Returns the stored tuple itself; Item1 is the first key and Item2 the data.
            return m_secondDict.TryGetValue(second, out data);
        }


        /// <summary>
        /// Test whether a first key existed in the set, and if so, what it related to.
        /// </summary>
        public bool TryGetSecond(Key1 first, out Key2 second)
        {
            Tuple<Key2, Item> keyData;

            if (m_firstDict.TryGetValue(first, out keyData))
            {
                second = keyData.Item1;
                return true;
            }
            else
            {
                second = default(Key2);
                return false;
            }
        }

        /// <summary>
        /// Test whether a first key existed in the set, and if so, what it related to, plus its stored data.
        /// </summary>
        public bool TryGetSecondAndData(Key1 first, out Tuple<Key2, Item> data)
        {
            return m_firstDict.TryGetValue(first, out data);
        }

        /// <summary>
        /// Test whether a first key existed in the set, and if so, what the data it related to.
        /// </summary>
        public bool TryFirst_GetData(Key1 first, out Item data)
        {
            Tuple<Key2, Item> keyData;

            if (m_firstDict.TryGetValue(first, out keyData))
            {
                data = keyData.Item2;
                return true;
            }
            else
            {
                data = default(Item);
                return false;
            }
        }


        /// <summary>
        /// Returns the element which the inputted element is related to.
        /// This assumes that the returned value is relevant and wants to be read from; if the element does not exist, it will raise an exception.
        /// </summary>
        public Key1 GetFirst(Key2 second)
        {
            // The indexer throws KeyNotFoundException when the key is absent.
            return m_secondDict[second].Item1;
        }

        /// <summary>
        /// Returns the data stored with the inputted element.
        /// This assumes that the returned value is relevant and wants to be read from; if the element does not exist, it will raise an exception.
        /// </summary>
        public Item Second_GetData(Key2 second)
        {
            return m_secondDict[second].Item2;
        }

        /// <summary>
        /// Returns the element which the inputted element is related to, plus its stored data.
        /// This assumes that the returned value is relevant and wants to be read from; if the element does not exist, it will raise an exception.
        /// </summary>
        public Tuple<Key1, Item> GetFirstAndData(Key2 second)
        {
            // The stored tuple is returned directly; it cannot be modified, so the caller cannot
            // alter the mapping through it.
            return m_secondDict[second];
        }

        /// <summary>
        /// Returns the element which the inputted element is related to.
        /// This assumes that the returned value is relevant and wants to be read from; if the element does not exist, it will raise an exception.
        /// </summary>
        public Key2 GetSecond(Key1 first)
        {
            return m_firstDict[first].Item1;
        }

        /// <summary>
        /// Returns the data stored with the inputted element.
        /// This assumes that the returned value is relevant and wants to be read from; if the element does not exist, it will raise an exception.
        /// </summary>
        public Item First_GetData(Key1 first)
        {
            return m_firstDict[first].Item2;
        }

        /// <summary>
        /// Returns the element which the inputted element is related to, plus its stored data.
        /// This assumes that the returned value is relevant and wants to be read from; if the element does not exist, it will raise an exception.
        /// </summary>
        public Tuple<Key2, Item> GetSecondAndData(Key1 first)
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

        public void Add(Tuple<Key1, Key2, Item> item)
        {
            // A duplicate key does not throw; it replaces the existing pair and its data.
            SetRelation(item.Item1, item.Item2, item.Item3);
        }

        public void Clear()
        {
            m_firstDict.Clear();
            m_secondDict.Clear();
        }

        public bool Contains(Tuple<Key1, Key2, Item> item)
        {
            return m_firstDict.ContainsKey(item.Item1) && EqualityComparer<Key2>.Default.Equals(m_firstDict[item.Item1].Item1, item.Item2);
        }

        public int Count
        {
            get { return m_firstDict.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(Tuple<Key1, Key2, Item> item)
        {
            // Item3 is ignored, so a pair is removed even when the given data differs from the
            // stored data.
            return ClearRelation(item.Item1, item.Item2);
        }

        public System.Collections.Generic.IEnumerator<Tuple<Key1, Key2, Item>> GetEnumerator()
        {
            // The data in each yielded triple is taken from the first dictionary's entry.
            return m_firstDict.Select(pair => Tuple.Create(pair.Key, pair.Value.Item1, pair.Value.Item2)).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_firstDict.Select(pair => Tuple.Create(pair.Key, pair.Value.Item1, pair.Value.Item2)).GetEnumerator();
        }

        #endregion
    }
}

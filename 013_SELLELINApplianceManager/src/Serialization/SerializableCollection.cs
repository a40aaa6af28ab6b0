/*
 * Holds a list of XML-convertible items and reads or writes them as child elements of one XML
 * element. Import builds an item for each child element and lets the item fill itself in. Export
 * asks each item to write its own element under a new element named after Name. Every list
 * operation is passed straight to the inner list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.Tools;

namespace SELLELIN.ApplianceManager.Serialization
{
    /// <summary>
    /// Stores a list of items of type T that can be serialized.
    /// </summary>
    public class SerializableCollection<T> : IList<T>, IXMLConvertable where T : IXMLConvertable, new()
    {
        /// <summary>
        /// Stores the collection contents.
        /// </summary>
        private IList<T> m_items = new List<T>();

        /// <summary>
        /// Appends to the current items without clearing them, so importing into a filled
        /// collection keeps the old items; child nodes that are not elements, such as text, are
        /// skipped.
        /// </summary>
        public void Import(IXmlElement elem)
        {
            var childElems = from node in elem.ChildNodes
                             let childElem = node as IXmlElement
                             where childElem != null
                             select childElem;

            foreach ( var childElem in childElems )
            {
                // For a value type, default(T) is not null and is used as is; for a reference type
                // it is null, so a new T is built with the parameterless constructor.
                T item = default( T ) != null ? default( T ) : new T();

                item.Import(childElem);

                m_items.Add(item);
            }
        }

        /// <summary>
        /// Writes the items as children of an element named Name, in the form Import reads.
        /// </summary>
        public IXmlElement Export(IXmlDocument doc)
        {
            // The element name comes from Name, which is "Collection" unless set otherwise.
            IXmlElement elem = doc.CreateElement(Name);
            foreach (T item in m_items)
            {
                elem.AppendChild(item.Export(doc));
            }
            return elem;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        public SerializableCollection()
        {
            Name = "Collection";
        }

        #region Overhead methods
        /// <summary>
        /// Each member below passes straight to the inner list, keeping its behavior on bad indexes
        /// or missing items.
        /// </summary>
        public int IndexOf(T item)
        {
            return m_items.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            m_items.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            m_items.RemoveAt(index);
        }

        public T this[int index]
        {
            get
            {
                return m_items[index];
            }
            set
            {
                m_items[index] = value;
            }
        }

        public void Add(T item)
        {
            m_items.Add(item);
        }

        public void Clear()
        {
            m_items.Clear();
        }

        public bool Contains(T item)
        {
            return m_items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            m_items.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public bool IsReadOnly
        {
            get { return m_items.IsReadOnly; }
        }

        public bool Remove(T item)
        {
            return m_items.Remove(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_items.GetEnumerator();
        }
        #endregion Overhead methods
    }
}

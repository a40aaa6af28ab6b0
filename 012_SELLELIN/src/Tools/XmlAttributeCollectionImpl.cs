/*
 * Exposes an XmlAttributeCollection through IXmlAttributeCollection, handing out each attribute
 * wrapped by XmlNodeTypeHelper.Wrap. AttrEnumerator adapts the collection's non-generic
 * enumerator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.Tools
{
	public class XmlAttributeCollectionImpl : IXmlAttributeCollection
	{
		XmlAttributeCollection coll;

		public XmlAttributeCollectionImpl(XmlAttributeCollection coll)
		{
			this.coll = coll;
		}

		public IXmlNode GetNamedItem(string name)
		{
			// GetNamedItem returns null for an absent name, and Wrap passes that null through.
			return XmlNodeTypeHelper.Wrap(coll.GetNamedItem(name));
		}

		public IEnumerator<IXmlNode> GetEnumerator()
		{
			return new AttrEnumerator(coll.GetEnumerator());
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new AttrEnumerator(coll.GetEnumerator());
		}
	}

	class AttrEnumerator : IEnumerator<IXmlNode>
	{
		IEnumerator e;

		public AttrEnumerator(IEnumerator e)
		{
			this.e = e;
		}

		public IXmlNode Current
		{
			get 
			{
				// Builds a new wrapper on each read, so two reads give different objects.
				return XmlNodeTypeHelper.Wrap((XmlNode)e.Current);
			}
		}

		public void Dispose()
		{
		}

		object IEnumerator.Current
		{
			get { return XmlNodeTypeHelper.Wrap((XmlNode)e.Current); }
		}

		public bool MoveNext()
		{
			return e.MoveNext();
		}

		public void Reset()
		{
			e.Reset();
		}
	}
}

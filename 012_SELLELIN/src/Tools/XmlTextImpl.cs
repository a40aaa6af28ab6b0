/*
 * Wraps an XmlText node; all behavior is inherited from XmlNodeImpl.
 */
using System.Xml;

namespace SELLELIN.Tools
{
	public class XmlTextImpl : XmlNodeImpl, IXmlText
	{
		XmlText text;

		public XmlTextImpl(XmlText text)
			: base(text)
		{
			this.text = text;
		}
	}
}

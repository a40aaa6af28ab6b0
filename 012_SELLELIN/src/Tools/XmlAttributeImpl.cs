/*
 * Wraps an XmlAttribute; node behavior comes from the XmlNodeImpl base.
 */
using System.Xml;

namespace SELLELIN.Tools
{
    public class XmlAttributeImpl : XmlNodeImpl, IXmlAttribute
    {
        XmlAttribute attr;

        public XmlAttributeImpl(XmlAttribute attr)
            : base(attr)
        {
            this.attr = attr;
        }
    }
}

/*
 * Adapts a System.Xml XmlElement to IXmlElement by passing each attribute and lookup call through
 * to that element. ToXmlElement returns the same wrapped instance, so changes made through either
 * view affect the same element.
 */
using System.Xml;

namespace SELLELIN.Tools
{
    public class XmlElementImpl : XmlNodeImpl, IXmlElement
    {
        private XmlElement m_element;

        public XmlElementImpl(XmlElement elem) : base(elem)
        {
            m_element = elem;
        }

        public XmlElement ToXmlElement()
        {
            return m_element;
        }

        public bool HasAttribute(string name)
        {
            return m_element.HasAttribute(name);
        }

        public string GetAttribute(string name)
        {
            // For an attribute that is absent, XmlElement.GetAttribute returns an empty string,
            // not null.
            return m_element.GetAttribute(name);
        }

        public void SetAttribute(string name, string value)
        {
            m_element.SetAttribute(name, value);
        }

        public void RemoveAttribute(string name)
        {
            m_element.RemoveAttribute(name);
        }

        public IXmlNodeList GetElementsByTagName(string name)
        {
            // Wraps the framework's node list, which is computed from the element's current
            // descendants.
            return new XmlNodeListImpl(m_element.GetElementsByTagName(name));
        }
    }
}

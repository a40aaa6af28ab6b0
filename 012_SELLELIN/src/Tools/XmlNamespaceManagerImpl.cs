/*
 * Wraps an XmlNamespaceManager built on the given name table; ToXmlNamespaceManager exposes it for
 * framework calls that need the concrete type.
 */
using System.Xml;

namespace SELLELIN.Tools
{
    public class XmlNamespaceManagerImpl : IXmlNamespaceManager
    {
        private XmlNamespaceManager man;

        public XmlNamespaceManagerImpl(XmlNameTable nameTable)
        {
            man = new XmlNamespaceManager(nameTable);
        }

        public void AddNamespace(string prefix, string uri)
        {
            man.AddNamespace(prefix, uri);
        }

        public XmlNamespaceManager ToXmlNamespaceManager()
        {
            return man;
        }
    }
}

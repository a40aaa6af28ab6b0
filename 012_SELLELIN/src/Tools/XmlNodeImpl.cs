/*
 * Adapts a System.Xml XmlNode to IXmlNode by forwarding each member to the wrapped node. Node
 * results go through XmlNodeTypeHelper.Wrap, which picks a wrapper by node type and returns null
 * for null. Lists, attributes and the owner document get new wrapper objects on every read.
 * Methods that take IXmlNode arguments unwrap them with ToXmlNode before calling the underlying
 * node.
 */
using System.Xml;

namespace SELLELIN.Tools
{
    public class XmlNodeImpl : IXmlNode
    {
        protected XmlNode node;

        public XmlNodeImpl(XmlNode node)
        {
            this.node = node;
        }

        public IXmlDocument OwnerDocument
        {
            get
            {
                // An XmlDocument has no owner document, so for a wrapped document this builds a
                // wrapper around null.
                return new XmlDocumentImpl(node.OwnerDocument);
            }
        }

        public string NamespaceURI
        {
            get
            {
                return node.NamespaceURI;
            }
        }

        public IXmlNode FirstChild
        {
            get
            {
                return XmlNodeTypeHelper.Wrap(node.FirstChild);
            }
        }

        public IXmlNode LastChild
        {
            get
            {
                return XmlNodeTypeHelper.Wrap(node.LastChild);
            }
        }

        public IXmlNode NextSibling
        {
            get
            {
                return XmlNodeTypeHelper.Wrap(node.NextSibling);
            }
        }

        public string OuterXml
        {
            get
            {
                return node.OuterXml;
            }
        }

        public string InnerText
        {
            get
            {
                return node.InnerText;
            }
            set
            {
                node.InnerText = value;
            }
        }

        public string Name
        {
            get
            {
                return node.Name;
            }
        }

        public IXmlNodeType NodeType
        {
            get
            {
                // ConvertType handles only attribute, comment, CDATA, element and text nodes. Any
                // other node type, such as a document, makes this getter throw
                // NotImplementedException.
                return XmlNodeTypeHelper.ConvertType(node.NodeType);
            }
        }

        public string Value
        {
            get
            {
                return node.Value;
            }
        }

        public IXmlAttributeCollection Attributes
        {
            get
            {
                // XmlNode.Attributes is null for nodes other than elements, and the wrapper is
                // still created around that null.
                return new XmlAttributeCollectionImpl(node.Attributes);
            }
        }

        public XmlNode ToXmlNode()
        {
            return node;
        }

        public IXmlNode ParentNode
        {
            get
            {
                return XmlNodeTypeHelper.Wrap(node.ParentNode);
            }
        }

        public IXmlNodeList ChildNodes
        {
            get
            {
                return new XmlNodeListImpl(node.ChildNodes);
            }
        }

        public void AppendChild(IXmlNode child)
        {
            // child must come from the same XmlDocument, or XmlNode.AppendChild throws.
            node.AppendChild(child.ToXmlNode());
        }

        public void InsertAfter(IXmlNode newChild, IXmlNode refChild)
        {
            // refChild is unwrapped with ToXmlNode, so it must not be null.
            node.InsertAfter(newChild.ToXmlNode(), refChild.ToXmlNode());
        }

        public void RemoveChild(IXmlNode child)
        {
            node.RemoveChild(child.ToXmlNode());
        }

        public void ReplaceChild(IXmlNode newChild, IXmlNode oldChild)
        {
            node.ReplaceChild(newChild.ToXmlNode(), oldChild.ToXmlNode());
        }

        public IXmlNode SelectSingleNode(string xpath)
        {

            // Returns null when the XPath matches nothing.
            return XmlNodeTypeHelper.Wrap(node.SelectSingleNode(xpath));
        }

        public IXmlNodeList SelectNodes(string xpath)
        {
            return new XmlNodeListImpl(node.SelectNodes(xpath));
        }

        public IXmlNodeList SelectNodes(string xpath, IXmlNamespaceManager xmlNamespaceManager)
        {
            return new XmlNodeListImpl(node.SelectNodes(xpath, xmlNamespaceManager.ToXmlNamespaceManager()));
        }

        public void WriteTo(XmlTextWriter writer)
        {
            // WriteTo writes the node with its own markup, while WriteContentTo below writes only
            // its children.
            node.WriteTo(writer);
        }

        public void WriteContentTo(XmlTextWriter writer)
        {
            node.WriteContentTo(writer);
        }
    }
}

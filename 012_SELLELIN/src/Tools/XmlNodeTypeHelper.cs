/*
 * Maps System.Xml nodes onto this library's own types. Wrap chooses the wrapper class for a node,
 * and ConvertType maps XmlNodeType values to IXmlNodeType. The two sets differ: Wrap handles
 * documents but not comments, and ConvertType the reverse.
 */
using System;
using System.Xml;

namespace SELLELIN.Tools
{
    public class XmlNodeTypeHelper
    {
        public static IXmlNode Wrap(XmlNode node)
        {
            if (node == null)
            {
                return null;
            }
            switch (node.NodeType)
            {
                case XmlNodeType.Attribute:
                    return new XmlAttributeImpl((XmlAttribute)node);
                case XmlNodeType.CDATA:
                    return new XmlCDataSectionImpl((XmlCDataSection)node);
                case XmlNodeType.Document:
                    return new XmlDocumentImpl((XmlDocument)node);
                case XmlNodeType.Element:
                    return new XmlElementImpl((XmlElement)node);
                case XmlNodeType.Text:
                    return new XmlTextImpl((XmlText)node);
                default:
                    // Comments and every other node type without a case get the plain XmlNodeImpl
                    // wrapper.
                    return new XmlNodeImpl(node);
            }
        }

        public static IXmlNodeType ConvertType(XmlNodeType type)
        {
            switch (type)
            {
                case XmlNodeType.Attribute:
                    return IXmlNodeType.Attribute;
                case XmlNodeType.Comment:
                    return IXmlNodeType.Comment;
                case XmlNodeType.CDATA:
                    return IXmlNodeType.CDATA;
                case XmlNodeType.Element:
                    return IXmlNodeType.Element;
                case XmlNodeType.Text:
                    return IXmlNodeType.Text;
                default:
                    // Reached by every type without a case, for example Document, Whitespace and
                    // ProcessingInstruction.
                    throw new NotImplementedException("Type " + type + " not supported");
            }
        }
    }
}

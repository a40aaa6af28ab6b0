/*
 * Interfaces over System.Xml: a node interface with element and document forms, marker interfaces
 * for attributes, text and CDATA, and wrappers for node lists, attribute collections and namespace
 * managers. Navigation and XPath results come back as these interfaces, and the To... methods hand
 * out the System.Xml object when a caller needs the plain API. The document form adds creating,
 * loading, saving and RSA signing of the whole document.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Node kinds the IXml* wrappers report (see XmlNodeTypeHelper.ConvertType).
    /// </summary>
    public enum IXmlNodeType
    {
        Element,
        Attribute,
        Text,
        CDATA,
        Comment
    }

    /// <summary>
    /// A node of an XML document, as XmlNodeImpl wraps it.
    /// </summary>
    public interface IXmlNode
    {
        IXmlDocument OwnerDocument { get; }
        string NamespaceURI { get; }
        IXmlNode FirstChild { get; }
        IXmlNode LastChild { get; }
        IXmlNode NextSibling { get; }
        string OuterXml { get; }
        string InnerText { get; set; }
        string Name { get; }
        IXmlNodeType NodeType { get; }
        string Value { get; }
        IXmlAttributeCollection Attributes { get; }
        IXmlNode ParentNode { get; }
        IXmlNodeList ChildNodes { get; }

        /// <summary>
        /// Lets callers reach the System.Xml object for APIs these interfaces do not cover.
        /// </summary>
        XmlNode ToXmlNode();
        void AppendChild(IXmlNode child);
        void InsertAfter(IXmlNode newChild, IXmlNode refChild);
        void RemoveChild(IXmlNode child);
        void ReplaceChild(IXmlNode newChild, IXmlNode oldChild);
        IXmlNode SelectSingleNode(string xpath);
        IXmlNodeList SelectNodes(string xpath);
        /// <summary>
        /// Any prefix used in xpath must first be added to the manager with AddNamespace.
        /// </summary>
        IXmlNodeList SelectNodes(string xpath, IXmlNamespaceManager xmlNamespaceManager);
        void WriteTo(XmlTextWriter writer);
        void WriteContentTo(XmlTextWriter writer);
    }

    /// <summary>
    /// An element, as XmlElementImpl wraps it.
    /// </summary>
    public interface IXmlElement : IXmlNode
    {
        XmlElement ToXmlElement();
        bool HasAttribute(string name);
        string GetAttribute(string name);
        void SetAttribute(string name, string value);
        void RemoveAttribute(string name);
        IXmlNodeList GetElementsByTagName(string name);
    }

    /// <summary>
    /// A whole document, as XmlDocumentImpl wraps it.
    /// </summary>
    public interface IXmlDocument : IXmlNode
    {
        IXmlElement DocumentElement { get; }
        XmlDocument ToXmlDocument();
        IXmlElement CreateElement(string name);
        IXmlElement CreateElement(string prefix, string localName, string namespaceURI);
        IXmlCDataSection CreateCDataSection(string data);
        /// <summary>
        /// Each Load form replaces the document's content with what it reads.
        /// </summary>
        void Load(string filename);
        void Load(System.IO.Stream inStream);
        void Load(System.IO.TextReader reader);
        void LoadXml(string xml);
        void Save(string filename);
        /// <summary>
        /// In XmlDocumentImpl, SignXml appends the signature to DocumentElement, so the document
        /// needs a root element first; VerifySignature there fails when more than one signature is
        /// present.
        /// </summary>
        void SignXml(RSA key);
        bool VerifySignature(RSA key);
    }

    /// <summary>
    /// Adds no members; the type alone marks the node kind.
    /// </summary>
    public interface IXmlAttribute : IXmlNode
    {
    }

    public interface IXmlText : IXmlNode
    {
    }

    public interface IXmlCDataSection : IXmlNode
    {
    }

    public interface IXmlNodeList : IEnumerable<IXmlNode>
    {
        int Count { get; }
        IXmlNode this[int index] { get; }
    }

    public interface IXmlAttributeCollection : IEnumerable<IXmlNode>
    {
        IXmlNode GetNamedItem(string name);
    }

    public interface IXmlNamespaceManager
    {
        void AddNamespace(string prefix, string uri);
        XmlNamespaceManager ToXmlNamespaceManager();
    }
}

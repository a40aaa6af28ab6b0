/*
 * Wraps System.Xml objects behind the IXml* interfaces. XmlDocumentImpl keeps one XmlDocument and
 * hands that same object to its XmlNodeImpl base, so node members and document members act on one
 * tree. Its factories create nodes owned by that document and wrap them. XmlNodeListImpl wraps a
 * System.Xml list and wraps each item only when it is indexed or enumerated.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace SELLELIN.Tools
{
    public class XmlDocumentImpl : XmlNodeImpl, IXmlDocument
    {
        private XmlDocument m_doc;

        public XmlDocumentImpl() : this(new XmlDocument())
        {
        }

        public XmlDocumentImpl(XmlDocument doc) : base(doc)
        {
            m_doc = doc;
        }

        public XmlDocument ToXmlDocument()
        {
            return m_doc;
        }

        public IXmlElement DocumentElement
        {
            get
            {
                // Builds a new wrapper on each read, and returns null while the document has no
                // root element, as before any Load.
                return m_doc.DocumentElement == null ? null : new XmlElementImpl(m_doc.DocumentElement);
            }
        }

        public IXmlElement CreateElement(string name)
        {
            // The new element belongs to this document but is not part of the tree until it is
            // appended.
            return new XmlElementImpl(m_doc.CreateElement(name));
        }

        public IXmlElement CreateElement(string prefix, string localName, string namespaceURI)
        {
            return new XmlElementImpl(m_doc.CreateElement(prefix, localName, namespaceURI));
        }

        public IXmlCDataSection CreateCDataSection(string data)
        {
            return new XmlCDataSectionImpl(m_doc.CreateCDataSection(data));
        }

        public void Load(string filename)
        {
            m_doc.Load(filename);
        }

        public void Load(System.IO.Stream inStream)
        {
            m_doc.Load(inStream);
        }

        public void Load(System.IO.TextReader reader)
        {
            m_doc.Load(reader);
        }

        public void LoadXml(string xml)
        {
            m_doc.LoadXml(xml);
        }

        public void Save(string filename)
        {
            m_doc.Save(filename);
        }

        /// <summary>
        /// Adds an enveloped XML signature of the whole document, made with the given private key.
        /// </summary>
        public void SignXml(RSA key)
        {
            SignedXml signedXml = new SignedXml(m_doc);
            signedXml.SigningKey = key;
            Reference reference = new Reference("");
            // The enveloped transform leaves the Signature element out of the digest, so appending
            // it to the signed document afterwards keeps the signature valid.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            // ImportNode copies GetXml's element into m_doc before it is appended; this throws
            // when DocumentElement is null.
            m_doc.DocumentElement.AppendChild(m_doc.ImportNode(signedXml.GetXml(), true));
        }

        /// <summary>
        /// True when the document carries exactly one enveloped signature and it checks with the key.
        /// </summary>
        public bool VerifySignature(RSA key)
        {
            XmlNodeList nodeList = m_doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            // Zero or several signatures give false without any check, so a document signed twice
            // by SignXml carries two signatures and never verifies.
            if (nodeList.Count != 1)
            {
                return false;
            }
            SignedXml signedXml = new SignedXml(m_doc);
            signedXml.LoadXml((XmlElement)nodeList[0]);
            // Checks both the document digest and the signature value against the public part of
            // the key.
            return signedXml.CheckSignature(key);
        }
    }

    public class XmlCDataSectionImpl : XmlNodeImpl, IXmlCDataSection
    {
        XmlCDataSection cdata;

        public XmlCDataSectionImpl(XmlCDataSection cdata)
            : base(cdata)
        {
            this.cdata = cdata;
        }
    }

    public class XmlNodeListImpl : IXmlNodeList
    {
        XmlNodeList list;

        public XmlNodeListImpl(XmlNodeList list)
        {
            this.list = list;
        }

        public int Count
        {
            get { return list.Count; }
        }

        public IXmlNode this[int index]
        {
            get { return XmlNodeTypeHelper.Wrap(list[index]); }
        }

        public IEnumerator<IXmlNode> GetEnumerator()
        {
            return new AttrEnumerator(list.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator is built the same way as the generic one.
            return new AttrEnumerator(list.GetEnumerator());
        }
    }
}

/*
 * Holds an XSD schema as raw text, builds a tree of child nodes from its first non-abstract global
 * element, and stores itself in and restores itself from an XML element. Init makes this node its
 * own root, uses a backslash as the path separator and marks the type as XML. Each load step
 * compiles the text with an XmlSchemaSet whose reader has no resolver, so external resources are
 * not fetched. CreateEmptyXMLDoc compiles the stored XSD again to produce an empty instance
 * document.
 */
using log4net;
using static SELLELIN.valreNo.EditModel.Config;
using SELLELIN.Tools;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    public class UIRootXMLSchema : UIXMLSchema
    {
        public string TargetNamespace;
        private string xsdDefinition;
        public UIRootXMLSchema()
        {
            Init();
        }
        public UIRootXMLSchema(Project project, string name)
            : base(project, name)
        {
            Init();
        }
        public UIRootXMLSchema(Project project, XMLSchemaEntry data)
            : base(project, data.Name)
        {
            Init();
            Data = data;
        }

        public UIRootXMLSchema(UISchema other)
            : base(other)
        {
            Init();
        }
        /// <summary>
        /// No base constructor takes the factory and element, so Init runs first and Import is then
        /// called directly.
        /// </summary>
        public UIRootXMLSchema(ConfigObjectFactory factory, XmlElement elem)
        {
            Init();
            Import(factory, elem);
        }

        private void Init()
        {
            Root = this;
            PathSeparator = "\\";
            SchemaType = SchemaType.XML;
            SetDefaultSort(null);
        }

        public override void Import(IConfigObjectFactory factory, System.Xml.XmlElement elem)
        {
            // The definition is read as the CDATA section that Export writes. When there is no
            // XSDDefinition text the field keeps its current value.
            var xmlXsd = (System.Xml.XmlCDataSection)elem.SelectSingleNode("XSDDefinition/text()");
            if (xmlXsd != null)
                xsdDefinition = xmlXsd.Value;

            TargetNamespace = elem.GetAttribute("TargetNamespace");
            base.Import(factory, elem);
        }

        public override System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
        {
            var elem = base.Export(doc);
            elem.SetAttribute("SchemaType", "UIRootXMLSchema");
            elem.SetAttribute("TargetNamespace", TargetNamespace);
            
            var xsdElem = doc.CreateElement("XSDDefinition");
            xsdElem.AppendChild(
                doc.CreateCDataSection(xsdDefinition));
            elem.AppendChild(xsdElem);

            return elem;
        }

        public string XSDDefinition { get => xsdDefinition; set => xsdDefinition = value; }

        public void LoadFromXSD(string xmlSchemaPath, string xsdContent)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(new StringReader(xsdContent));
            // The root's targetNamespace attribute, or "" when it is absent, becomes
            // TargetNamespace and is also the namespace under which the schema is added below.
            TargetNamespace = doc.DocumentElement.GetAttribute("targetNamespace");

            // This constructor reads the string itself as XML element content rather than as a
            // file path. The resolver is cleared so includes and imports are not resolved.
            XmlTextReader rdr = new XmlTextReader(xsdContent, XmlNodeType.Element, null);
            rdr.XmlResolver = null;

            XmlSchemaSet schema = new XmlSchemaSet();
            schema.Add(TargetNamespace, rdr);
            // Compile fills GlobalElements; a schema that does not compile throws here, before
            // XSDDefinition is replaced.
            schema.Compile();

            this.XSDDefinition = xsdContent;
            // Abstract elements are skipped, and the break keeps only the first usable global
            // element as the child tree.
            foreach (XmlSchemaElement element in schema.GlobalElements.Values)
            {
                if (element.IsAbstract)
                    continue;

                CreateXMLSchemaEntry(xmlSchemaPath, schema, element, "");
                break;
            }
        }

        /// <summary>
        /// Same steps as LoadFromXSD, but the text comes from the document's OuterXml and the
        /// schema path is left empty.
        /// </summary>
        public void LoadFromXmlDocument( XmlDocument doc)
        {
            TargetNamespace = doc.DocumentElement.GetAttribute("targetNamespace");

            string xml = doc.OuterXml;

            XmlTextReader rdr = new XmlTextReader(xml, XmlNodeType.Element, null);
            rdr.XmlResolver = null;

            XmlSchemaSet schema = new XmlSchemaSet();
            schema.Add(TargetNamespace, rdr);
            schema.Compile();

            this.XSDDefinition = xml;
            foreach (XmlSchemaElement element in schema.GlobalElements.Values)
            {
                if (element.IsAbstract)
                    continue;

                CreateXMLSchemaEntry("", schema, element, "");
                break;
            }
        }

        /// <summary>
        /// Compiles the stored XSD with a null namespace, so the set takes it from the schema
        /// itself. The first non-abstract global element then writes its skeleton into a new
        /// document, and the given schema is passed along to it.
        /// </summary>
        public XmlDocument CreateEmptyXMLDoc(Schema schema)
        {
            XmlTextReader rdr = new XmlTextReader(xsdDefinition, XmlNodeType.Element, null);
            rdr.XmlResolver = null;

            XmlSchemaSet xmlsSchema = new XmlSchemaSet();
            xmlsSchema.Add(null, rdr);
            xmlsSchema.Compile();

            XmlDocument doc = new XmlDocument();

            foreach (XmlSchemaElement element in xmlsSchema.GlobalElements.Values)
            {
                if (element.IsAbstract)
                    continue;

                CreateEmptyXMLDocEntry(xmlsSchema, element, doc, null, "", schema);
                break;
            }

            return doc;
        }

        /// <summary>
        /// Writes the stored XSD text unchanged and replaces any existing file.
        /// </summary>
        public void SaveToXSDFile(string filename)
        {
            using (StreamWriter stream = new StreamWriter(filename))
            {
                stream.Write(XSDDefinition);
            }

        }

    }
}

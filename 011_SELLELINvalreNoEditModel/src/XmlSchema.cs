using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Exceptions;
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Xml.Schema;
using System.IO.Compression;
using System.Text;
using log4net;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// Mapping to/from XML.
    /// </summary>
    public class XMLSchema : Schema
    {
        /// <summary>Logger for system messages</summary>
        private static readonly ILog systemLog = LogManager.GetLogger("SystemLog");

        #region Public Properties

        /// <summary>
        /// The SchemaType (XML).
        /// </summary>
        public override SchemaType SchemaType
        {
            get { return SchemaType.XML; }
        }

        public XmlDocument EmptyDoc;

        #endregion Public Properties

        #region ctors

        /// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">the name</param>
		public XMLSchema(string name) : base(name)
		{
		}

        /// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="factory">the object factory</param>
		/// <param name="elem">the xml element containing the serialized contents</param>
		public XMLSchema(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem)
        {
            // The empty document is stored as a CDATA section inside EmptyDoc; if the first child
            // is some other node type, the cast throws.
            XmlCDataSection cdataSect = (XmlCDataSection)elem.SelectSingleNode("EmptyDoc/text()");
            if (cdataSect != null)
            {
                EmptyDoc = new XmlDocument();
                // Without an EmptyDoc element, EmptyDoc stays null and GetDocument cannot be used
                // on this schema.
                EmptyDoc.Load(new StringReader(cdataSect.Value));
            }
        }                
		#endregion ctors

		#region Serialization

		/// <summary>
		/// Exports the class to XML in a format suitable for serialization.
		/// </summary>
		/// <param name="doc">the document to use for creating the new element</param>
		/// <returns>the exported schema entry</returns>
		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);

            elem.SetAttribute("Type", "XMLSchema");

            if (EmptyDoc != null)
            {
                string xml = Util.XmlToString(EmptyDoc);
                XmlElement emptyDocElem = doc.CreateElement("EmptyDoc");
                // The template is written as CDATA so its markup is stored as text rather than
                // merged into the config XML.
                emptyDocElem.AppendChild(doc.CreateCDataSection(xml));
                elem.AppendChild(emptyDocElem);
            }

			return elem;
		}

		#endregion Serialization

		#region Public/Protected Methods

		/// <summary>
		/// Generates an XML BFDocument from the mapped data.
		/// </summary>
		/// <param name="inputSchema">The schema of the input doc</param>
		/// <param name="bfDoc">the data doc</param>
		/// <param name="map">the map to use</param>
		/// <param name="mappingContext">Mapping context, for storing state across maps and between src and dest</param>
		/// <param name="errors">Report values that won't fit in the doc</param>
		/// <returns>a new BF doc</returns>
		public override BFDocument GetDocument(Schema inputSchema, BFDocument bfDoc,
                                            Map map, 
                                            Dictionary<string, object> mappingContext, 
											out List<string> errors)
        {
            errors = new List<string>();
            // The template is cloned so each generated document starts from the same empty layout
            // and the template itself is never altered.
            XmlDocument doc = (XmlDocument)this.EmptyDoc.Clone();            

            // One foreach stack is shared across all entries and the SEQUENCENO lookup below.
            Stack<ForeachFrame> stack = new Stack<ForeachFrame>();
            foreach (XMLSchemaEntry entry in Entries)
            {
                // per the mapping exercise, find the right entry (not visible from map directly)
                try{
                    MapEntry mapEntry = map.GetEntry(entry.Name);
                    DataType destType = mapEntry.DestType;
                    object val =
                        mapEntry.GetData(mappingContext, stack, inputSchema, bfDoc);
                   
                    // A null value leaves the template node as it is, with no error recorded.
                    if (val == null)
                    {
                        continue;
                    }
                    if (destType.BaseType == Config.BaseType.XMLFRAGMENT)
                    {
                        List<object> list;
                        // A fragment without array dimensions is a single element, wrapped in a
                        // list so one path handles both cases.
                        if (destType.ArrayDims == null)
                        {                            
                             list = new List<object>();
                             list.Add(val);
                        }
                        else
                        {
                             list = (List<object>)val;
                        }
                        XmlElement elem = (XmlElement)doc.SelectSingleNode(entry.XPath);
                        XmlNode parent = elem.ParentNode;
                        //if it is the root element of the document, then we have to replace the node
                        if (parent is XmlDocument)
                        {
                            doc.ReplaceChild(
                                (XmlElement)doc.ImportNode((XmlElement)list[0], true),
                                doc.DocumentElement);
                            continue;
                        }
                        // Going backwards while always inserting after the template node keeps the
                        // original order: fragments A, B, C end up as A, B, C.
                        for (int i = list.Count - 1; i >= 0; i--)
                        {
                            XmlElement copyElem = (XmlElement)doc.ImportNode((XmlElement)list[i], true);
                            parent.InsertAfter(copyElem, elem);
                        }
                        // The template node is removed last, so an empty list simply deletes it.
                        parent.RemoveChild(elem);
                    }
                    else if (destType.ArrayDims != null)
                    {
                        //replace this node, multiple times if need be
                        XmlElement elem = (XmlElement)doc.SelectSingleNode(entry.XPath);
                        XmlElement parent = (XmlElement)elem.ParentNode;
                        //copy the values in the array
                        List<object> list = (List<object>)val;
                        //just insert after it since that's easier and handles 0-length arrays, then delete the original node
                        for (int i = list.Count - 1; i >= 0; i--)
                        {
                            // Each array item becomes a new element with the template's name,
                            // converted to text with the destination type.
                            string strVal = (string)Util.ConvertScalar(list[i], mapEntry.DestType, DataType.STRING);
                            XmlElement newElem = doc.CreateElement(elem.Name);
                            newElem.AppendChild(doc.CreateTextNode(strVal));
                            parent.InsertAfter(newElem, elem);
                        }
                        // Removing the template after the loop means a zero-length array leaves no
                        // element at all.
                        parent.RemoveChild(elem);
                    }
                    else
                    {
                        string strVal = (string)Util.ConvertScalar(val, mapEntry.DestType, DataType.STRING);
                        //just set the node value
                        int idx = entry.XPath.LastIndexOf('/');
                        string pathToParent = entry.XPath.Substring(0, idx);
                        // For "/Msg/Hdr/@id" the parent path is "/Msg/Hdr" and the node name is
                        // "@id", which sets attribute "id".
                        string nameOfNode = entry.XPath.Substring(idx + 1);
                        XmlElement elem = (XmlElement)doc.SelectSingleNode(pathToParent);
                        if (elem == null)
                        {
                            throw new MappingException("Couldn't resolve path in empty doc: "+pathToParent);
                        }
                        if (nameOfNode[0] == '@')
                        {
                            elem.SetAttribute(nameOfNode.Substring(1, nameOfNode.Length - 1), strVal);
                        }
                        else
                        {
                            // A scalar element's path ends in "/text()", so the parent selected
                            // by the path is the element itself and the text goes into it.
                            elem.AppendChild(doc.CreateTextNode(strVal));
                        }
                    }
                }
                catch (Exception ex)
                {
                    errors.Add("Error mapping data to " + entry.Name + ": " + ex.Message);
                }
            }
            // -1 is passed on when the map has no SEQUENCENO entry.
            int sequenceNo = -1;
            MapEntry seqEntry = map.GetEntry("SEQUENCENO");
            
            if (seqEntry != null)
            {
                // The SEQUENCENO value must unbox as an int; any other type throws, and this sits
                // outside the per-entry error handling.
                sequenceNo = (int)seqEntry.GetData(mappingContext,stack,inputSchema, bfDoc);
            }
            if (!this.ZipDocument)
            {
                return new BFDocument(doc, bfDoc.Timestamp,sequenceNo);
            }
            else
            {
                if (systemLog.IsInfoEnabled)
                {
                    systemLog.Info("Start compression...");
                }
                byte[] data = null;
                // The gzip stream is disposed before ToArray so its final block is written into
                // the memory stream.
                using (MemoryStream ms = new MemoryStream(100 * 1024))
                {
                    using (GZipStream gzipStream = new GZipStream(ms, CompressionMode.Compress))
                    {
                        // UTF-8 without a byte order mark keeps all characters in zipped documents.
                        XmlTextWriter writer = new XmlTextWriter(gzipStream, new UTF8Encoding(false));
                        doc.WriteContentTo(writer);
                        writer.Flush();
                        gzipStream.Flush();
                    }
                    data = ms.ToArray();
                }

                if (systemLog.IsInfoEnabled)
                {
                    systemLog.Info("Done with compression...");
                }
                // A zipped document carries the compressed bytes instead of the XmlDocument.
                return new BFDocument(data, bfDoc.Timestamp,sequenceNo);
            }        
        }

		/// <summary>
		/// Gets the XML nodes in the doc, sets the value, and returns the new doc.
		/// </summary>
		/// <param name="doc">the document to modify</param>
		/// <param name="xpath">the expression indicating what nodes are to be modified</param>
		/// <param name="value">the new value to put in that node</param>
		private void SetValue(XmlDocument doc, string xpath, string value)
		{
			
		}

		/// <summary>
		/// Creates structure definitions from an XML schema definition for a class.
		/// </summary>
		/// <param name="udtName">The name to use for the first UDT</param>
		/// <param name="xsdContent">XSD file content</param>
		/// <returns>List of structure definitions</returns>
        public static List<StructDef> UDTsFromXSD(string udtName, string xsdContent)
        {
			//ignore default access of global element and begin going from open elements to complex types  	
	        XmlDocument doc = new XmlDocument();
            // The XSD is loaded once as a DOM only to read targetNamespace for the schema set.
            doc.Load(new StringReader(xsdContent));

            //We should only ever be loading one file at a time
            string tns = doc.DocumentElement.GetAttribute("targetNamespace");
            XmlTextReader reader = new XmlTextReader(xsdContent, XmlNodeType.Element, null);
            // The resolver is cleared so includes and imports in the XSD are not fetched while
            // reading.
            reader.XmlResolver = null;
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            schemaSet.Add(tns, reader);
            schemaSet.Compile();

			//get /schema/element[not(@abstract)]
            List<StructDef> outputList = new List<StructDef>();
            // Only the first non-abstract global element becomes the root; the order comes from
            // the GlobalElements table.
            foreach (XmlSchemaElement elem in schemaSet.GlobalElements.Values)
            {
                if (!elem.IsAbstract)
                {
                    // The root uses udtName directly; nested types get that name plus an index
                    // suffix.
                    CreateUDTFromXSD(udtName, schemaSet, elem, outputList);
					//only one root node
                    break;
                }
            }
            return outputList;
        }

        /// <summary>
        /// Creates a structDef based on the input parameters
        /// </summary>
        /// <param name="structName">name of the new structDef</param>
        /// <param name="xmlSchemaSet">contents of the schema file</param>
        /// <param name="xmlSchemaElem">current element the schema is being iterating over</param>
        /// <param name="udts">List of structDefs</param>
        /// <returns>new StructDef</returns>
        private static StructDef CreateUDTFromXSD(
            string structName,
            XmlSchemaSet xmlSchemaSet,
            XmlSchemaElement xmlSchemaElem,
            List<StructDef> udts)
        {
            if (string.IsNullOrEmpty(xmlSchemaElem.Name))
            {
                // A reference element is replaced by the global element it names, since it has no
                // name or type of its own.
                if (xmlSchemaElem.RefName != null && !string.IsNullOrEmpty(xmlSchemaElem.RefName.Name))
                {
                    xmlSchemaElem = xmlSchemaSet.GlobalElements[xmlSchemaElem.RefName] as XmlSchemaElement;
                    if (xmlSchemaElem == null)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            XmlSchemaComplexType complexType = xmlSchemaElem.ElementSchemaType as XmlSchemaComplexType;
            // Only complex types whose content is a sequence, choice or all group produce a
            // structure; anything else returns null and is skipped by the caller.
            if (complexType == null || !(complexType.Particle is XmlSchemaGroupBase))
            {
                return null;
            }

            StructDef udt = new StructDef(structName, null);
            // The structure is added before its members are built, so parents appear in the list
            // before their nested types.
            udts.Add(udt);

            int i = 0;
            foreach (XmlSchemaObject item in ((XmlSchemaGroupBase)complexType.Particle).Items)
			{
				XmlSchemaElement itemElem = item as XmlSchemaElement;
				if (itemElem != null)
				{
					int maxOccurs;
					// An unbounded maxOccurs is stored as decimal.MaxValue and becomes
					// int.MaxValue as the array size.
					if (itemElem.MaxOccurs == decimal.MaxValue)
					{
						maxOccurs = int.MaxValue;
					}
					else
					{
						maxOccurs = (int)itemElem.MaxOccurs;
					}
					string name = itemElem.Name;
					if (string.IsNullOrEmpty(name))
					{
						name = itemElem.QualifiedName.Name;
					}
					if (itemElem.ElementSchemaType is XmlSchemaComplexType)
					{
						// The index rises only for complex members, so the first nested type of
						// "Msg" is "Msg_0", the next "Msg_1".
						StructDef newUDT = CreateUDTFromXSD(
							structName + "_" + i++,
							xmlSchemaSet,
							itemElem,
							udts);
						if (newUDT != null)
						{
							BinaryDataType itemDT = new BinaryDataType(BinaryDataType.BinaryBaseType.STRUCT, newUDT.Name, 0, null);
							// Members occurring at most once stay scalars; any higher maximum
							// becomes a one-dimensional array of that size.
							if (maxOccurs > 1)
							{
								itemDT.ArrayDims = new int[] { maxOccurs };
							}
							StructMbr itemMbr = new StructMbr(name,
								 itemDT,
								 0);
							udt.StructMbrs.Add(itemMbr);
						}
					}
					else
					{
						BinaryDataType itemDT;
						// XSD types not listed, including dates and decimals, fall through to
						// STRING.
						switch (itemElem.ElementSchemaType.TypeCode)
						{
							case XmlTypeCode.Boolean:
								itemDT = new BinaryDataType(BinaryDataType.BinaryBaseType.BIT_BOOL, 0);
								break;
							case XmlTypeCode.Byte:
								itemDT = BinaryDataType.INT8;
								break;
							case XmlTypeCode.Double:
								itemDT = BinaryDataType.FLOAT64;
								break;
							case XmlTypeCode.Float:
								itemDT = BinaryDataType.FLOAT32;
								break;
							case XmlTypeCode.Int:
								itemDT = BinaryDataType.INT32;
								break;
							case XmlTypeCode.Integer:
							case XmlTypeCode.NonPositiveInteger:
							case XmlTypeCode.NegativeInteger:
							case XmlTypeCode.Long:
								itemDT = BinaryDataType.INT64;
								break;
							case XmlTypeCode.Short:
								itemDT = BinaryDataType.INT16;
								break;
							case XmlTypeCode.UnsignedByte:
								itemDT = BinaryDataType.UINT8;
								break;
							case XmlTypeCode.UnsignedInt:
								itemDT = BinaryDataType.UINT32;
								break;
							case XmlTypeCode.NonNegativeInteger:
							case XmlTypeCode.UnsignedLong:
							case XmlTypeCode.PositiveInteger:
								itemDT = BinaryDataType.UINT64;
								break;
							case XmlTypeCode.UnsignedShort:
								itemDT = BinaryDataType.UINT16;
								break;
							case XmlTypeCode.String:
							default:
								itemDT = new BinaryDataType(BinaryDataType.BinaryBaseType.STRING, 0);
								break;
						}
						// Shared type instances are cloned so setting ArrayDims on one member does
						// not change the shared value or other members.
						itemDT = (BinaryDataType)itemDT.Clone();
						if (maxOccurs > 1)
						{
							itemDT.ArrayDims = new int[] { maxOccurs };
						}
						StructMbr itemMbr = new StructMbr(name,
							itemDT,
							0);
						udt.StructMbrs.Add(itemMbr);
					}
				}
            }
            return udt;
        }
		#endregion Public/Protected Methods
	}
}

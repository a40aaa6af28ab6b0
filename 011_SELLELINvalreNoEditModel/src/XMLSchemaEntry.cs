namespace SELLELIN.valreNo.EditModel
{
	using System;
	using System.Xml;
	using System.Globalization;
	using EvriRoUtils;
	using static Config;
	using System.Collections.Generic;

	/// <summary>
	/// Schema element for processing SOAP/XML.
	/// </summary>
	public class XMLSchemaEntry : SchemaEntry, ICloneable
	{
		private DataType type;
		public override DataType Type
		{
			get => type;
			set => type = value;
		}
		/// <summary>
		/// The XPath statement for accessing the XML value for this element.
		/// </summary>
		private string xpath;
		public string XPath
		{
			get => xpath;
			set => xpath = value;
		}
		public int MaxOccurs = 1;

		/// <summary>
		/// Create a schema element for XML data.
		/// </summary>
		/// <param name="name">A label for the data being encoded or decoded.
		/// This label will be used by the mapping structures to associate
		/// Internal Formats with XML formats.</param>
		/// <param name="type">The data type of the associated value.</param>
		public XMLSchemaEntry(string name, DataType type) : base(name, type)
		{
			// The path is derived from Name once, at construction, so later changes to Name or
			// Type do not update XPath.
			xpath = ConvertNameToXPath();
		}

		private string ConvertNameToXPath()
		{
			string xpath = "";
			// A name without a leading backslash is made absolute. For example "A\B" becomes
			// "/A/B/text()" for a scalar, and "\A\@id" becomes "/A/@id".
			if (this.Name[0] != '\\') xpath += '/';
			for (int i = 0; i < this.Name.Length; i++)
			{
				if (Name[i] == '\\')
				{
					xpath += '/';
				}
				else
				{
					xpath += Name[i];
				}
			}
			// If the type is not an array, and the path has no attribute, make sure that xpath points to the text nodes
			if (type.ArrayDims == null && type.BaseType != Config.BaseType.XMLFRAGMENT)
			{
				int pos = xpath.LastIndexOf('/');
				// Only the last step is searched for '@', so an attribute earlier in the path
				// still gets "/text()" appended.
				if (pos != -1 && xpath.IndexOf('@', pos + 1) == -1)
				{
					xpath += "/text()";
				}
			}
			return xpath;
		}

		/// <summary>
		/// Create a schema element for XML data.
		/// </summary>
		/// <param name="name">A label for the data being encoded or decoded.
		/// This label will be used by the mapping structures to associate
		/// Internal Formats with XML formats.</param>
		/// <param name="xpath">The xpath of the associated value.</param>
		/// <param name="type">The data type of the associated value.</param>
		public XMLSchemaEntry(string name, string xpath, DataType type) : base(name, type)
		{
			this.xpath = xpath;
		}

		/// <summary>
		/// Create an Import element for the mapping XML document from an XmlElement
		/// </summary>
		public XMLSchemaEntry(IConfigObjectFactory factory, XmlElement elem) : base(elem)
		{
			XmlElement dataTypeElem = (XmlElement)elem.SelectSingleNode("DataType");
			type = factory.CreateDataType(dataTypeElem);
			xpath = elem.GetAttribute("XPath");
			if (xpath.Length == 0)
			{
				throw new ConfigException("XPath is required");
			}
			string maxOccursString = elem.GetAttribute("MaxOccurs");
			if (!string.IsNullOrEmpty(maxOccursString))
			{
				// A non-numeric MaxOccurs throws FormatException and aborts loading. A missing
				// attribute keeps the default of 1.
				MaxOccurs = int.Parse(maxOccursString, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// The actual implementation of the Export method.
		/// </summary>
		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement retElem = doc.CreateElement("SchemaEntry");
			retElem.SetAttribute("Type", "XMLSchemaEntry");
			retElem.SetAttribute("Name", this.Name);
			retElem.SetAttribute("Direction", this.Direction.ToString());
			retElem.SetAttribute("XPath", xpath);
			// MaxOccurs is written only when it differs from 1, which matches the import default,
			// so a round trip keeps the value.
			if (MaxOccurs != 1)
			{
				retElem.SetAttribute("MaxOccurs", MaxOccurs.ToString(CultureInfo.InvariantCulture.NumberFormat));
			}
			retElem.AppendChild(type.Export(doc));
			return retElem;
		}

		/// <summary>
		/// Clone the object.
		/// </summary>
		/// <returns>Cloned object.</returns>
		public override object Clone() => MemberwiseClone();

		/// <summary>
		/// Retrieves the data element from the gateway specified by this schema.
		/// </summary>
		/// <param name="bfDoc">The SOAP Document to extract the element from.</param>
		/// <returns>The element from the gateway in the form specified by the DataType.</returns>
		public override object GetData(BFDocument bfDoc)
		{
			XmlDocument doc = (XmlDocument)bfDoc.Data;
			XmlNodeList nodes = doc.SelectNodes(xpath);
			if (nodes == null || nodes.Count == 0)
			{
				// A missing string value always yields "", even when AllowEmptyXMLValues is off.
				// Other types throw unless empty values are allowed.
				if (type.BaseType == BaseType.STRING)
					return "";
				if (SystemLimits.Instance.AllowEmptyXMLValues)
					return type.DefaultValue();
				else
					throw new Exceptions.MappingException("Value missing for XPath " + xpath);
			}

			if (type.ArrayDims != null)
			{
				List<object> list = new List<object>();
				if (type.BaseType != Config.BaseType.XMLFRAGMENT)
				{
					// The cast to XmlElement throws for text or attribute nodes. Array paths get
					// no "/text()" suffix, so they normally select elements.
					foreach (XmlElement elem in nodes)
					{
						list.Add(Util.ConvertScalar(elem.InnerText, DataType.STRING, type));
					}
				}
				else
				{
					foreach (XmlElement elem in nodes)
					{
						list.Add(elem);
					}
				}
				return list;
			}

			// A scalar path that matches two or more nodes is a mapping error rather than a choice
			// of the first one.
			if (nodes.Count != 1)
			{
				throw new ArgumentException("XPath should only select one node");
			}

			XmlNode node = nodes[0];
			string str;
			switch (node.NodeType)
			{
				case XmlNodeType.Attribute:
					str = node.Value;
					if (string.IsNullOrEmpty(str) && SystemLimits.Instance.AllowEmptyXMLValues)
						return type.DefaultValue();

					break;
				case XmlNodeType.Element:
					// An element node is returned as-is, unconverted. This is the XMLFRAGMENT
					// case, which has no "/text()" suffix.
					return node;
				case XmlNodeType.Text:
					// An empty text node is converted without the AllowEmptyXMLValues check that
					// attributes get.
					str = node.Value;
					break;
				default:
					throw new NotImplementedException("Unknown node type: " + node.NodeType.ToString());
			}
			return Util.Convert(str, DataType.STRING, type);
		}
	}
}

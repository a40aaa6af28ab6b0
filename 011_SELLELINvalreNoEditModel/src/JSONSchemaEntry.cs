/*
 * A JSON schema entry is a typed value reached by a JSON path held in XPath, which defaults to the
 * entry name, along with a MaxOccurs count. It is loaded from and exported to XML. GetData reads
 * SelectData by column name, or evaluates the path on a JObject. It returns the type's default
 * when the path is missing, a List<object> for array types, and plain values for JValues.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Newtonsoft.Json.Linq;
using SELLELIN.valreNo.EditModel.Exceptions;

namespace SELLELIN.valreNo.EditModel
{
    public class JSONSchemaEntry : SchemaEntry, ICloneable
    {
        private DataType type;

        private string xpath;

        public override DataType Type
        {
            get { return type; }
            set { this.type = value; }
        }

        public string XPath
        {
            get { return xpath; }
            set { this.xpath = value; }
        }

        /// <summary>
        /// Defaults to 1 and is exported only when it differs from 1.
        /// </summary>
        public int MaxOccurs = 1;

        public JSONSchemaEntry(string name, DataType type)
            : base(name, type)
        {
            // Without an explicit path, the entry name is the path.
            this.xpath = name;
        }

        public JSONSchemaEntry(string name, string xpath, DataType type)
            : base(name, type)
        {
            this.xpath = xpath;
        }

        public JSONSchemaEntry(IConfigObjectFactory factory, XmlElement elem)
            : base(elem)
        {
            XmlElement dataTypeElem = (XmlElement)elem.SelectSingleNode("DataType");
            type = factory.CreateDataType(dataTypeElem);

            xpath = elem.GetAttribute("XPath");

            // The XML form must always state an XPath, while the constructors above can default
            // it.
            if (xpath.Length == 0)
            {
                throw new ConfigException("XPath is required");
            }

            var maxOccurs = elem.GetAttribute("MaxOccurs");

            if (!string.IsNullOrEmpty(maxOccurs))
            {
                MaxOccurs = int.Parse(maxOccurs, CultureInfo.InvariantCulture);
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement schemaEntry = doc.CreateElement("SchemaEntry");
            schemaEntry.SetAttribute("Type", "JSONSchemaEntry");
            schemaEntry.SetAttribute("Name", Name);
            schemaEntry.SetAttribute("Direction", Direction.ToString());
            schemaEntry.SetAttribute("XPath", xpath);

            if(this.MaxOccurs != 1)
            {
                schemaEntry.SetAttribute("MaxOccurs", MaxOccurs.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }

            schemaEntry.AppendChild(type.Export(doc));

            return schemaEntry;
        }

        public override object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Only SelectData or JObject data are handled; any other data fails the cast.
        /// </summary>
        public override object GetData(BFDocument bfDoc)
        {
            if (bfDoc.Data is SelectData)
            {
                var selectData = (SelectData)bfDoc.Data;

                return selectData.GetColumnData(Name);
            }
            else
            {
                //using xpath for the data
                var token = ((JObject)bfDoc.Data).SelectToken(xpath);

                if (token == null)
                {
                    // A missing path gives the data type's default value rather than null.
                    return type.DefaultValue();
                }
                else
                {
                    // Array types need a JArray at the path. JValue elements are unwrapped to
                    // their values and other elements stay tokens, so [1, {"a":2}] gives a list
                    // holding 1L and a JObject.
                    if (type.ArrayDims != null)
                    {
                        var array = token as JArray;

                        if (array == null)
                        {
                            throw new MappingException("Invalid JArray for JSON mapping: " + this.Name);
                        }

                        var list = new List<object>();

                        foreach (var elem in array)
                        {
                            //a lot of the time these are just JValues, so peel those off
                            if (elem is JValue)
                            {
                                list.Add((elem as JValue).Value);
                            }
                            else
                            {
                                list.Add(elem);
                            }
                        }

                        return list;
                    }

                    // Scalars are unwrapped; objects and arrays are returned as tokens for
                    // non-array types.
                    if (token is JValue)
                    {
                        return (token as JValue).Value;
                    }
                    else
                    {
                        return token;
                    }
                }
            }
        }
    }
}

using SELLELIN.valreNo.EditModel.Schemas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// Tag group schema that round-trips through either a "TagGroup" element or a "Schema" element
    /// with Type="TagGroup", remembering which one it came from.
    /// </summary>
    public class TagGroup : AbstractBinarySchema
    {
        /// <summary>
        /// constructor to create a new TagGroup
        /// </summary>
        /// <param name="name"></param>
        public TagGroup(string name) : base(name)
        {

        }

        private int dataSize = 0;
        public int DataSize
        {
            get { return dataSize; }
            set { dataSize = value; }
        }

        private bool fromSchemaElement = false;
        public bool FromSchemaElement
        {
            get { return fromSchemaElement; }
            set { fromSchemaElement = value; }
        }

        /// <summary>
        /// constructs a TagGroup from the input XML element
        /// </summary>
        /// <param name="factory">factory used to create the macro entries</param>
        /// <param name="elem">element for the tag group</param>
        public TagGroup(IConfigObjectFactory factory, XmlElement elem) : base(elem.GetAttribute("_TGName"))
        {
            // Recorded so Export writes the same element shape it was read from.
            this.fromSchemaElement = (elem.Name == "Schema");
            // _TGSize is required; a missing or non-numeric value throws FormatException.
            this.dataSize = int.Parse(elem.GetAttribute("_TGSize"), System.Globalization.CultureInfo.InvariantCulture);

            // Member tags are named TagEntry under a Schema element and MbrTag under a TagGroup
            // element. A group built for a message path writes MbrTag children under Schema, so
            // both names are read there.
            System.Xml.XmlNodeList children;
            // having to handle xml elements a little differently here because we don't export the <Schema> element
            if (this.fromSchemaElement)
                children = elem.SelectNodes("TagEntry|MbrTag");
            else
                children = elem.SelectNodes("MbrTag");

            // load the mbr tags into this tag group
            foreach (XmlElement mbrElem in children)
            {
                this.Entries.Add(new MbrTag(mbrElem));
            }

            // load the macros
            foreach (XmlElement macroElem in elem.SelectNodes("MacroEntry"))
            {
                this.MacroEntries.Add(new Schemas.MacroEntry(factory, macroElem));
            }
        }

        public override System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
        {
            System.Xml.XmlElement elem;
            if (fromSchemaElement)
            {
                elem = doc.CreateElement("Schema");
                elem.SetAttribute("Type", "TagGroup");
            }
            else
                elem = doc.CreateElement("TagGroup");

            elem.SetAttribute("_TGName", this.Name);

            elem.SetAttribute("_TGSize", this.dataSize.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));

            //write mbr tags from the Entries list
            foreach (MbrTag mbr in this.Entries)
            {
                elem.AppendChild(mbr.Export(doc));
            }

            foreach (Schemas.MacroEntry macroEntry in this.MacroEntries)
            {
                elem.AppendChild(macroEntry.Export(doc));
            }

            return elem;
        }

        /// <summary>
        /// gets an entry from this TagGroup by name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override SchemaEntry GetEntry(string name)
        {
            // Plain entries take precedence over macros with the same name.
            SchemaEntry e = base.GetEntry(name);
            if (e != null)
                return e;
            else
                return this.MacroEntries[name];
        }

        /// <summary>
        /// get the document object for this tag group, with the given BinaryDataType schema. note we take in the schema here
        /// because may have a sub schema associated with this node. Since we can't replace the schema after construction we
        /// must create a new document object here using the node's sub schema vs the schema we have
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="map"></param>
        /// <returns></returns>
        public override BFDocument GetDocument(Schema inputSchema, BFDocument doc, Map map, Dictionary<string, object> mappingContext, out List<string> errors)
        {
            // Builds a fresh document from the schema passed in rather than this group, since a
            // node may carry a sub schema; the source timestamp is kept.
            return new BFDocument(BuildBinaryBlock(inputSchema, doc, map, mappingContext, out errors), doc.Timestamp, -1);
        }
    }
}

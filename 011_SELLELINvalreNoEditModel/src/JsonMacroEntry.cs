/*
 * A built-in entry that JSONSchema uses for names it does not declare. Both constructors run
 * InitFunc, which checks the name and picks a getter: SEQUENCENO reads the document's sequence
 * number and TIMESTAMP its timestamp. ROWCOUNT gets no getter, so GetData falls back to the
 * SelectData row count, or 0 for other data.
 */
using System;
using System.Xml;
using Newtonsoft.Json.Linq;
using SELLELIN.valreNo.EditModel.Exceptions;

namespace SELLELIN.valreNo.EditModel
{
    class JsonMacroEntry : SchemaEntry
    {
        private DataType type;

        private Func<BFDocument, object> getter;

        public override DataType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// The name-only constructor sets the type to INT32; the XML constructor reads the type
        /// from the DataType child.
        /// </summary>
        public JsonMacroEntry(string name)
            : base(name, DataType.INT32)
        {
            InitFunc();
        }

        public JsonMacroEntry(IConfigObjectFactory factory, XmlElement elem)
            : base(elem)
        {
            XmlElement dataTypeElem = (XmlElement)elem.SelectSingleNode("DataType");
            type = factory.CreateDataType(dataTypeElem);

            InitFunc();
        }

        /// <summary>
        /// Exported as a MacroEntry element with no Type attribute, unlike the schema entries.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            var schemaEntry = doc.CreateElement("MacroEntry");
            schemaEntry.SetAttribute("Name", Name);
            schemaEntry.SetAttribute("Direction", Direction.ToString());
            schemaEntry.AppendChild(type.Export(doc));
            return schemaEntry;
        }

        public override object GetData(BFDocument doc)
        {
            if(getter != null)
            {
                return getter(doc);
            }
            
            var selDoc = doc.Data as SelectData;

            if(selDoc != null)
            {
                return selDoc.NumRows;
            }

            // For ROWCOUNT, a document whose data is not SelectData counts as 0 rows.
            return 0;
        }

        private void InitFunc()
        {
            switch (this.Name)
            {
                case "ROWCOUNT":
                    //this does nothing since we take care of the ROWCOUNT at the top
                    break;
                case "SEQUENCENO":
                    //usually this (GetData) is just called on select objects, which means we need
                    //GetData on BFDocument to return the sequence number. but keep it here for possible future changes.
                    getter = x => x.SequenceNumber;
                    break;
                case "TIMESTAMP":
                    getter = x => x.Timestamp;
                    break;
                // Unknown names throw as soon as the entry is built, so a misspelled macro is
                // reported right away.
                default:
                    throw new ConfigException("Unknown tag macro: " + this.Name);
            }
        }

        
    }
}

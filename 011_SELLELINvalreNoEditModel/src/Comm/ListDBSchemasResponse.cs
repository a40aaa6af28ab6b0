using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm {
    /// <summary>
    /// The response to a ListDBSchemasCommand.
    /// </summary>
    public class ListDBSchemasResponse : CommandResponse {
        /// <summary>
        /// The list of schemas
        /// </summary>
        public IList<string> Schemas;

        /// <summary>
        /// Create a ListDBSchemasResponse.
        /// </summary>
        /// <param name="cmdId">The command ID of the ListDBSchemasCommand that generated this response.</param>
        /// <param name="schemas">The schemas.</param>
        public ListDBSchemasResponse(int cmdId, IList<string> schemas) : base(cmdId, CommandStatus.ListedDBSchemas) {
            // The list is held by reference, not copied.
            this.Schemas = schemas;
        }

        /// <summary>
        /// Create a ListDBSchemasResponse from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public ListDBSchemasResponse(XmlElement elem) : base(elem)
        {
            // Starts empty, so a response with no Schema children yields an empty list, never
            // null.
            this.Schemas = new List<string>();
            foreach (XmlElement schemaElem in elem.SelectNodes("Schema"))
            {
                // A missing Name loads as an empty string.
                this.Schemas.Add(schemaElem.GetAttribute("Name"));
            }
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc) {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ListDBSchemasResponse");

            // Schemas must be non-null here. One Schema element is written per name in list order,
            // and the xml constructor reads them back in that same order.
            foreach (string schemaName in this.Schemas)
            {
                XmlElement schemaElem = doc.CreateElement("Schema");
                schemaElem.SetAttribute("Name", schemaName);
                elem.AppendChild(schemaElem);
            }
            return elem;
        }
    }
}

/*
 * An endpoint that adds no settings of its own: construction and the shared settings are left to
 * the base class, Export only labels the element's Type, and schema compatibility is limited to
 * database and prototype schemas.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class iDB2Endpoint : Endpoint
    {
        public iDB2Endpoint(Adapter adapter)
            : base(adapter)
        {

        }

        /// <summary>
        /// The name comes first here but is passed second to the base constructor.
        /// </summary>
        public iDB2Endpoint(string name, Adapter adapter)
            : base(adapter, name)
        {

        }

        public iDB2Endpoint(Adapter adapter, XmlElement elem)
            : base(adapter, elem)
        {
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement n = base.Export(doc);

            n.SetAttribute("Type", "iDB2Endpoint");

            return n;
        }

        /// <summary>
        /// Only Database and Prototype schema types are compatible, and every other type returns
        /// false.
        /// </summary>
        public override bool IsSchemaTypeCompatible(UISchemas.SchemaType schemaType)
        {
            return
                schemaType == SchemaType.Database ||
                schemaType == SchemaType.Prototype;
        }
    }
}

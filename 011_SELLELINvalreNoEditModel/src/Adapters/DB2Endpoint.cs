/*
 * Declares an endpoint with no settings of its own. Export tags it with Type "DB2Endpoint", and it
 * accepts only Database and Prototype schema types.
 */
using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class DB2Endpoint : Endpoint
    {
        public DB2Endpoint(Adapter adapter): base(adapter)
        {
        }

        public DB2Endpoint(string name, Adapter adapter) : base(adapter, name)
        {
        }

        public DB2Endpoint(Adapter adapter, XmlElement elem) : base(adapter, elem)
        {
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "DB2Endpoint");
            return elem;
        }

        /// <summary>
        /// Only these two schema types return true; JSON and all others are rejected.
        /// </summary>
        public override bool IsSchemaTypeCompatible(UISchemas.SchemaType schemaType)
        {
            if (schemaType == UISchemas.SchemaType.Database || schemaType == UISchemas.SchemaType.Prototype)
            {
                return true;
            }
            return false;
        }
    }
}

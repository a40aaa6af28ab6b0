/*
 * Endpoint for Oracle adapters that reports the database adapter kind, exports itself with Type
 * "OracleEndpoint", and accepts only database and prototype schemas.
 */
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class OracleEndpoint : Endpoint
    {
        // Endpoint implementation
        public override AdapterType GetAdapterType()
        {
            return AdapterType.Database;
        }

        public OracleEndpoint(Adapter adapter)
            : base(adapter)
        {
        }

        public OracleEndpoint(Adapter adapter, XmlElement elem)
            : base(adapter, elem)
        {
        }

        // export
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "OracleEndpoint");
            return elem;
        }

        // Endpoint implementation
        public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            // Database schemas come from GetTableSchema and prototypes from GetPrototypeSchema;
            // every other schema type is rejected.
            if (schemaType == SchemaType.Database || schemaType == SchemaType.Prototype)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

/*
 * Database endpoint for the PostgreSQL adapter. It adds to the base endpoint only the Type
 * attribute written on export and the schema kinds it accepts, Database and Prototype.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Schemas;
using SchemaType = SELLELIN.valreNo.EditModel.UISchemas.SchemaType;

namespace SELLELIN.valreNo.EditModel.Adapters
{
	public class PostgreSqlEndpoint : Endpoint
    {
        public override AdapterType GetAdapterType()
        {
            return AdapterType.Database;
        }
        
        public PostgreSqlEndpoint(Adapter adapter) : base(adapter)
        {}
        
        /// <summary>
        /// Takes the name before the adapter, the reverse of the base constructor it calls.
        /// </summary>
        public PostgreSqlEndpoint(string name, Adapter adapter) : base(adapter, name)
        {}
        
        public PostgreSqlEndpoint(Adapter adapter, XmlElement elem) : base(adapter, elem)
        {}
        
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement result = base.Export(doc);
            result.SetAttribute("Type", "PostgreSqlEndpoint");
            return result;
        }
        
   		public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            if (schemaType == SchemaType.Database || schemaType == SchemaType.Prototype)
                return true;

            return false;
        }
    }
}

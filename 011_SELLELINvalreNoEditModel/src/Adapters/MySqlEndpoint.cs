/*
 * Describes a database endpoint on a MySQL adapter, adding only its type tag on export and the
 * schema kinds it accepts; construction and the rest of the export come from Endpoint.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class MySqlEndpoint : Endpoint
    {
        public override AdapterType GetAdapterType()
        {
            return AdapterType.Database;
        }

        public MySqlEndpoint( Adapter adapter ) : base( adapter )
        {
        }

        public MySqlEndpoint( String name, Adapter adapter ) : base( adapter, name )
        {
        }

        public MySqlEndpoint( Adapter adapter, XmlElement elem ) : base( adapter, elem )
        {
        }

        public override XmlElement Export( XmlDocument doc )
        {
            XmlElement elem = base.Export( doc );
            elem.SetAttribute( "Type", "MySqlEndpoint" );
            return elem;
        }

        public override Boolean IsSchemaTypeCompatible( SchemaType schemaType )
        {
            // Database and prototype schemas are accepted; every other schema type is refused.
            if (schemaType == SchemaType.Database || schemaType == SchemaType.Prototype)
            {
                return true;
            }

            return false;
        }
    }
}

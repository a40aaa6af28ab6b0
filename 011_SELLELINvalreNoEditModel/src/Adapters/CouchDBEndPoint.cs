/*
 * Stores a CouchDB database name for an endpoint and persists it as the DBName XML attribute,
 * tagged with Type "CouchDBEndpoint". It reports a Database adapter type, marks itself as a NoSQL
 * database, and accepts only JSON schemas.
 */
using Newtonsoft.Json;
using SELLELIN.valreNo.EditModel.Schemas;
using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class CouchDBEndpoint : Endpoint
    {
        string dbName;

        public string DBName
        {
            get { return dbName; } set { dbName = value; }
        }

        public override AdapterType GetAdapterType()
        {
            return AdapterType.Database;
        }

        public CouchDBEndpoint(Adapter adapter): base(adapter)
        {
        }

        public CouchDBEndpoint(string name, Adapter adapter) : base(adapter, name)
        {
        }

        public CouchDBEndpoint(Adapter adapter, XmlElement elem) : base(adapter, elem)
        {
            // XmlElement.GetAttribute returns an empty string, not null, when DBName is absent.
            dbName = elem.GetAttribute("DBName");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CouchDBEndpoint");
            elem.SetAttribute("DBName", dbName);
            return elem;
        }

        public override void CopySettings(Endpoint endpoint)
        {
            base.CopySettings(endpoint);
            // The cast throws unless the argument is a CouchDBEndpoint.
            CouchDBEndpoint ep = (CouchDBEndpoint)endpoint;
            dbName = ep.dbName;
        }

        public override bool IsSchemaTypeCompatible(UISchemas.SchemaType schemaType)
        {
            if (schemaType == UISchemas.SchemaType.JSON)
            {
                return true;
            }
            return false;
        }

        public override bool IsNoSQLDB
        {
            get { return true; }
        }
    }
}

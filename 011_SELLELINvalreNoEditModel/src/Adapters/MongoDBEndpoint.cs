/*
 * Holds the database name and collection that a database-type endpoint targets, and reads them
 * from and writes them to XML attributes alongside the settings the base Endpoint handles. Only
 * JSON schemas are accepted, and the endpoint reports itself as a NoSQL database.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class MongoDBEndpoint : Endpoint
    {
        private string dbName;
        private string collection;

        public string DBName
        {
            get
            {
                return dbName;
            }
            set
            {
                dbName = value;
            }
        }

        public string Collection
        {
            get
            {
                return collection;
            }
            set
            {
                collection = value;
            }
        }

        public override AdapterType GetAdapterType()
        {
            return AdapterType.Database;
        }

        /// <summary>
        /// The constructors without XML leave DBName and Collection null until they are set.
        /// </summary>
        public MongoDBEndpoint(Adapter adapter) : base(adapter)
        {
        }

        public MongoDBEndpoint(string name, Adapter adapter) : base(adapter, name)
        {
        }

        public MongoDBEndpoint(Adapter adapter, XmlElement elem) : base(adapter, elem)
        {
            // GetAttribute returns an empty string for a missing attribute, so after loading these
            // are never null.
            dbName = elem.GetAttribute("DBName");
            collection = elem.GetAttribute("Collection");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement element = base.Export(doc);
            element.SetAttribute("Type", "MongoDBEndpoint");
            element.SetAttribute("DBName", dbName);
            element.SetAttribute("Collection", collection);
            return element;
        }

        public override void CopySettings(Endpoint endpoint)
        {
            base.CopySettings(endpoint);

            // The cast throws if the source endpoint is of another type.
            MongoDBEndpoint ep = (MongoDBEndpoint)endpoint;
            dbName = ep.dbName;
            collection = ep.collection;
        }

        public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            if (schemaType == SchemaType.JSON)
            {
                return true;
            }
            return false;
        }

        public override bool IsNoSQLDB
        {
            get => true;
        }
    }
}

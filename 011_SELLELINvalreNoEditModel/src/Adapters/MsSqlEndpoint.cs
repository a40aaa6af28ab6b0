/*
 * Represents a SQL Server endpoint on an adapter. It reports the Database adapter type, tags its
 * exported XML with Type "MsSqlEndpoint", and accepts Database and Prototype schemas.
 */
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class MsSqlEndpoint : Endpoint
    {
        public override AdapterType GetAdapterType()
        {
            return AdapterType.Database;
        }

        #region Constructor

        public MsSqlEndpoint(Adapter adapter) : base(adapter) { }

        public MsSqlEndpoint(string name, Adapter adapter) : base(adapter, name) { }
        #endregion

        #region Importing and Exporting
        public MsSqlEndpoint(Adapter adapter, XmlElement elem) : base(adapter, elem) { }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "MsSqlEndpoint");
            return elem;
        }
        #endregion

        /// <summary>
        /// Microsoft Sqlserver supports DB and Prototype (Stored procedures). 
        /// </summary>
        public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            // Every other schema type is rejected for this endpoint.
            if (schemaType == SchemaType.Database || schemaType == SchemaType.Prototype)
            {
                return true;
            }
            return false;
        }
    }
}

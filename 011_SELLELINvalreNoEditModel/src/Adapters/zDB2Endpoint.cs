/*
 * An endpoint with no settings of its own beyond the base Endpoint. Its constructors pass straight
 * through, Export adds only the Type attribute naming the class, and it accepts only Database and
 * Prototype schemas.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class zDB2Endpoint : Endpoint
    {
        public zDB2Endpoint(Adapter adapter)
            : base(adapter)
        {

        }

        /// <summary>
        /// The base constructor takes the adapter first, so the arguments are passed in the
        /// opposite order to this signature.
        /// </summary>
        public zDB2Endpoint(string name, Adapter adapter)
            : base(adapter, name)
        {

        }

        public zDB2Endpoint(Adapter adapter, XmlElement elem)
            : base(adapter, elem)
        {
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement n = base.Export(doc);

            n.SetAttribute("Type", "zDB2Endpoint");

            return n;
        }

        public override bool IsSchemaTypeCompatible(UISchemas.SchemaType schemaType)
        {
            return
                schemaType == SchemaType.Database ||
                schemaType == SchemaType.Prototype;
        }
    }
}

/*
 * Represents an endpoint on an Access adapter: it reports the Database adapter type, marks its
 * exported XML element as AccessEndpoint and accepts only the Database schema type.
 */
using System;
using System.Windows.Controls;
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;
using static SELLELIN.valreNo.EditModel.Util;

namespace SELLELIN.valreNo.EditModel.Adapters {
    public class AccessEndpoint : Endpoint {
        public override AdapterType GetAdapterType() { return AdapterType.Database; }

        public AccessEndpoint(Adapter adapter)
            : base(adapter) { }

        public AccessEndpoint(string name, Adapter adapter) : base(adapter, name) { }

        public AccessEndpoint(Adapter adapter, XmlElement elem) : base(adapter, elem) { }

        public override XmlElement Export(XmlDocument doc) {
            XmlElement res = base.Export(doc);

            // SetAttribute replaces any Type value that base.Export already wrote.
            res.SetAttribute("Type", "AccessEndpoint");

            return res;
        }

        public override bool IsSchemaTypeCompatible(SchemaType schemaType) {
            if (schemaType == SchemaType.Database)
                return true;
            return false;
        }
    }
}

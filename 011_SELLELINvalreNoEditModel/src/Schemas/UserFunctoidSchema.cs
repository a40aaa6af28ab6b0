using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Functoids;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Schemas
{
    /// <summary>
    /// The input schema of a user functoid's parameter map: one entry per functoid input.
    /// </summary>
    public class UserFunctoidSchema : Schema
    {
        public override SchemaType SchemaType
        {
            get { return SchemaType.Generic; }
        }

        public UserFunctoidSchema(UserFunctoid functoid)
            : base(functoid.Name)
        {
            foreach (FunctoidParm input in functoid.Inputs)
            {
                Entries.Add(new UserFunctoidSchemaEntry(input));
            }
        }

        public override BFDocument GetDocument(Schema inputSchema, BFDocument doc, Map map, Dictionary<string, object> mappingContext, out List<string> errors)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// One input of a user functoid; its value is read from the parameter values the functoid was
    /// called with.
    /// </summary>
    public class UserFunctoidSchemaEntry : SchemaEntry
    {
        private DataType type;

        public override DataType Type
        {
            get { return type; }
            set { type = value; }
        }

        public UserFunctoidSchemaEntry(FunctoidParm parm)
            : base(parm.Name, parm.Type)
        {
        }

        public override object GetData(BFDocument doc)
        {
            return ((Dictionary<string, object>)doc.Data)[Name];
        }
    }
}

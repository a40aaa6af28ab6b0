using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// Summary description for UIDB2DBSchema.
    /// </summary>
    public class UIDB2DBSchema : UIDBSchema
    {
        /// <summary>
        /// Create a new instance of UIDB2DBSchema.
        /// </summary>
        public UIDB2DBSchema()
            : base()
        {
            Init();
        }

        /// <summary>
        /// Create a new instance of UIDB2DBSchema with the specified name.
        /// </summary>
        /// <param name="name"></param>
        public UIDB2DBSchema(Project project, String name)
            : base(project, name)
        {
            Init();
        }

        /// <summary>
        /// Create a new instance of UIDB2DBSchema with the specified name.
        /// </summary>
        /// <param name="name"></param>
        public UIDB2DBSchema(UISchema other)
            : base(other)
        {
            Init();
        }

        /// <summary>
        /// Create a new instance of UIDB2DBSchema from saved information.
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="elem"></param>
        public UIDB2DBSchema(ConfigObjectFactory factory, XmlElement elem)
            : base()
        {
            Init();
            Import(factory, elem);
        }

        /// <summary>
        /// Create a DB2 Schema out of a collection of tables provided.
        /// </summary>
        /// <param name="tables">Collection of UITableTables.</param>
        public UIDB2DBSchema(IEnumerable<UITableSchema> tables)
        {
            // Tables are attached through AddChild as they are passed, without being copied.
            Init();
            foreach (var table in tables)
            {
                AddChild(table);
            }
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Windows;
using System.Data;
using ParameterDirection = System.Data.ParameterDirection;
using System.Linq;

using log4net;

using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// an IBM DB2 UI schema for an "DB2 IBM.Data.DB2" database table
    /// </summary>
    public class UIiDB2DBSchema : UIDBSchema
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public UIiDB2DBSchema()
        {
            // Init comes from the base class. Every constructor calls it so all creation paths
            // share the same defaults.
            Init();
        }

        /// <summary>
        /// constructor that initializes a name and Project
        /// </summary>
        /// <param name="project">Parent Project who contains this object</param>
        /// <param name="name">name of the object</param>
        public UIiDB2DBSchema(Project project, string name) : base(project, name)
        {
            Init();
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="other">the other object to copy from</param>
        public UIiDB2DBSchema(UISchema other)
            : base(other)
        {
            Init();
        }

        /// <summary>
        /// constructor that initializes from an Xml Element
        /// </summary>
        /// <param name="elem">the Xml element of the tag containing initialization info</param>
        public UIiDB2DBSchema(ConfigObjectFactory factory, XmlElement elem)
        {
            // Init runs before Import so the imported values win over the defaults.
            Init();
            Import(factory, elem); 
        }

        /// <summary>
        /// constructor that takes a table enumaration
        /// </summary>
        /// <param name="tables">an enumaration of tables to be included in this schema></param>
        public UIiDB2DBSchema(IEnumerable<UITableSchema> tables)
        {
            Init();
            // Tables become children in enumeration order. An empty sequence leaves the schema
            // with no children.
            foreach (UITableSchema table in tables)
            {
                AddChild(table);
            }
        }
    }// Class UIiDB2DBSchema

////////////////////////////////////////////////////////////////////////////////////////////////////


}// namespace SELLELIN.valreNo.EditModel

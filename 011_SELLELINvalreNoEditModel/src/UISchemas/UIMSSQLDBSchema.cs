using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Data.SqlClient;
using System.Windows;

using log4net;

using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    public class UIMSSQLDBSchema : UIDBSchema
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public UIMSSQLDBSchema()
        {
            // Every constructor calls Init so all creation paths share the same defaults.
            Init();
        }

        /// <summary>
        /// constructor that initializes a name and Project
        /// </summary>
        /// <param name="project">Parent Project who contains this object</param>
        /// <param name="name">name of the object</param>
        public UIMSSQLDBSchema(Project project, string name) : base(project, name)
        {
            Init();
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="other">the other object to copy from</param>
        public UIMSSQLDBSchema(UISchema other) : base(other)
        {
            Init();
        }

        /// <summary>
        /// constructor that initializes from an Xml Element
        /// </summary>
        /// <param name="elem">the Xml element of the tag containing initialization info</param>
        public UIMSSQLDBSchema(ConfigObjectFactory factory, XmlElement elem)
        {
            Init();
            // Init runs before Import so the imported values win over the defaults.
            Import(factory, elem);
        }

        /// <summary>
        /// constructor that takes a table enumaration
        /// </summary>
        /// <param name="tables">an enumaration of tables to be included in this schema></param>
        public UIMSSQLDBSchema(IEnumerable<UITableSchema> tables)
        {
            Init();
            // Tables become children in enumeration order. An empty sequence leaves no children.
            foreach (UITableSchema table in tables)
            {
                AddChild(table);
            }
        }
    } // class UIMSSQLDBSchema
} // namespace SELLELIN.valreNo.EditModel.UISchemas

using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Windows;
using System.Data.SqlClient;

using log4net;

using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// The UI representation of an MS SQL stored procedure group schema 
    /// for the re-flection enabled stored procedures on an MS SQL connection
    /// </summary>
    public class UIMSSQLPrototypeGroup : UIPrototypeGroup
    {
        /// <summary>
        /// default constructor 
        /// </summary>
        public UIMSSQLPrototypeGroup()
        {
            // Every constructor calls Init so all creation paths share the same defaults.
            Init();
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Constructor that initializes the basic information from the parent connection
        /// and create all children UISchema objects for it
        /// </summary>
        /// <param name="project">Project object where this object belongs to</param>
        /// <param name="name">name of the prototype group</param>
        public UIMSSQLPrototypeGroup(Project project, string name):base(project, name)
        {
            Init();
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// constructor that initializes from an Xml Element
        /// </summary>
        /// <param name="elem">the Xml element of the tag containing initialization info</param>
        public UIMSSQLPrototypeGroup(ConfigObjectFactory factory, XmlElement elem)
        {
            Init();
            // Init runs before Import so the imported values win over the defaults.
            Import(factory, elem) ;
        }

        /// <summary>
        /// Constructor that initializes from an MS SQL Connection instance and the prototype enumeration.
        /// </summary>
        /// <param name="connection">MS SQL server connection</param>
        /// <param name="prototypes">list of prototypes to create from</param>
        public UIMSSQLPrototypeGroup(SqlConnection connection, IEnumerable<UIPrototypeSchema> prototypes)
        {
            // Prototypes become children in enumeration order. An empty sequence leaves the group
            // with no children.
            Init();
            foreach(UIPrototypeSchema prototype in prototypes)
            {
                AddChild(prototype);
            }
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">the object to copy from</param>
        public UIMSSQLPrototypeGroup(UISchema other)
            : base(other)
        {
            // Init runs after the base copy, so its defaults replace any copied separator or type
            // values.
            Init();
        }
    } // class UIMSSQLPrototypeGroup
} // namespace SELLELIN.valreNo.EditModel.UISchemas

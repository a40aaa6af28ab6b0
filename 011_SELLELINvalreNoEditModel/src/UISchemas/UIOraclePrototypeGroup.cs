using Oracle.ManagedDataAccess.Client;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;


namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// The UI representation of an Oracle stored procedure group schema 
    /// for the re-flection enabled stored procedures on an Oracle connection
    /// </summary>
    public class UIOraclePrototypeGroup : UIPrototypeGroup
    {
        /// <summary>
        /// default constructor 
        /// </summary>
        public UIOraclePrototypeGroup()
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
        public UIOraclePrototypeGroup(Project project, string name)
            : base(project, name)
        {
            Init();
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// constructor that initializes from an Xml Element
        /// </summary>
        /// <param name="elem">the Xml element of the tag containing initialization info</param>
        public UIOraclePrototypeGroup(ConfigObjectFactory factory, XmlElement elem)
        {
            Init();
            // Init runs before Import so the imported values win over the defaults.
            Import(factory, elem);
        }

        /// <summary>
        /// Constructor that initializes from an Oracle Connection instance and the prototype enumeration.
        /// </summary>
        /// <param name="connection">Oracle server connection</param>
        /// <param name="prototypes">list of prototypes to create from</param>
        public UIOraclePrototypeGroup(OracleConnection connection, IEnumerable<UIPrototypeSchema> prototypes)
        {
            Init();
            // Prototypes become children in enumeration order. An empty sequence leaves no
            // children.
            foreach (UIPrototypeSchema prototype in prototypes)
            {
                AddChild(prototype);
            }
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">the object to copy from</param>
        public UIOraclePrototypeGroup(UISchema other)
            : base(other) 
        {
            // Init runs after the base copy, so its defaults replace any copied separator or type
            // values.
            Init();
        }
    }//class UIOraclePrototypeGroup
}// namespace SELLELIN.valreNo.EditModel

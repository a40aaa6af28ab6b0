using IBM.Data.DB2;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;


namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// The UI representation of an PostgreSql stored procedure group schema 
    /// for the re-flection enabled stored procedures on an PostgreSql connection
    /// </summary>
    public class UIDB2PrototypeGroup : UIPrototypeGroup
    {
        /// <summary>
        /// default constructor 
        /// </summary>
        public UIDB2PrototypeGroup()
        {
            // Every constructor calls Init so all creation paths share the same defaults.
            Init();
        }

        /// <summary>
        /// Constructor that initializes the basic information from the parent connection
        /// and create all children UISchema objects for it
        /// </summary>
        /// <param name="project">Project object where this object belongs to</param>
        /// <param name="name">name of the prototype group</param>
        public UIDB2PrototypeGroup(Project project, string name)
            : base(project, name)
        {
            Init();
        }

        /// <summary>
        /// constructor that initializes from an Xml Element
        /// </summary>
        /// <param name="elem">the Xml element of the tag containing initialization info</param>
        public UIDB2PrototypeGroup(ConfigObjectFactory factory, XmlElement elem)
        {
            Init();
            // Init runs before Import so the imported values win over the defaults.
            Import(factory, elem);
        }

        /// <summary>
        /// Constructor that initializes from an PostgreSql Connection instance and the prototype enumeration.
        /// </summary>
        /// <param name="connection">PostgreSql server connection</param>
        /// <param name="prototypes">list of prototypes to create from</param>
        public UIDB2PrototypeGroup(DB2Connection connection, IEnumerable<UIPrototypeSchema> prototypes)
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
        public UIDB2PrototypeGroup(UISchema other)
            : base(other)
        {
            // Init runs after the base copy, so its defaults replace any copied separator or type
            // values.
            Init();
        }
    }
}

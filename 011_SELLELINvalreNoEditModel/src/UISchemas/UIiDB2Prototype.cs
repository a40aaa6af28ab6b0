using System.Xml;
using System.Windows;

using log4net;

using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.EditCommands;


namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// The UI representation of an IBM IDB2 stored procedure schema 
    /// for the re-flection enabled stored procedure
    /// </summary>
    public class UIiDB2Prototype : UIPrototypeSchema
    {
        /// <summary>
        /// Constructor that initializes the basic information from the parent connection
        /// and create all parameter children UISchema objects for it
        /// </summary>
        /// <param name="project">Project object where this object belongs to</param>
        /// <param name="name">name of the prototype</param>
        /// <param name="procName">name of the stored procedure</param>
        public UIiDB2Prototype(Project project, string name, string procName)
            : base(project, name, procName, "")
        { }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// constructor that initializes from an Xml Element
        /// </summary>
        /// <param name="elem">the Xml element of the tag containing initialization info</param>
        public UIiDB2Prototype(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem)
        { }

        /// <summary>
        /// SchemaType is set after the base export, so this value replaces any SchemaType the base
        /// wrote and names this type in the saved XML.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("SchemaType", "UIiDB2Prototype");
            return elem;
        }
    } // class UIiDB2Prototype
} // namespace SELLELIN.valreNo.EditModel.UISchemas

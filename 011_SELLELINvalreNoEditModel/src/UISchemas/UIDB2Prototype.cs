/*
 * Defines a DB2 prototype schema that passes an empty final argument to the base constructor and,
 * on export, marks the saved element's SchemaType as UIDB2Prototype.
 */
using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// Summary description for UIDB2Prototype.
    /// </summary>
    public class UIDB2Prototype : UIPrototypeSchema
    {
        public UIDB2Prototype(Project project, String name, String procName)
            : base(project, name, procName, "")
        {
        }

        public UIDB2Prototype(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);

            // This overwrites whatever SchemaType the base export wrote.
            elem.SetAttribute("SchemaType", "UIDB2Prototype");
            return elem;
        }
    }
}

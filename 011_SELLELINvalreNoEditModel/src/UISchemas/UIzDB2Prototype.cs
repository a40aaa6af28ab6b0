namespace SELLELIN.valreNo.EditModel.UISchemas {
    using System;
    using System.Xml;
    using SELLELIN.valreNo.EditModel.Schemas;
    using SELLELIN.valreNo.EditModel.EditCommands;


    /// <summary>
    /// Represents a schema in the a project.
    /// </summary>
    public class UIzDB2Prototype : UIPrototypeSchema {


        /// <summary>
        /// Creates a new instance of <see cref="UIzDB2Prototype"/> class with the given project and name.
        /// </summary>
        public UIzDB2Prototype(Project project, String name, String procName) : base(project, name, procName, "") {
        }


        /// <summary>
        /// Creates a new instance of <see cref="UIzDB2Prototype"/> class from another 
        /// schema object - which can be specified as a regular, or runtime schema.
        /// </summary>
        public UIzDB2Prototype(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem) {
        }


        /// <summary>
        /// Converts this object to an XML element.
        /// </summary>
        /// <returns>The exported element.</returns>
        public override XmlElement Export(XmlDocument doc) {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("SchemaType", "UIzDB2Prototype");
            return elem;
        }
    }
}

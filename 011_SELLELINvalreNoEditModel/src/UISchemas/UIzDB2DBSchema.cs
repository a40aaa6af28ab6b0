namespace SELLELIN.valreNo.EditModel.UISchemas {
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using SELLELIN.valreNo.EditModel.Schemas;
    using SELLELIN.valreNo.EditModel.EditCommands;
    using System.Linq;
    using SELLELIN.valreNo.EditModel;
    using SELLELIN.valreNo.EditModel.Visitors;


    /// <summary>
    /// Represents a schema in the a project.
    /// </summary>
    public class UIzDB2DBSchema : UIDBSchema {
    
    
        /// <summary>
        /// Creates a new instance of <see cref="UIDBSchema"/> class.
        /// </summary>
        public UIzDB2DBSchema() {
            // Init runs in every constructor, so each construction path gets the same defaults.
            Init();
        }


        /// <summary>
        /// Creates a new instance of <see cref="UIDBSchema"/> class with the given project and name.
        /// </summary>
        public UIzDB2DBSchema(Project project, String name) : base(project, name) {
            Init();
        }


        /// <summary>
        /// Creates a new instance of <see cref="UIDBSchema"/> class from another 
        /// schema object - which can be specified as a regular, or runtime schema.
        /// </summary>
        public UIzDB2DBSchema(UISchema other) : base(other) {
            Init();
        }


        /// <summary>
        /// Creates a new instance of <see cref="UIDBSchema"/> class from indicated XML
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="elem"></param>
        public UIzDB2DBSchema(ConfigObjectFactory factory, XmlElement elem) {
            Init();
            // Defaults are set before Import so values read from the XML replace them.
            Import(factory, elem);
        }

        /// <summary>
        /// Creates a new instance of <see cref="UIzDB2DBSchema"/> class with the given set of tables.
        /// </summary>
        /// <param name="tables">The tables to add.</param>
        public UIzDB2DBSchema(IEnumerable<UITableSchema> tables) {
            Init();
            foreach (var table in tables) {
                AddChild(table);
            }
        }
    }
}

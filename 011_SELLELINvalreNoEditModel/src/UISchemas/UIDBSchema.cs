using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// Summary description for UIDBSchema.
    /// </summary>
    public class UIDBSchema : UISchema
    {
        /// <summary>
        /// Create a new instance of UIDBSchema.
        /// </summary>
        public UIDBSchema()
            : base()
        {
            // Database schemas hold UITableSchema children.
            Init();
        }

        /// <summary>
        /// Create a new instance of UIDBSchema with the specified name.
        /// </summary>
        /// <param name="name"></param>
        public UIDBSchema(Project project, String name)
            : base(project, name)
        {
            Init();
        }

        /// <summary>
        /// Create a new instance of UIDBSchema with the specified name.
        /// </summary>
        /// <param name="name"></param>
        public UIDBSchema(UISchema other)
            : base(other)
        {
            Init();
        }

        /// <summary>
        /// Create a new instance of UIDBSchema from saved information.
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="elem"></param>
        public UIDBSchema(ConfigObjectFactory factory, XmlElement elem)
            : base()
        {
            Init();
            Import(factory, elem);
        }

        protected void Init()
        {
            PathSeparator = "\\";
            SchemaType = SchemaType.Database;
        }

        /// <summary>
        /// Exports this object to an XML element.
        /// </summary>
        /// <param name="doc">The XML Document that will export this object.</param>
        /// <returns>The exported XML Element.</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);

            elem.SetAttribute("SchemaType", "UIDBSchema");
            return elem;
        }

        //********** IncomingData methods

        protected override Schema GenerateRuntimeSchema()
        {
            return new DBSchema(Name);
        }

        protected override UISchema GenerateChild()
        {
            return new UITableSchema();
        }

        protected override UISchema GenerateChild(UISchema other)
        {
            return new UITableSchema(other);
        }

        /// <summary>
        /// Check if this <see cref="UISchema"/> has a definition that resolves to the passed in schema.
        /// </summary>
        /// <param name="uiSchemaPath">The path and name of the <see cref="UISchema"/> to check for references to.</param>
        public override bool UISchemaInUse(string uiSchemaPath, List<NeedsEditInfo> usedByList)
        {
            bool result = false;
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    // Every child is visited without stopping at the first match, so usedByList
                    // collects all uses.
                    if (child.UISchemaInUse(uiSchemaPath, usedByList))
                    {
                        result = true;
                    }
                }
            }
            return (result);
        }

        public override bool InUse(UIConfig config, List<NeedsEditInfo> usedByList)
        {
            bool result = false;
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    // Each child table is checked for uses across the whole configuration, not
                    // just within this schema.
                    if (config.UISchemaInUse(child.Project.Name, child.Path, usedByList))
                    {
                        result = true;
                    }
                }
            }
            return result;
        }


        //********** Built-In Schema Methods

        public override SELLELIN.valreNo.EditModel.EditCommands.CompositeEditCommand GetSchemaUpdateEdits(UIConfig config)
        {
            DBSchemaReconfigureVisitor visitor = new DBSchemaReconfigureVisitor(config, this);
            config.accept(visitor);
            return (visitor.compositeCmd);
        }
    }
}

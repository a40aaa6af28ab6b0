using System;
using System.Data;
using System.Xml;
using log4net;
using System.Linq;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Windows;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// Driver-level schema with automation paths. Its Data cannot be set, and its children are
    /// UITagSchema without a DevSchema.
    /// </summary>
    public class UIDrvSchema : UISchema
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public UIDrvSchema()
        {
            Init();
        }

        /// <summary>
        /// constructor that initializes a name and Project
        /// </summary>
        /// <param name="project">Parent Project who contains this object</param>
        /// <param name="name">name of the object</param>
        public UIDrvSchema(Project project, string name) : base(project, name)
        {
            Init();
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="other">the other object to copy from</param>
        public UIDrvSchema(UISchema other) : base(other)
        {
            Init();
        }

        /// <summary>
        /// constructor that initializes from an Xml Element
        /// </summary>
        /// <param name="elem">the Xml element of the tag containing initialization info</param>
        public UIDrvSchema(ConfigObjectFactory factory, XmlElement elem)
        {
            // Init runs before Import, so values read by Import can replace the defaults.
            Init();
            Import(factory, elem);
        }

        /// <summary>
        /// initializes all common members
        /// </summary>
        private void Init()
        {
            PathSeparator = @"\";
            SchemaType = SchemaType.Automation;
        }

        /// <summary>
        /// exports this UIDrvSchema to and XML element
        /// </summary>
        /// <param name="doc">the XmlDocument to use for data export</param>
        /// <returns>the XmlElement that was created</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("SchemaType", "UIDrvSchema");

            return elem;
        }

        /// <summary>
        /// gets or sets the SchemaEntry that contains this UIConfigObjectEntry in the framework of Schema/SchemaEntry.
        /// </summary>
        public override SchemaEntry Data
        {
            get
            {
                return base.Data;
            }

            set
            {
                // The setter always throws. Data can only be read on this type.
                throw new System.NotSupportedException("No data should be used for UIDevSchema.");
            }
        }

        /// <summary>
        /// This is not supported as runtime schemas are generated from UIAutomationSchema, not UIDrvSchema.
        /// </summary>
        /// <returns>nothing because an exception is thrown.</returns>
        protected override Schema GenerateRuntimeSchema()
        {
            throw new NotSupportedException("Generate runtime schemas from UIAutomationSchema, not UIDrvSchema.");
        }

        /// <summary>
        /// creates a child UITagSchema.
        /// </summary>
        /// <returns>new UI tag.</returns>
        protected override UISchema GenerateChild()
        {
            // Unlike UIDevSchema, DevSchema is not set on the child.
            return new UITagSchema();
        }

        /// <summary>
        /// creates a child UITagSchema as a copy of another.
        /// </summary>
        /// <returns>new child UISchema that is a copy of another.</returns>
        protected override UISchema GenerateChild(UISchema other)
        {
            return new UITagSchema(other);
        }
    } // class UIDrvSchema

} // namespace SELLELIN.valreNo.EditModel.UISchemas

/*
 * Adapts a UI schema node to binary message data. It accepts only BinarySchemaEntry data, passes
 * its UIRootBinarySchema to every child it creates, and builds a runtime BinarySchema from its
 * name alone. It offers the TIMESTAMP and SEQUENCENO macros on top of the general ones. It gathers
 * schema update edits with a bidirectional reconfigure visitor.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    public class UIBinarySchema : UISchema
    {
        public UIBinarySchema()
            : base()
        {
            Init();
        }

        public UIBinarySchema(Project project, string name)
            : base(project, name)
        {
            Init();
        }

        /// <summary>
        /// data.Name is read before the base constructor runs, so a null data throws, and Data is
        /// assigned only after Init.
        /// </summary>
        public UIBinarySchema(Project project, BinarySchemaEntry data)
            : base(project, data.Name)
        {
            Init();
            this.Data = data;
        }

        public UIBinarySchema(UISchema other)
            : base(other)
        {
            Init();
        }

        /// <summary>
        /// Init runs before Import, so saved values replace the defaults.
        /// </summary>
        public UIBinarySchema(ConfigObjectFactory factory, XmlElement elem)
        {
            Init();
            Import(factory, elem);
        }

        void Init()
        {
            PathSeparator = "\\";
            SchemaType = SchemaType.Binary;
            SetDefaultSort(null);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);

            // Only SchemaType is overwritten on the base element, which marks it as this subclass.
            elem.SetAttribute("SchemaType", "UIBinarySchema");
            return elem;
        }

        public UIRootBinarySchema Root
        {
            get { return root; }
            internal set { root = value; }
        }

        public override SchemaEntry Data
        {
            get
            {
                return base.Data;
            }
            set
            {
                // Values of any other type, and null, are ignored without error.
                if (value is BinarySchemaEntry)
                {
                    base.Data = value;
                }
            }
        }

        public String TypeDisplay
        {
            get
            {
                // Struct types show their struct name, and other types show the BaseType enum
                // name, such as INT32.
                if (Data.Type.BaseType == Config.BaseType.STRUCT)
                {
                    return (Data.Type.StructName);
                }
                else
                {
                    return (Data.Type.BaseType.ToString());
                }
            }
        }

        //********** IncomingData methods

        protected override Schema GenerateRuntimeSchema()
        {
            // Unlike the ASCII variant, no root settings are read, so this works even while Root
            // is null.
            return new BinarySchema(Name);
        }

        protected override UISchema GenerateChild()
        {
            // Each child shares this node's Root, so the whole tree refers to one root object.
            return new UIBinarySchema() { Root = this.Root };
        }

        protected override UISchema GenerateChild(UISchema other)
        {
            return new UIBinarySchema(other) { Root = this.Root };
        }

        public UIBinarySchema CreateChild(Project project, BinarySchemaEntry data)
        {
            return new UIBinarySchema(project, data) { Root = this.Root };
        }

        protected void CreateBinarySchemaEntry(Project project, BinarySchemaEntry entry)
        {
            UIBinarySchema uiSchema = CreateChild(project, entry);
            // The child is built with the shared Root before AddChild attaches it.
            AddChild(uiSchema);
        }

        //********** Macro Methods

        public override ObsConfigObjCollection<MacroEntry> GetInputMacros()
        {
            // Returns the general input macros plus TIMESTAMP and SEQUENCENO, both with direction
            // Output.
            ObsConfigObjCollection<MacroEntry> macros = Macro.GetInputMacros();

            MacroEntry macro = new MacroEntry();
            macro.Name = "TIMESTAMP";
            macro.Direction = System.Data.ParameterDirection.Output;
            macro.Type = new DataType(Config.BaseType.DATETIME);
            macro.Description = "The time that the trigger fired.";
            macros.Add(macro);

            macro = new MacroEntry();
            macro.Name = "SEQUENCENO";
            macro.Direction = System.Data.ParameterDirection.Output;
            macro.Type = new DataType(Config.BaseType.INT32);
            macro.Description = "The sequnce number of the message.";
            macros.Add(macro);

            return (macros);
        }

        public override ObsConfigObjCollection<MacroEntry> GetOutputMacros()
        {
            ObsConfigObjCollection<MacroEntry> macros = Macro.GetOutputMacros();

            // SEQUENCENO appears here with direction Input, the reverse of its entry among the
            // input macros.
            MacroEntry macro = new MacroEntry();
            macro.Name = "SEQUENCENO";
            macro.Direction = System.Data.ParameterDirection.Input;
            macro.Type = new DataType(Config.BaseType.INT32);
            macro.Description = "The sequnce number of the message.";
            macros.Add(macro);

            return (macros);
        }


        public override bool IsMacro(String macroName)
        {
            // Only these two names count, and the general macros are not checked.
            if (macroName == "SEQUENCENO" || macroName == "TIMESTAMP")
            {
                return true;
            }
            return false;
        }


        //********** Built-In Schema Methods

        public override SELLELIN.valreNo.EditModel.EditCommands.CompositeEditCommand GetSchemaUpdateEdits(UIConfig config)
        {
            // The visitor walks the config through accept, and the edits it collects in
            // compositeCmd are returned.
            BiDirectionalSchemaReconfigureVisitor visitor = new BiDirectionalSchemaReconfigureVisitor(config, this);
            config.accept(visitor);
            return (visitor.compositeCmd);
        }

        //********** Member Variables

        UIRootBinarySchema root = null;
    }
}

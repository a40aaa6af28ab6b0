/*
 * Adapts a UI schema node to ASCII message data. It accepts only AsciiSchemaEntry data, passes one
 * UIRootAsciiSchema to every child it creates, and builds a runtime AsciiSchema whose format and
 * delimiter come from that root, plus the template for FixedLength. Root is assigned after
 * construction through the internal setter, so GenerateRuntimeSchema, AddEntryToSchema and
 * IsInputSchema need it set before they run. Each constructor calls Init, and the XML constructor
 * calls Import after Init so saved values replace the defaults.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    public class UIAsciiSchema : UISchema
    {
        public UIAsciiSchema()
            : base()
        {
            Init();
        }

        public UIAsciiSchema(Project project, string name)
            : base(project, name)
        {
            Init();
        }

        /// <summary>
        /// data.Name is read before the base constructor runs, so a null data throws before Init is
        /// reached.
        /// </summary>
        public UIAsciiSchema(Project project, AsciiSchemaEntry data)
            : base(project, data.Name)
        {
            // Init runs before Data is assigned, and the Data setter below keeps the value only
            // when it is an AsciiSchemaEntry.
            Init();
            this.Data = data;
        }

        public UIAsciiSchema(UISchema other)
            : base(other)
        {
            Init();
        }

        public UIAsciiSchema(ConfigObjectFactory factory, XmlElement elem)
        {
            Init();
            Import(factory, elem);
        }

        void Init()
        {
            PathSeparator = "\\";
            SchemaType = SchemaType.ASCII;
            SetDefaultSort(null);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);

            // The base element is kept and only its SchemaType attribute is overwritten, which
            // marks the saved element as this subclass.
            elem.SetAttribute("SchemaType", "UIAsciiSchema");
            return elem;
        }

        public UIRootAsciiSchema Root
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
                // Any other value, including null, is ignored without error, and the previous Data
                // stays in place.
                if (value is AsciiSchemaEntry)
                {
                    base.Data = value;
                }
            }
        }

        public String TypeDisplay
        {
            get
            {
                // Struct types show their struct name, and every other type shows its BaseType
                // enum name, for example INT32.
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
            // The constructor reads root.FormatType, so Root must be set before a runtime schema
            // is generated.
            AsciiSchema schema = new AsciiSchema(Name, root.FormatType);
            // A template is copied only for the FixedLength format; the delimiter is copied for
            // every format.
            if (root.FormatType == AsciiSchemaType.FixedLength)
            {
                schema.Template = Root.Template;
            }
            schema.FormatType = Root.FormatType;
            schema.Delimiter = Root.Delimiter;
            return (schema);
        }

        public override void AddEntryToSchema(UISchema entry)
        {
            // For FixedLength schemas, entries are never added to the runtime schema; the template
            // is used instead.
            if (root.FormatType != AsciiSchemaType.FixedLength)
            {
                // The runtime schema gets the object returned by Clone rather than the UI node's
                // own Data.
                AddDataEntryToSchema(entry, entry.Data.Clone() as SchemaEntry);
            }
        }

        protected override UISchema GenerateChild()
        {
            // Each child gets this node's Root, so every node in one tree reads format settings
            // from the same root object.
            return new UIAsciiSchema() { Root = this.Root };
        }

        protected override UISchema GenerateChild(UISchema other)
        {
            return new UIAsciiSchema(other) { Root = this.Root };
        }

        public UIAsciiSchema CreateChild(Project project, AsciiSchemaEntry data)
        {
            return new UIAsciiSchema(project, data) { Root = this.Root };
        }


        protected void CreateAsciiSchemaEntry(Project project, AsciiSchemaEntry entry)
        {
            UIAsciiSchema uiSchema = CreateChild(project, entry);
            // The child is built with the shared Root before AddChild attaches it.
            AddChild(uiSchema);
        }

        //********** Macro Methods

        public override ObsConfigObjCollection<MacroEntry> GetInputMacros()
        {
            // Starts from the general input macros and appends TIMESTAMP and SEQUENCENO, both with
            // direction Output.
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

            // SEQUENCENO is added here with direction Input, the reverse of its direction in
            // GetInputMacros.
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
            // Only the two names appended above count, and the general macros from Macro are not
            // checked here, unlike UIAutomationSchema.IsMacro.
            if (macroName == "SEQUENCENO" || macroName == "TIMESTAMP")
            {
                return true;
            }
            return false;
        }

        //********** Built-In Schema Methods

        public override SELLELIN.valreNo.EditModel.EditCommands.CompositeEditCommand GetSchemaUpdateEdits(UIConfig config)
        {
            // The visitor walks the whole config through accept, and the edits it gathers in
            // compositeCmd are the result.
            BiDirectionalSchemaReconfigureVisitor visitor = new BiDirectionalSchemaReconfigureVisitor(config, this);
            config.accept(visitor);
            return (visitor.compositeCmd);
        }

        /// <summary>
        /// Gets whether this schema is used for incoming data.
        /// </summary>
        public override bool IsInputSchema
        {
            get
            {
                // A FixedLength schema is not treated as an input schema. Throws if root is null.
                return (root.FormatType != AsciiSchemaType.FixedLength);
            }
        }

        //********** Member Variables
        
        UIRootAsciiSchema root = null;
    }
}

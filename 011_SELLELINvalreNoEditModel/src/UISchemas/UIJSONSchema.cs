using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.Windows;

using log4net;

using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Visitors;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using System.Linq;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// Node of a JSON schema tree. Children created through GenerateChild or CreateChild share this
    /// node's Root and jsonOptions.
    /// </summary>
    public class UIJSONSchema : UISchema
    {
        private UIRootJSONSchema root;
        /// <summary>
        /// Passed to the runtime JSONSchema and saved as the JSONOptions attribute.
        /// </summary>
        private uint jsonOptions;

        /// <summary>
        /// default constructor
        /// </summary>
        public UIJSONSchema(uint jsonOptions)
        {
            this.jsonOptions = jsonOptions;
            Init();
        }

        /// <summary>
        /// constructor that initializes a name and Project
        /// </summary>
        /// <param name="project">Parent Project who contains this object</param>
        /// <param name="name">name of the object</param>
        public UIJSONSchema(Project project, string name)
            : base(project, name)
        {
            // This constructor leaves jsonOptions at 0.
            Init();
        }

        /// <summary>
        /// constructor that initializes a name and Project
        /// </summary>
        /// <param name="project">Parent Project who contains this object</param>
        /// <param name="data">the JSON entry whose name is used</param>
        public UIJSONSchema(Project project, JSONSchemaEntry data, uint jsonOptions)
            : base(project, data.Name)
        {
            this.jsonOptions = jsonOptions;
            Init();
            Data = data; 
        }


        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="other">the other object to copy from</param>
        public UIJSONSchema(UISchema other, uint jsonOptions)
            : base(other)
        {
            this.jsonOptions = jsonOptions;
            Init();
        }

        /// <summary>
        /// constructor that initializes from an Xml Element
        /// </summary>
        /// <param name="elem">the Xml element of the tag containing initialization info</param>
        public UIJSONSchema(ConfigObjectFactory factory, XmlElement elem) : base(factory, elem)
        {
            // Init runs after the base constructor, so the separator, type and sort set here
            // replace any set during construction.
            Init();
        }

        /// <summary>
        /// initializes all common members
        /// </summary>
        private void Init()
        {
            PathSeparator = ".";
            SchemaType = SchemaType.JSON;
            SetDefaultSort(null);
        }

        public override void Import(IConfigObjectFactory factory, XmlElement elem)
        {
            base.Import(factory, elem);
            // A missing or non-numeric attribute leaves jsonOptions at 0.
            UInt32.TryParse(elem.GetAttribute("JSONOptions"), out jsonOptions);
        }

        /// <summary>
        /// exports this UIJSONSchema to an XML element
        /// </summary>
        /// <param name="doc">the XmlDocument to use for data export</param>
        /// <returns>the XmlElement that was created</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("SchemaType", "UIJSONSchema");
            // Written as a decimal string to match the UInt32.TryParse in Import.
            elem.SetAttribute("JSONOptions", jsonOptions.ToString());
            return elem;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        public override void ResolveReferences(Config config, Project project)
        {
            base.ResolveReferences(config, project);
            if (Data!=null)
            {
                Data.ResolveReferences(config);
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Gets or set the root file entry for this file schema
        /// </summary>
        public UIRootJSONSchema Root
        {
            get { return root; }
            internal set { root = value; }
        }

        public uint JSONOptions
        {
            get { return jsonOptions; }
            set { jsonOptions = value; }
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

            // Values that are not JSONSchemaEntry, including null, are ignored without error, so
            // Data cannot be cleared through this setter.
            set
            {
                if (value is JSONSchemaEntry)
                {
                    base.Data = value;
                }
            }
        }

        /// <summary>
        /// Display the type for use in databinding.
        /// this is a subset of the functionality that the XSD Type provides since the xml 
        /// file entry still needs the XSD type.
        /// </summary>
        public string TypeDisplay
        {
            get
            {
                string result;
                // Data must be set, or this throws. Example: an INT32 entry with MaxOccurs 5 shows
                // "INT32 (5)", and MaxOccurs int.MaxValue shows "INT32 (MAX)". MaxOccurs 0 or 1
                // adds no suffix.
                if (Data.Type.BaseType == Config.BaseType.STRUCT)
                {
                    result = Data.Type.StructName;
                }
                else if (Data.Type.BaseType == Config.BaseType.JSON)
                {
                    result = "Object";
                }
                else
                {
                    result = Data.Type.BaseType.ToString();
                }

                JSONSchemaEntry json = Data as JSONSchemaEntry;

                if (json !=null && json.MaxOccurs > 1)
                {
                    if (json.MaxOccurs == int.MaxValue)
                    {
                        result += " (MAX)";
                    }
                    else
                    {
                        result += " (" + json.MaxOccurs.ToString() + ")";
                    }

                }

                return result;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Create a JSON _Schema_ object to create a JSON_Instance_ from.
        /// </summary>
        /// <returns>The JSON Schema object (Schema_ object) that is used 
        /// to create a JSON instance later.</returns>
        protected override Schema GenerateRuntimeSchema()
        {
            return new JSONSchema(Name, jsonOptions);
        }

        /// <summary>
        /// creates a child UIJSONSchema.
        /// </summary>
        /// <returns>new child UIJSONSchema.</returns>
        protected override UISchema GenerateChild()
        {
            // Children inherit the options and root so the whole tree shares them.
            return new UIJSONSchema(jsonOptions) { Root = this.Root };
        }

        /// <summary>
        /// creates a child UIJSONSchema as a copy of another.
        /// </summary>
        /// <returns>new child UISchema that is a copy of another.</returns>
        protected override UISchema GenerateChild(UISchema other)
        {
            return new UIJSONSchema(other,jsonOptions) { Root = this.Root};
        }


        public UIJSONSchema CreateChild(Project project, JSONSchemaEntry data)
        {
            return new UIJSONSchema(project, data, jsonOptions) { Root = this.Root };
        }

        /// <summary>
        /// recursively create json document from schemas to the leaf
        /// </summary>
        /// <param name="parent">the parent schema</param>
        public void CreateEmptyJSONDocEntry(JObject parent)
        {
            JObject jObj = new JObject();
            // JObject.Add throws if the parent already has a property with this name. Every child
            // must be a UIJSONSchema, or the cast in the loop throws.
            parent.Add(Name,jObj);

            foreach (UIJSONSchema child in Children)
            {
                child.CreateEmptyJSONDocEntry(jObj);
            }
        }

        /// <summary>
        /// Gets the JSONPath macros that are usable from Input nodes and in database inputs
        /// </summary>
        /// <returns>The collection of input macros for use.</returns>
        public override ObsConfigObjCollection<MacroEntry> GetInputMacros()
        {
            // These three names must stay in step with IsMacro and IsNameMacro.
            ObsConfigObjCollection<MacroEntry> macros = Macro.GetInputMacros();
            MacroEntry macro = new MacroEntry();

            macro.Name = "TIMESTAMP";
            macro.Direction = ParameterDirection.Output;
            macro.Type = new DataType(Config.BaseType.DATETIME, "");
            macro.Description = "The time that the trigger fired.";

            macros.Add(macro);
            macro = new MacroEntry();            

            macro.Name = "SEQUENCENO";
            macro.Direction = ParameterDirection.Output;
            macro.Type = new DataType(Config.BaseType.INT32, "");
            macro.Description = "The sequnce number of the message.";

            macros.Add(macro);
            macro = new MacroEntry();

            macro.Name = "ROWCOUNT";
            macro.Direction = ParameterDirection.Output;
            macro.Type = DataType.INT32;
            macro.Description = "The number of rows selected.";

            macros.Add(macro);

            return macros;
        }

        /// <summary>
        /// Gets the JSONPath macros that are usable from Output nodes and in database outputs
        /// </summary>
        /// <returns>The collection of output macros for use.</returns>
        public override ObsConfigObjCollection<MacroEntry> GetOutputMacros()
        {
            ObsConfigObjCollection<MacroEntry> macros = Macro.GetOutputMacros();

            MacroEntry macro = new MacroEntry();

            macro.Name = "SEQUENCENO";
            macro.Direction = ParameterDirection.Input;
            macro.Type = new DataType(Config.BaseType.INT32, "");
            macro.Description = "The sequnce number of the message.";

            macros.Add(macro);
            return macros;
        }

        public override bool IsMacro(string macroName)
        {
            // Only the three JSON macros are recognised here. IsNameMacro also falls back to
            // Macro.IsMacro.
            if (macroName == "ROWCOUNT" ||
                macroName == "SEQUENCENO" ||
                macroName == "TIMESTAMP")
            {
                return true;
            }
            else
            { return false; }
        }

        public static bool IsNameMacro(string macroName)
        {
            bool found = false;
            if (macroName == "TIMESTAMP" ||
                macroName == "SEQUENCENO" ||
                macroName == "ROWCOUNT")
            {
                found = true;
            }
            else
            {
                found = Macro.IsMacro(macroName);
            }
            return found;
        }


        /// <summary>
        /// gets the composite schema update command to update this schema as well as all of its aliased children.
        /// </summary>
        /// <param name="config">the configuration containing the schemas.</param>
        /// <returns>a command to update the schema of this schema tree and all its aliased children.</returns>
        public override CompositeEditCommand GetSchemaUpdateEdits(UIConfig config)
        {
            // The visitor walks the whole config and collects every edit into one composite
            // command.
            BiDirectionalSchemaReconfigureVisitor v = new BiDirectionalSchemaReconfigureVisitor(config, this);
            config.accept(v);
            return v.compositeCmd;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        public override IEnumerable<UISchema> GetItemsForMap()
        {
            // if this is a leaf node return itself
            if (!(Children.Any()))
                return Enumerable.Repeat<UISchema>(this, 1);

            // Leaves are gathered depth first, in child order. The concatenation is lazy and is
            // evaluated when enumerated.
            IEnumerable<UISchema> mapItems = Enumerable.Empty<UISchema>();
            foreach (var child in Children)
            {
                mapItems = mapItems.Concat(child.GetItemsForMap());
            }
            return mapItems;
        }


        public void CreateJSONSchemaEntry(string jsonSchemaPath, string name, JSchema jSchema, string parentPath)
        {
            // MaxOccurs stays 0 for non-arrays. An array without maximumItems gets int.MaxValue,
            // which TypeDisplay shows as MAX.
            int jsonArrayMax = 0;
            bool isArray = false;
            if ( jSchema.Type == JSchemaType.Array)
            {
                isArray = true;
                if (jSchema.MaximumItems.HasValue)
                {
                    jsonArrayMax = (int)jSchema.MaximumItems;
                }
                else
                { jsonArrayMax = jsonArrayMax = int.MaxValue; }
                // Only the first items schema is used. An array whose Items list is empty throws
                // here.
                jSchema = jSchema.Items[0];
            }

            UIJSONSchema child = (UIJSONSchema)CreateChild(name);

            string fullName;
            if (String.IsNullOrEmpty(parentPath))
            {
                fullName = name;
            }
            else
            {
                // Example: parentPath "a.b" and name "c" give "a.b.c".
                fullName = parentPath + PathSeparator + name;
            }

            if (jSchema.Type == JSchemaType.Object)
            {
                DataType type = new DataType(Config.BaseType.JSON);
                type.ObjectType = true;
                if (isArray)
                {
                    type.ArrayDims = new int[] { jsonArrayMax };
                }
                JSONSchemaEntry entry = new JSONSchemaEntry(fullName, type);
                // Only object entries carry the schema path and sub path.
                entry.Type.XmlSchemaPath = jsonSchemaPath;
                entry.Type.XmlSubPath = fullName;
                entry.MaxOccurs = jsonArrayMax;
                child.Data = entry;

                // The object child is added before its properties are recursed, so nested entries
                // build under it.
                this.AddChild(child);

                foreach (KeyValuePair<string, JSchema> childCreate in jSchema.Properties)
                {
                    child.CreateJSONSchemaEntry(jsonSchemaPath, childCreate.Key, childCreate.Value, fullName);
                }

            }
            else
            {
                // The cast throws if the schema has no type. The clone keeps the ArrayDims
                // assignment off the instance returned by the lookup.
                DataType type = JSONSchema.JSchemaTypeToDataType((JSchemaType)jSchema.Type);
                type = (DataType)type.Clone();
                if (isArray)
                {
                    type.ArrayDims = new int[] { jsonArrayMax };
                }
                JSONSchemaEntry entry = new JSONSchemaEntry(fullName, type);
                entry.MaxOccurs = jsonArrayMax;
                child.Data = entry;
                this.AddChild(child);
            }
        }
    }//Class UIJSONSchema
}// namespace SELLELIN.valreNo.EditModel

/*
 * Holds a JSON schema as raw text, turns it into a tree of child schema nodes, and stores itself
 * in and restores itself from an XML element. Every constructor calls Init, which makes this node
 * its own root, sets "." as the path separator and marks the schema type as JSON. LoadFromJSON
 * parses the text with Newtonsoft JSchema and sorts it into one of four shapes: an array, a bare
 * typed value, a single property, or several properties placed under a wrapper object. The
 * JSONOptions flags record whether that wrapper was added. Import reads back the definition that
 * Export writes as a CDATA section.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using static SELLELIN.valreNo.EditModel.Config;
using System;
using SELLELIN.Tools;
using System.IO;
using System.Linq;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    public class UIRootJSONSchema : UIJSONSchema
    {
        public string TargetNamespace;
        private string jsonDefinition;

        public UIRootJSONSchema(UInt32 jsonOptions)
            : base(jsonOptions)
        {
            Init();
        }
        public UIRootJSONSchema(Project project, string name)
            : base(project, name)
        {
            Init();
        }
        public UIRootJSONSchema(Project project, JSONSchemaEntry data)
            : base(project, data.Name)
        {
            Init();
            // Init has already run, so the node is its own root before the entry, whose Name also
            // named the node, becomes its Data.
            Data = data;
        }

        public UIRootJSONSchema(UISchema other, UInt32 jsonOptions)
            : base(other, jsonOptions)
        {
            Init();
        }
        public UIRootJSONSchema(ConfigObjectFactory factory, System.Xml.XmlElement elem)
            : base(factory, elem)
        {
            Init();
        }

        private void Init()
        {
            Root = this;
            PathSeparator = ".";
            SchemaType = SchemaType.JSON;
            SetDefaultSort(null);
        }

        public override void Import(IConfigObjectFactory factory, System.Xml.XmlElement elem)
        {
            // The definition is read as the CDATA section that Export writes. When there is no
            // JSONDefinition text the field keeps its current value.
            var jsonXml = (System.Xml.XmlCDataSection)elem.SelectSingleNode("JSONDefinition/text()");
            if (jsonXml != null)
                jsonDefinition = jsonXml.Value;

            // GetAttribute returns an empty string when the attribute is absent, so a missing
            // namespace ends up as "" rather than null.
            TargetNamespace = elem.GetAttribute("TargetNamespace");
            base.Import(factory, elem);
        }

        public override System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
        {
            var elem = base.Export(doc);
            // Marks the element with this class's kind so the stored XML shows which root schema
            // type it holds.
            elem.SetAttribute("SchemaType", "UIRootJSONSchema");
            elem.SetAttribute("TargetNamespace", TargetNamespace);

            var xsdElem = doc.CreateElement("JSONDefinition");
            xsdElem.AppendChild(
                doc.CreateCDataSection(JSONDefinition));
            elem.AppendChild(xsdElem);

            return elem;
        }

        public string JSONDefinition { get => jsonDefinition; set => jsonDefinition = value; }
        /// <summary>
        /// Builds an empty JSON skeleton. The first child's name becomes the single top-level key,
        /// and each of that child's children adds its own entry beneath it. First throws if there
        /// are no children; if the first child is not a UIJSONSchema, an empty object is returned.
        /// </summary>
        public JObject CreateEmptyJsonDoc(Schema schema)
        {
            var result = new JObject();

            var baseObj = Children.First() as UIJSONSchema;
            if (baseObj != null)
            {
                var baseNode = new JObject();
                result.Add(baseObj.Name, baseNode);

                foreach (UIJSONSchema child in baseObj.Children)
                    child.CreateEmptyJSONDocEntry(baseNode);
            }

            return result;
        }

        /// <summary>
        /// Writes the stored definition text unchanged and replaces any existing file.
        /// </summary>
        public void SaveToJSONFile(string filename)
        {
            using (StreamWriter stream = new StreamWriter(filename))
            {
                stream.Write(JSONDefinition);
            }

        }
        public void LoadFromJSON(string jsonSchemaPath, string jsonContent)
        {
            // The text is parsed before JSONDefinition is assigned, so content that fails to parse
            // leaves the stored definition untouched.
            JSchema parsedSchema = JSchema.Parse(jsonContent);
            JSONDefinition = jsonContent;
            // Array root: both flags are set, and a wrapper object named BaseObjName is added. The
            // whole array schema then becomes a BaseArrayName entry under that wrapper, with the
            // wrapper name as the parent path.
            if (parsedSchema.Type == JSchemaType.Array)
            {
                JSONOptions |= JSONSchema.BaseObjAdded;
                JSONOptions |= JSONSchema.BaseArrayAdded;
                string nodeName = JSONSchema.BaseObjName;
                UIJSONSchema objSchema = (UIJSONSchema)CreateChild(nodeName);
                DataType objType = new DataType(BaseType.JSON);
                objType.ObjectType = true;
                JSONSchemaEntry objEntry = new JSONSchemaEntry(nodeName, objType);
                objEntry.Type.XmlSchemaPath = jsonSchemaPath;
                objEntry.Type.XmlSubPath = nodeName;
                objSchema.Data = objEntry;
                AddChild(objSchema);

                objSchema.CreateJSONSchemaEntry(jsonSchemaPath, JSONSchema.BaseArrayName, parsedSchema, nodeName);
            }
            else if (parsedSchema.Properties.Count == 0 && parsedSchema.Type.HasValue)
            {
                // A typed schema with no properties, for example {"type":"string"}, becomes one
                // child named after its type. The method then returns without adding anything
                // else.
                DataType dataType = JSONSchema.JSchemaTypeToDataType(parsedSchema.Type.Value);
                // The lookup result is cloned, and that clone is what the entry and its path
                // settings below use.
                dataType = (DataType)dataType.Clone();
                string nodeName=JSONSchema.JSchemaTypeToName(parsedSchema.Type.Value);
                UIJSONSchema schema = (UIJSONSchema)CreateChild(nodeName);
                JSONSchemaEntry entry = new JSONSchemaEntry(nodeName, dataType);
                entry.Type.XmlSchemaPath = jsonSchemaPath;
                entry.Type.XmlSubPath = nodeName;
                schema.Data = entry;
                AddChild(schema);
                return;

            }
            else if (parsedSchema.Properties.Count == 1)
            {
                // A single property becomes a direct child with an empty parent path, so no
                // wrapper is added and the flag is cleared.
                JSONOptions &= ~JSONSchema.BaseObjAdded;

                foreach (var p in parsedSchema.Properties)
                {
                    CreateJSONSchemaEntry(jsonSchemaPath, p.Key, p.Value, "");
                }
            }
            else
            {
                // Reached with two or more properties, and also with zero properties and no type,
                // which yields a wrapper with no children.
                JSONOptions |= JSONSchema.BaseObjAdded;
                
                string nodeName = JSONSchema.BaseObjName;
                UIJSONSchema objSchema = (UIJSONSchema)CreateChild(nodeName);
                DataType objType = new DataType(BaseType.JSON);
                objType.ObjectType = true;
                JSONSchemaEntry objEntry = new JSONSchemaEntry(nodeName, objType);
                objEntry.Type.XmlSchemaPath = jsonSchemaPath;
                objEntry.Type.XmlSubPath = nodeName;
                objSchema.Data = objEntry;
                AddChild(objSchema);

                foreach (var p in parsedSchema.Properties)
                {
                    // Each property hangs under the wrapper, with the wrapper's name passed as the
                    // parent path.
                    objSchema.CreateJSONSchemaEntry(jsonSchemaPath, p.Key, p.Value, nodeName);
                }


            }

        }
    }
}

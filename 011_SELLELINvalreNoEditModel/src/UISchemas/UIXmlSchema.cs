using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Schemas;
using System.Linq;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Visitors;
using System.Xml.Schema;
using System.Data;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// Represents a schema in the a project.
    /// </summary>
    public class UIXMLSchema : UISchema
    {
        /// <summary>
        /// Shared by every node of one tree: GenerateChild and CreateChild copy this value into
        /// each child they create.
        /// </summary>
        private UIRootXMLSchema root = null;

        /// <summary>
        /// Creates a new instance of <see cref="UIXMLSchema"/> class.
        /// </summary>
        public UIXMLSchema()
        {
            Init();
        }

        /// <summary>
        /// Creates a new instance of <see cref="UIXMLSchema"/> class with the given project and name.
        /// </summary>
        public UIXMLSchema(Project project, string name)
            : base(project, name)
        {
            Init();
        }

        /// <summary>
        /// Creates a new instance of <see cref="UIXMLSchema"/> class 
        /// with the given project and data entry.
        /// </summary>
        public UIXMLSchema(Project project, XMLSchemaEntry data)
            : base(project, data.Name)
        {
            Init();

            Data = data;
        }

        /// <summary>
        /// Creates a new instance of <see cref="UIXMLSchema"/> class from another 
        /// schema object - which can be specified as a regular, or runtime schema.
        /// </summary>
        public UIXMLSchema(UISchema other)
            : base(other)
        {
            Init();
        }

        /// <summary>
        /// Creates a new instance of <see cref="UIXMLSchema"/> class from indicated XML
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="elem"></param>
        public UIXMLSchema(ConfigObjectFactory factory, XmlElement elem)
        {
            Init();
            Import(factory, elem);
        }

        /// <summary>
        /// Initializes data members of this class
        /// </summary>
        private void Init()
        {
            // Must stay "\\", because CreateXMLSchemaEntry and IsXmlElemInSchema build and compare
            // entry paths with a backslash.
            PathSeparator = "\\";
            SchemaType = SchemaType.XML;
            SetDefaultSort(null);
        }

        /// <summary>
        /// Converts this object to an XML element.
        /// </summary>
        /// <returns>The exported element.</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("SchemaType", "UIXMLSchema");
            return elem;
        }

        /// <summary>
        /// Resolve any dynamic references.
        /// </summary>
        /// <param name="config"></param>
        public override void ResolveReferences(Config config, Project project)
        {
            base.ResolveReferences(config, project);

            if (Data != null)
            {
                Data.ResolveReferences(config);
            }
        }

        /// <summary>
        /// root schema
        /// </summary>
        public UIRootXMLSchema Root
        {
            get 
            {
                return root;
            }
            internal set
            {
                root = value;
            }
        }

        /// <summary>
        /// Gets or sets the schema entry corresponding to this schema.
        /// </summary>
        public override SchemaEntry Data
        {
            get
            {
                return base.Data;
            }
            set
            {
                // Entries that are not XMLSchemaEntry are ignored, so Data keeps its earlier value
                // instead of becoming a different schema kind.
                if (value is XMLSchemaEntry)
                {
                    base.Data = value;
                }
            }
        }

        /// <summary>
        /// Returns the type of this item as a string.
        /// </summary>
        public string TypeDisplay
        {
            get
            {
                string display;
                if (Data.Type.BaseType == Config.BaseType.STRUCT)
                {
                    display = Data.Type.StructName;
                }
                if (Data.Type.BaseType == Config.BaseType.XMLFRAGMENT)
                    return "FRAGMENT";

                display = Data.Type.BaseType.ToString();

                XMLSchemaEntry xsData = Data as XMLSchemaEntry;
                // MaxOccurs of Int32.MaxValue stands for an unbounded element; for example
                // MaxOccurs 5 on an INT32 entry shows "INT32 (5)".
                if (xsData != null && xsData.MaxOccurs > 1)
                {
                    if (xsData.MaxOccurs == Int32.MaxValue)
                        display += " (MAX)";
                    else
                        display += " (" + xsData.MaxOccurs.ToString() + ")";
                }

                return display;
            }
        }

        /// <summary>
        /// Generates a new runtime schema corresponding to this schema.
        /// </summary>
        /// <returns>The new runtime schema.</returns>
        protected override Schema GenerateRuntimeSchema()
        {
            return new XMLSchema(Name);
        }

        /// <summary>
        /// Generates a new empty child schema element.
        /// </summary>
        /// <returns>The new child schema element.</returns>
        protected override UISchema GenerateChild()
        {
            // The child gets the same Root as this node so the whole tree refers to one root
            // schema.
            return new UIXMLSchema()
            {
                Root = Root,
            };
        }

        /// <summary>
        /// Generates a new child schema from another child schema item.
        /// </summary>
        /// <param name="other">The schema item to be cloned.</param>
        /// <returns>The cloned scheam item.</returns>
        protected override UISchema GenerateChild(UISchema other)
        {
            return new UIXMLSchema(other)
            {
                Root = Root,
            };
        }

        /// <summary>
        /// Creates a new schema with the given project and data.
        /// </summary>
        /// <param name="project">The project that contains this schema.</param>
        /// <param name="data">The schema entry corresponding to this schema.</param>
        /// <returns>The new schema item.</returns>
        public UIXMLSchema CreateChild(Project project, XMLSchemaEntry data)
        {
            return new UIXMLSchema(project, data)
            {
                Root = Root,
            };
        }

        /// <summary>
        /// Recursive funcion that populates schema entry children 
        /// from uncompiled XmlSchemaObjectTable
        /// </summary>
        /// <param name="xmlSchemaSet">Caller must pass in original XmlSchemaSet, to calculate
        /// Path for type referenced by common xsd:type attribute</param>
        /// <param name="xmlSchemaPath"></param>
        /// <param name="xmlSchemaElem"></param>
        /// <param name="parentPath"></param>
        public void CreateXMLSchemaEntry(string xmlSchemaPath, XmlSchemaSet xmlSchemaSet, XmlSchemaElement xmlSchemaElem, string parentPath)
        {
            // Get maxOccurs
            int maxOccurs;
            if (xmlSchemaElem.MaxOccurs == decimal.MaxValue)
            {
                maxOccurs = System.Int32.MaxValue;
            }
            else
            {
                maxOccurs = (int)xmlSchemaElem.MaxOccurs;
            }

            // An element given only by ref has no Name, so it is looked up in the set's global
            // elements. A ref that does not resolve, or an element with neither name nor ref, is
            // skipped and adds no child.
            if (String.IsNullOrEmpty(xmlSchemaElem.Name))
            {
                if (xmlSchemaElem.RefName != null && !String.IsNullOrEmpty(xmlSchemaElem.RefName.Name))
                {
                    xmlSchemaElem = xmlSchemaSet.GlobalElements[xmlSchemaElem.RefName] as XmlSchemaElement;
                    if (xmlSchemaElem == null)
                        return;
                }
                else
                    return;
            }

            UIXMLSchema uiXmlChild = (UIXMLSchema)CreateChild(xmlSchemaElem.Name);

            String path;
            // Paths join element names with a backslash, for example "Order\\Item\\Qty", and
            // become the entry name.
            if (String.IsNullOrEmpty(parentPath))
                path = xmlSchemaElem.Name; 
            else
                path = parentPath + "\\" + xmlSchemaElem.Name;

            // A complex type whose particle is not a sequence, choice or all group still gets a
            // child node, but that child has no Data.
            if (xmlSchemaElem.ElementSchemaType is XmlSchemaComplexType)
            {
                XmlSchemaComplexType xmlSchemaComplexType = xmlSchemaElem.ElementSchemaType as XmlSchemaComplexType;
                if (xmlSchemaComplexType.Particle is XmlSchemaGroupBase)
                {
                    DataType type = new DataType(Config.BaseType.XMLFRAGMENT);

                    // A repeated element becomes a one-dimension array sized by maxOccurs, for
                    // example maxOccurs 10 gives ArrayDims {10}.
                    if (maxOccurs > 1)
                    {
                        type.ArrayDims = new int[] { maxOccurs };
                    }
                    XMLSchemaEntry uiXmlEntry = new XMLSchemaEntry(path, type);
                    uiXmlEntry.MaxOccurs = maxOccurs;
                    uiXmlEntry.Type.XmlSchemaPath = xmlSchemaPath;
                    uiXmlEntry.Type.XmlSubPath = path;
                    uiXmlChild.Data = uiXmlEntry;

                    XmlSchemaGroupBase xmlSchemaGroup = xmlSchemaComplexType.Particle as XmlSchemaGroupBase;
                    foreach (var obj in xmlSchemaGroup.Items)
                    {
                        // Only element particles recurse; nested groups and wildcards inside the
                        // group add nothing.
                        XmlSchemaElement childElem = obj as XmlSchemaParticle as XmlSchemaElement;
                        if (childElem != null)
                        {
                            uiXmlChild.CreateXMLSchemaEntry(xmlSchemaPath, xmlSchemaSet, childElem, path);
                        }
                    }
                }
            }
            else
            {
                DataType dataType;

                XmlTypeCode type = xmlSchemaElem.ElementSchemaType.TypeCode;

                // XSD integer types without a fixed width are mapped to 64-bit types; any type
                // code not listed becomes STRING.
                switch (type)
                {
                    case XmlTypeCode.Boolean:
                        dataType = DataType.BOOL; break;
                    case XmlTypeCode.Byte:
                        dataType = DataType.INT8; break;
                    case XmlTypeCode.Double:
                        dataType = DataType.FLOAT64; break;
                    case XmlTypeCode.Float:
                        dataType = DataType.FLOAT32; break;
                    case XmlTypeCode.Int:
                        dataType = DataType.INT32; break;
                    case XmlTypeCode.Integer:
                    case XmlTypeCode.NonPositiveInteger:
                    case XmlTypeCode.NegativeInteger:
                    case XmlTypeCode.Long:
                        dataType = DataType.INT64; break;
                    case XmlTypeCode.Short:
                        dataType = DataType.INT16; break;
                    case XmlTypeCode.String:
                        dataType = DataType.STRING; break;
                    case XmlTypeCode.UnsignedByte:
                        dataType = DataType.UINT8; break;
                    case XmlTypeCode.UnsignedInt:
                        dataType = DataType.UINT32; break;
                    // graceful conversion from 128-bit integer to 64-bit
                    case XmlTypeCode.NonNegativeInteger:
                    case XmlTypeCode.UnsignedLong:
                    case XmlTypeCode.PositiveInteger:
                        dataType = DataType.UINT64; break;
                    case XmlTypeCode.UnsignedShort:
                        dataType = DataType.UINT16; break;
                    default:
                        dataType = DataType.STRING; break;
                }

                // The type is cloned before ArrayDims is set, so the array size lands on this
                // entry's copy rather than the DataType value picked above.
                dataType = (DataType)dataType.Clone();
                if (maxOccurs > 1)
                {
                    dataType.ArrayDims = new int[] { maxOccurs };
                }
                XMLSchemaEntry xmlEntry = new XMLSchemaEntry(path, dataType);
                xmlEntry.MaxOccurs = maxOccurs; 
                uiXmlChild.Data = xmlEntry;
            }
            // The child is added only after its whole subtree has been filled in.
            AddChild(uiXmlChild);
        }


        /// <summary>
        /// Prototype method to create XmlDocument from UIXmlSchema definition
        /// Not all combinations of XmlSchemaObject are handled, likely for wildcards
        /// </summary>
        /// <param name="xmlSchemaSet"></param>
        /// <param name="xmlSchemaElem"></param>
        /// <param name="emptyXmlDoc"></param>
        /// <param name="parent"></param>
        /// <param name="parentPath"></param>
        protected void CreateEmptyXMLDocEntry(XmlSchemaSet xmlSchemaSet, XmlSchemaElement xmlSchemaElem, XmlDocument emptyXmlDoc, XmlElement parent, string parentPath, Schema schema)
        {
            if (String.IsNullOrEmpty(xmlSchemaElem.Name))
            {
                if (xmlSchemaElem.RefName != null && !String.IsNullOrEmpty(xmlSchemaElem.RefName.Name))
                {
                    xmlSchemaElem = xmlSchemaSet.GlobalElements[xmlSchemaElem.RefName] as XmlSchemaElement;
                    if (xmlSchemaElem == null)
                        return;
                }
                else
                    return;
            }

            String path="";
            if (!String.IsNullOrEmpty(parentPath))
                path = parentPath + "\\";
            path += xmlSchemaElem.Name;

            // An element missing from the query schema is dropped together with all of its
            // descendants.
            if (!IsXmlElemInSchema(path, schema))
                return;

            XmlElement xmlElem = emptyXmlDoc.CreateElement(xmlSchemaElem.Name);

            if (xmlSchemaElem.ElementSchemaType is XmlSchemaComplexType)
            {
                XmlSchemaComplexType xmlSchemaComplexType = xmlSchemaElem.ElementSchemaType as XmlSchemaComplexType;
                if (xmlSchemaComplexType.Particle is XmlSchemaGroupBase)
                {
                    // A node without a parent becomes the document element.
                    if (parent == null)
                        emptyXmlDoc.AppendChild(xmlElem);
                    else
                        parent.AppendChild(xmlElem);

                    XmlSchemaGroupBase xmlSchemaGroup = xmlSchemaComplexType.Particle as XmlSchemaGroupBase;
                    foreach (var obj in xmlSchemaGroup.Items)
                    {
                        XmlSchemaElement childElem = obj as XmlSchemaParticle as XmlSchemaElement;
                        if (childElem != null)
                        {
                            CreateEmptyXMLDocEntry(xmlSchemaSet, childElem, emptyXmlDoc, xmlElem, path, schema);
                        }
                    }
                }
            }
            else
            {
                if (parent == null)
                    emptyXmlDoc.AppendChild(xmlElem);
                else
                    parent.AppendChild(xmlElem);

            }
        }

        /// <summary>
        /// looks for path string in query schema
        /// </summary>
        /// <param name="path"></param>
        /// <param name="schema"></param>
        /// <returns></returns>
        private bool IsXmlElemInSchema(string path, Schema schema)
        {
            // A path equal to the schema name itself counts as present.
            if (path == schema.Name)
                return true;
            foreach (SchemaEntry entry in schema.Entries)
            {
                // if query string has xml element,
                // returned SchemaEntry will start with same path
                if (entry.Name.StartsWith(path))
                {
                    if (entry.Name.Length == path.Length)
                    {
                        // SchemaEntry was leaf element tag,
                        // there will be no subordinate element names
                        return true;
                    }
                    else
                    {
                        if (path.Length < entry.Name.Length)
                        {
                            if (entry.Name[path.Length] == '\\')
                            {
                                // SchemaEntry has children,
                                // there will be a backslash after end of path
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds TIMESTAMP and SEQUENCENO to the base input macros. Both are marked Output because
        /// their values are supplied with the message rather than by the user.
        /// </summary>
        public override ObsConfigObjCollection<MacroEntry> GetInputMacros()
        {
            ObsConfigObjCollection<MacroEntry> temp = Macro.GetInputMacros();
            MacroEntry entry = new MacroEntry();
            entry.Name = "TIMESTAMP";
            entry.Direction = ParameterDirection.Output;
            entry.Type = new DataType(Config.BaseType.DATETIME, "");
            entry.Description = "The time that the trigger fired.";
            temp.Add(entry);

            entry = new MacroEntry();
            entry.Name = "SEQUENCENO";
            entry.Direction = ParameterDirection.Output;
            entry.Type = new DataType(Config.BaseType.INT32, "");
            entry.Description = "The sequnce number of the message.";
            temp.Add(entry);

            return temp;
        }


        /// <summary>
        /// Only SEQUENCENO is added on the output side, as an Input parameter.
        /// </summary>
        public override ObsConfigObjCollection<MacroEntry> GetOutputMacros()
        {
            ObsConfigObjCollection<MacroEntry> temp = Macro.GetOutputMacros();
            MacroEntry entry = new MacroEntry();

            entry.Name = "SEQUENCENO";
            entry.Direction = ParameterDirection.Input;
            entry.Type = new DataType(Config.BaseType.INT32, "");
            entry.Description = "The sequnce number of the message.";
            temp.Add(entry);
            
            return temp;
        }


        /// <summary>
        /// Macro names are compared case-sensitively and only these two names count.
        /// </summary>
        public override bool IsMacro(string macroName)
        {
            if (macroName == "SEQUENCENO" || macroName == "TIMESTAMP")
                return true;
            return false;
        }


        /// <summary>
        /// The visitor walks the whole config and collects the edits needed to follow this schema's
        /// changes into one composite command.
        /// </summary>
        public override CompositeEditCommand GetSchemaUpdateEdits(UIConfig config)
        {
            BiDirectionalSchemaReconfigureVisitor visitor = new BiDirectionalSchemaReconfigureVisitor(config, this);

            config.accept(visitor);
            return visitor.compositeCmd;
        }
        
        /// <summary>
        /// Returns only leaf nodes, depth-first in child order; a node with no children returns
        /// itself.
        /// </summary>
        public override IEnumerable<UISchema> GetItemsForMap()
        {
            if (!Children.Any())
                return Enumerable.Repeat<UISchema>(this, 1);

            IEnumerable<UISchema> results = Enumerable.Empty<UISchema>();
            foreach (var child in Children)
            {
                results = results.Concat(child.GetItemsForMap());
            }

            return results;
        }
    }
}

using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.Visitors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// device specific ui schema. This is used for PLCs and EITs. It seperates the structures and tags 
    /// coming from device enumeration that have not been filtered for identity cutover. It is expected that 
    /// all objects defined in the project folder XML file are not modified during device enumeration 
    /// and only the elements of the schema in the folder should be used when identity cutover is used. 
    /// This means only using the tags specified in the GenerateFilteredSchema method and not using 
    /// this.Identites.  
    /// </summary>
    public class UIDevSchema:UISchema
    {
        /// <summary>
        /// Prefix for device enumeration tag list file names. LoadFromXML expects the enumeration
        /// root element to carry this same name.
        /// </summary>
        public const string TagListFilenamePrefix = "EnumTags";

        /// <summary>
        /// filename of backup of last device enumeration for this device.
        /// </summary>
        public const string TagListBackupFilename = "TagEnumBackup.bak";

        /// <summary>
        /// backup of last success device enum that replaced the DevEnum for this device.
        /// </summary>
        public static UIDevSchema BackupTagList;

       /// <summary>
        /// the device from which the schema was generated. Is null until set or loaded from xml enum
        /// or xml project file folder.
        /// </summary>
        private DevInst m_dev;

        /// <summary>
        /// gets or sets the reference to the device for which the schema applies.
        /// </summary>
        public DevInst Device
        {
            get { return m_dev; }
            set { m_dev = value; }
        }

        /// <summary>
        /// the collection of structures in the device enum.
        /// </summary>
        private ObsConfigObjCollection<StructDef> structDefs=new ObsConfigObjCollection<StructDef>();

        /// <summary>
        /// gets or sets the collection of tag structures from the dev enum.
        /// </summary>
        public ObsConfigObjCollection<StructDef> StructDefs
        {
            get { return structDefs; }
            set { structDefs = value; }
        }

        /// <summary>
        /// a reference to the config used by simulator import to convert enumerated types.
        /// </summary>
        private Config configRef;

        /// <summary>
        /// Set only by ResolveReferences and by the enumeration constructor. It stays null for
        /// schemas that were only constructed or imported.
        /// </summary>
        public Config ConfigRef
        { get { return configRef; } }

        /// <summary>
        /// creates a UIDevSchema.
        /// </summary>
        /// <param name="dev">the device for which the schema applies.</param>
        public UIDevSchema(DevInst dev)
        {
            Init(dev);
        }

        /// <summary>
        /// creates a UIDevSchema.
        /// </summary>
        /// <param name="dev">the device for which the schema applies.</param>
        /// <param name="name">name of the schema.</param>
        public UIDevSchema(DevInst dev, string name)
            : base(null, name)
        {
            Init(dev);
        }

        /// <summary>
        /// creates a new UIDevSchema for the device as a copy of another UI schema
        /// </summary>
        /// <param name="dev">the device with which the schema is associated.</param>
        /// <param name="other">another UI schema (from the Project global list of schemas) that is being cloned for a specific device.</param>
        public UIDevSchema(DevInst dev, UISchema other)
            :base(other)
        {
            Init(dev);
        }

        /// <summary>
        /// import the schema from xml element.
        /// </summary>
        /// <param name="factory">the factory that creates the default object that is taken into the current project's list of default objects.</param>
        /// <param name="elem">XmlElement that is like the elements returned by the Export method.</param>
        public UIDevSchema(IConfigObjectFactory factory, XmlElement elem)
        {
            // This constructor does not call Init, so it sets the separator and schema type
            // itself. Device stays null until it is assigned.
            PathSeparator = @"\";
            SchemaType = SchemaType.Automation;
            Import(factory, elem);
        }

        /// <summary>
        /// creates a UIDevSchema.
        /// </summary>
        /// <param name="dev">the device for which the schema applies.</param>
        private void Init(DevInst dev)
        {
            m_dev = dev;

            PathSeparator = @"\";
            SchemaType = SchemaType.Automation;
        }

        /// <summary>
        /// Import the schema from an xml element that was generatd by an Export.
        /// </summary>
        /// <param name="factory">the factory that creates the default object that is taken into the current project's list of default objects.</param>
        /// <param name="elem">XmlElement that contains the import data.</param>
        public override void Import(IConfigObjectFactory factory, XmlElement elem)
        {
            // Every structure is added before any is resolved, so a structure can refer to one
            // that appears later in the XML.
            XmlNodeList structDefsNodes = elem.SelectNodes("StructDef");
            if (structDefsNodes != null && structDefsNodes.Count > 0)
            {
                foreach (XmlElement node in structDefsNodes)
                {
                    StructDef structDef = new StructDef(node, factory);
                    StructDefs.Add(structDef);
                }

                foreach (StructDef structDef in StructDefs)
                {
                    structDef.ResolveReferences(null, StructDefs);
                }//end for each struct def
            } //end if there are struct defs

            // StructDefs are already filled and resolved when the base import runs.
            base.Import(factory, elem);
        }

        /// <summary>
        /// Get an XmlElement that represents the schema. The returned element should be a node in the
        /// XmlDocument whose CreateElement method was used to create the argument.
        /// </summary>
        /// <param name="doc">XmlDocument used to create the XmlElement.</param>
        /// <returns>XmlElement representing the schema.</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);

            // Virtual hook so subclasses write their own SchemaType. It runs after the base
            // export, so SetAttribute replaces any SchemaType value already on the element.
            elem = exportSchemaType(elem);

            if (StructDefs != null)
            {
                foreach (StructDef structDef in StructDefs)
                {
                    // Structures are appended after the base content. Import reads them back by
                    // the StructDef element name.
                    elem.AppendChild(structDef.Export(doc));
                }//end for each struct
            }//end if there are nounts

            return elem;
        }

        public virtual XmlElement exportSchemaType(XmlElement elem)
        {
            elem.SetAttribute("SchemaType", "UIDevSchema");
            return elem;
        }

        /// <summary>
        /// Resolve any references to be references to objects in this config. Objects are kept by name (strings) for 
        /// import/export. This method expects that any objects thay may be  
        /// referenced are already loaded into the config
        /// </summary>
        /// <param name="config">Config to which the data elements belong.</param>
        public override void ResolveReferences(Config config,Project project)
        {
            // Kept so simulator import can convert enumerated types later.
            configRef = config;
            // Each structure is resolved against this schema's own collection, not the config's.
            foreach (StructDef structDef in StructDefs)
            {
                structDef.ResolveReferences(null, StructDefs);
            }

            base.ResolveReferences(config,project);
        }

        /// <summary>
        /// creates a new schema from the device enumeration.
        /// </summary>
        /// <param name="name">name of the schema.</param>
        /// <param name="config">project configuration.</param>
        /// <param name="dev">DevInst for which the enumeration applies.</param>
        /// <param name="doc">device enumeration from an SELLELINDriver.</param>
        public UIDevSchema(string name, Config config, DevInst dev, XmlDocument doc)
        {
            // configRef is set before loading, then again by ResolveReferences below.
            configRef = config;
            Init(dev);
            Name = name;
            LoadFromXML(config, dev, doc);

            //resolve is outside of load to support when devices are filtered by identity cutover
            ResolveReferences(config,null);
        }

        /// <summary>
        /// reads the device enumeration into the schema.
        /// </summary>
        /// <param name="config">project configuration.</param>
        /// <param name="dev">DevInst for which the enumeration applies.</param>
        /// <param name="deviceEnum">device enumeration from an SELLELINDriver.</param>
        public void LoadFromXML(Config config, DevInst dev, XmlDocument deviceEnum)
        {
            m_dev = dev;
            XmlElement docElem = deviceEnum.DocumentElement;
            // Clearing makes a reload replace the previous enumeration instead of adding to it.
            StructDefs.Clear();

            // These are absolute paths, so the document root must be EnumTags or nothing is
            // loaded.
            XmlNodeList structDefsNodes = docElem.SelectNodes("/EnumTags/StructDef");
            foreach (XmlElement node in structDefsNodes)
            {
                StructDef structDef = new StructDef(node, new ConfigObjectFactory());
                StructDefs.Add(structDef);
            }

            foreach (StructDef structDef in StructDefs)
            {
                structDef.ResolveReferences(null, StructDefs);
            }

            EmptyChildren();
            XmlNodeList tagInstNodes = docElem.SelectNodes("/EnumTags/TagInst");
            foreach (XmlElement node in tagInstNodes)
            {
                // A node is skipped as a member or bit only when all three attributes exist and
                // S7EnhDaType parses to 0. int.Parse throws if that attribute is not an integer.
                if (node.HasAttribute("_TagName") &&
                    node.HasAttribute("S7EnhDaType") &&
                    node.HasAttribute("MbrNestLev") &&
                    (int.Parse(node.GetAttribute("S7EnhDaType")) == 0)) //filter out children or bits
                {
                    continue; //this is a bit or a member, not a parent tag.
                }
                TagInst ti = new TagInst(node);
                ti.Parent = m_dev;
                // The global tag name is cleared on every load from the enumeration.
                ti.GlobalTagName = null;
                // The tag is resolved against the freshly loaded structures before its type is
                // used below.
                ti.ResolveReferences(null, this.StructDefs);

                if (this is UISLCDevSchema)
                {
                    if (ti.Name.StartsWith("I") || ti.Name.StartsWith("O"))
                    {
                        ti.Type.ArrayDims = null;
                    }
                }

                // The cast relies on GenerateChild returning a UITagSchema.
                UITagSchema uiTag = CreateChild(ti.Name) as UITagSchema;
                // TagInst must be assigned before the member tag, writeable state and first child
                // are built from it.
                uiTag.TagInst = ti;
                uiTag.CreateMbrTag(ti); 
                uiTag.RetrieveWriteableState();
                uiTag.GenerateFirstChild();
                // This runs after GenerateFirstChild. The PLC override rewrites RegName for array
                // tags, for example N7 becomes N7:0.
                ModifyBaseRegName(uiTag.TagInst);
                AddChild(uiTag);
            }//end for each struct
        }

        /// <summary>
        /// reads the structures device imports into the schema and sets the path
        /// in the data.
        /// </summary>
        /// <param name="config">project configuration.</param>
        /// <param name="dev">DevInst for which the imports applies.</param>
        public void LoadFromDevice(Config config, DevInst dev)
        {
            m_dev = dev;
            StructDefs.Clear();

            // Each structure passes through Clone before it is added, so the list no longer holds
            // the device's own instances.
            foreach (StructDef structDef in m_dev.StructDefs)
            {
                StructDefs.Add(structDef.Clone() as StructDef);
            }//end for each struct in device

            EmptyChildren();
            foreach (TagInst dti in m_dev.TagInsts)
            {
                // Only user-created tags are taken from the device.
                if (dti.UserCreated)
                {
                    // The device's own TagInst is modified and used, not a clone: its Parent and
                    // GlobalTagName change here.
                    dti.Parent = m_dev;
                    dti.GlobalTagName = null;
                    dti.ResolveReferences(null, StructDefs);

                    UITagSchema uiTag = CreateChild(dti.Name) as UITagSchema;
                    uiTag.TagInst = dti;
                    uiTag.CreateMbrTag(dti);
                    uiTag.RetrieveWriteableState();
                    uiTag.GenerateFirstChild();
                    // Unlike LoadFromXML, subsequent children are generated as well.
                    uiTag.GenerateSubsequentChildren();
                    ModifyBaseRegName(uiTag.TagInst);
                    AddChild(uiTag);
                }
            }        
        }

        /// <summary>
        /// Default index opener for C-style paths. The PLC subclass returns ':'.
        /// </summary>
        public virtual char ArrayIndicator
        {
            get{return '[';}
        }

        public virtual bool HasEndBracket
        {
            get { return true; }
        }

        public virtual bool IndexIsOctal(string tagName)
        { return false; }

        public virtual void ModifyBaseRegName(TagInst tagInst)
        { }

        public virtual bool IsReadOnly(string tagName)
        { return false; }

        /// <summary>
        /// Default bracket notation. With a parent array and a struct child, path is "]." giving
        /// names like T[1].Mbr. With a parent array and an array child, path is "," giving T[1,2].
        /// </summary>
        public virtual void GetSeparators(bool isParentArray, bool isArray, bool isStruct, out string path, out string close)
        {
            if (isParentArray)
            {
                if (isArray)
                {
                    path = ",";
                    close = "]";
                }
                else if (isStruct)
                {
                    path = "].";
                    close = "]";
                }
                else
                {
                    path = "]";
                    close = "]";
                }
            }
            else
            {
                close = null;
                if (isArray)
                {
                    path = "[";
                }
                else if (isStruct)
                {
                    path = ".";
                }
                else
                {
                    path = null;
                }
            }
        }

        public virtual string GetArrayRegName(TagInst tagInst, bool parentIsArray, int index)
        {
            return GetArrayName(tagInst.RegName, parentIsArray, index);
        }

        /// <summary>
        /// When parentIsArray is set, baseName must end in ']', and that last character is
        /// replaced. Example: "T",false,3 gives "T[3]", and "T[3]",true,4 gives "T[3,4]". An empty
        /// baseName with parentIsArray throws.
        /// </summary>
        public virtual string GetArrayName(string baseName, bool parentIsArray, int index)
        {
            string name = baseName;
            if(parentIsArray)
            {
                name = name.Remove(baseName.Length - 1);
                name+=",";
            }
            else
            {
                name+="[";
            }
            name += index.ToString() + "]";
            return name;
        }

        /// <summary>
        /// make a copy of the UI schema into a new copy. Used from the root schema 
        /// to make device specific schemas from the generic ones.
        /// </summary>
        /// <returns>object that is copy of existing with all children.</returns>
        public override object Clone()
        {
            UIDevSchema copy = base.Clone() as UIDevSchema;

            // A fresh collection is made so the copy's structure list is not the one taken over
            // from base.Clone.
            copy.structDefs = new ObsConfigObjCollection<StructDef>();
            foreach (StructDef child in structDefs)
            {
                copy.structDefs.Add(child.Clone() as StructDef);
            }

            return copy;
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
        /// recursively scans the hieiarchy for tags that can be written to. This is used
        /// for realizing the schemas as areas in the instance hierarchy.
        /// This method does not cause realization.
        /// </summary>
        public void UpdateWritable()
        {
            foreach (UISchema child in Children)
            {
                UITagSchema tagChild = child as UITagSchema;
                if (tagChild != null)
                {
                    tagChild.UpdateWritable();
                    tagChild.RealizeAllChildren();
                }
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
        /// <returns>new child UISchema.</returns>
        protected override UISchema GenerateChild()
        {
            // DevSchema is set so the child tag can reach this schema's naming overrides.
            return new UITagSchema()
            {
                DevSchema = this
            };
        }

        /// <summary>
        /// creates a child UITagSchema as a copy of another.
        /// </summary>
        /// <returns>new child UISchema that is a copy of another.</returns>
        protected override UISchema GenerateChild(UISchema other)
        {
            return new UITagSchema(other)
            {
                DevSchema = this
            };
        }

        /// <summary>
        /// creates a new UIDevSchema for a device.
        /// </summary>
        /// <returns>new UIDevSchema for the device.</returns>
        public UIDevSchema CreateDevChild(DevInst dev)
        {
            // This always builds the base type, whatever subclass this instance is.
            return new UIDevSchema(dev);
        }

        /// <summary>
        /// adds a tag to the device schema
        /// </summary>
        /// <param name="parent">the device instance for the new tag</param>
        /// <param name="newTagInst">the new tag instance</param>
        public void AddTag(DevInst parent, TagInst newTagInst)
        {
            newTagInst.Parent = parent;
            newTagInst.GlobalTagName = null;
            // Unlike the load methods, the tag is resolved against the parent device's structures,
            // not this schema's copies.
            newTagInst.ResolveReferences(null, parent.StructDefs);

            UITagSchema uiTag = CreateChild(newTagInst.Name) as UITagSchema;
            uiTag.TagInst = newTagInst;
            uiTag.CreateMbrTag(newTagInst);
            uiTag.RetrieveWriteableState();
            uiTag.GenerateFirstChild();
            ModifyBaseRegName(uiTag.TagInst);
            AddChild(uiTag);
        }
    }
}

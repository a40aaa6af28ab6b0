using System.Globalization;
using Sv = SELLELIN.valreNo.EditModel;
using System.Xml;
using System.Collections.Generic;
using System;
using System.Linq;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    ///     Class implementing UI schema for an automation tag.
    ///     This is the name of the tag and possibly index values if it's an array tag or struct fields.
    ///     Tags should be referenced like:
    ///         mydevice.StructNameMbr -> StructName -> Field1
    ///         mydevice.myArray[1,2]
    /// </summary>
    public class UITagSchema : UISchema, EvriRoUtils.IVirtualTreeItem
    {
        /// <summary>
        /// Runtime value shown for the tag. Setting it raises a change notice for "Value".
        /// </summary>
        private object m_value;

        /// <summary>
        /// False until GenerateSubsequentChildren has filled in the rest after the first child.
        /// RealizeChildren uses it so the full set is built only once.
        /// </summary>
        private bool bChildrenRealized = false;

        private TagInst tagInst;

        /// <summary>
        ///     A reference to the device schema.
        /// </summary>
        public UIDevSchema DevSchema
        {
            get;
            internal set;
        }

        /// <summary>
        /// Tells a newly created child how far to expand its own children: only its first child,
        /// the rest, or none, with just its separators set up.
        /// </summary>
        public enum EChildGenerationType
        {
            firstChild,
            subsequentChildren,
            noChildren
        }

        public UITagSchema()
        {
            Init();
        }

        public UITagSchema(Project project, string name)
            : base(project, name)
        {
            Init();
        }

        public UITagSchema(ConfigObjectFactory factory, XmlElement elem)
        {
            Init();
            Import(factory, elem);
        }

        public UITagSchema(UISchema other)
            : base(other)
        {
            Init();
        }

        /// <summary>
        /// Tag paths use "." between levels, unlike the backslash used for tables.
        /// </summary>
        private void Init()
        {
            PathSeparator = ".";
            SchemaType = SchemaType.Automation;
        }

        /// <summary>
        ///     Sets up this object from the given XML element.
        /// </summary>
        /// <param name="factory">The factory to create the object from.</param>
        /// <param name="elem">The element to import the object from.</param>
        public override void Import(IConfigObjectFactory factory, XmlElement elem)
        {
            base.Import(factory, elem);

            XmlElement mbrTag = (XmlElement)elem.SelectSingleNode("MbrTag");
            if (mbrTag != null)
            {
                // The Data setter accepts only MbrTag values, so this is the one kind of entry
                // that can come from XML.
                Data = new MbrTag(mbrTag);
            }

            XmlElement uiTagInst = (XmlElement)elem.SelectSingleNode("UITagInst");
            if (uiTagInst != null)
            {
                tagInst = new TagInst(uiTagInst);
            }

            // Now that TagInst is imported, set the TagInst for the MbrTag (not imported before)
            if (Data is MbrTag)
            {
                (Data as MbrTag).TagInst = tagInst;
            }
        }

        /// <summary>
        ///     Exports this item as an xml element.
        /// </summary>
        /// <param name="doc">The owner document to create the element with.</param>
        /// <returns>The created element</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);

            elem.SetAttribute("SchemaType", "UITagSchema");

            // Only the tag instance is written. The MbrTag comes from the base export and is
            // relinked on Import.
            if (tagInst != null)
            {
                elem.AppendChild(tagInst.Export("UITagInst", doc));
            }

            return elem;
        }

        public override void ResolveReferences(Config config, Project project)
        {
            // Requires tagInst and DevSchema.Device to be set. The instance is reattached to the
            // device before the base resolves the rest.
            tagInst.Parent = DevSchema.Device;
            base.ResolveReferences(config, project);
        }

        /// <summary>
        ///     The UI Tag instance.
        /// </summary>
        public TagInst TagInst
        {
            get
            {
                return tagInst;
            }
            set
            {
                tagInst = value;
            }
        }

        /// <summary>
        /// The instance value of the tag.
        /// </summary>
        public object Value
        {
            get
            {
                return m_value;
            }

            set
            {
                m_value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        ///     Get/Set the tag information.
        /// </summary>
        public override Sv.SchemaEntry Data
        {
            get
            {
                return base.Data;
            }
            set
            {
                // Any value that is not an MbrTag is dropped without notice, so Data keeps its
                // previous value. GetTagInst and the child builders rely on Data always being an
                // MbrTag.
                if (value is MbrTag)
                {
                    base.Data = value;
                }
            }
        }

        /// <summary>
        /// This is a display string of the tagInst name for diplay to the user
        /// </summary>
        public virtual string DisplayWithDevName
        {
            get
            {
                // The device name is joined with a backslash, whatever separator the tag path
                // uses.
                string displayName = DevSchema.Name + @"\" + GetTagInst().Name;
                if (IsArray())
                {
                    // if the parent isn't an array we'll show it
                    if ((Parent is UITagSchema) && (Parent.Data.Type.ArrayDims != null))
                    {
                    }
                    else
                    {
                        displayName += "[";
                        foreach (int dim in GetArrayDimensions())
                        {
                            displayName += dim + ",";
                        }
                        // Removes the comma left after the last dimension.
                        displayName = displayName.TrimEnd(new char[] { ',' });
                        displayName += "]";
                    }
                }

                return displayName;
            }
        }

        /// <summary>
        /// This is a display string of the node name for diplay to the user
        /// </summary>
        public virtual string Display
        {
            get
            {
                string displayName = GetTagInst().Name;
                //If the parent is a struct, then we don't want to redundantly show a full xxx.yyy.zzz
                UISchema usParent = Parent;
                // The walk goes up through tag ancestors until it meets a struct. If it finds one,
                // only the text after the last dot is kept. For example, "Tag.Mbr.Field" shows as
                // "Field" under its struct.
                while ((usParent != null) && (usParent.Data != null) && (usParent.Data.Type != null) &&
                    (usParent is UITagSchema))
                {
                    if (usParent.Data.Type.StructDef != null)
                    {
                        displayName = displayName.Substring(displayName.LastIndexOf('.') + 1);
                        break;
                    }

                    usParent = usParent.Parent;
                }


                if (IsArray())
                {

                    // if the parent isn't an array we'll show it
                    if ((Parent is UITagSchema) && (Parent.Data.Type.ArrayDims != null))
                    {
                    }
                    else
                    {
                        displayName += "[";
                        foreach (int dim in GetArrayDimensions())
                        {
                            displayName += dim + ",";
                        }
                        displayName = displayName.TrimEnd(new char[] { ',' });
                        displayName += "]";
                    }
                }

                return displayName;
            }
        }

        /// <summary>
        /// This is a display string of the type name for diplay to the user
        /// </summary>
        public string TypeDisplay
        {
            get
            {
                // This value will hold the type name which will be returned by this method:
                string retVal = string.Empty;

                //Condition to check if Base type is a structure, then the return value shall be the struct name:
                if (Data.Type.BaseType == Config.BaseType.STRUCT)
                {
                    retVal = Data.Type.StructName;
                }
                //Condition to check if Base type is a string, then the return value shall be the string size:
                else if (Data.Type.BaseType == Config.BaseType.STRING && this.TagInst != null)
                {
                    retVal = Data.Type.BaseType.ToString() + "[" + this.TagInst.Type.ElementSize.ToString() + "]";
                }
                //If not any of the above, then just return the base type
                else
                {
                    retVal = Data.Type.BaseType.ToString();
                }

                //Return the type name:
                return retVal;
            }
        }

        private bool writeable;

        public bool Writeable
        {
            // The backing field is assigned directly in several places without raising a change
            // notice. Only the setter notifies.
            get { return writeable; }
            set
            {
                writeable = value;
                OnPropertyChanged("Writeable");
            }
        }

        /// <summary>
        /// Refreshes writeable from the tag instance for this node and every generated descendant.
        /// It sets the field directly, so no change notice is raised. Children must not be null.
        /// </summary>
        public void UpdateWritable()
        {
            if (tagInst != null)
            {
                writeable = tagInst.Writeable;
            }
            foreach (UISchema tagItem in Children)
            {
                UITagSchema uiSchema = tagItem as UITagSchema;
                if (uiSchema != null)
                {
                    uiSchema.UpdateWritable();
                }
            }

        }

        /// <summary>
        /// Check to see if this tag has been marked ReadOnly
        /// </summary>
        /// <returns>True if this tag or the device is marked ReadOnly</returns>
        public bool IsReadOnly()
        {
            // Readonly if either the tag itself or the device entry for its name says so.
            return (tagInst.IsReadonly || DevSchema.IsReadOnly(TagInst.Name));
        }

        /// <summary>
        /// Retrieve the writeable state of the tagInst and update the writeable
        /// and MbrTag flags.
        /// </summary>
        public void RetrieveWriteableState()
        {
            if (Data is MbrTag)
            {
                MbrTag mbrTag = Data as MbrTag;

                // Writeability is looked up on the device's own tag for this path. If the path
                // cannot be resolved, both this node and the MbrTag are marked not writeable.
                TagInst tagInst = DevSchema.Device.ResolvePath(mbrTag.Name) as TagInst;

                if (tagInst != null)
                {
                    writeable = tagInst.Writeable;
                    mbrTag.Writeable = tagInst.Writeable;
                }
                else
                {
                    writeable = false;
                    mbrTag.Writeable = false;
                }
            }
        }

        /// <summary>
        /// Returns the configured TagInst.
        /// </summary>
        /// <param name="config">The configuration containing the device.</param>
        /// <returns>The configured TagInst.</returns>
        public TagInst GetConfiguredTagInst(Config config)
        {
            return config.ResolvePath((Data as MbrTag).Name) as TagInst;
        }

        /// <summary>
        /// Gets the dimensions of an array TagInst.
        /// </summary>
        public int[] GetArrayDimensions()
        {
            return Data.Type.ArrayDims;
        }

        /// <summary>
        /// Returns true if the tag is an array.
        /// </summary>
        public bool IsArray()
        {
            return Data.Type.ArrayDims != null;
        }

        /// <summary>
        /// Creates a MbrTag structure from the given TagInst C structure
        /// </summary>
        /// <param name="inst">The TagInst C structure to convert to MbrTag C structure</param>
        public void CreateMbrTag(TagInst inst)
        {
            MbrTag mbrTag = new MbrTag(inst);
            Data = mbrTag;
        }

        /// <summary>
        /// Returns the TagInst structure for this tag.
        /// </summary>
        public TagInst GetTagInst()
        {
            return (Data as MbrTag).TagInst;
        }


        protected override void PathSeparatorChanged()
        {
            // A plain struct, one that is not an array, always offers "." and "[" to its children.
            // Arrays and other tags fall back to the base rule.
            if ((Data.Type.ArrayDims == null) && (Data.Type.BaseType == Config.BaseType.STRUCT))
            {
                if (m_childPathSeparators == null)
                {
                    m_childPathSeparators = new HashSet<string>();
                }
                else
                {
                    m_childPathSeparators.Clear();
                }

                m_childPathSeparators.Add(".");
                m_childPathSeparators.Add("[");
            }
            else
            {
                base.PathSeparatorChanged();
            }
        }

        /// <summary>
        /// Sets the path and close separators.
        /// </summary>
        public void SetSeparators()
        {
            if (Data is MbrTag)
            {
                MbrTag mbrTag = Data as MbrTag;
                int[] dims = mbrTag.Type.ArrayDims;
                // Parent and its data may be missing here, so each link is checked before dims are
                // read.
                bool isParentArray = (Parent != null) && (Parent.Data != null) && (Parent.Data.Type != null) &&
                    (Parent.Data.Type.ArrayDims != null);
                bool isArray = (dims != null) && (dims.Length > 0);
                bool isStruct = (mbrTag.Type.StructDef != null);
                SetSeparators(isParentArray, isArray, isStruct);
            }
        }

        /// <summary>
        /// Sets the path and close separators.
        /// </summary>
        /// <param name="isParentArray">True if the parent is an array.</param>
        /// <param name="isArray">True if this object is an array.</param>
        /// <param name="isStruct">True if this object is a struct.</param>
        public void SetSeparators(bool isParentArray, bool isArray, bool isStruct)
        {
            string pathSeparator;
            string closeSeparator;
            // The device decides the separators from the tag's shape, so different device kinds
            // can format paths their own way.
            DevSchema.GetSeparators(isParentArray, isArray, isStruct, out pathSeparator, out closeSeparator);
            PathSeparator = pathSeparator;
            CloseSeparator = closeSeparator;

            // Now set the optional close separator used by the parent
            if (isArray)
            {
                string parentPathSeparator;
                string parentCloseSeparator;
                DevSchema.GetSeparators(true, false, isStruct, out parentPathSeparator, out parentCloseSeparator);
                if (m_childCloseSeparators != null)
                {
                    m_childCloseSeparators.Add(parentCloseSeparator);
                }
            }
        }

        /// <summary>
        /// Generates the first child of this object.
        /// </summary>
        public void GenerateFirstChild()
        {
            // Expands one level lazily: only element 0 or the first struct member is built. Parent
            // must not be null. The rest waits for GenerateSubsequentChildren.
            MbrTag mbrTag = Data as MbrTag;

            // There are no realized children anymore
            bChildrenRealized = false;

            int[] dims = mbrTag.Type.ArrayDims;
            bool isParentArray = ((Parent.Data != null) && (Parent.Data.Type != null) &&
                (Parent.Data.Type.ArrayDims != null));
            bool isArray = (dims != null) && (dims.Length > 0);
            bool isStruct = (mbrTag.Type.StructDef != null);
            SetSeparators(isParentArray, isArray, isStruct);

            // Only the first dimension is expanded here. The child built with dims handles the
            // remaining dimensions.
            if (isArray)
            {
                UITagSchema firstChild = CreateArrayChild(0, dims, isParentArray, EChildGenerationType.firstChild);
                AddChild(firstChild);
            }
            else if (Data.Type.BaseType == Config.BaseType.STRUCT)
            {
                SetDefaultSort(null);
                StructDef structDef = DevSchema.StructDefs[mbrTag.Type.StructName];
                if (structDef.StructMbrs.Count > 0)
                {
                    UITagSchema firstChild = CreateStructChild(structDef.StructMbrs[0], EChildGenerationType.firstChild);
                    AddChild(firstChild);

                    // The separators are registered even for an empty struct, so paths into it
                    // still parse.
                    AddChildPathSeparator(".");
                    AddChildPathSeparator("[");
                }
                else
                {
                    AddChildPathSeparator(".");
                    AddChildPathSeparator("[");
                }
            }
        }

        /// <summary>
        /// Generates the subsequent children of this object.
        /// </summary>
        public void GenerateSubsequentChildren()
        {
            MbrTag mbrTag = Data as MbrTag;

            int[] dims = mbrTag.Type.ArrayDims;
            bool isParentArray = ((Parent.Data != null) && (Parent.Data.Type != null) &&
                (Parent.Data.Type.ArrayDims != null));
            bool isArray = (dims != null) && (dims.Length > 0);
            bool isStruct = (mbrTag.Type.StructDef != null);

            if (isArray)
            {
                // Starts at 1 because GenerateFirstChild already built index 0. For dims {3,4}
                // this adds elements 1 and 2. Each new child expands its own first child, not the
                // rest.
                for (int i = 1; i < dims[0]; i++)
                {
                    UITagSchema nthChild = CreateArrayChild(i, dims, isParentArray,
                        EChildGenerationType.firstChild);
                    AddChild(nthChild);
                }
            }
            else if (Data.Type.BaseType == Config.BaseType.STRUCT)
            {
                StructDef structDef = DevSchema.StructDefs[mbrTag.Type.StructName];

                // Also starts at 1 because the first member already exists. Calling this without
                // GenerateFirstChild would leave member 0 missing.
                for (int i = 1; i < structDef.StructMbrs.Count; i++)
                {
                    UITagSchema nthChild = CreateStructChild(structDef.StructMbrs[i],
                        EChildGenerationType.firstChild);
                    AddChild(nthChild);
                }
            }
            bChildrenRealized = true;
        }

        /// <summary>
        /// Generates the child with the given name.
        /// </summary>
        /// <param name="name">The name of the child to generate.</param>
        public UITagSchema GenerateChild(string name)
        {
            MbrTag mbrTag = Data as MbrTag;

            int[] dims = mbrTag.Type.ArrayDims;
            bool isParentArray = ((Parent.Data != null) && (Parent.Data.Type != null) &&
                (Parent.Data.Type.ArrayDims != null));
            bool isArray = (dims != null) && (dims.Length > 0);
            bool isStruct = (mbrTag.Type.StructDef != null);
            SetSeparators(isParentArray, isArray, isStruct);

            if (isArray)
            {
                int subscript;
                bool parsed = DevSchema.IndexIsOctal(mbrTag.TagInst.Name)
                    ? TryParseOctal(name, out subscript)
                    : int.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out subscript);
                if (parsed)
                {
                    // Only the upper bound is checked against the first dimension. The parsed
                    // subscript is decimal; octal names are read in the device's numbering first.
                    if (subscript < dims[0])  // Given subscript is less then max limit.
                    {
                        return (CreateArrayChild(subscript, dims, isParentArray, EChildGenerationType.noChildren));
                    }
                }
            }
            else if (Data.Type.BaseType == Config.BaseType.STRUCT)
            {
                StructDef structDef = DevSchema.StructDefs[mbrTag.Type.StructName];
                foreach (StructMbr mbr in structDef.StructMbrs)
                {
                    if (mbr.Name == name)
                    {
                        return (CreateStructChild(mbr, EChildGenerationType.noChildren));
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads a name written in octal digits into its decimal value.
        /// </summary>
        private static bool TryParseOctal(string text, out int value)
        {
            value = 0;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            foreach (char c in text)
            {
                if (c < '0' || c > '7' || value > int.MaxValue / 8)
                {
                    return false;
                }
                value = value * 8 + (c - '0');
            }
            return true;
        }

        /// <summary>
        /// Initializes the path and close separators for this object and its children.
        /// </summary>
        public void InitSeparators()
        {
            MbrTag mbrTag = Data as MbrTag;

            int[] dims = mbrTag.Type.ArrayDims;
            bool isParentArray = ((Parent.Data != null) && (Parent.Data.Type != null) &&
                (Parent.Data.Type.ArrayDims != null));
            bool isArray = (dims != null) && (dims.Length > 0);
            bool isStruct = (mbrTag.Type.StructDef != null);
            SetSeparators(isParentArray, isArray, isStruct);
        }

        /// <summary>
        /// Initializes the path and close separators for the child objects.
        /// </summary>
        /// <param name="isArray">True if the child is an array.</param>
        /// <param name="isStruct">True if the child is a structure.</param>
        private void InitChildSeparators(bool isArray, bool isStruct)
        {
            if (m_childPathSeparators == null)
            {
                m_childPathSeparators = new HashSet<string>();
            }

            if (isArray)
            {
                m_childPathSeparators.Add(",");
                if (isStruct)
                {
                    m_childPathSeparators.Add("].");
                }
                else
                {
                    m_childPathSeparators.Add("]");
                }

                if (m_childCloseSeparators == null)
                {
                    m_childCloseSeparators = new HashSet<string>();
                }
                m_childCloseSeparators.Add("]");
            }
            else
            {
                m_childPathSeparators.Add("[");
                m_childPathSeparators.Add(".");
            }
        }

        /// <summary>
        /// Creates a child of this object with the specified subscript and dimensions of an array.
        /// </summary>
        /// <param name="subscript">The subscript of the new child.</param>
        /// <param name="arrayDims">The array dimensions.</param>
        /// <param name="isParentArray">True if the parent object is an array.</param>
        /// <param name="childGenerationType">The child generation type for newly created children within this
        /// child object.</param>
        /// <returns>The new child.</returns>
        public UITagSchema CreateArrayChild(int subscript, int[] arrayDims, bool isParentArray,
            EChildGenerationType childGenerationType)
        {
            MbrTag mbrTag = Data as MbrTag;

            // create new child
            int newChildSubscript = subscript;
            // Devices that write octal indexes get the subscript converted before naming the
            // child. For example, decimal 8 becomes 10, so the child's name matches the device
            // path.
            if (DevSchema.IndexIsOctal(mbrTag.TagInst.Name))
            {
                newChildSubscript = EvriRoUtils.NumericalUtility.decimalToOctal(subscript);
            }

            TagInst newChildTagInst = DevSchema.Device.CreateArrayChild(mbrTag, isParentArray,
                newChildSubscript, DevSchema);
            // The child is named by the converted subscript, so lookups by name must use the
            // device's numbering.
            UITagSchema newChild = CreateChild(newChildSubscript.ToString()) as UITagSchema;
            newChild.tagInst = newChildTagInst;
            if (tagInst != null)
            {
                // A readonly parent passes that state down to each generated child.
                newChild.tagInst.IsReadonly = tagInst.IsReadonly;
            }
            newChild.CreateMbrTag(newChildTagInst);
            // Must run after CreateMbrTag, because it reads the MbrTag that call sets.
            newChild.RetrieveWriteableState();

            switch (childGenerationType)
            {
                case EChildGenerationType.firstChild:
                    newChild.GenerateFirstChild();
                    break;

                case EChildGenerationType.subsequentChildren:
                    newChild.GenerateSubsequentChildren();
                    break;

                case EChildGenerationType.noChildren:
                    newChild.InitSeparators();
                    bool childIsArray = (newChild.tagInst.Type.ArrayDims != null);
                    bool childIsStruct = (newChild.tagInst.Type.StructDef != null);
                    newChild.InitChildSeparators(childIsArray, childIsStruct);
                    break;
            }

            return newChild;
        }

        /// <summary>
        /// Creates a child of this object with the specified structure member.
        /// </summary>
        /// <param name="member">The information about the member.</param>
        /// <param name="childGenerationType">The child generation type for newly created children within this
        /// child object.</param>
        /// <returns>The new child.</returns>
        private UITagSchema CreateStructChild(StructMbr member, EChildGenerationType childGenerationType)
        {
            MbrTag mbrTag = Data as MbrTag;

            // create new child
            TagInst newChildTagInst = DevSchema.Device.CreateStructChild(mbrTag, member, DevSchema);
            UITagSchema newChild = CreateChild(member.Name) as UITagSchema;
            newChild.tagInst = newChildTagInst;
            if (tagInst != null)
            {
                newChild.tagInst.IsReadonly = tagInst.IsReadonly;
            }
            newChild.CreateMbrTag(newChildTagInst);
            newChild.RetrieveWriteableState();

            // Only structs and arrays get child expansion. Scalar members stay leaves with the
            // default separators.
            if ((newChildTagInst.Type.BaseType == Config.BaseType.STRUCT) ||
                (newChildTagInst.Type.ArrayDims != null))
            {
                switch (childGenerationType)
                {
                    case EChildGenerationType.firstChild:
                        newChild.GenerateFirstChild();
                        break;

                    case EChildGenerationType.subsequentChildren:
                        newChild.GenerateSubsequentChildren();
                        break;

                    case EChildGenerationType.noChildren:
                        newChild.InitSeparators();
                        bool childIsArray = (newChild.tagInst.Type.ArrayDims != null);
                        bool childIsStruct = (newChild.tagInst.Type.StructDef != null);
                        newChild.InitChildSeparators(childIsArray, childIsStruct);
                        break;
                }
            }

            return newChild;
        }

        protected override Schema GenerateRuntimeSchema()
        {
            // Tag schemas cannot produce runtime schemas themselves. Any call to this throws.
            throw new NotSupportedException("Generate runtime schemas from UIAutomationSchema, not UIDrvSchema.");
        }

        protected override UISchema GenerateChild()
        {
            // Every generated child shares this node's device schema, which the separator and
            // child builders require.
            return new UITagSchema()
            {
                DevSchema = DevSchema
            };
        }

        protected override UISchema GenerateChild(UISchema other)
        {
            return new UITagSchema(other)
            {
                DevSchema = DevSchema
            };
        }

        /// <summary>
        /// Locates the specified child.
        /// </summary>
        /// <param name="name">The name of the child.</param>
        /// <returns>The child object or null if it was not found.</returns>
        public override UISchema FindChild(string name)
        {
            // A node with no children collection never falls back to on-demand generation.
            if (Children == null)
            {
                return null;
            }

            UISchema child = base.FindChild(name);
            if (child != null)
            {
                return child;
            }

            // Unrealized children are built on demand but not added to Children. Repeated lookups
            // return new objects.
            return GenerateChild(name);
        }

        /// <summary>
        /// Locates the specified subchild.
        /// </summary>
        /// <param name="path">The path of the subchild.</param>
        /// <returns>The subchild object or null if it was not found.</returns>
        public override UISchema ParseChild(string path)
        {
            int index = 0;
            string child;
            string rest;
            int nextIndex;

            UITagSchema subchild;

            if (ChildPathSeparators != null)
            {
                // The path is split at the child separators. The first part descends and the rest
                // is handed to that child to resolve.
                while (GetParts(path, out child, out rest, ref index, out nextIndex, ChildPathSeparators))
                {
                    if (rest == string.Empty)
                    {
                        // No subsequent child
                        break;
                    }
                    if (Children != null)
                    {
                        subchild = FindChild(child) as UITagSchema;
                        if (subchild != null)
                        {
                            UISchema rc;
                            rc = subchild.ParseChild(rest);
                            if (rc == null)
                            {
                                // A failed descent falls through to the close-separator check. A
                                // path like "Arr[2]" can then still resolve to element 2.
                                break;  // to allow CloseSeparator
                            }
                            return rc;
                        }
                    }
                }
            }

            // check CloseSeparator
            if (ChildCloseSeparators != null)
            {
                foreach (string closeSeparator in ChildCloseSeparators)
                {
                    // A trailing close separator is stripped and the rest is looked up as a direct
                    // child name. Only the first matching separator is tried.
                    if (path.EndsWith(closeSeparator))
                    {
                        if (Children != null)
                        {
                            string newPath = path.Substring(0, path.Length - closeSeparator.Length);
                            subchild = FindChild(newPath) as UITagSchema;
                            return subchild;
                        }
                    }
                }
            }

            if (Children != null)
            {
                subchild = FindChild(path) as UITagSchema;
                // A bare name only matches a child that needs no closing bracket. An array element
                // must be written with its close separator.
                if ((subchild != null) && (subchild.CloseSeparator == null))
                {
                    return subchild;
                }
            }

            return null;
        }

        /// <summary>
        /// Generates the remaining children of this item if they have not been generated yet.
        /// </summary>
        public void RealizeChildren()
        {
            if (!bChildrenRealized)
            {
                GenerateSubsequentChildren();
            }
        }

        public void RealizeAllChildren()
        {
            RealizeChildren();
            // Each child must be a UITagSchema or the cast throws. Recursion only reaches children
            // that already have at least their first child.
            foreach (UITagSchema child in Children)
            {
                if (child.Children.Any())
                {
                    child.RealizeAllChildren();
                }
            }
        }
    }
}

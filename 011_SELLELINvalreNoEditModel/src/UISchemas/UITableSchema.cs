using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    ///     Class implementing UI schema for a database table.
    /// </summary>
    public class UITableSchema : UISchema
    {
        /// <summary>
        /// Holds the table kind read from the "TableType" attribute. Import sets it to "TABLE" when
        /// the attribute is absent, so an imported schema never leaves it null.
        /// </summary>
        private string tableType;

        /// <summary>
        ///     Gets/sets the type of table this schema represents
        /// </summary>
        public string TableType
        {
            get
            {
                return tableType;
            }
            set
            {
                tableType = value;
            }
        }

        public UITableSchema()
        {
            Init();
        }

        public UITableSchema(Project project, string name)
            : base(project, name)
        {
            Init();
        }

        public UITableSchema(UISchema other)
            : base(other.Project, other.Name)
        {
            Init();
        }

        public UITableSchema(IConfigObjectFactory factory, XmlElement elem)
        {
            Init();
            Import(factory, elem);
        }

        /// <summary>
        /// Every constructor calls this, including the XML one before Import runs. Import therefore
        /// sees the backslash separator and the database schema type already in place.
        /// </summary>
        private void Init()
        {
            PathSeparator = @"\";
            SchemaType = SchemaType.Database;
            // The null argument is passed straight to the base sort setup. Column order then comes
            // from whatever default the base class applies.
            SetDefaultSort(null);
        }

        /// <summary>
        ///     Sets up this object from the given XML element.
        /// </summary>
        /// <param name="factory">The factory to create the object from.</param>
        /// <param name="elem">The element to import the object from.</param>
        public override void Import(IConfigObjectFactory factory, XmlElement elem)
        {
            base.Import(factory, elem);

            SchemaName = elem.GetAttribute("SchemaName");
            ObjectName = elem.GetAttribute("ObjectName");

            // check for schema name and object name saved w/ the separator between them in Name field
            if ((String.IsNullOrEmpty(SchemaName)) && (String.IsNullOrEmpty(ObjectName)))
            {
                // Only the first dot counts. "a.b.c" splits into schema "a" and object "b.c".
                int separatorIndex = Name.IndexOf('.');
                if (separatorIndex != -1)
                {
                    SchemaName = Name.Substring(0, separatorIndex);
                    ObjectName = Name.Substring(separatorIndex + 1);
                }
                else
                {
                    SchemaName = "";
                    ObjectName = Name;
                }
            }

            if (elem.HasAttribute("TableType"))
            {
                tableType = elem.GetAttribute("TableType");
            }
            else
            {
                tableType = "TABLE";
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

            // Import reads this marker back to choose which schema class to build. Changing the
            // string breaks loading of saved tables.
            elem.SetAttribute("SchemaType", "UITableSchema");
            elem.SetAttribute("TableType", TableType);
            elem.SetAttribute("SchemaName", SchemaName);
            elem.SetAttribute("ObjectName", ObjectName);

            return elem;
        }

        protected override Schema GenerateRuntimeSchema()
        {
            return new DBSchema(Name);
        }

        protected override UISchema GenerateChild()
        {
            return new UIColumnSchema();
        }

        protected override UISchema GenerateChild(UISchema other)
        {
            return new UIColumnSchema(other);
        }

        /// <summary>
        ///     Gets the list of Input Macros used by this schema.
        /// </summary>
        /// <returns>List of the Input Macros (comes from Static function in Macro.cs).</returns>
        public static ObsConfigObjCollection<Schemas.MacroEntry> GetTableInputMacros()
        {
            // A new collection is built on every call. Callers may add to the result without
            // touching shared state, and GetTableInputOutputMacros relies on this.
            ObsConfigObjCollection<Schemas.MacroEntry> macros = new ObsConfigObjCollection<Schemas.MacroEntry>();
            Schemas.MacroEntry me = new Schemas.MacroEntry();
            me.Name = "ROWCOUNT";
            me.Direction = ParameterDirection.Output;
            me.Type = DataType.INT32;
            me.Description = "The number of rows selected.";
            macros.Add(me);

            return macros;
        }

        /// <summary>
        ///     Gets the list of Input/Output Macros used by this schema.
        /// </summary>
        /// <returns>List of the Input/Output Macros (comes from Static function in Macro.cs).</returns>
        public static ObsConfigObjCollection<Schemas.MacroEntry> GetTableInputOutputMacros()
        {
            // Output macros are merged into a fresh copy of the input list. The combined list has
            // input macros first and skips any output macro already present. The output list is
            // empty at present, so the result equals the input list.
            var inOutMacros = GetTableInputMacros();
            foreach (var outMacro in GetTableOutputMacros())
            {
                if (!inOutMacros.Contains(outMacro))
                {
                    inOutMacros.Add(outMacro);
                }
            }

            return inOutMacros;
        }

        /// <summary>
        ///     Gets the list of Output Macros used by this schema.
        /// </summary>
        /// <returns>List of the Output Macros (comes from Static function in Macro.cs).</returns>
        public static ObsConfigObjCollection<Schemas.MacroEntry> GetTableOutputMacros()
        {
            ObsConfigObjCollection<Schemas.MacroEntry> macros = new ObsConfigObjCollection<Schemas.MacroEntry>();
            return macros;
        }

        /// <summary>
        ///     Gets the list of Input Macros used by this schema.
        /// </summary>
        /// <returns>List of the Input Macros (comes from Static function in Macro.cs).</returns>
        public override ObsConfigObjCollection<Schemas.MacroEntry> GetInputMacros()
        {
            return GetTableInputMacros();
        }

        /// <summary>
        ///     Gets the list of Input/Output Macros used by this schema.
        /// </summary>
        /// <returns>List of the Input/Output Macros (comes from Static function in Macro.cs).</returns>
        public override ObsConfigObjCollection<Schemas.MacroEntry> GetInputOutputMacros()
        {
            return GetTableInputOutputMacros();
        }

        /// <summary>
        ///     Gets the list of Output Macros used by this schema.
        /// </summary>
        /// <returns>List of the Output Macros (comes from Static function in Macro.cs).</returns>
        public override ObsConfigObjCollection<Schemas.MacroEntry> GetOutputMacros()
        {
            return GetTableOutputMacros();
        }

        /// <summary>
        ///     Returns true if the specified name is a macro used by the table schema.
        /// </summary>
        public override bool IsMacro(string macroName)
        {
            return IsNameMacro(macroName);
        }

        /// <summary>
        ///     Returns true if the specified name is a macro used by the table schema.
        /// </summary>
        public static bool IsNameMacro(string macroName)
        {
            bool retVal = false;
            // ROWCOUNT is the one table-specific macro. Every other name is left to the general
            // Macro check.
            if (macroName == "ROWCOUNT")
            {
                retVal = true;
            }
            else
            {
                retVal = Macro.IsMacro(macroName);
            }

            return retVal;
        }

        /// <summary>
        ///     Checks to see if the UISchema argument is used by any of the children
        /// </summary>
        public override bool UISchemaInUse(string uiSchemaPath, List<NeedsEditInfo> usedByList)
        {
            bool inUse = false;
            if (Children != null)
            {
                // Every child is visited even after a match. This lets each one add itself to
                // usedByList instead of stopping at the first hit.
                foreach (UISchema child in Children)
                {
                    if (child.UISchemaInUse(uiSchemaPath, usedByList))
                    {
                        inUse = true;
                    }
                }
            }

            return inUse;
        }

        /// <summary>
        ///     Handles renaming of source UI Schema.
        /// </summary>
        public override bool UpdateSrcSchemaMapEntries(Map map)
        {
            bool updated = false;
            // Children are only asked to rename when the map's source path names this table. Maps
            // aimed at other schemas leave it untouched.
            if ((Children != null) && string.Compare(map.SrcSchemaPath, Path) == 0)  // need to check this UISchema first and then loop thru children
            {
                foreach (UISchema col in Children)
                {
                    if (col.UpdateSrcSchemaMapEntries(map))
                    {
                        updated = true;
                    }
                }
            }

            return updated;
        }

        /// <summary>
        ///     Handles renaming of destination UI Schema.
        /// </summary>
        public override bool UpdateDestSchemaMapEntries(Map map)
        {
            bool updated = false;
            // Same gate as the source case, but checked against the destination path.
            if ((Children != null) && string.Compare(map.DestSchemaPath, Path) == 0)  // need to check this UISchema first and then loop thru children
            {
                foreach (UISchema col in Children)
                {
                    if (col.UpdateDestSchemaMapEntries(map))
                    {
                        updated = true;
                    }
                }
            }

            return updated;
        }

        public override IEnumerable<UISchema> GetItemsForMap()
        {
            // Each child is cast to UIColumnSchema without a null check. Every child must be a
            // column, which GenerateChild guarantees, or this throws. Columns flagged
            // IncompatibleType are left out of mapping.
            return (from UISchema child
                    in Children
                    let col = child as UIColumnSchema
                    where !col.IncompatibleType
                    select child);
        }
    }
}

using System;
using System.CodeDom;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// Summary description for UIColumnSchema.
    /// </summary>
    public class UIColumnSchema : UISchema
    {
        /// <summary>
        /// Summary description for DisplayType; shown and saved as a string.
        /// </summary>
        private String _DisplayType;

        /// <summary>
        /// Property for the returned DisplayType.
        /// </summary>
        public String DisplayType
        {
            get { return _DisplayType; }
            set { _DisplayType = value; }
        }

        private Boolean bIncompatibleType;

        /// <summary>
        /// Property for determination of IncompatibleType.
        /// </summary>
        public Boolean IncompatibleType
        {
            get { return bIncompatibleType; }
            set { bIncompatibleType = value; }
        }

        private String _CharMaxLength;

        /// <summary>
        /// Property for the returned CharMaxLength.
        /// </summary>
        public String CharMaxLength
        {
            get { return _CharMaxLength; }
            set { _CharMaxLength = value; }
        }

        private String required;

        /// <summary>
        /// Determines wheter the column is nullable or not.
        /// </summary>
        public String Required
        {
            get { return required; }
            // Only Required and XmlSchemaPath raise property change notifications.
            set { required = value; OnPropertyChanged("Required"); }
        }

        public String XmlSchemaPath
        {
            get
            {
                if (Data != null && Data.Type != null)
                {
                    return Data.Type.XmlSchemaPath;
                }
                else
                {
                    return "";
                }
            }
            // The value is discarded; the setter only asks bound views to re-read the value, which
            // comes from Data.Type.
            set
            {
                OnPropertyChanged("XmlSchemaPath");
            }
        }

        /// <summary>
        /// Create a new instance of UIColumnSchema with no name.
        /// </summary>
        public UIColumnSchema() 
        {
            Init();
        }


        /// <summary>
        /// Create a new instance of UIColumnSchema with the specified name.
        /// </summary>
        /// <param name="name"></param>
        public UIColumnSchema(Project project, String name)
            : base(project, name) 
        {
            Init();
        }

        /// <summary>
        /// Create a new instance of UIColumnSchema with the specified name.
        /// </summary>
        /// <param name="name"></param>
        public UIColumnSchema(UISchema other)
            : base(other) 
        {
            Init();
        }

        /// <summary>
        /// Create a new instance of UIColumnSchema from saved information.
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="elem"></param>
        public UIColumnSchema(ConfigObjectFactory factory, XmlElement elem) 
        {
            Init();
            Import(factory, elem);
        }

        void Init()
        {
            PathSeparator = "\\";
            SchemaType = SchemaType.Database;
        }

        /// <summary>
        /// Import a saved UIColumnSchmea XML element, adding it to configuration.
        /// </summary>
        /// <param name="factory">ConfigObjectFactory to use when constructing it.</param>
        /// <param name="elem">XML document containing the data to be imported.</param>
        public override void Import(IConfigObjectFactory factory, XmlElement elem)
        {
            base.Import(factory, elem);
            // A missing Required attribute comes back as an empty string and is normalised to
            // "No".
            Required = elem.GetAttribute("Required");
            if (String.IsNullOrEmpty(Required))
            {
                Required = "No";
            }
            DisplayType = elem.GetAttribute("DisplayType");
            String str = elem.GetAttribute("IncompatibleType");
            if (String.IsNullOrEmpty(str))
            {
                IncompatibleType = false;
            }
            else
            {
                // Boolean.Parse throws on any text other than true or false, ignoring case and
                // surrounding spaces.
                IncompatibleType = Boolean.Parse(str);
            }
            CharMaxLength = elem.GetAttribute("CharMaxLength");
        }

        /// <summary>
        /// Exports this object to an XML element.
        /// </summary>
        /// <param name="doc">The XML Document that will export this object.</param>
        /// <returns>The exported XML Element.</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            // Builds the element itself rather than calling base.Export, so only the attributes
            // written here are saved.
            XmlElement elem = doc.CreateElement("UISchema");
            elem.SetAttribute("Name", Name); 
            if (Data != null)
            {
                elem.AppendChild(Data.Export(doc));
            }
            elem.SetAttribute("SchemaType", "UIColumnSchema");
            elem.SetAttribute("Required", Required);
            elem.SetAttribute("DisplayType", DisplayType);
            elem.SetAttribute("IncompatibleType", IncompatibleType.ToString());
            // A null CharMaxLength, for example on an instance that was never imported
            // and never had the value set, is saved as an empty string.
            elem.SetAttribute("CharMaxLength", CharMaxLength ?? String.Empty);
            return elem;
        }

        /// <summary>
        /// Resolve references to objects in the configuration information.
        /// </summary>
        /// <param name="config">The configuration being read.</param>
        /// <param name="factory">A SchemaFactory for generating new 
        /// configuration information.</param>
        public override void ResolveReferences(Config config, Project project)
        {
            if (Data != null)
            {
                // The cast throws if Data is not a DBSchemaEntry.
                DBSchemaEntry data = (DBSchemaEntry)Data;
                String error;
                // Validity comes from resolving the column type; the base ResolveReferences runs
                // afterwards.
                IsValid = data.Type.ResolveReferences(config, null, out error);
                ReasonInvalid = error;
            }

            base.ResolveReferences(config, project);
        }


        protected override Schema GenerateRuntimeSchema()
        {
            return new DBSchema(Name);
        }

        protected override UISchema GenerateChild()
        {
            // Columns are leaves, so any attempt to create a child throws.
            throw new NotSupportedException("Columns can't have children.");
        }

        protected override UISchema GenerateChild(UISchema other)
        {
            throw new NotSupportedException("Columns can't have children.");
        }


        public override bool UISchemaInUse(string uiSchemaPath, List<NeedsEditInfo> usedByList)
        {
            // A column counts as using a schema only when its type's XmlSchemaPath equals the
            // given path exactly.
            if (Data != null && Data.Type != null && Data.Type.XmlSchemaPath == uiSchemaPath)
            {
                String uiSchemaUsedMessage = "The schema '" + uiSchemaPath + "' is used in this database column.";
                NeedsEditInfo needsEdit = new NeedsEditInfo(this, uiSchemaUsedMessage);
                usedByList.Add(needsEdit);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true for every column.
        /// </summary>
        public override bool IgnoreArrayAndStructInSrcCompare()
        {
            return (true);
        }
    }
}

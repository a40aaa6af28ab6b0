using SELLELIN.valreNo.EditModel.Schemas;
using System.Linq;
using System.Windows;
using System.Xml;


namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// The UI representation of an MySql stored procedure schema 
    /// for the re-flection enabled stored procedure
    /// </summary>
    public class UIMySqlPrototype : UIPrototypeSchema
    {
        /// <summary>
        /// Constructor that initializes the basic information from the parent connection
        /// </summary>
        /// <param name="project">Project object where this object belongs to</param>
        /// <param name="name">name of the prototype</param>
        /// <param name="procName">name of the stored procedure</param>
        public UIMySqlPrototype(Project project, string name, string procName)
            : base(project, name, procName, "")
        { }

        /// <summary>
        /// constructor that initializes from an Xml Element
        /// </summary>
        /// <param name="elem">the Xml element of the tag containing initialization info</param>
        public UIMySqlPrototype(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem)
        { }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            // SchemaType is set after the base export, so this value replaces any SchemaType the
            // base wrote and names this type in the saved XML.
            elem.SetAttribute("SchemaType", "UIMySqlPrototype");
            return elem;
        }

        /// <summary>
        /// Gets the Schema object for this UI node for database service initialization.
        /// </summary>
        /// <returns>The Schema TriggerSchema object that is used to initialize the service</returns>
        public override Schema FinishBuildingSchema()
        {
            // Insertion sort by Position: each entry goes before the first existing MySql entry
            // with a greater Position. Equal positions keep arrival order, so positions 2,1,2 end
            // up as 1,2,2. Entries of other types in m_schema are not copied.
            Schema result = GenerateRuntimeSchema();
            foreach (SchemaEntry entry in m_schema.Entries)
            {
                MySqlStoredProcSchemaEntry eSchemaEntry = entry as MySqlStoredProcSchemaEntry;
                if (eSchemaEntry != null)
                {
                    bool added = false;
                    for (int i = 0; i < result.Entries.Count; i++)
                    {
                        MySqlStoredProcSchemaEntry rSchemaEntry = result.Entries[i] as MySqlStoredProcSchemaEntry;
                        if (rSchemaEntry != null)
                        {
                            if (eSchemaEntry.Position < rSchemaEntry.Position)
                            {
                                result.Entries.Insert(i, eSchemaEntry);
                                added = true;
                                break;
                            }
                        }
                    }

                    if (!added)
                    {
                        result.Entries.Add(eSchemaEntry);
                    }
                }
            }
            // m_schema is cleared, so this can run only once per build. A second call would read
            // Entries from null.
            m_schema = null;
            return result;
        }

    }//class UIMySqlPrototype
}// namespace SELLELIN.valreNo.EditModel

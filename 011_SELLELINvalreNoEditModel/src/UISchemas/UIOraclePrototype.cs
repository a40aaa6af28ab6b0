using SELLELIN.valreNo.EditModel.Schemas;
using System.Linq;
using System.Windows;
using System.Xml;


namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// The UI representation of an Oracle stored procedure schema 
    /// for the re-flection enabled stored procedure
    /// </summary>
    public class UIOraclePrototype : UIPrototypeSchema
    {
        /// <summary>
        /// Constructor that initializes the basic information from the parent connection
        /// </summary>
        /// <param name="project">Project object where this object belongs to</param>
        /// <param name="name">name of the prototype</param>
        /// <param name="procName">name of the stored procedure</param>
        public UIOraclePrototype(Project project, string name, string procName)
            : base(project, name, procName, "")
        { }

        /// <summary>
        /// constructor that initializes from an Xml Element
        /// </summary>
        /// <param name="elem">the Xml element of the tag containing initialization info</param>
        public UIOraclePrototype(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem)
        { }


        /// <summary>
        /// Gets the Schema object for this UI node for database service initialization.
        /// </summary>
        /// <returns>The Schema TriggerSchema object that is used to initialize the service</returns>
        public override Schema FinishBuildingSchema()
        {
            // Insertion sort by Position: each entry goes before the first existing
            // StoredProcSchemaEntry with a greater Position. Equal positions keep arrival order,
            // so 3,1,3 becomes 1,3,3. Entries of other types are not copied.
            Schema result = GenerateRuntimeSchema();
            foreach (SchemaEntry entry in m_schema.Entries)
            {
                StoredProcSchemaEntry eSchemaEntry = entry as StoredProcSchemaEntry;
                if (eSchemaEntry != null)
                {
                    bool added = false;
                    for (int i = 0; i < result.Entries.Count; i++)
                    {
                        StoredProcSchemaEntry rSchemaEntry = result.Entries[i] as StoredProcSchemaEntry;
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

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            // SchemaType is set after the base export, so this value replaces any SchemaType the
            // base wrote and names this type in the saved XML.
            elem.SetAttribute("SchemaType", "UIOraclePrototype");
            return elem;
        }

    }//class UIOraclePrototype
}// namespace SELLELIN.valreNo.EditModel

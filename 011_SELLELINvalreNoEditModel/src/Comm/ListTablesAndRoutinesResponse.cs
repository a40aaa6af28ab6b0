using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.EditModel.Comm {
    /// <summary>
    /// The response to a ListTablesAndRoutinesCommand.
    /// </summary>
    public class ListTablesAndRoutinesResponse : CommandResponse {
        /// <summary>
        /// The list of tables
        /// </summary>
        public IList<DBTableInfo> Tables = new List<DBTableInfo>();
        /// <summary>
        /// The list of Routines
        /// </summary>
        public IList<DBTableInfo> Routines = new List<DBTableInfo>();

        /// <summary>
        /// Create a ListTablesAndRoutinesResponse.
        /// </summary>
        /// <param name="cmdId">The command ID of the ListTablesAndRoutinesCommand that generated this response.</param>
        /// <param name="tables">The table and column info.</param>
        /// <param name="routines">The routine info.</param>
        public ListTablesAndRoutinesResponse(int cmdId, IList<DBTableInfo> tables, IList<DBTableInfo> routines) : base(cmdId, CommandStatus.ListedTablesAndRoutines) {
            this.Tables = tables;
            this.Routines = routines;
        }

        /// <summary>
        /// Create a ListTablesAndRoutinesResponse from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public ListTablesAndRoutinesResponse(XmlElement elem) : base(elem)
        {
            // Only DBTableInfo elements under the Tables and Routines wrappers are read. A
            // DBTableInfo placed directly under the response element is ignored.
            foreach (XmlElement tableElem in elem.SelectNodes("Tables/DBTableInfo"))
            {
                Tables.Add(new DBTableInfo(tableElem));
            }
            foreach (XmlElement routineElem in elem.SelectNodes("Routines/DBTableInfo"))
            {
                Routines.Add(new DBTableInfo(routineElem));
            }
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc) {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ListTablesAndRoutinesResponse");

            // Both lists use DBTableInfo elements, so the wrappers are what keep tables and
            // routines apart when read back. The wrapper is written even for an empty list.
            XmlElement tablesElem = doc.CreateElement("Tables");
            elem.AppendChild(tablesElem);
            // Tables and Routines must be non-null here, and their order is preserved.
            foreach (DBTableInfo table in Tables)
            {
                tablesElem.AppendChild(table.Export(doc));
            }

            XmlElement routinesElem = doc.CreateElement("Routines");
            elem.AppendChild(routinesElem);
            foreach (DBTableInfo routine in Routines)
            {
                routinesElem.AppendChild(routine.Export(doc));
            }

            return elem;
        }
    }
}

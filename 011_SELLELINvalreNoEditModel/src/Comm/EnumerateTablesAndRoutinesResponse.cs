/*
 * Carries table and routine schemas back to the client with status EnumeratedSchemas. Export nests
 * each schema's own element under a Tables or Routines container. The XML constructor reads
 * UISchema elements from those paths and builds each one through the supplied factory, so the
 * element decides the concrete schema type.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class EnumerateTablesAndRoutinesResponse : CommandResponse
    {
        public IList<UITableSchema> TableSchemas = new List<UITableSchema>();
        public IList<UIPrototypeSchema> RoutineSchemas = new List<UIPrototypeSchema>();

        public EnumerateTablesAndRoutinesResponse(int cmdId, IList<UITableSchema> tableSchemas, IList<UIPrototypeSchema> routineSchemas) :
            base(cmdId, CommandStatus.EnumeratedSchemas)
        {
            this.TableSchemas = tableSchemas;
            this.RoutineSchemas = routineSchemas;
        }

        public EnumerateTablesAndRoutinesResponse(IConfigObjectFactory configObjectFactory, XmlElement elem) :
            base(elem)
        {
            foreach (XmlElement enumElem in elem.SelectNodes("Tables/UISchema"))
            {
                // The as-cast adds null instead of throwing when the factory builds a schema of
                // another kind, so after reading, the lists can hold null entries.
                this.TableSchemas.Add(configObjectFactory.CreateUISchema(enumElem) as UITableSchema);
            }
            foreach (XmlElement enumElem in elem.SelectNodes("Routines/UISchema"))
            {
                this.RoutineSchemas.Add(configObjectFactory.CreateUISchema(enumElem) as UIPrototypeSchema);
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement resp = base.Export(doc);
            resp.SetAttribute("Type", "EnumerateTablesAndRoutinesResponse");
            XmlElement tables = doc.CreateElement("Tables");
            resp.AppendChild(tables);
            foreach (UITableSchema item in this.TableSchemas)
            {
                tables.AppendChild(item.Export(doc));
            }

            XmlElement routines = doc.CreateElement("Routines");
            resp.AppendChild(routines);
            foreach (UIPrototypeSchema item in this.RoutineSchemas)
            {
                routines.AppendChild(item.Export(doc));
            }

            return resp;
        }
    }
}

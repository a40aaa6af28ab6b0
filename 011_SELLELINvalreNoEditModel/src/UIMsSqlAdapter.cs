#if WPFGUI
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
    namespace Adapters
    {
        public class UIMsSqlAdapter : MsSqlAdapter
        {
            public UIMsSqlAdapter(Project project) : base(project) { }
            public UIMsSqlAdapter(Project project, string name) : base(project, name) { }
            public UIMsSqlAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
                : base(project, factory, elem)
            {
            }

            public override IList<UISchema> GetUISchemas(params object[] parameters)
            {
                return AdapterHelper.GetDBSchemas(this, new UIMSSQLDBSchema(), new UIMSSQLPrototypeGroup(), parameters);
            }

            public override UISchema GetUISchema()
            {
                return new UIMSSQLDBSchema();
            }

            public override UISchema GetUIPrototypeGroup()
            {
                return new UIMSSQLPrototypeGroup();
            }

        }
    }

}
#endif

#if WPFGUI
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
    namespace Adapters
    {
        public class UIPostgreSqlAdapter : PostgreSqlAdapter
        {
            public UIPostgreSqlAdapter(Project project) : base(project) { }
            public UIPostgreSqlAdapter(Project project, string name) : base(project, name) { }
            public UIPostgreSqlAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
                : base(project, factory, elem)
            {
            }

            public override IList<UISchema> GetUISchemas(params object[] parameters)
            {
                return AdapterHelper.GetDBSchemas(this, new UIPostgreSqlDBSchema(), new UIPostgreSqlPrototypeGroup(), parameters);
            }

            public override UISchema GetUISchema()
            {
                return new UIPostgreSqlDBSchema();
            }

            public override UISchema GetUIPrototypeGroup()
            {
                return new UIPostgreSqlPrototypeGroup();
            }

        }
    }

}
#endif

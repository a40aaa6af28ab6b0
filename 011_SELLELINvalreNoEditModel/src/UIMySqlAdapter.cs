#if WPFGUI
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
    namespace Adapters
    {
        public class UIMySqlAdapter : MySqlAdapter
        {
            public UIMySqlAdapter(Project project) : base(project) { }
            public UIMySqlAdapter(Project project, string name) : base(project, name) { }
            public UIMySqlAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
                : base(project, factory, elem)
            {
            }

            public override IList<UISchema> GetUISchemas(params object[] parameters)
            {
                return AdapterHelper.GetDBSchemas(this, new UIMySqlDBSchema(), new UIMySqlPrototypeGroup(), parameters);
            }

            public override UISchema GetUISchema()
            {
                return new UIMySqlDBSchema();
            }

            public override UISchema GetUIPrototypeGroup()
            {
                return new UIMySqlPrototypeGroup();
            }

        }
    }

}
#endif

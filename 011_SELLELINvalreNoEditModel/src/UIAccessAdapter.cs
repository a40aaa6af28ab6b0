#if WPFGUI
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
    namespace Adapters
    {
        public class UIAccessAdapter : AccessAdapter
        {
            public UIAccessAdapter(Project project) : base(project) { }
            public UIAccessAdapter(Project project, string name) : base(project, name) { }
            public UIAccessAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
                : base(project, factory, elem)
            {
            }

            public override IList<UISchema> GetUISchemas(params object[] parameters)
            {
                return AdapterHelper.GetDBSchemas(this, new UIDBSchema(), new UIPrototypeGroup(), parameters);
            }

            public override UISchema GetUISchema()
            {
                return new UIDBSchema();
            }

            public override UISchema GetUIPrototypeGroup()
            {
                return new UIPrototypeGroup();
            }

        }
    }

}
#endif

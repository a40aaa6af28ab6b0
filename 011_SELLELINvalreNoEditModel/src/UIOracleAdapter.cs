#if WPFGUI
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
    namespace Adapters
    {
        public class UIOracleAdapter : OracleAdapter, ISchemaProvider
        {
            public UIOracleAdapter(Project project) : base(project) { }
            public UIOracleAdapter(Project project, string name) : base(project, name) { } 
            public UIOracleAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
                : base(project, factory, elem)
            {
            }

            public override IList<UISchema> GetUISchemas(params object[] parameters)
            {
                return AdapterHelper.GetDBSchemas(this, new UIOracleDBSchema(), new UIOraclePrototypeGroup(), parameters);
            }

            public override UISchema GetUISchema()
            {
                return new UIOracleDBSchema();
            }

            public override UISchema GetUIPrototypeGroup()
            {
                return new UIOraclePrototypeGroup();
            }

        }
    }

}
#endif

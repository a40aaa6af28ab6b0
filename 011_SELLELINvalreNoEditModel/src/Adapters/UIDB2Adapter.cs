/*
 * Extends the DB2 adapter with UI schema objects; each call builds a new DB2 database schema or
 * prototype group, and GetUISchemas passes both to AdapterHelper with the caller's parameters.
 */
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class UIDB2Adapter : DB2Adapter
    {
        public UIDB2Adapter(Project project) : base(project)
        {
        }

        public UIDB2Adapter(Project project, string name) : base(project, name)
        {
        }

        /// <summary>
        /// Loading goes through the base constructor, which throws when the element's DBName
        /// attribute is empty.
        /// </summary>
        public UIDB2Adapter(Project project, IConfigObjectFactory factory, XmlElement elem) : base(project, factory, elem)
        {
        }

        public override IList<UISchema> GetUISchemas(params object[] parameters)
        {
            return AdapterHelper.GetDBSchemas(this, new UIDB2DBSchema(), new UIDB2PrototypeGroup(), parameters);
        }
        public override UISchema GetUISchema()
        {
            return new UIDB2DBSchema();
        }

        public override UISchema GetUIPrototypeGroup()
        {
            return new UIDB2PrototypeGroup();
        }
    }
}

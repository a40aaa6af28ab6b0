/*
 * Plain holder pairing a parent UISchema with a list of SchemaEntry items; both start null and are
 * read and written only through the properties.
 */
namespace SELLELIN.valreNo.ConfigTool
{
    using SELLELIN.valreNo.EditModel;
    using SELLELIN.valreNo.EditModel.UISchemas;
    using System.Collections.Generic;

    
    public class SchemaDragObj
    {
        private UISchema parentSchema = null;
        public UISchema ParentSchema
        {
            get { return parentSchema; }
            set { parentSchema = value; }
        }

        private IList<SchemaEntry> entries = null;
        public IList<SchemaEntry> Entries
        {
            get { return entries; }
            set { entries = value; }
        }
    }
}

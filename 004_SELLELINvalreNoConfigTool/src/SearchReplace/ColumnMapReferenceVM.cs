/*
 * Binds a column reference found in a map to the shared column checks, so a column
 * search-and-replace can validate and resolve a new name. Parent checks, item lookup and item
 * checks go to ColumnRefValidationService with the stored Config. The base class keeps the paths,
 * names and types, and the map names shown are the old and new item names.
 */
using SELLELIN.valreNo.EditModel;
using System.Collections.Generic;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public class ColumnMapReferenceVM : MapReferenceViewModel
    {
        /// <summary>
        /// Config used to resolve table and column paths; set once by either constructor.
        /// </summary>
        Config m_config;

        public ColumnMapReferenceVM(Config config, string itemPath, MapElement itemElem, string map, ConfigObject mapObj, bool itemIsInput)
            : base(itemPath, itemElem, map, mapObj, itemIsInput)
        {
            m_config = config;
        }

        public ColumnMapReferenceVM(Config config, string itemPath, MapElement itemElem, string map, ConfigObject mapObj, bool itemIsInput, IEnumerable<ConnectedItem> connectedItems)
            : base(itemPath, itemElem, map, mapObj, itemIsInput, connectedItems)
        {
            m_config = config;
        }

        public override bool CanChangeParent => false;

        public override bool ValidateParent(out string msg)
        {
            return ColumnRefValidationService.ValidateParent(m_config, this.NewParentPath, out msg);
        }

        public override object GetItem()
        {
            return ColumnRefValidationService.GetItem(m_config, this.NewPath);
        }

        public override bool ValidateItem(object item, out DataType type, out string msg)
        {
            // Base validation runs first. If it fails, the && stops and the base's type and
            // message are returned. Otherwise the column check overwrites both and alone decides
            // the final result.
            return base.ValidateItem(item, out type, out msg) && ColumnRefValidationService.ValidateItem(item, this.OldType, this.ReferencedFromObject, this.Usage, out type, out msg);
        }

        public override string ParentDescription => "table";

        public override string ItemDescription => "column";

        public override ReplaceType ItemType => ReplaceType.Column;

        public override string OldMapName => this.OldName;

        public override string NewMapName => this.NewName;
    }
}

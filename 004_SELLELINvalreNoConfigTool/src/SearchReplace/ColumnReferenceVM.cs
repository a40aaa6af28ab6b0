/*
 * Wraps a column reference taken from a map element, with a usage label and kind given by the
 * caller, for column search-and-replace. Type, validity and reason come from the MapElement, and
 * its Index is kept as the related object. All checks go through ColumnRefValidationService.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;
using System;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public class ColumnReferenceVM : ReferenceViewModel
    {
        Config m_config;
        /// <summary>
        /// Index of the map element, captured at construction and returned by RelatedObject.
        /// </summary>
        object m_index;

        public ColumnReferenceVM(Config config, string itemPath, MapElement itemElem, string map, ConfigObject mapObj, string usageStr, ReferenceUsage usage)
            : base(itemPath, itemElem.Type, itemElem.IsValid, itemElem.ReasonInvalid, map, mapObj, ReferenceType.MessagePath, usageStr, usage)
        {
            m_config = config;
            m_index = itemElem.Index;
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
            // Unlike ColumnMapReferenceVM, no base validation runs first; the column check alone
            // decides.
            return ColumnRefValidationService.ValidateItem(item, this.OldType, this.ReferencedFromObject, this.Usage, out type, out msg);
        }

        public override string ParentDescription => "table";

        public override string ItemDescription => "column";

        public override ReplaceType ItemType => ReplaceType.Column;

        public override object RelatedObject => m_index;
    }
}

/*
 * Describes a column named in an ORDER BY clause as a reference that search-and-replace can
 * rename. Validation and lookup go through ColumnRefValidationService. The clause's sort direction
 * is kept as the related object.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public class ColumnOrderByReferenceVM : ReferenceViewModel
    {
        Config m_config;

        /// <summary>
        /// When colValid is false the base receives "Column does not exist" as the reason; when it
        /// is true the reason is null.
        /// </summary>
        public ColumnOrderByReferenceVM(Config config, string col, DataType colType, bool colValid, string mp, ConfigObject mpObj, string sortOrder)
            : base(col, colType, colValid, colValid ? null : "Column does not exist", mp, mpObj, ReferenceType.MessagePath, "ORDERBY CLAUSE", ReferenceUsage.ORDERBYClause)
        {
            m_config = config;
            // Only the exact text "Ascending" maps to "ASC"; any other value, null included,
            // becomes "DESC".
            if (sortOrder == "Ascending")
            {
                SortOrder = "ASC";
            }
            else
            {
                SortOrder = "DESC";
            }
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
            return ColumnRefValidationService.ValidateItem(item, this.OldType, this.ReferencedFromObject, this.Usage, out type, out msg);
        }

        public override string ParentDescription => "table";

        public override string ItemDescription => "column";

        public override ReplaceType ItemType => ReplaceType.Column;

        public string SortOrder { get; private set; }

        /// <summary>
        /// Exposes the "ASC" or "DESC" text as the related object.
        /// </summary>
        public override object RelatedObject => SortOrder;
    }
}

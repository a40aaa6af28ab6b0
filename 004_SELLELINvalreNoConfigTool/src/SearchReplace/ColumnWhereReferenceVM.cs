/*
 * Column reference inside a WHERE clause, with checks passed to ColumnRefValidationService. The
 * map name, operation and other operand are handed to WhereReferenceVM.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public class ColumnWhereReferenceVM : WhereReferenceVM
    {
        Config m_config;

        /// <summary>
        /// An invalid column gets the reason "Column does not exist"; a valid one gets null.
        /// </summary>
        public ColumnWhereReferenceVM(Config config, string col, DataType colType, string mapName, bool colValid, string mp,
                                ConfigObject mpObj, string operation, string otherName)
            : base(col, colType, mapName, colValid, colValid ? null : "Column does not exist", mp, mpObj, operation, otherName)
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
            // Usage comes from the base. When Usage is WHEREClause, the service reports the column
            // type as a one-element array.
            return ColumnRefValidationService.ValidateItem(item, this.OldType, this.ReferencedFromObject, this.Usage, out type, out msg);
        }

        public override string ParentDescription => "table";

        public override string ItemDescription => "column";

        public override ReplaceType ItemType => ReplaceType.Column;
    }
}

/*
 * Search-and-replace model for columns. References come from RefBuilder.BuildColumnReferences, and
 * the given references are turned into one rename command by CmdBuilder.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Visitors;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public class ColumnSRViewModel : SearchReplaceModelBase
    {
        public override string ObjectName => "columns";

        protected override IEnumerable<ReferenceViewModel> BuildReferences()
        {
            return RefBuilder.BuildColumnReferences();
        }

        protected override EditCommand BuildCommands(IEnumerable<ReferenceViewModel> references)
        {
            // Cast throws if any reference does not implement ISearchReplaceEdit.
            return CmdBuilder.CreateRenameCmd(references.Cast<ISearchReplaceEdit>());
        }
    }
}

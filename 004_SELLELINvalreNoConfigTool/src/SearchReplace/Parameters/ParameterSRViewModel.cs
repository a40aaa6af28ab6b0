/*
 * Supplies search-and-replace for parameters: references come from
 * RefBuilder.BuildParameterReferences, and selected references are merged into one rename command
 * by CmdBuilder.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace.Parameters
{
    public class ParameterSRViewModel : SearchReplaceModelBase
    {
        public override string ObjectName
        {
            get { return "parameter"; }
        }

        protected override IEnumerable<ReferenceViewModel> BuildReferences()
        {
            return RefBuilder.BuildParameterReferences();
        }

        protected override EditCommand BuildCommands(IEnumerable<ReferenceViewModel> references)
        {
            // Cast is lazy and throws InvalidCastException for any reference that is not an
            // ISearchReplaceEdit.
            return CmdBuilder.CreateRenameCmd(references.Cast<ISearchReplaceEdit>());
        }
    }
}

/*
 * Supplies search-and-replace for maps: references come from RefBuilder.BuildMapReferences, and
 * selected references become a single rename command from CmdBuilder.
 */
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace.Maps
{
    public class MapSRViewModel : SearchReplaceModelBase
    {
        public override string ObjectName
        {
            get { return "map"; }
        }

        protected override IEnumerable<ReferenceViewModel> BuildReferences()
        {
            return RefBuilder.BuildMapReferences();
        }

        protected override EditCommand BuildCommands(IEnumerable<ReferenceViewModel> references)
        {
            // Cast is lazy and throws InvalidCastException for any reference that is not an
            // ISearchReplaceEdit.
            return CmdBuilder.CreateRenameCmd(references.Cast<ISearchReplaceEdit>());
        }
    }
}

/*
 * Schema-entry mode of search and replace: gets its references from the reference builder's
 * schema-entry list and turns the chosen references into one rename command.
 */
using System.Collections.Generic;
using System.Linq;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public class SchemaEntrySRViewModel : SearchReplaceModelBase
    {
        #region Properties
        public override string ObjectName
        {
            get { return "schema entries"; }
        }
        #endregion

        #region Methods
        protected override IEnumerable<ReferenceViewModel> BuildReferences()
        {
            return RefBuilder.BuildSchemaEntryReferences();
        }

        protected override EditCommand BuildCommands(IEnumerable<ReferenceViewModel> references)
        {
            // Cast throws if any reference does not implement ISearchReplaceEdit.
            return this.CmdBuilder.CreateRenameCmd(references.Cast<ISearchReplaceEdit>());
        }
        #endregion
    }
}

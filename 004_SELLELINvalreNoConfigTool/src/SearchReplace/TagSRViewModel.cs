/*
 * Search-and-replace view model for tags. It builds tag references and turns the chosen ones into
 * a tag rename command.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Visitors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public class TagSRViewModel : SearchReplaceModelBase
    {
        public override string ObjectName
        {
            get { return "tags"; }
        }
        protected override IEnumerable<ReferenceViewModel> BuildReferences()
        {
            return RefBuilder.BuildTagReferences();
        }

        /// <summary>
        /// Groups all known references by OldPath. For example, a tag used in three places with two
        /// chosen is not added to oldTags, yet all chosen references are still passed to the
        /// command.
        /// </summary>
        protected override EditCommand BuildCommands(IEnumerable<ReferenceViewModel> references)
        {
            List<string> oldTags = new List<string>();
            foreach (var ptag in AllReferences.GroupBy(r => r.OldPath))
            {
                // The tag itself is only renamed when every one of its references is being replaced
                if (ptag.All(item => references.Contains(item)))
                {
                    oldTags.Add(ptag.Key);
                }
            }
            return CmdBuilder.CreateTagRenameCmd(references.Cast<ISearchReplaceEdit>(), oldTags);
        }
    }
}

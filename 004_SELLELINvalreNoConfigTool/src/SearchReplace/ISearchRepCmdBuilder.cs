using System.Collections.Generic;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    /// <summary>
    /// Turns the chosen search and replace edits into one EditCommand.
    /// </summary>
    public interface ISearchRepCmdBuilder
    {
        /// <summary>
        /// Build the rename command that will migrate all the used TagRef instances to new
        /// names 
        /// </summary>
        /// <returns>Rename TagRef command</returns>
        EditCommand CreateTagRenameCmd( IEnumerable<ISearchReplaceEdit> edits, IEnumerable<string> completelyReplacedTags );

        /// <summary>
        /// Build a command appropraite to the references to be replaced
        /// </summary>
        /// <returns>the command to rename all the references</returns>
        EditCommand CreateRenameCmd( IEnumerable<ISearchReplaceEdit> edits );
    }
}

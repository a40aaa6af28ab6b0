/*
 * A replace mode is given its reference and command builders, reports whether the selected or all
 * matches can be replaced, and holds a ProjectFilter.
 */
namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public interface ISearchReplaceMode
    {
        IReferenceBuilder RefBuilder { set; }
        ISearchRepCmdBuilder CmdBuilder { set; }

        bool CanReplaceSelected { get; }
        void ReplaceSelected();

        bool CanReplaceAll { get; }
        void ReplaceAll();

        ProjectFilter ProjectFilter { get; set; }
    }
}

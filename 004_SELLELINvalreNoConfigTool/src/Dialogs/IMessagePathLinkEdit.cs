/*
 * Lets a link-edit dialog cancel, complete, or validate a proposed message path name.
 */
namespace SELLELIN.valreNo.ConfigTool.Dialogs
{
    public interface IMessagePathLinkEdit
    {
        void CancelMessagePathLinkEdit();
        void CompleteMessagePathLinkEdit();
        bool ValidateMessagePathName( string name, out string errorMessage );
    }
}

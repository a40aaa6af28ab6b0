namespace SELLELIN.valreNo.InterfaceControls
{
    /// <summary>
    /// Make it more easily to close dialogs when the dialogs
    /// don't know whether there is an interface that supports
    /// it.
    /// </summary>
    public interface IDialogResponse
    {
        /// <summary>
        /// Raised with the dialog result; null means no explicit result.
        /// </summary>
        event DialogCloseRequest RequestDialogClose;
    }
}

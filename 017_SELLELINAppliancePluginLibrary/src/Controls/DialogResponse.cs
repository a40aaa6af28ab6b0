namespace SELLELIN.AppliancePluginLibrary.Controls {

    /// <summary>
    /// Delegate for a signal to close the current Dialog display
    /// </summary>
    /// <param name="response">Result of interacting, generally the value for DialogResult</param>
    /// <see cref="System.Windows.Window.DialogResult" />
    public delegate void DialogCloseRequest(bool? response);

    /// <summary>
    /// Indication of a class that provides response control to a dialog
    /// </summary>
    public interface IDialogResponse
    {

        /// <summary>
        /// Event fired off to ask the Dialog being displayed to be closed
        /// </summary>
        event DialogCloseRequest RequestDialogClose;

    }

}

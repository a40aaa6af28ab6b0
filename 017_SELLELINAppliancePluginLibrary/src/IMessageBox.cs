using System.Linq;
using System.Windows;

namespace SELLELIN.AppliancePluginLibrary
{
    /// <summary>
    /// Provides a common interface for displaying information to the user, based on the WPF MessageBox interface
    /// </summary>
    public interface IMessageBox
    {

        /// <summary>
        /// Display a message and caption to the user with Ok and Cancel buttons, Critical icon and the dialog centered
        /// </summary>
        /// <param name="message">message displayed to the user</param>
        /// <param name="caption">title of the message dialog</param>
        /// <returns></returns>
        MessageBoxResult Show(string message, string caption);

        /// <summary>
        /// Display a message with a caption, the specified buttons, image and default result with the dialog centered
        /// </summary>
        /// <param name="message">message displayed to the user</param>
        /// <param name="caption">title of the message dialog</param>
        /// <param name="buttons">collection of buttons displayed in the dialog</param>
        /// <param name="icon">image displayed in the dialog</param>
        /// <param name="defaultResult">initially selected button</param>
        /// <returns></returns>
        MessageBoxResult Show(string message, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultResult = MessageBoxResult.None);

        /// <summary>
        /// Display a message with a caption, the specified buttons, image and default result with the dialog centered
        /// </summary>
        /// <param name="owner">Window dialog is attached to</param>
        /// <param name="message">message displayed to the user</param>
        /// <param name="caption">title of the message dialog</param>
        /// <param name="buttons">collection of buttons displayed in the dialog</param>
        /// <param name="icon">image displayed in the dialog</param>
        /// <param name="defaultResult">initially selected button</param>
        /// <returns></returns>
        MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultResult);

       
        /// <summary>
        /// Display a message with a caption, Information icon, Ok and Cancel buttons with the dialog centered.
        /// </summary>
        /// <param name="message">message displayed to the user</param>
        /// <param name="caption">title of the message dialog</param>
        /// <param name="important">when true, Critical icon is displayed</param>
        /// <returns>Window result: True if the user selected OK or False if the user selects CANCEL</returns>
        bool Query(string message, string caption, bool important=false);

        /// <summary>
        /// Ask the user for text input with Ok and Cancel buttons, text box and the dialog centered
        /// </summary>
        /// <param name="caption">title of the message dialog</param>
        /// <param name="label">text above the text box</param>
        /// <param name="input">result value of the text box</param>
        /// <returns></returns>
        MessageBoxResult Ask(string caption, string label, out string input);

        /// <summary>
        /// Ask user for text input with specified buttons, text box and the dialog centered
        /// </summary>
        /// <param name="caption">title of the message dialog</param>
        /// <param name="label">text above the text box</param>        
        /// <param name="buttons">collection of buttons displayed in the dialog</param>
        /// <param name="defaultResult">initially selected button</param>
        /// <param name="input">result value of the text box</param>
        /// <returns></returns>
        MessageBoxResult Ask(string caption, string label, MessageBoxButton buttons, MessageBoxResult defaultResult, out string input);

        /// <summary>
        /// Request text input from the user, display an entry dialog, or present an InputBox
        /// </summary>
        /// <param name="details">InputBox parameters</param>
        /// <param name="input">result value</param>
        /// <returns>MessageBoxResult</returns>
        MessageBoxResult Ask(AskDetails details, out string input);
     
    }

}

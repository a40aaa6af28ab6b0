using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.Help
{

    /// <summary>
    /// Implementations should provide a mechanism for displaying user help in response to context-oriented or general requests.
    /// </summary>
    public interface IHelp
    {

        /// <summary>
        /// Activate help display for the given context.
        /// </summary>
        /// <param name="parentWindow">Parent window for the help display</param>
        /// <param name="contextID">contextID to find help for</param>
        /// <returns></returns>
        bool ShowContextHelp(Window parentWindow, int contextID);

        /// <summary>
        /// Activate help display for the letting the user navigate starting from the table of contents.
        /// </summary>
        /// <param name="parentWindow">Parent window for the help display</param>
        /// <returns></returns>
        bool ShowHelpTOC(Window parentWindow);

    }

}

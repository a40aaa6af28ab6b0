namespace SELLELIN.AppliancePluginLibrary.Help
{
    /// <summary>
    /// Thin adapter exposing HelpInterface.Help through IHelp so callers depend only on the
    /// interface.
    /// </summary>
    public class Help : IHelp
    {
        public Help (string helpFile)
        {
            // HelpInterface.Help is static and opens ATMHelp.chm next to the executable.
        }
        #region IHelp Members

        /// <summary>
        /// Using the HtmlHelp OCH call, display the context sensitive help file
        /// </summary>
        /// <param name="contextID">Help context ID</param>
        public bool ShowContextHelp(System.Windows.Window parentWindow, int contextID)
        {
            // Returns the underlying result unchanged; false is passed back to the caller without
            // raising an error.
            return HelpInterface.Help.ShowContextHelp(parentWindow, contextID);
        }

        public bool ShowHelpTOC(System.Windows.Window parentWindow)
        {
            return HelpInterface.Help.ShowHelpTOC(parentWindow);
        }

        #endregion
    }
}

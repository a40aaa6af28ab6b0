namespace SELLELIN.AppliancePluginLibrary.Help
{
    /// <summary>
    /// Thin adapter exposing HelpInterface.Help through IHelp so callers depend only on the
    /// interface.
    /// </summary>
    public class Help : IHelp
    {
        HelpInterface.Help m_help;

        public Help (string helpFile)
        {
            m_help = new HelpInterface.Help(helpFile);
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
            return m_help.ShowContextHelp(parentWindow, contextID);
        }

        public bool ShowHelpTOC(System.Windows.Window parentWindow)
        {
            return m_help.ShowHelpTOC(parentWindow);
        }

        #endregion
    }
}

using System.Windows;

namespace SELLELIN.AppliancePluginLibrary
{
    /// <summary>
    /// The host's main window as the plugins see it (implemented by the Appliance Manager's MainWindow).
    /// </summary>
    public interface IMain
    {
        /// <summary>
        /// The window that owns dialogs and help.
        /// </summary>
        Window GetMainWindow();

        /// <summary>
        /// Close the application.
        /// </summary>
        void Exit();

        /// <summary>
        /// Title of the main window.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Folder holding the platform data (bin\module.dat, bin\sellelin.dat, licence texts).
        /// </summary>
        string PlatformDataFolder { get; set; }
    }
}

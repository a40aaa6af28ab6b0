using System.Windows.Input;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// The routed commands of the main window (ConfigWindow binds them; the menu sends them).
    /// Full screen, switch and delete project are the shared SELLELINCommands.
    /// </summary>
    public static class ConfigCommands
    {
        public static readonly RoutedUICommand FullScreen = SELLELINCommands.FullScreen;

        public static readonly RoutedUICommand SwitchProject = SELLELINCommands.SwitchProject;

        public static readonly RoutedUICommand Import = new RoutedUICommand("Import Schema...", "Import", typeof(ConfigCommands));

        public static readonly RoutedUICommand ImportXML = new RoutedUICommand("Import XML Schema...", "ImportXML", typeof(ConfigCommands));

        public static readonly RoutedUICommand ImportProject = new RoutedUICommand("Import Project...", "ImportProject", typeof(ConfigCommands));

        public static readonly RoutedUICommand DuplicateProject = new RoutedUICommand("Duplicate Project...", "DuplicateProject", typeof(ConfigCommands));

        public static readonly RoutedUICommand ExportProject = new RoutedUICommand("Export Project...", "ExportProject", typeof(ConfigCommands));

        public static readonly RoutedUICommand DeleteProject = SELLELINCommands.DeleteProject;
    }
}

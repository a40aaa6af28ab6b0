/*
 * Declares the routed commands that the automation, trigger status and navigation panes bind
 * handlers to. Each is a RoutedUICommand whose first argument is the menu text, whose second is
 * the command name, and whose owner is this class.
 */
using System.Windows.Input;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// The routed commands of the automation, trigger status and navigation panes.
    /// </summary>
    public static class ConfigToolCommands
    {
        public static readonly RoutedUICommand Edit = new RoutedUICommand("Edit...", "Edit", typeof(ConfigToolCommands));

        public static readonly RoutedUICommand CheckDeviceStatus = new RoutedUICommand("Check Device Status", "CheckDeviceStatus", typeof(ConfigToolCommands));

        public static readonly RoutedUICommand UpdateDevices = new RoutedUICommand("Update Devices", "UpdateDevices", typeof(ConfigToolCommands));

        public static readonly RoutedUICommand OpenTrigger = new RoutedUICommand("Open Trigger", "OpenTrigger", typeof(ConfigToolCommands));

        public static readonly RoutedUICommand StartTrigger = new RoutedUICommand("Start Trigger", "StartTrigger", typeof(ConfigToolCommands));

        public static readonly RoutedUICommand StopTrigger = new RoutedUICommand("Stop Trigger", "StopTrigger", typeof(ConfigToolCommands));

        public static readonly RoutedUICommand ResetTriggerStatistics = new RoutedUICommand("Reset Trigger Statistics", "ResetTriggerStatistics", typeof(ConfigToolCommands));

        public static readonly RoutedUICommand Enumerate = new RoutedUICommand("Enumerate Database", "Enumerate", typeof(ConfigToolCommands));

        /// <summary>
        /// The XML and JSON export commands share the menu text "Export as UDT..." but differ in
        /// name and instance, so a pane can handle one without the other.
        /// </summary>
        public static readonly RoutedUICommand ExportXMLSchemaAsUDT = new RoutedUICommand("Export as UDT...", "ExportXMLSchemaAsUDT", typeof(ConfigToolCommands));

        public static readonly RoutedUICommand ExportJSONSchemaAsUDT = new RoutedUICommand("Export as UDT...", "ExportJSONSchemaAsUDT", typeof(ConfigToolCommands));

        public static readonly RoutedUICommand ViewTriggerLog = new RoutedUICommand("View Trigger Log", "ViewTriggerLog", typeof(ConfigToolCommands));
    }
}

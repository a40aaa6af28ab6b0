/*
 * Shared routed UI commands for schema import and export, database column settings, recordset
 * entries, flushing the store-and-forward queue and resetting endpoint failover. Menus, buttons
 * and CommandBindings elsewhere can refer to the same instances. Each command gets display text, a
 * name and this class as owner, and the static constructor then adds keyboard shortcuts to three
 * of them. The commands carry no behaviour of their own; whichever CommandBinding handles them in
 * the element tree decides what runs and when they are enabled.
 */
using System.Windows.Input;

namespace SELLELIN.valreNo.InterfaceControls
{
    public static class valreNoCommands
    {
        #region db commands
        /// <summary>
        /// The first argument is the command's Text, used for menu captions, and the second is its
        /// Name.
        /// </summary>
        public static RoutedUICommand ImportSchema = new RoutedUICommand("Import a schema", "ImportSchema", typeof(valreNoCommands));
        public static RoutedUICommand ImportXMLSchema = new RoutedUICommand("Import an XML schema", "ImportXMLSchema", typeof(valreNoCommands));
        public static RoutedUICommand UpdateXMLSchema = new RoutedUICommand("Update an XML schema", "UpdateXMLSchema", typeof(valreNoCommands));
        public static RoutedUICommand ExportXMLSchemaAsUDT = new RoutedUICommand("Export an XML schema as a UDT", "ExportXMLSchemaAsUDT", typeof(valreNoCommands));
        public static RoutedUICommand ExportJSONSchemaAsUDT = new RoutedUICommand("Export a JSON schema as a UDT", "ExportJSONSchemaAsUDT", typeof(valreNoCommands));
        public static RoutedUICommand ExportSchema = new RoutedUICommand("Export a schema", "ExportSchema", typeof(valreNoCommands));
        public static RoutedUICommand EnumSchema = new RoutedUICommand("Enumerate a schema", "EnumSchema", typeof(valreNoCommands));
        public static RoutedUICommand SetRequired = new RoutedUICommand("Set database column to be required.", "SetRequired", typeof(valreNoCommands));
        public static RoutedUICommand SetXMLSchema = new RoutedUICommand("Set database column XML schema.", "SetXMLSchema", typeof(valreNoCommands));
        public static RoutedUICommand AddRecordset = new RoutedUICommand("Add recordset entry.", "AddRecordset", typeof(valreNoCommands));
        public static RoutedUICommand AddRecordsetData = new RoutedUICommand("Add recordset data entry.", "AddRecordsetData", typeof(valreNoCommands));
        public static RoutedUICommand EditRecordsetData = new RoutedUICommand("Edit recordset data entry.", "EditRecordsetData", typeof(valreNoCommands));
        public static RoutedUICommand MoveRecordsetDataUp = new RoutedUICommand("Move recordset data entry up.", "MoveRecordsetDataUp", typeof(valreNoCommands));
        public static RoutedUICommand MoveRecordsetDataDown = new RoutedUICommand("Move recordset data entry down.", "MoveRecordsetDataDown", typeof(valreNoCommands));
        #endregion db commands

        #region store and forward commands
        /// <summary>
        /// This command's Name is "FlushQueue", not the field name, so anything that looks it up by
        /// Name must use "FlushQueue".
        /// </summary>
        public static RoutedUICommand FlushSF = new RoutedUICommand("Flush store and forward queue.", "FlushQueue", typeof(valreNoCommands));
        #endregion store and forward commands

        #region failover commands
        public static RoutedUICommand ResetFailover = new RoutedUICommand("Reset endpoint failover.", "ResetFailover", typeof(valreNoCommands));
        #endregion failover commands

        // Initialize custom command keybindings.
        static valreNoCommands()
        {
            KeyGesture gesture = new KeyGesture(Key.I, ModifierKeys.Control);
            ImportSchema.InputGestures.Add(gesture);
            // The variable is reused, but each shortcut is a new KeyGesture, so no gesture is
            // shared between commands.
            gesture = new KeyGesture(Key.U, ModifierKeys.Control);
            MoveRecordsetDataUp.InputGestures.Add(gesture);
            gesture = new KeyGesture(Key.D, ModifierKeys.Control);
            MoveRecordsetDataDown.InputGestures.Add(gesture);
        }
    }
}

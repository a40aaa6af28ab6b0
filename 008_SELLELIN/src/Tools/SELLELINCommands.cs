using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

namespace SELLELIN.Tools
{
	/// <summary>
	/// Static object encapsulating the whole range of commands used in SELLELIN applications.
	/// </summary>
	
	public static class SELLELINCommands
	{
		/// <summary>
		/// Adapts an application to full screen mode.
		/// </summary>
		public static RoutedUICommand FullScreen = new RoutedUICommand("Extend application to full screen mode", "FullScreen", typeof(SELLELINCommands));
		/// <summary>
		/// Performs a view function.
		/// </summary>
		public static RoutedUICommand View = new RoutedUICommand("View the settings of the selected object", "View", typeof(SELLELINCommands));
		/// <summary>
		/// Allows changing the name of a UI element.
		/// </summary>
		public static RoutedUICommand Rename = new RoutedUICommand("Rename the selected object", "Rename", typeof(SELLELINCommands));
		/// <summary>
		/// Changes the state of a text or ListItem into editing mode.
		/// </summary>
		public static RoutedUICommand Edit = new RoutedUICommand("Edit the settings of the selected object", "Edit", typeof(SELLELINCommands));
		/// <summary>
		/// Creates a new instance of the object type with identical settings.
		/// </summary>
		public static RoutedUICommand Duplicate = new RoutedUICommand("Create a new object identical to the selected one.", "Duplicate", typeof(SELLELINCommands));
		/// <summary>
		/// Requests that the current project be deleted.
		/// </summary>
		public static RoutedUICommand DeleteProject = new RoutedUICommand("Delete the loaded project.", "DeleteProject", typeof(SELLELINCommands));
		/// <summary>
		/// Initiates loading a different project.
		/// </summary>
		public static RoutedUICommand SwitchProject = new RoutedUICommand("Load a different project.", "SwitchProject", typeof(SELLELINCommands));
		/// <summary>
		/// Exports the selected listbox item.
		/// </summary>
		public static RoutedUICommand Export = new RoutedUICommand("Export the seleted object", "Export", typeof(SELLELINCommands));
		/// <summary>
		/// Imports a listbox item.
		/// </summary>
		public static RoutedUICommand Import = new RoutedUICommand("Import the seleted object", "Import", typeof(SELLELINCommands));
		/// <summary>
		/// Switches the selected object into running mode.
		/// </summary>
		public static RoutedUICommand Start = new RoutedUICommand("Switch the selected object to run mode", "Start", typeof(SELLELINCommands));
		/// <summary>
		/// Switches the selected object into stopped mode.
		/// </summary>
		public static RoutedUICommand Stop = new RoutedUICommand("Switch the selected object to stopped mode", "Stop", typeof(SELLELINCommands));
		/// <summary>
		/// Command to signal a updating process.
		/// </summary>
		public static RoutedCommand Update = new RoutedCommand("Update", typeof(SELLELINCommands));
		/// <summary>
		/// Command to signal updating all objects.
		/// </summary>
		public static RoutedCommand UpdateAll = new RoutedCommand("UpdateAll", typeof(SELLELINCommands));
		/// <summary>
		/// Instructs an object to reset its internal log.
		/// </summary>
		public static RoutedUICommand ResetStatistics = new RoutedUICommand("Reset the statistics for the selected object", "Reset Statistics", typeof(SELLELINCommands));
		/// <summary>
		/// Instructs to move the selected item up in the list.
		/// </summary>
		public static RoutedUICommand MoveUp = new RoutedUICommand("Move the selected object up in the list", "Move Up", typeof(SELLELINCommands));
		/// <summary>
		/// Instructs to move the selected item down in the list.
		/// </summary>
		public static RoutedUICommand MoveDown = new RoutedUICommand("Move the selected object down in the list", "Move Down", typeof(SELLELINCommands));
		/// <summary>
		/// Instructs to view the log data of the selected item.
		/// </summary>
		public static RoutedUICommand ViewLog = new RoutedUICommand("View the log of the selected object", "View Log", typeof(SELLELINCommands));

		/// <summary>
		/// Field initializers run before this body, so every command exists before its gestures are
		/// added. Gestures go on the shared static instances, so every binding to a command gets
		/// the same shortcut.
		/// </summary>
		static SELLELINCommands()
		{
			FullScreen.InputGestures.Add(new KeyGesture(Key.F11));
			// Ctrl+Shift+R goes to Rename because plain Ctrl+R is given to Update below.
			Rename.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control | ModifierKeys.Shift));
			Edit.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control));
			Duplicate.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));
			// Start and Stop share F5; only Shift tells them apart.
			Start.InputGestures.Add(new KeyGesture(Key.F5));
			Stop.InputGestures.Add(new KeyGesture(Key.F5, ModifierKeys.Shift));
			// Update is a RoutedCommand without text, yet it still takes a gesture. View,
			// DeleteProject, SwitchProject, Export, Import, ResetStatistics, MoveUp, MoveDown,
			// ViewLog and UpdateAll get no shortcut here.
			Update.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control));
		}
	}
}

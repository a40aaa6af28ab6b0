using System.Windows.Input;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Commands
{
	/// <summary>
	/// Class that defines all the commands that exist in the Mapper
	/// </summary>
	public static class MapperCommands
	{
		/// <summary>
		/// Selects all map items.
		/// </summary>
		public static RoutedUICommand SelectAllCmd { get; private set; }

		/// <summary>
		/// Deletes the row.
		/// </summary>
		public static RoutedUICommand DeleteRowCmd { get; private set; }

		/// <summary>
		/// Inserts the row.
		/// </summary>
		public static RoutedUICommand InsertRowCmd { get; private set; }

		/// <summary>
		/// Selects the inputs.
		/// </summary>
		public static RoutedUICommand SelectInputsCmd { get; private set; }

		/// <summary>
		/// Selects the outputs.
		/// </summary>
		public static RoutedUICommand SelectOutputsCmd { get; private set; }

		/// <summary>
		/// The connect output command
		/// </summary>
		public static RoutedUICommand ConnectOutputCmd { get; private set; }

		/// <summary>
		/// The connect input command
		/// </summary>
		public static RoutedUICommand ConnectInputCmd { get; private set; }

		/// <summary>
		/// The create const command
		/// </summary>
		public static RoutedUICommand CreateConstCmd { get; private set; }

		/// <summary>
		/// The edit const command
		/// </summary>
		public static RoutedUICommand EditConstCmd { get; private set; }

		/// <summary>
		/// The edit functoid command
		/// </summary>
		public static RoutedUICommand EditFunctoidCmd { get; private set; }

		/// <summary>
		/// The duplicate functoids command.
		/// </summary>
		public static RoutedUICommand DuplicateFunctoidsCmd { get; private set; }

		/// <summary>
		/// Every command is created here once per AppDomain. The owner type typeof(MapperCommands)
		/// plus the name string identifies each routed command.
		/// </summary>
		static MapperCommands()
		{
			// Specify key gestures for some commands
			KeyGesture kg = new KeyGesture(Key.A, ModifierKeys.Control);
			// Ctrl+A belongs to this command only where a mapper binding handles it. Elsewhere the
			// standard select-all routing applies.
			SelectAllCmd = new RoutedUICommand("Select all map items.", "SelectAll", typeof(MapperCommands));
			SelectAllCmd.InputGestures.Add(kg);

			// DeleteRow, InsertRow, ConnectOutput, ConnectInput, CreateConstant, EditConstant and
			// EditFunctoid get no key gesture here, so they are reachable only through UI elements
			// or bindings that set one.
			DeleteRowCmd = new RoutedUICommand("Delete all of the items in the current row.", "DeleteRow", typeof(MapperCommands));

			InsertRowCmd = new RoutedUICommand("Insert an empty row.", "InsertRow", typeof(MapperCommands));


			kg = new KeyGesture(Key.I, ModifierKeys.Control);
			SelectInputsCmd = new RoutedUICommand("Select all map inputs.", "SelectInputs", typeof(MapperCommands));
			SelectInputsCmd.InputGestures.Add(kg);

			kg = new KeyGesture(Key.O, ModifierKeys.Control);
			SelectOutputsCmd = new RoutedUICommand("Select all map outputs.", "SelectOutputs", typeof(MapperCommands));
			SelectOutputsCmd.InputGestures.Add(kg);

			ConnectOutputCmd = new RoutedUICommand("Connect item output to facing item.", "ConnectOutput", typeof(MapperCommands));

			ConnectInputCmd = new RoutedUICommand("Connect item input to facing item.", "ConnectInput", typeof(MapperCommands));

			CreateConstCmd = new RoutedUICommand("Create a new constant item.", "CreateConstant", typeof(MapperCommands));

			EditConstCmd = new RoutedUICommand("Edit an existing constant item.", "EditConstant", typeof(MapperCommands));

			EditFunctoidCmd = new RoutedUICommand("Edit the configuration of a functoid.", "EditFunctoid", typeof(MapperCommands));

			// Ctrl+D is bound to the DuplicateItems command, although the property is named
			// DuplicateFunctoidsCmd.
			kg = new KeyGesture(Key.D, ModifierKeys.Control);
			DuplicateFunctoidsCmd = new RoutedUICommand("Duplicates selected items.", "DuplicateItems", typeof(MapperCommands));
			DuplicateFunctoidsCmd.InputGestures.Add(kg);
		}
	}
}

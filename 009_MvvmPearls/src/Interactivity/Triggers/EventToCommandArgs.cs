using System;
using System.Windows;
using System.Windows.Input;
using MvvmPearls.Commands;

namespace MvvmPearls.Interactivity.Triggers
{
	/// <summary>
	/// Information about an event as relates to a fired command trigger.
	/// </summary>
	public class EventToCommandArgs
	{
		/// <summary>
		/// The sender of the event
		/// </summary>
		public object Sender
		{
			// The setters are private, so these values are fixed once constructed and a handler
			// receiving this object cannot change them.
			get;
			private set;
		}

		/// <summary>
		/// The command that was run when the event happened
		/// </summary>
		public ICommand CommandRan
		{
			get;
			private set;
		}

		/// <summary>
		/// The parameter that was passed to the command
		/// </summary>
		public object CommandParameter
		{
			get;
			private set;
		}

		/// <summary>
		/// The event data that was passed for the sender
		/// </summary>
		public EventArgs EventArgs
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EventToCommandArgs" /> class.
		/// </summary>
		/// <param name="sender">The element triggered the event</param>
		/// <param name="commandRan">The command ran on the event trigger</param>
		/// <param name="commandParameter">THe command parameter passed to the executing command</param>
		/// <param name="eventArgs">The event arguments</param>
		public EventToCommandArgs(object sender, ICommand commandRan, object commandParameter, EventArgs eventArgs)
		{
			// Values are stored as given with no null checks, so CommandParameter and EventArgs
			// may be null.
			Sender = sender;
			CommandRan = commandRan;
			CommandParameter = commandParameter;
			EventArgs = eventArgs;
		}
	}
}

/*
 * Keeps a bounded history of undoable commands. A command moves between the undo list and redo
 * stack only when Execute, Undo or Redo reports Success; a failure leaves both unchanged. A new
 * successful execute clears the redo stack. The Check…Permissions methods test the command that
 * would be undone or redone next, returning true when there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.valreNo.CommBase
{
	public class UndoController
	{
		public const int MAX_UNDO = 5;

		/// <summary>
		/// LinkedList rather than Stack, so the oldest entry can be dropped from the tail.
		/// </summary>
		private LinkedList<UndoableCommand> undoStack;
		private Stack<UndoableCommand> redoStack;

		public UndoController()
		{
			undoStack = new LinkedList<UndoableCommand>();
			this.redoStack = new Stack<UndoableCommand>();
		}

		public CommandResponse ExecuteCommand(string username, ConfigBase cfg, UndoableCommand cmd)
		{
			CommandResponse response = cmd.Execute(username, cfg);
			if (response.Status == CommandResponse.CommandStatus.Success)
			{
				undoStack.AddFirst(cmd);
				this.redoStack.Clear();
				// E.g. with five entries, a sixth success goes to the front and RemoveLast drops
				// the oldest, leaving five.
				if (undoStack.Count > MAX_UNDO)
				{
					undoStack.RemoveLast();
				}
			}
			return response;
		}

		public bool CheckUndoPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
		{
			if (undoStack.Count < 1)
			{
				return true;
			}
			return undoStack.First().CheckPermissions(username, provider, cfg);
		}

		public CommandResponse UndoCommand(string username, ConfigBase cfg, UndoCommand cmd)
		{
			if (undoStack.Count == 0)
			{
				return new CommandResponse(-1, CommandResponse.CommandStatus.NothingToUndo);
			}

			UndoableCommand undoable = undoStack.First();
			CommandResponse response = undoable.Undo(username, cfg);
			if (response.Status == CommandResponse.CommandStatus.Success)
			{
				undoStack.RemoveFirst();
				this.redoStack.Push(undoable);
			}
			return response;
		}

		public bool CheckRedoPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
		{
			if (redoStack.Count < 1)
			{
				return true;
			}
			return redoStack.Peek().CheckPermissions(username, provider, cfg);
		}

		public CommandResponse RedoCommand(string username, ConfigBase cfg, RedoCommand cmd)
		{
			if (redoStack.Count == 0)
			{
				return new CommandResponse(-1, CommandResponse.CommandStatus.NothingToRedo);
			}

			// Peek first and Pop only on success, so a failed redo stays available to retry.
			UndoableCommand undoable = redoStack.Peek();
			CommandResponse response = undoable.Redo(username, cfg);
			if (response.Status == CommandResponse.CommandStatus.Success)
			{
				redoStack.Pop();
				undoStack.AddFirst(undoable);
			}
			return response;
		}
	}
}

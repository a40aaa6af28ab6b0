/*
 * Keeps recent successful edit commands for undo and redo. Execute records a success, Undo moves
 * the newest command to the redo stack, and Redo moves it back. A command only moves when it
 * reports Success, so a failed undo or redo leaves both stacks as they were.
 */
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class UndoController
    {
        public const int MAX_UNDO = 5;

        /// <summary>
        /// Holds the newest command first; the linked list lets the oldest entry be dropped from
        /// the far end.
        /// </summary>
        private LinkedList<EditCommand> undoStack;
        private Stack<EditCommand> redoStack;

        public UndoController()
        {
            undoStack = new LinkedList<EditCommand>();
            redoStack = new Stack<EditCommand>();
        }

        public CommandResponse ExecuteCommand(string username, Config config, EditCommand cmd)
        {
            CommandResponse resp = cmd.Execute(username, config);
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                undoStack.AddFirst(cmd);
                redoStack.Clear();

                // Caps history at MAX_UNDO: a sixth success brings the count to 6 and drops the
                // oldest. Execute clears the redo stack, and Undo and Redo only move commands
                // between the two. So the stacks together never exceed MAX_UNDO, and Redo needs no
                // cap check.
                if (undoStack.Count > MAX_UNDO)
                {
                    undoStack.RemoveLast();
                }
            }

            return resp;
        }

        /// <summary>
        /// Checks the command that would be undone. An empty history passes, so UndoCommand can
        /// answer NothingToUndo.
        /// </summary>
        public bool CheckUndoPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (undoStack.Count < 1)
                return true;
            return undoStack.First().CheckPermissions(username, provider, config);
        }

        public CommandResponse UndoCommand(string username, Config config, UndoCommand cmd)
        {
            if (0 == undoStack.Count)
            {
                return new CommandResponse(-1, CommandResponse.CommandStatus.NothingToUndo);
            }

            EditCommand undoCmd = undoStack.First();
            CommandResponse resp = undoCmd.Undo(username, config);
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                undoStack.RemoveFirst();
                redoStack.Push(undoCmd);
            }

            return resp;
        }

        public bool CheckRedoPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (redoStack.Count < 1)
                return true;
            return redoStack.Peek().CheckPermissions(username, provider, config);
        }

        public CommandResponse RedoCommand(string username, Config config, RedoCommand cmd)
        {
            if (0 == redoStack.Count)
            {
                return new CommandResponse(-1, CommandResponse.CommandStatus.NothingToRedo);
            }

            EditCommand redoCmd = redoStack.Peek();
            CommandResponse resp = redoCmd.Redo(username, config);
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                redoStack.Pop();
                undoStack.AddFirst(redoCmd);
            }

            return resp;
        }
    }
}

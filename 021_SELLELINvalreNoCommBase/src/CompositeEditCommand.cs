/*
 * Groups edit commands into one unit that is exported, permission-checked, executed and undone as
 * a whole. Children are added either in code through AddCommand or from the "Command" child
 * elements of an XML element. Each addition moves the child's locks, stop lists, clear lists and
 * UI-managed locks into the composite. DoIt runs the children in order and rolls back those
 * already run when one fails. UndoIt works backwards and redoes children on failure.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace SELLELIN.valreNo.CommBase
{
	public class CompositeEditCommand : EditCommand, ICompositeEditCommand
	{
		/// <summary>
		/// Accumulated by OR in AddCommand, so one child that exports the log config makes the
		/// whole composite export it.
		/// </summary>
		private bool logConfigChanged;
		protected IList<EditCommand> commands;
		public override string URL
		{
			get { return "/runtime/raclient/edit"; }
		}
		public override int HTTPMethod
		{
			get { return 2; }
		}
		/// <summary>
		/// Cleared by AddCommand when this composite is added to another composite.
		/// </summary>
		protected bool isRootCommand = true;
		public override bool ExportLogConfig
		{
			get
			{
				return logConfigChanged;
			}
		}
		public CompositeEditCommand(int configVersion)
			: base(configVersion)
		{
			commands = new List<EditCommand>();
		}

		public CompositeEditCommand(CommandFactorySet commandFactories, IXmlElement elem) : base(elem)
		{
			commands = new List<EditCommand>();
			var commandNodes = elem.SelectNodes("Command");
			foreach (IXmlElement commandNode in commandNodes)
			{
				// A factory product that is not an EditCommand makes this cast throw. Going
				// through AddCommand merges the child's lists exactly as for composites built in
				// code.
				EditCommand command = (EditCommand)commandFactories.CreateCommand(commandNode);
				AddCommand(command);
			}
		}

		public override IXmlElement Export(IXmlDocument doc)
		{
			var elem = base.Export(doc);
			elem.SetAttribute("Type", "CompositeEditCommand");
			foreach (EditCommand command in commands)
			{
				elem.AppendChild(command.Export(doc));
			}
			return elem;
		}

		/// <summary>
		/// After this call the child's lock, stop, clear and UI-managed lock lists are empty. Their
		/// entries are appended, in their original order, after those the composite already holds.
		/// </summary>
		public void AddCommand(EditCommand cmd)
		{
			var compositeCmd = cmd as CompositeEditCommand;
			if ( compositeCmd != null)
			{
				compositeCmd.isRootCommand = false;
			}
			commands.Add(cmd);
			foreach (Lock lck in cmd.Locks)
			{
				locks.Add(lck);
			}
			cmd.Locks.Clear();
			foreach (StopEntry stopEntry in cmd.StopList)
			{
				StopList.Add(stopEntry);
			}
			cmd.StopList.Clear();
			foreach (StopEntry stopEntry in cmd.UndoStopList)
			{
				UndoStopList.Add(stopEntry);
			}
			cmd.UndoStopList.Clear();
			foreach (ClearEntry clearEntry in cmd.ClearList)
			{
				ClearList.Add(clearEntry);
			}
			cmd.ClearList.Clear();
			foreach (ClearEntry clearEntry in cmd.UndoClearList)
			{
				UndoClearList.Add(clearEntry);
			}
			cmd.UndoClearList.Clear();
			foreach (Lock lck in cmd.UIManagedLocks)
			{
				UIManagedLocks.Add(lck);
			}
			cmd.UIManagedLocks.Clear();

			logConfigChanged |= cmd.ExportLogConfig;
		}
		public EditCommand GetCommand(int index)
		{
			return commands[index];
		}
		/// <summary>
		/// Matches the exact runtime type only, so subclasses of type are skipped. The search
		/// starts at index, and null means there is no match from there on.
		/// </summary>
		public EditCommand GetCommandOfType(int index, Type type)
		{
			for (int i = index; i < commands.Count; i++)
			{
				if (commands[i].GetType() == type)
				{
					return commands[i];
				}
			}
			return null;
		}

		public int Count { get { return commands.Count; } }

		/// <summary>
		/// Every child must pass, and an empty composite passes.
		/// </summary>
		public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
		{
			foreach (var cmd in commands)
			{
				if (!cmd.CheckPermissions(username, provider, cfg))
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Stops at the first child whose response is not Success, though that response is still
		/// added. Rollback undoes only the children before it, newest first: with three children
		/// and index 1 failing, i becomes 0 and only commands[0] is undone. The failed child itself
		/// is not undone.
		/// </summary>
		protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
		{
			int i;
			bool succeeded = true;
			CompositeCommandResponse masterResponse = new CompositeCommandResponse(CmdId);
			for (i = 0; i < commands.Count; ++i)
			{
				EditCommand cmd = commands[i];
				CommandResponse resp = cmd.Execute(username, cfg);
				masterResponse.AddResponse(resp);
				if (resp.Status != CommandResponse.CommandStatus.Success)
				{
					succeeded = false;
					break;
				}
			}
			if (!succeeded)
			{
				i--;
				while (i >= 0)
				{
					commands[i].Undo(username, cfg);
					i--;
				}
			}
			return masterResponse;
		}

		/// <summary>
		/// Mirrors DoIt: children are undone from last to first. If index 1 of three fails, i
		/// becomes 2 and only commands[2] is redone, restoring the state from before this undo.
		/// </summary>
		protected override CommandResponse UndoIt(string username, ConfigBase cfg)
		{
			int i;
			bool succeeded = true;
			CompositeCommandResponse masterResponse = new CompositeCommandResponse(CmdId);
			for (i = commands.Count - 1; i >= 0; --i)
			{
				CommandResponse res = commands[i].Undo(username, cfg);
				masterResponse.AddResponse(res);
				if (res.Status != CommandResponse.CommandStatus.Success)
				{
					succeeded = false;
					break;
				}
			}
			if (!succeeded)
			{
				i++;
				while (i < commands.Count)
				{
					commands[i].Redo(username, cfg);
					i++;
				}
			}
			return masterResponse;
		}

	}
}

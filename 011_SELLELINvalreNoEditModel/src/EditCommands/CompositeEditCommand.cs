/*
 * Runs a list of child edit commands as one unit, in the order they were added, and returns all of
 * their responses in one composite response. If a child fails during DoIt, the children that
 * already ran are undone in reverse order. If a child fails during UndoIt, the children already
 * undone are redone in forward order. AddCommand moves each child's locks, stop lists, clear lists
 * and UI-managed locks onto the composite, so the composite holds them for the whole group.
 * executeStops later reads the composite's StopList and stops the endpoints, triggers and projects
 * it names.
 */
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class CompositeEditCommand : EditCommand
    {
        /// <summary>
        /// True if any added command reported ExportLogConfig at the moment it was added.
        /// AddCommand ORs it in, so once it is true it stays true.
        /// </summary>
        private bool logConfigChanged;
        /// <summary>
        /// Children in execution order. DoIt and UndoIt both index into this list by position.
        /// </summary>
        protected IList<EditCommand> commands;

        public override Boolean ExportLogConfig { get { return this.logConfigChanged; } }

        public int Count { get { return this.commands.Count; } }

        /// <summary>
        /// Starts as true. AddCommand sets it to false on any composite nested inside another one.
        /// </summary>
        protected bool isRootCommand = true;

        public CompositeEditCommand(int configVersion)
            : base(configVersion)
        {
            this.commands = new List<EditCommand>();
        }

        /// <summary>
        /// Each "Command" child element goes to the factory, and the result is cast to EditCommand,
        /// which throws if it is not one. Children pass through AddCommand, so their locks and
        /// lists are gathered exactly as for a composite built in code.
        /// </summary>
        public CompositeEditCommand(ICommandFactory commandFactory, XmlElement elem) : base(elem)
        {
            this.commands = new List<EditCommand>();
            foreach(XmlElement cmdElem in elem.SelectNodes("Command"))
            {
                EditCommand sc = (EditCommand)commandFactory.CreateCommand(cmdElem);
                this.AddCommand(sc);
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CompositeEditCommand");

            // Children are written as nested elements in list order, so the XML constructor
            // rebuilds the same execution order.
            foreach (EditCommand command in commands)
            {
                elem.AppendChild(command.Export(doc));
            }
            return elem;
        }

        /// <summary>
        /// Each collection is appended to the composite and then cleared on the child, so every
        /// lock and entry ends up held only by the composite.
        /// </summary>
        public void AddCommand(EditCommand cmd)
        {
            CompositeEditCommand compCmd = cmd as CompositeEditCommand;
            if (compCmd != null)
            {
                compCmd.isRootCommand = false;
            }
            commands.Add(cmd);

            // need to inherit this info from added command!
            foreach (Lock l in cmd.Locks)
            {
                locks.Add(l);
            }
            cmd.Locks.Clear();
            foreach (StopEntry entry in cmd.StopList)
            {
                StopList.Add(entry);
            }
            cmd.StopList.Clear();
            foreach (StopEntry entry in cmd.UndoStopList)
            {
                UndoStopList.Add(entry);
            }
            cmd.UndoStopList.Clear();
            foreach (ClearEntry entry in cmd.ClearList)
            {
                ClearList.Add(entry);
            }
            cmd.ClearList.Clear();
            foreach (ClearEntry entry in cmd.UndoClearList)
            {
                UndoClearList.Add(entry);
            }
            cmd.UndoClearList.Clear();
            foreach (Lock l in cmd.UIManagedLocks)
            {
                UIManagedLocks.Add(l);
            }
            cmd.UIManagedLocks.Clear();

            // Uses OR, so a later child reporting false cannot reset a true value set by an
            // earlier child.
            logConfigChanged |= cmd.ExportLogConfig;
        }

        /// <summary>
        /// The index follows add order; an out-of-range index throws from the list indexer.
        /// </summary>
        public EditCommand GetCommand(int index)
        {
            return this.commands[index];
        }

        /// <summary>
        /// Scans forward from index and requires an exact runtime type match, so subclasses of type
        /// are skipped. Returns null when nothing matches or when index is at or past Count.
        /// </summary>
        public EditCommand GetCommandOfType(int index, Type type)
        {
            for (int i = index; i < this.commands.Count; i++)
            {
                if (this.commands[i].GetType() == type)
                {
                    return this.commands[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Every child must pass, and the check stops at the first denial. An empty composite
        /// returns true.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            foreach (EditCommand c in commands)
            {
                if (!c.CheckPermissions(username, provider, config))
                    return false;
            }
            return true;
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            int i;
            bool success = true;
            CompositeCommandResponse res = new CompositeCommandResponse(this.CmdId);
            // i is declared outside the loop because the rollback below starts from the index
            // where the loop broke.
            for (i = 0; i < commands.Count; i++) // must be a normal, non-foreach loop!!
            {
                CommandResponse cmdRes = commands[i].Execute(username, config);
                res.AddResponse(cmdRes);
                if (cmdRes.Status != CommandResponse.CommandStatus.Success)
                {
                    success = false;
                    break;
                }
            }

            if (!success) 
            {
                // if failed, go back and undo previous commands
                i--; // execute() already called undo on last command
                // Example: with three children where the one at index 1 fails, i becomes 0 and
                // only child 0 is undone. If child 0 fails, i becomes -1 and nothing is undone.
                while (i >= 0)
                {
                    commands[i].Undo(username, config);
                    i--;
                }
            }

            return res;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // rollback commands in reverse order 
            int i; 
            bool success = true;
            CompositeCommandResponse res = new CompositeCommandResponse(this.CmdId);
            // Children are undone last to first, which is the reverse of execution order.
            for (i = commands.Count - 1; i >= 0; i--) 
            {
                CommandResponse cmdRes = commands[i].Undo(username, config);
                res.AddResponse(cmdRes);
                if (cmdRes.Status != CommandResponse.CommandStatus.Success)
                {
                    // if failed, go back and redo previous commands (in normal order)
                    success = false;
                    break;
                }
            }

            if (!success)
            {
                i++; // undo() alreday called removed last command
                // Example: with three children, child 2 undoes fine and child 1 fails, so i
                // becomes 2 and only child 2 is redone. If the first undo tried (index Count-1)
                // fails, i reaches Count and nothing is redone.
                while (i < commands.Count)
                {
                    commands[i].Redo(username, config);
                    i++;
                }
            }

            return res;
        }

        /// <summary>
        /// Reads only StopList, not UndoStopList. Names that do not resolve in config are skipped
        /// without any message, and entry types other than the three below are ignored.
        /// </summary>
        public void executeStops(Config config, Config.Mode appMode)
        {
            List<Endpoint> stopEndpoints = new List<Endpoint>();
            List<Trigger> stopTriggers = new List<Trigger>();
            List<Project> stopProjects = new List<Project>();

            foreach (StopEntry entry in StopList)
            {
                switch(entry.Type)
                {
                    case StopEntryType.Endpoint:
                        Endpoint ep = config.ResolveEndpoint(entry.Name);
                        if (ep != null)
                            stopEndpoints.Add(ep);
                        break;
                    case StopEntryType.Project:
                        Project pj;
                        if (config.Projects.TryGetValue(entry.Name, out pj))
                        {
                            stopProjects.Add(pj);
                        }
                        break;
                    case StopEntryType.Trigger:
                        Trigger tg = config.ResolveTrigger(entry.Name);
                        if (tg != null)
                            stopTriggers.Add(tg);
                        break;
                }
            }

            // Endpoints and triggers are stopped in one batch call each, and only when at least
            // one resolved.
            if (stopEndpoints.Count > 0)
            {
                OnlineCommandHandler.UpdateEndpointsState(appMode, stopEndpoints, EndpointState.Stopped);
            }
            if (stopTriggers.Count > 0) 
            {
                OnlineCommandHandler.UpdateDependentEditTriggersState(stopTriggers, TriggerState.Stopped);
            }
            foreach (Project proj in stopProjects)
            {
                // Projects are stopped one at a time, and only when their ExtendedData is a
                // ProjectStatus whose state is Started.
                ProjectStatus stat = proj.ExtendedData as ProjectStatus;
                if (stat != null && stat.State == ProjectState.Started)
                    OnlineCommandHandler.UpdateProjectState(appMode, proj, ProjectState.Stopped);
            }
        }
    }
}

/*
 * Groups commands into one unit that is checked, executed and exported as a whole. Commands enter
 * only through AddCommand, which also ORs each member's save-state, save-start-state and
 * log-config flags into the composite's own flags. Those flags therefore report whether any added
 * member needs them. Execute runs the members in list order and collects each response into one
 * composite response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.Tools;
using log4net;

namespace SELLELIN.valreNo.CommBase
{
	public class CompositeCommand: Command
	{
        bool logConfigChanged = false;
        bool stateChanged = false;
        bool startStateChanged = false;
		IList<Command> commands;

        public override int WillRequireRestart(ConfigBase config)
        {
            // Returns the first positive value in list order; for example, members returning 0, 2
            // and 1 give 2.
            foreach (Command cmd in commands)
            {
                if (cmd.WillRequireRestart(config) > 0)
                    return cmd.WillRequireRestart(config);
            }

            return 0;
        }
        
        // Overrides the ExportLogConfig property of the base class.
        public override bool ExportLogConfig
        {
            get
            {
                return logConfigChanged;
            }
        }

        // Overrides the SaveState property of the base class.
        public override bool SaveState
        {
            get
            {
                return stateChanged;
            }
        }

        public override bool SaveStartStates
        {
            get
            {
                return startStateChanged;
            }
        }

        public int Count
        {
            get
            {
                return commands.Count;
            }
        }
        public override bool AllowBeforeLogin
        {
            get
            {
                // All on an empty list is true, so an empty composite is allowed before login.
                return commands.All((Command cmd) => cmd.AllowBeforeLogin);
            }
        }

        public override bool NotifyAllClients
        {
            get
            {
                if (commands.Count == 0)
                    return false;

                // Only the first member decides; later members are ignored.
                return commands[0].NotifyAllClients;
            }
        }
        public CompositeCommand()
		{
			commands = new List<Command>();
		}
		public CompositeCommand(CommandFactorySet commandFactories, IXmlElement elem)
			: base(elem)
		{
			commands = new List<Command>();
			// Each Command child is built through the whole factory set, so nested composites and
			// commands known to other factories are rebuilt as well.
			IXmlNodeList cmdList = elem.SelectNodes("Command");
			foreach(IXmlElement cmdElem in cmdList)
			{
                Command cmd = commandFactories.CreateCommand(cmdElem);

				AddCommand(cmd);
			}
		}

		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "CompositeCommand");

			foreach (Command c in commands)
				elem.AppendChild(c.Export(doc));

			return elem;
		}

		public void AddCommand(Command cmd)
		{
			commands.Add(cmd);
            // These flags are only ever turned on, never cleared.
            stateChanged |= cmd.SaveState;
            startStateChanged |= cmd.SaveStartStates;
            logConfigChanged |= cmd.ExportLogConfig;
		}

        public Command GetCommand(int index)
        {
            return commands[index];
        }

        // Find a command of a certain type starting at index.
        public Command GetCommandOfType(int index, Type type)
        {
            // Matches the exact runtime type, not subclasses. A start index at or past the end
            // returns null.
            for (int i = index; i < commands.Count; i++)
            {
                if(commands[i].GetType() == type)
                    return commands[i];
            }
            return null;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            foreach (Command cmd in commands)
            {
                // Stops at the first member that fails the check; an empty composite passes.
                if (!cmd.CheckPermissions(username, provider, cfg))
                    return false;
            }
            return true;
        }

        public override CommandResponse Execute(string username, ConfigBase cfg)
        {
            CompositeCommandResponse cmdResponses = new CompositeCommandResponse(this.CmdId);

            try
            {
                for (int i = 0; i < commands.Count; ++i)
                {
                    Command cmd = commands[i];

                    CommandResponse cmdResp = cmd.Execute(username, cfg);

                    cmdResponses.AddResponse(cmdResp);

                    // The failing response has already been recorded, and the later members are
                    // not run.
                    if (!cmdResp.WasSuccessful())
                        break;
                }
            }
            catch(Exception ex)
            {
                systemLog.Error("# Exception while executing command", ex);

                // Responses gathered before the exception stay in the result, followed by this
                // failure entry carrying the composite's id.
                cmdResponses.AddResponse(new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Failure, "Exception while processing command: " + ex.Message));
            }
            
            return cmdResponses;
        }
	}
}

/*
 * Groups several commands into one that is checked, executed and serialized as a unit. AddCommand,
 * used by callers and by the XML constructor, appends a command and ORs its SaveState,
 * SaveStartStates and ExportLogConfig flags into the group's, so the group reports a flag if any
 * member does. Execute runs the members in order and gathers their responses in a
 * CompositeCommandResponse. It stops at the first failure or exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm {
    public class CompositeCommand : Command {
		private bool logConfigChanged;
		private bool stateChanged;
		private bool startStateChanged;
		private IList<Command> commands;

		public override bool ExportLogConfig {
			get {
				return logConfigChanged;
			}
		}

		public override bool SaveState {
			get {
				return stateChanged;
			}
		}

		public override bool SaveStartStates {
			get {
				return startStateChanged;
			}
		}

		public int Count {
			get {
				return commands.Count;
			}
		}

		public override bool AllowBeforeLogin {
			get {
				// Every member must allow it. An empty group returns true, because All over an
				// empty list is true.
				return commands.All(cmd => cmd.AllowBeforeLogin);
			}
		}

        /// <summary>
        /// Only the first member decides; an empty group returns false.
        /// </summary>
        public override bool NotifyAllClients
        {
            get {
                if (commands.Count == 0) {
                    return false;
                }
                return commands[0].NotifyAllClients;
            }
        }

        public CompositeCommand() {
            commands = new List<Command>();
        }

        /// <summary>
        /// Children are rebuilt through the factory and added through AddCommand, so the change
        /// flags are worked out again rather than read from XML.
        /// </summary>
        public CompositeCommand(ICommandFactory commandFactory, XmlElement elem) : base(elem) {
            commands = new List<Command>();
            foreach (XmlElement cmdElem in elem.SelectNodes("Command")) {
                Command cmd = commandFactory.CreateCommand(cmdElem);
				AddCommand(cmd);
            }
        }

		public override XmlElement Export(XmlDocument doc) {
			XmlElement elem = base.Export(doc);
			// Overwrites the Type attribute set by the base export so that the element is marked
			// as a composite.
			elem.SetAttribute("Type", "CompositeCommand");
			foreach (Command cmd in commands) {
				elem.AppendChild(cmd.Export(doc));
			}
			return elem;
		}

        public void AddCommand(Command cmd) {
            commands.Add(cmd);
			stateChanged |= cmd.SaveState;
			startStateChanged |= cmd.SaveStartStates;
			logConfigChanged |= cmd.ExportLogConfig;
        }

        public Command GetCommand(int index) {
            return commands[index];
        }

        /// <summary>
        /// Returns the first member at or after index whose runtime type equals type exactly;
        /// subclasses do not match. An index at or past Count returns null, while a negative index
        /// throws when the list is indexed.
        /// </summary>
        public Command GetCommandOfType(int index, System.Type type)
        {
            for (int i = index; i < commands.Count; ++i)
            {
                if (commands[i].GetType() == type)
                {
                    return commands[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Grants permission only if every member passes. The first refusal returns false, and an
        /// empty group passes.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
            foreach (Command cmd in commands) {
                if (!cmd.CheckPermissions(username, provider, config)) {
                    return false;
                }
            }
            return true;
        }

        public override CommandResponse Execute(string username, Config config) {
            CompositeCommandResponse resp = new CompositeCommandResponse(CmdId);
            for (int i = 0; i < commands.Count; ++i) {
                try {
                    CommandResponse cmdResp = commands[i].Execute(username, config);
                    resp.AddResponse(cmdResp);
                    // The failing response is recorded before the loop ends, so it is the last one
                    // in the composite; later members are not run.
                    if (!cmdResp.WasSuccessful()) {
                        break;
                    }
                }
                catch (Exception ex) {
                    SystemLog.Error("# Exception while executing command", ex);
                    // An exception becomes a Failure response that carries the composite's CmdId,
                    // not the member's, and it also ends the loop.
                    resp.AddResponse(new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure,
                        "Exception while processing command: " + ex.Message));
                    break;
                }
            }
            return resp;
        }
    }
}

/*
 * Defines command and response messages that travel as XML elements. Each type has a constructor
 * that reads its fields back from an element, and an Export that takes the base element, sets a
 * Type attribute naming the class, and adds its own attributes or children, so an exported element
 * can be passed to the XML constructor to rebuild the object. CheckPermissions first tries a
 * global permission (RUN, or ADMIN/ITADMIN for the MAC address). The trigger, endpoint and project
 * commands then fall back to a RUN permission built from their path. The trigger, endpoint and
 * mode commands change the Config in Execute and write an audit entry.
 */
namespace SELLELIN.valreNo.EditModel.Comm
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using EditCommands;

	/// <summary>
	/// A settings command that stores a MAC address for one adapter; it returns its audit text from
	/// GetAuditMessage rather than auditing inside an Execute.
	/// </summary>
	public class SetMACAddressCommand : SettingsCommand
	{
		public SetMACAddressCommand(string adapterName, string macAddress)
		{
			AdapterName = adapterName;
			MACAddress = macAddress;
		}

		/// <summary>
		/// GetAttribute returns an empty string for a missing attribute, so an element without
		/// MACAddress rebuilds a command whose audit message reads as a clear.
		/// </summary>
		public SetMACAddressCommand(XmlElement elem) : base(elem)
		{
			AdapterName = elem.GetAttribute("AdapterName");
			MACAddress = elem.GetAttribute("MACAddress");
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "SetMACAddressCommand");
			elem.SetAttribute("AdapterName", AdapterName);
			elem.SetAttribute("MACAddress", MACAddress);
			return elem;
		}

		/// <summary>
		/// Widens the ADMIN-only check inherited from SettingsCommand by also accepting ITADMIN.
		/// </summary>
		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			// MAC address change can be applied by Adm or ItAdm
			return provider.CheckPermission(username, Security.Permission.ADMIN.Name) ||
				  provider.CheckPermission(username, Security.Permission.ITADMIN.Name);
		}

		public override string GetAuditMessage(string username)
		{
			// Null and empty both count as clearing, so a command built with "" and one read from
			// XML without the attribute log the same message.
			if (String.IsNullOrEmpty(MACAddress))
				return username + " cleared the manually set MAC Address for " + AdapterName;
			else
				return username + " changed the MAC Address for " + AdapterName + " to " + MACAddress;
		}

		public string AdapterName;
		public string MACAddress;
	}



	/// <summary>
	/// Sets the startup state of one trigger, found by its path in the Config.
	/// </summary>
	public class SetTriggerModeCommand : Command
	{
		public SetTriggerModeCommand(TriggerState state, string triggerPath)
		{
			this.state = state;
			this.triggerPath = triggerPath;
		}

		public SetTriggerModeCommand(XmlElement elem) : base(elem)
		{
			// Enum.Parse throws when State is missing or not a TriggerState name, so a bad element
			// fails here rather than producing a default state.
			state = (TriggerState)Enum.Parse(typeof(TriggerState), elem.GetAttribute("State"));
			triggerPath = elem.GetAttribute("TriggerPath");
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "SetTriggerModeCommand");
			elem.SetAttribute("State", state.ToString());
			elem.SetAttribute("TriggerPath", triggerPath);
			return elem;
		}

		/// <summary>
		/// The trigger, endpoint, project and mode commands in this file return true for these
		/// three flags; the MAC address command leaves them to its base.
		/// </summary>
		public override bool NotifyAllClients { get { return true; } }
		public override bool SaveStartStates { get { return true; } }
		public override bool ExportLogConfig { get { return true; } }

		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			if (provider.CheckPermission(username, Security.Permission.RUN.Name))
				return true;

			// If the user lacks the global RUN permission, the fallback asks for a RUN permission
			// scoped to this trigger's path.
			string perm = Security.Permission.BuildName(triggerPath, Security.Permission.RUN.Name);
			return provider.CheckPermission(username, perm);
		}

		public override CommandResponse Execute(string username, Config config)
		{
			Trigger trigger = config.ResolveTrigger(triggerPath);
			// An unresolved path is logged and answered with ObjectNotFound; nothing in the Config
			// changes and no audit entry is written.
			if (trigger == null)
			{
				SystemLog.Warn("# SetTriggerModeCommand failed - " + triggerPath + " was not found");
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
			}
			// Only StartupState is assigned here; the audit entry is written after the change
			// succeeds.
			trigger.StartupState = state;

			SysAuditLog(username + " changed state of trigger " + triggerPath + " to " + state.ToString());
			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
		}

		public TriggerState State { get { return state; } }
		public string TriggerPath { get { return triggerPath; } }

		private TriggerState state;
		private string triggerPath;
	}

	public class StartEndpointCommand : Command
	{
		public StartEndpointCommand(string endpointPath)
		{
			this.endpointPath = endpointPath;
		}

		public StartEndpointCommand(XmlElement elem) : base(elem)
		{
			endpointPath = elem.GetAttribute("EndpointPath");
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "StartEndpointCommand");
			elem.SetAttribute("EndpointPath", endpointPath);
			return elem;
		}

		public override bool NotifyAllClients { get { return true; } }
		public override bool SaveStartStates { get { return true; } }
		public override bool ExportLogConfig { get { return true; } }

		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			if (provider.CheckPermission(username, Security.Permission.RUN.Name))
				return true;

			string perm = Security.Permission.BuildName(endpointPath, Security.Permission.RUN.Name);
			return provider.CheckPermission(username, perm);
		}

		public override CommandResponse Execute(string username, Config config)
		{
			Adapters.Endpoint endpoint = config.ResolveEndpoint(endpointPath);
			if (endpoint == null)
			{
				SystemLog.Warn("# StartEndpointCommand failed - " + endpointPath + " was not found");
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
			}
			// Always sets Running; this command has no way to stop an endpoint.
			endpoint.StartupState = Adapters.EndpointState.Running;

			SysAuditLog(username + " started endpoint " + endpointPath);
			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
		}

		public string EndpointPath { get { return endpointPath; } }

		private string endpointPath;
	}

	public class SetModeCommand : Command
	{
		private Config.Mode mode;

		public SetModeCommand(Config.Mode mode)
		{
			this.mode = mode;
		}

		public SetModeCommand(XmlElement elem) : base(elem)
		{
			mode = (Config.Mode)Enum.Parse(typeof(Config.Mode), elem.GetAttribute("Mode"));
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "SetModeCommand");
			elem.SetAttribute("Mode", mode.ToString());
			return elem;
		}

		public override bool NotifyAllClients { get { return true; } }
		public override bool SaveStartStates { get { return true; } }
		public override bool ExportLogConfig { get { return true; } }

		public Config.Mode Mode { get { return mode; } }

		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			return provider.CheckPermission(username, Security.Permission.RUN.Name);
		}

		public override CommandResponse Execute(string username, Config config)
		{
			// Every mode becomes the current State, but Suspended is never stored as StartupState.
			// For example, after Running then Suspended, State is Suspended while StartupState
			// stays Running.
			config.State = mode;
			if (mode != Config.Mode.Suspended)
				config.StartupState = mode;

			SysAuditLog(username + " changed module mode to " + mode.ToString());
			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
		}
	}

	/// <summary>
	/// Names a project by text when built with a name (FromUI true) or by numeric ID when built
	/// with an int (FromUI false). The unused field keeps its default, "" or 0, in those cases.
	/// </summary>
	public class SetProjectModeCommand : Command
	{
		private ProjectState state;
		public bool FromUI;
		protected string projectName;
		public int ProjectID;

		public SetProjectModeCommand(ProjectState state, String projectName)
		{
			this.state = state;
			this.projectName = projectName;
			FromUI = true;
		}

		public SetProjectModeCommand(ProjectState state, int id)
		{
			this.state = state;
			this.ProjectID = id;
			this.FromUI = false;
		}

		/// <summary>
		/// ProjectID and FromUI are optional here; when either attribute is absent it keeps its
		/// default of 0 or false.
		/// </summary>
		public SetProjectModeCommand(XmlElement elem) : base(elem)
		{
			state = (ProjectState)Enum.Parse(typeof(ProjectState), elem.GetAttribute("State"));
			projectName = elem.GetAttribute("ProjectName");
			string pid = elem.GetAttribute("ProjectID");
			if (!string.IsNullOrEmpty(pid))
			{
				ProjectID = int.Parse(pid, System.Globalization.CultureInfo.InvariantCulture);
			}
			string fromUi = elem.GetAttribute("FromUI");
			if (!string.IsNullOrEmpty(fromUi))
			{
				FromUI = bool.Parse(fromUi);
			}
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "SetProjectModeCommand");
			elem.SetAttribute("State", state.ToString());
			elem.SetAttribute("ProjectName", projectName);
			// Written with the invariant culture to match the invariant-culture int.Parse in the
			// XML constructor.
			elem.SetAttribute("ProjectID", ProjectID.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			elem.SetAttribute("FromUI", FromUI.ToString());
			return elem;
		}

		public override bool NotifyAllClients { get { return true; } }
		public override bool SaveStartStates { get { return true; } }
		public override bool ExportLogConfig { get { return true; } }

		public ProjectState State { get { return state; } }
		public string ProjectName { get { return projectName; } }

		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			if (provider.CheckPermission(username, Security.Permission.RUN.Name))
				return true;

			// The per-project fallback is built from projectName, so a command created by ID only
			// checks the name it holds.
			string perm = Security.Permission.BuildName(projectName, Security.Permission.RUN.Name);
			return provider.CheckPermission(username, perm);
		}
	}

	/// <summary>
	/// A response carrying the SFQNotEmpty status plus the list of endpoint paths it concerns.
	/// </summary>
	public class SFQNotEmptyResponse : CommandResponse
	{
		public IList<string> EndpointPaths;

		public SFQNotEmptyResponse(int cmdId, IList<string> endpointPaths) : base(cmdId, CommandResponse.CommandStatus.SFQNotEmpty)
		{
			EndpointPaths = endpointPaths;
		}

		public SFQNotEmptyResponse(XmlElement elem) : base(elem)
		{
			EndpointPaths = new List<string>();
			// SelectNodes("Endpoint") matches only direct children, the same level Export writes
			// them at; with none, the list is empty rather than null.
			foreach (XmlElement endpointElem in elem.SelectNodes("Endpoint"))
			{
				EndpointPaths.Add(endpointElem.GetAttribute("Path"));
			}
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "SFQNotEmptyResponse");
			// One Endpoint child with a Path attribute is written per path, in list order.
			foreach (string path in EndpointPaths)
			{
				XmlElement endpointElem = doc.CreateElement("Endpoint");
				endpointElem.SetAttribute("Path", path);
				elem.AppendChild(endpointElem);
			}
			return elem;
		}
	}
}

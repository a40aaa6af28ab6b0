// Stand-in for the appliance of the EditModel (011) generation, the one the Manager (015), ConfigTool (004) and
// MassUpdateTool (016) talk to: `command ... generation=editmodel`. The TLS server, its connections, the login, the
// command queue and the unsolicited copies to the other connections stay 021's (CommandChannel.cs); the commands are
// 011's own classes, run against the 011 configuration this stand-in holds (<dataDir>/config.xml when present, else
// an empty one; a ReconfigureCommand replaces it with an uploaded file): 011's Config.ExecuteCommand applies the edits
// with its undo list, config version and locks, 011's own Execute answers Lock/Unlock/DownloadFile/GetSystemLimits/
// GetLicenseRecord. The appliance half that 011 does not
// hold is answered below from what this stand-in holds; the licence, security and module status are the 021 stand-in's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using CB = SELLELIN.valreNo.CommBase;
using EM = SELLELIN.valreNo.EditModel.Comm;

namespace ApplianceStandIn
{
	static class EditModelChannel
	{
		public static Config Config;
		public static CB.ConfigBase CommBaseConfig;
		public static readonly StandInEditModelCommandFactory Factory = new StandInEditModelCommandFactory();
		public static readonly CommBaseSecurity Security = new CommBaseSecurity();

		public static PowerMode PowerMode = PowerMode.NoBackup;

		/// <summary>Loads the configuration and the limits the clients read (the heartbeat's port and period, whether
		/// the stand-in can be mass-updated).</summary>
		public static void Init(CB.ConfigBase commBaseConfig, int heartbeatPort, int heartbeatTimeout, int massUpdateable)
		{
			CommBaseConfig = commBaseConfig;
			string file = Path.Combine(CommandChannel.DataDir, "config.xml");
			Config = Read(File.Exists(file) ? file : null);
			SystemLimits.Instance = new SystemLimits();
			SystemLimits.Instance.UIHeartbeatPort = heartbeatPort;
			SystemLimits.Instance.UIHeartbeatTimeout = heartbeatTimeout;
			SystemLimits.Instance.MassUpdateable = massUpdateable;
			string record = Path.Combine(CommandChannel.DataDir, "licrecord.xml");
			if (File.Exists(record))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(record);
				LicenseRecord.Instance = new LicenseRecord(doc.DocumentElement);
			}
			else
				LicenseRecord.Instance = new LicenseRecord();
		}

		/// <summary>The configuration a file holds, read by 011's own reader (an empty one for no file).</summary>
		public static Config Read(string file)
		{
			XmlDocument config = new XmlDocument();
			if (file != null)
				config.Load(file);
			else
				config.LoadXml("<TSConfig StartupState=\"Halted\" _ScnrVer=\"1\" _ConfigVersion=\"0\" />");
			return new Config(config.DocumentElement, new ConfigObjectFactory());
		}

		public static CB.CommandFactorySet Factories()
		{
			return new CB.CommandFactorySet(new List<CB.ICommandFactory> { new EditModelBridgeFactory() });
		}
	}

	/// <summary>The 021 server's only factory in this generation: the login stays 021's (the connection learns its user
	/// from 021's LoginResponse); every other command is read by 011's factory and carried in an EditModelCommand.</summary>
	class EditModelBridgeFactory : CB.ICommandFactory
	{
		public CB.Command CreateCommand(IXmlElement elem, CB.CommandFactorySet factories)
		{
			if (elem.GetAttribute("Type") == "LoginCommand")
				return new StandInLoginCommand(elem);
			return new EditModelCommand(EditModelChannel.Factory.CreateCommand(elem.ToXmlElement()));
		}

		public CB.CommandResponse CreateCommandResponse(IXmlElement elem, CB.CommandFactorySet factories)
		{
			return null;
		}
	}

	/// <summary>A 011 command in 021's queue: checked and run against the 011 configuration; exported as itself, so the
	/// copies the other connections receive are the 011 command.</summary>
	class EditModelCommand : CB.Command
	{
		readonly EM.Command inner;

		public EditModelCommand(EM.Command inner)
		{
			this.inner = inner;
			CmdId = inner.CmdId;
			IsSystemCommand = inner.IsSystemCommand;
		}

		public override bool NotifyAllClients { get { return inner.NotifyAllClients; } }
		public override bool AllowBeforeLogin { get { return inner.AllowBeforeLogin; } }

		public override bool CheckPermissions(string username, CB.ISecurityProvider provider, CB.ConfigBase cfg)
		{
			return inner.CheckPermissions(username, EditModelChannel.Security, EditModelChannel.Config);
		}

		public override CB.CommandResponse Execute(string username, CB.ConfigBase cfg)
		{
			return new EditModelResponse(EditModelChannel.Config.ExecuteCommand(username, inner));
		}

		public override IXmlElement Export(IXmlDocument doc)
		{
			return new XmlElementImpl(inner.Export(doc.ToXmlDocument()));
		}
	}

	/// <summary>A 011 response on 021's connection: written as itself; its status read by name for 021's queue.</summary>
	class EditModelResponse : CB.CommandResponse
	{
		readonly EM.CommandResponse inner;

		public EditModelResponse(EM.CommandResponse inner) : base(inner.CmdId, CommBaseStatus(inner.Status))
		{
			this.inner = inner;
		}

		static CB.CommandResponse.CommandStatus CommBaseStatus(EM.CommandResponse.CommandStatus status)
		{
			CB.CommandResponse.CommandStatus s;
			return Enum.TryParse(status.ToString(), out s) ? s : CB.CommandResponse.CommandStatus.Failure;
		}

		public override IXmlElement Export(IXmlDocument doc)
		{
			return new XmlElementImpl(inner.Export(doc.ToXmlDocument()));
		}
	}

	/// <summary>011's permission checks asked of the 021 security manager that logged the user in.</summary>
	class CommBaseSecurity : SELLELIN.valreNo.EditModel.Security.ISecurityProvider
	{
		public bool CheckPermission(string username, string permission)
		{
			return CB.Security.SecurityMgr.Instance.CheckPermission(username, permission);
		}
	}

	/// <summary>011's command factory with the appliance half of the commands 011 leaves to the appliance.</summary>
	class StandInEditModelCommandFactory : EM.CommandFactory
	{
		public StandInEditModelCommandFactory() : base(new ConfigObjectFactory())
		{
		}

		public override EM.Command CreateCommand(XmlElement elem)
		{
			switch (elem.GetAttribute("Type"))
			{
				case "GetDeviceIDCommand": return new EMGetDeviceIDCommand(elem);
				case "GetModeCommand": return new EMGetModeCommand(elem);
				case "EnumCommand": return new EMEnumCommand(elem);
				case "GetProjectStatusCommand": return new EMGetProjectStatusCommand(elem);
				case "ListEventsCommand": return new EMListEventsCommand(elem);
				case "GetPowerModeCommand": return new EMGetPowerModeCommand(elem);
				case "SetPowerModeCommand": return new EMSetPowerModeCommand(elem);
				case "ReconfigureCommand": return new EMReconfigureCommand(elem);
				case "GetTriggerStatusCommand": return new EMGetTriggerStatusCommand(elem);
				case "GetEndpointStatusCommand": return new EMGetEndpointStatusCommand(elem);
				case "GetModuleStatusCommand":
				case "GetLicenseInfoCommand":
				case "GetSecurityDBCommand":
					return new CommBaseAnsweredCommand(elem);
				default: return base.CreateCommand(elem);
			}
		}
	}

	/// <summary>Answered by the 021 stand-in's command of the same name; its reply read back by 011's factory.</summary>
	class CommBaseAnsweredCommand : EM.Command
	{
		readonly XmlElement elem;

		public CommBaseAnsweredCommand(XmlElement elem) : base(elem)
		{
			this.elem = elem;
		}

		CB.Command CommBaseCommand()
		{
			return new StandInCommandFactory().CreateCommand(new XmlElementImpl(elem), null);
		}

		public override bool CheckPermissions(string username, SELLELIN.valreNo.EditModel.Security.ISecurityProvider provider, Config config)
		{
			return CommBaseCommand().CheckPermissions(username, CB.Security.SecurityMgr.Instance, EditModelChannel.CommBaseConfig);
		}

		public override EM.CommandResponse Execute(string username, Config config)
		{
			IXmlDocument doc = new XmlDocumentImpl();
			IXmlElement resp = CommBaseCommand().Execute(username, EditModelChannel.CommBaseConfig).Export(doc);
			return EditModelChannel.Factory.CreateCommandResponse(resp.ToXmlElement());
		}

		public override XmlElement Export(XmlDocument doc)
		{
			return (XmlElement)doc.ImportNode(elem, true);
		}
	}

	class EMGetDeviceIDCommand : EM.GetDeviceIDCommand
	{
		public EMGetDeviceIDCommand(XmlElement elem) : base(elem) { }

		public override EM.CommandResponse Execute(string username, Config config)
		{
			Version v = new Version(CommandChannel.Version);
			DeviceInfo info = new DeviceInfo(DeviceInfo.VENDOR_SELLELIN, DeviceInfo.TYPE_COMM_APP, DeviceInfo.PROD_EATM, (uint)v.Major, (uint)v.Minor,
				(uint)CommandChannel.HardwareId.GetHashCode(), 0, Environment.MachineName, CommandChannel.Version);
			return new EM.GetDeviceIDResponse(CmdId, info, Environment.MachineName, CommandChannel.Version, CommandChannel.Version, new List<string>(),
				Environment.UserDomainName, 0, StandInCommandFactory.EthernetPorts());
		}
	}

	class EMGetModeCommand : EM.GetModeCommand
	{
		public EMGetModeCommand(XmlElement elem) : base(elem) { }

		public override EM.CommandResponse Execute(string username, Config config)
		{
			return new EM.GetModeResponse(CmdId, config.State, false);
		}
	}

	/// <summary>CurrentConfig: the configuration written to a file of the data folder, which the client then downloads
	/// with 011's own DownloadFileCommand (the file's full path is its name).</summary>
	class EMEnumCommand : EM.EnumCommand
	{
		public EMEnumCommand(XmlElement elem) : base(elem) { }

		public override EM.CommandResponse Execute(string username, Config config)
		{
			if (EnumType != Type.CurrentConfig)
				return new EM.CommandResponse(CmdId, EM.CommandResponse.CommandStatus.Failure, "The stand-in has no devices to enumerate");
			XmlDocument doc = new XmlDocument();
			config.Export(doc);
			string file = System.IO.Path.Combine(CommandChannel.DataDir, "CurrentConfig.xml");
			doc.Save(file);
			FileInfo fi = new FileInfo(file);
			return new EM.FileCreatedResponse(CmdId, new EM.FileDetails(fi.FullName, fi.LastWriteTime, fi.Length));
		}
	}

	/// <summary>The projects of the configuration; nothing runs in the stand-in, so each is stopped and its triggers
	/// and endpoints have no counts.</summary>
	class EMGetProjectStatusCommand : EM.GetProjectStatusCommand
	{
		public EMGetProjectStatusCommand(XmlElement elem) : base(elem) { }

		public override EM.CommandResponse Execute(string username, Config config)
		{
			EM.GetProjectStatusResponse resp = new EM.GetProjectStatusResponse(CmdId);
			foreach (Project p in config.Projects)
			{
				if (ProjectNames.Count > 0 && !ProjectNames.Contains(p.Name))
					continue;
				EM.ProjectStatusData data = new EM.ProjectStatusData();
				data.ProjectStatus = new ProjectStatus(p.Name, ProjectState.Stopped, 0);
				if (GetEndpointAndTriggerStatus)
				{
					foreach (Adapter a in p.Adapters)
					{
						foreach (Trigger t in a.Triggers)
							data.TriggerStatusList.Add(new TriggerStatus { TriggerPath = t.Path });
						foreach (Endpoint e in a.Endpoints)
						{
							data.EndpointStatusList.Add(new EndpointStatus(e.Path, EndpointState.Stopped, EndpointState.Stopped));
							data.SFQStatusList.Add(new SFQStatus(e.Path));
						}
					}
				}
				resp.ProjectStatusList.Add(data);
			}
			return resp;
		}
	}

	/// <summary>The stand-in logs no events.</summary>
	class EMListEventsCommand : EM.ListEventsCommand
	{
		public EMListEventsCommand(XmlElement elem) : base(elem) { }

		public override EM.CommandResponse Execute(string username, Config config)
		{
			return new EM.ListEventsResponse(CmdId, false, new List<EventEntry>());
		}
	}

	/// <summary>The power mode the stand-in holds: the last one set, at first mains power without a backup.</summary>
	class EMGetPowerModeCommand : EM.GetPowerModeCommand
	{
		public EMGetPowerModeCommand(XmlElement elem) : base(elem) { }

		public override EM.CommandResponse Execute(string username, Config config)
		{
			return new EM.GetPowerModeResponse(CmdId, EditModelChannel.PowerMode);
		}
	}

	/// <summary>Held for GetPowerModeCommand; the stand-in has no power supply to switch and does not restart.</summary>
	class EMSetPowerModeCommand : EM.SetPowerModeCommand
	{
		public EMSetPowerModeCommand(XmlElement elem) : base(elem) { }

		public override EM.CommandResponse Execute(string username, Config config)
		{
			EditModelChannel.PowerMode = Mode;
			return new EM.CommandResponse(CmdId, EM.CommandResponse.CommandStatus.Success);
		}
	}

	/// <summary>The uploaded file becomes the configuration the stand-in holds. 011's UploadFileCommand wrote it where
	/// 011's file commands keep the appliance's files (Util.MakePath: next to Appliance.exe). A file that cannot be read
	/// throws: the command queue answers Failure with the reason.</summary>
	class EMReconfigureCommand : EM.ReconfigureCommand
	{
		public EMReconfigureCommand(XmlElement elem) : base(elem) { }

		public override EM.CommandResponse Execute(string username, Config config)
		{
			EditModelChannel.Config = EditModelChannel.Read(Util.MakePath(Filename));
			return new EM.CommandResponse(CmdId, EM.CommandResponse.CommandStatus.Success);
		}
	}

	class EMGetTriggerStatusCommand : EM.GetTriggerStatusCommand
	{
		public EMGetTriggerStatusCommand(XmlElement elem) : base(elem) { }

		public override EM.CommandResponse Execute(string username, Config config)
		{
			return new EM.GetTriggerStatusResponse(CmdId, new TriggerStatus { TriggerPath = TriggerPath });
		}
	}

	class EMGetEndpointStatusCommand : EM.GetEndpointStatusCommand
	{
		public EMGetEndpointStatusCommand(XmlElement elem) : base(elem) { }

		public override EM.CommandResponse Execute(string username, Config config)
		{
			return new EM.GetEndpointStatusResponse(CmdId, new EndpointStatus(EndpointPath, EndpointState.Stopped, EndpointState.Stopped), new SFQStatus(EndpointPath));
		}
	}
}

// Stand-in for the appliance-side Execute of the commands whose appliance half is not in the code (021 holds only
// their client half and empty RT* classes): each answer is computed from what the stand-in holds (its configuration,
// security database, licence manager, files, this process). Every other command runs 021's own Execute.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SELLELIN;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Commands.Files;
using SELLELIN.valreNo.CommBase.Commands.Licensing;
using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.valreNo.Tools;

namespace ApplianceStandIn
{
	/// <summary>First factory of the stand-in's set: builds the commands answered here; null hands on to 021's
	/// CommBaseRTCommandFactory.</summary>
	class StandInCommandFactory : ICommandFactory
	{
		public Command CreateCommand(IXmlElement elem, CommandFactorySet factories)
		{
			switch (elem.GetAttribute("Type"))
			{
				case "GetApplianceTypeCommand": return new StandInGetApplianceTypeCommand(elem);
				case "GetGenericDeviceIDCommand": return new StandInGetGenericDeviceIDCommand(elem);
				case "GetDeviceIDCommand": return new StandInGetDeviceIDCommand(elem);
				case "GetModeCommand": return new StandInGetModeCommand(elem);
				case "LoginCommand": return new StandInLoginCommand(elem);
				case "GetSecurityDBCommand": return new StandInGetSecurityDBCommand(elem);
				case "GetModuleStatusCommand": return new StandInGetModuleStatusCommand(elem);
				case "GetLicenseInfoCommand": return new StandInGetLicenseInfoCommand(elem);
				case "GetLicenseRecordCommand": return new StandInGetLicenseRecordCommand(elem);
				case "InstallLicenseCommand": return new StandInInstallLicenseCommand(elem);
				case "GetSystemLimitsCommand": return new StandInGetSystemLimitsCommand(elem);
				case "UnlockCommand": return new StandInUnlockCommand(elem);
				case "CBEnumCommand": return new StandInCBEnumCommand(elem);
				case "DownloadFileCommand": return new StandInDownloadFileCommand(elem);
				case "GetApplianceManagerInfoCommand": return new StandInGetApplianceManagerInfoCommand(elem);
				case "GetPluginInfoCommand": return new StandInGetPluginInfoCommand(elem);
				case "DiagnosticCommand": return new StandInDiagnosticCommand(elem);
				case "AbortCommand": return new StandInAbortCommand(elem);
				default: return null;
			}
		}

		public CommandResponse CreateCommandResponse(IXmlElement elem, CommandFactorySet factories)
		{
			return null;
		}

		public static DeviceInfo NewDeviceInfo()
		{
			Version v = new Version(CommandChannel.Version);
			return new DeviceInfo(DeviceInfo.VENDOR_SELLELIN, DeviceInfo.TYPE_COMM_APP, DeviceInfo.PROD_EATM, (uint)v.Major, (uint)v.Minor,
				(uint)CommandChannel.HardwareId.GetHashCode(), 0, Environment.MachineName, CommandChannel.Version);
		}

		public static uint EthernetPorts()
		{
			return (uint)System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
				.Count(n => n.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet);
		}
	}

	class StandInGetApplianceTypeCommand : GetApplianceTypeCommand
	{
		public StandInGetApplianceTypeCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			return new GetApplianceTypeResponse(CmdId, StandInCommandFactory.NewDeviceInfo().AppType.ToString(), CommandChannel.Version);
		}
	}

	class StandInGetGenericDeviceIDCommand : GetGenericDeviceIDCommand
	{
		public StandInGetGenericDeviceIDCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			return new GetDeviceIDResponse(CmdId, StandInCommandFactory.NewDeviceInfo(), cfg.Name, CommandChannel.Version,
				Environment.UserDomainName, 0, StandInCommandFactory.EthernetPorts());
		}
	}

	class StandInGetDeviceIDCommand : GetDeviceIDCommand
	{
		public StandInGetDeviceIDCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			return new GetDeviceIDResponse(CmdId, StandInCommandFactory.NewDeviceInfo(), cfg.Name, CommandChannel.Version,
				Environment.UserDomainName, 0, StandInCommandFactory.EthernetPorts());
		}
	}

	class StandInGetModeCommand : GetModeCommand
	{
		public StandInGetModeCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			return new GetModeResponse(CmdId, cfg.State, false);
		}
	}

	class StandInLoginCommand : RTLoginCommand
	{
		public StandInLoginCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			if (!SecurityMgr.Instance.CheckLogin(Username, Password))
			{
				AuditLog("# Login failed for " + Username);
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.AccessDenied, "Wrong user name or password");
			}
			AuditLog(Username + " logged in");
			return new LoginResponse(CmdId, Username, SecurityMgr.Instance.GetPermissions(Username));
		}
	}

	class StandInGetSecurityDBCommand : GetSecurityDBCommand
	{
		public StandInGetSecurityDBCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			return new GetSecurityDBResponse(CmdId, SecurityMgr.Instance.GetDB());
		}
	}

	class StandInGetModuleStatusCommand : GetModuleStatusCommand
	{
		public StandInGetModuleStatusCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			const long MB = 1024 * 1024;
			Process self = Process.GetCurrentProcess();
			TimeSpan uptime = DateTime.Now - CommandChannel.StartTime;
			int cpu = (int)(100 * self.TotalProcessorTime.TotalMilliseconds / Math.Max(1, uptime.TotalMilliseconds * Environment.ProcessorCount));
			DriveInfo drive = new DriveInfo(Path.GetPathRoot(CommandChannel.DataDir));
			return new GetModuleStatusResponse(CmdId, cpu, (int)((self.VirtualMemorySize64 - self.WorkingSet64) / MB), (int)(self.VirtualMemorySize64 / MB),
				(int)(drive.AvailableFreeSpace / MB), (int)(drive.TotalSize / MB), uptime, DateTime.Now);
		}
	}

	/// <summary>Reports the licence manager's licence; without an installed licence it is the empty, invalid one.</summary>
	class StandInGetLicenseInfoCommand : RTGetLicenseInfoCommand
	{
		public StandInGetLicenseInfoCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			return new LicenseInfoResponse(CmdId, LicenseMgr.Instance.Info);
		}
	}

	class StandInGetLicenseRecordCommand : GetLicenseRecordCommand
	{
		public StandInGetLicenseRecordCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			LicenseRecord record = new LicenseRecord();
			string path = Path.Combine(CommandChannel.DataDir, "licrecord.xml");
			if (File.Exists(path))
			{
				IXmlDocument doc = new XmlDocumentImpl();
				doc.Load(path);
				record = new LicenseRecord(doc.DocumentElement);
			}
			return new GetLicenseRecordResponse(CmdId, record);
		}
	}

	/// <summary>Reads a licence through 021's LicenseMgr (decrypted with the module key, its signature verified with
	/// the vendor key) and refuses it: the stand-in installs no licence and starts no grace period.</summary>
	class StandInInstallLicenseCommand : InstallLicenseCommand
	{
		public StandInInstallLicenseCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			LicenseMgr.Instance.LoadLicense(LicenseData);
			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
		}
	}

	class StandInGetSystemLimitsCommand : GetSystemLimitsCommand
	{
		public StandInGetSystemLimitsCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			if (SystemLimits.Instance == null)
				SystemLimits.Instance = new SystemLimits();
			return new GetSystemLimitsResponse(CmdId, SystemLimits.Instance);
		}
	}

	/// <summary>Releases the locks; all of them must be held by the user (LockManager.ReleaseLocks).</summary>
	class StandInUnlockCommand : UnlockCommand
	{
		public StandInUnlockCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			IList<Lock> required;
			if (cfg.LockManager.ReleaseLocks(username, Locks, out required))
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
			return new CommandResponse(CmdId, CommandResponse.CommandStatus.LocksRequired,
				"Not locked by " + username + ": " + string.Join(", ", required.Select(l => l.ToString()).ToArray()));
		}
	}

	/// <summary>CurrentConfig: writes the configuration to a file the client then downloads.</summary>
	class StandInCBEnumCommand : CBEnumCommand
	{
		public StandInCBEnumCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			if (EnumType() != Type.CurrentConfig)
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure, "The stand-in has no devices to enumerate");
			IXmlDocument doc = new XmlDocumentImpl();
			doc.AppendChild(cfg.Export(doc));
			string file = System.IO.Path.Combine(CommandChannel.DataDir, "CurrentConfig.xml");
			XmlUtility.WriteXmlDocumentToFile(file, doc, false);
			FileInfo fi = new FileInfo(file);
			return new FileCreatedResponse(CmdId, new FileDetails(fi.Name, fi.LastWriteTime, fi.Length));
		}
	}

	/// <summary>One chunk of a file of the data folder.</summary>
	class StandInDownloadFileCommand : DownloadFileCommand
	{
		public StandInDownloadFileCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			string file = Path.Combine(CommandChannel.DataDir, Path.GetFileName(Filename));
			if (!File.Exists(file))
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.FileNotFound);
			using (FileStream fs = File.OpenRead(file))
			{
				byte[] data = new byte[Math.Max(0, Math.Min(Size, fs.Length - Offset))];
				fs.Seek(Offset, SeekOrigin.Begin);
				int read = fs.Read(data, 0, data.Length);
				return new DownloadFileResponse(CmdId, data, read);
			}
		}
	}

	/// <summary>The manager UI the appliance offers (GetApplianceManagerInfoCommand.APPMGRUI_FILE), if it has one.</summary>
	class StandInGetApplianceManagerInfoCommand : GetApplianceManagerInfoCommand
	{
		public StandInGetApplianceManagerInfoCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			if (!File.Exists(APPMGRUI_FILE))
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.FileNotFound);
			FileInfo fi = new FileInfo(APPMGRUI_FILE);
			return new GetApplianceManagerInfoResponse(CmdId, new Version(FileVersionInfo.GetVersionInfo(APPMGRUI_FILE).FileVersion),
				new FileDetails(fi.Name, fi.LastWriteTime, fi.Length), new FileDetails[0]);
		}
	}

	/// <summary>The plug-in the appliance offers, if it has one: plugin.dll of the data folder, the folder its download
	/// (StandInDownloadFileCommand) reads.</summary>
	class StandInGetPluginInfoCommand : GetPluginInfoCommand
	{
		public StandInGetPluginInfoCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			string plugin = Path.Combine(CommandChannel.DataDir, "plugin.dll");
			if (!File.Exists(plugin))
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.FileNotFound);
			FileInfo fi = new FileInfo(plugin);
			return new GetPluginInfoResponse(CmdId, "1", new Version(FileVersionInfo.GetVersionInfo(plugin).FileVersion),
				new FileDetails(fi.Name, fi.LastWriteTime, fi.Length), new FileDetails[0]);
		}
	}

	/// <summary>Runs the diagnostic's command line (024 CommandLineProcess); its output lines and end reach every
	/// client as RTDiagnosticEvents through RTDiagnosticCommand's own handlers. The reply holds the run's id.</summary>
	class StandInDiagnosticCommand : RTDiagnosticCommand
	{
		public static readonly Dictionary<int, CommandLineProcess> Running = new Dictionary<int, CommandLineProcess>();
		static int lastId;

		public StandInDiagnosticCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			procId = System.Threading.Interlocked.Increment(ref lastId);
			CommandLineProcess process = new CommandLineProcess();
			process.OutputLine += OutputHandler;
			process.Exited += ExitHandler;
			process.Aborted += AbortHandler;
			process.Exited += (s, e) => { lock (Running) Running.Remove(procId); };
			lock (Running)
				Running[procId] = process;
			if (!process.Start(CmdInfo.GetCommand(), CmdInfo.GetArgs()))
			{
				lock (Running)
					Running.Remove(procId);
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure, "Could not start " + CmdInfo.GetCommand());
			}
			return new IntListResponse(CmdId, new List<int> { procId });
		}
	}

	class StandInAbortCommand : RTAbortCommand
	{
		public StandInAbortCommand(IXmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			CommandLineProcess process;
			lock (StandInDiagnosticCommand.Running)
				StandInDiagnosticCommand.Running.TryGetValue(Id, out process);
			if (process == null)
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
			process.Abort();
			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}

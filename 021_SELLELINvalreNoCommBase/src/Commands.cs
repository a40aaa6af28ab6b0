/*
 * Defines command and response messages for the command server, each built from or written to an
 * XML element. Every Export override calls the base Export first, then sets a "Type" attribute
 * naming its class and adds its own payload, and the matching XML constructor reads that payload
 * back. EditGeneralInfoCommand changes configuration: it swaps the GeneralInfo on a ConfigBase,
 * keeps the replaced value for Undo, and requires the ADMIN permission. RTDiagnosticCommand turns
 * process output, exit and abort events into RTDiagnosticEvent messages pushed through
 * CommandServer.Instance.
 */
using System;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using log4net;
using log4net.Appender;
using System.Management;
using static SELLELIN.valreNo.Tools.CommandLineProcess;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.valreNo.CommBase
{
	/// <summary>
	/// Adds only constructors over GetNetworkSettingsCommand, and both pass straight to the base.
	/// </summary>
	public class RTGetNetworkSettingsCommand : GetNetworkSettingsCommand
	{
		public RTGetNetworkSettingsCommand ()
		{
		}

		public RTGetNetworkSettingsCommand (IXmlElement elem) : base(elem)
		{
		}
	}

	public class GetNetworkSettingsResponse : CommandResponse
	{
		public NetworkSettings Settings;
		
		public GetNetworkSettingsResponse (int cmdId, NetworkSettings settings) : base(cmdId, CommandStatus.GotNetworkSettings)
		{
			Settings = settings;
		}
		
		public GetNetworkSettingsResponse (IXmlElement elem) : base(elem)
		{
			// Reads the NetworkSettings child element, which is the one Export appends below.
			Settings = new NetworkSettings((IXmlElement) elem.SelectSingleNode("NetworkSettings"));
		}
		
		public override IXmlElement Export (IXmlDocument doc)
		{
			IXmlElement respElem = base.Export(doc);
			respElem.SetAttribute("Type", "GetNetworkSettingsResponse");
			respElem.AppendChild(Settings.Export(doc));
			return respElem;
		}
	}

	public class EditGeneralInfoCommand : UndoableCommand
	{
		public override string URL { get { return "/runtime/appliance/editgeneralinfo"; } }
		public override int HTTPMethod { get { return 2; } }

		public GeneralInfo Info;
		/// <summary>
		/// Holds the value Undo restores; the XML constructor reads only the new info, so this
		/// stays unset until WillRequireRestart or Execute fills it.
		/// </summary>
		protected GeneralInfo oldInfo;

		public EditGeneralInfoCommand (int configVersion, GeneralInfo oldInfo, GeneralInfo newInfo) : base(configVersion)
		{
			this.oldInfo = oldInfo;
			this.Info = newInfo;
		}

		public EditGeneralInfoCommand (IXmlElement elem) : base(elem)
		{
			Info = new GeneralInfo((IXmlElement) elem.SelectSingleNode("GeneralInfo"));
		}

		/// <summary>
		/// Returns 5 when the old name is null or differs from the new name, otherwise 0. Example:
		/// old name "A" and new "B" gives 5, while equal names give 0. When no old info was
		/// supplied, it falls back to the live config's value and keeps it in oldInfo.
		/// </summary>
		public override int WillRequireRestart (ConfigBase cfg)
		{
			if (oldInfo == null)
				oldInfo = cfg.GeneralInfo;

			if (oldInfo.Name == null)
				return 5;

			if (!oldInfo.Name.Equals(Info.Name))
				return 5;

			return 0;
		}

		public override IXmlElement Export (IXmlDocument doc)
		{
			IXmlElement cmdElem = base.Export(doc);
			cmdElem.SetAttribute("Type", "EditGeneralInfoCommand");
			cmdElem.AppendChild(Info.Export(doc));
			return cmdElem;
		}
		
		public override bool CheckPermissions (string username, ISecurityProvider provider, ConfigBase cfg)
		{
			return provider.CheckPermission(username, Permission.ADMIN.Name);
		}

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			// Captures the live value at execution time, replacing whatever the constructor
			// stored, so Undo restores exactly what this call overwrote.
			oldInfo = cfg.GeneralInfo;
			cfg.GeneralInfo = Info;

			AuditLog(username + " edited general appliance information");
			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
		}

		/// <summary>
		/// Restores whatever oldInfo holds, so it gives the pre-edit state only after Execute has
		/// run on the same instance.
		/// </summary>
		public override CommandResponse Undo (string username, ConfigBase cfg)
		{
			cfg.GeneralInfo = oldInfo;

			AuditLog(username + " undid edit of general appliance information");
			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
		}
	}

	public class GetDeviceIDResponse : CommandResponse
	{
		private DeviceInfo info;
		
		private uint numberOfSerialPorts;
		private uint numberOfEthernetPorts;
		
		private string computerName;

		private string version;
		public string Workgroup;

		public DeviceInfo DeviceID { get { return info; } }
		public uint NumberOfSerialPorts { get { return numberOfSerialPorts; } }
		public uint NumberOfEthernetPorts { get { return numberOfEthernetPorts; } }
		public string ComputerName { get { return computerName; } }

		public string getVersion()
		{
			return version;
		}
		
		public GetDeviceIDResponse(int cmdId, DeviceInfo devInfo, string computerName, string workgroup, uint numberOfSerialPorts, uint numberOfEthernetPorts) : base(cmdId, CommandStatus.GotDeviceID)
		{
			info = devInfo;
			this.computerName = computerName;
			// This overload has no version argument, so it stores an empty string and Export
			// writes an empty Version attribute.
			version = "";
			Workgroup = workgroup;
			this.numberOfSerialPorts = numberOfSerialPorts;
			this.numberOfEthernetPorts = numberOfEthernetPorts;
		}

		public GetDeviceIDResponse (int cmdId, DeviceInfo devInfo, string computerName, string version, string workgroup, uint numberOfSerialPorts, uint numberOfEthernetPorts) : base(cmdId, CommandStatus.GotDeviceID)
		{
			info = devInfo;
			this.computerName = computerName;
			this.version = version;
			Workgroup = workgroup;
			this.numberOfSerialPorts = numberOfSerialPorts;
			this.numberOfEthernetPorts = numberOfEthernetPorts;
		}

		public GetDeviceIDResponse (IXmlElement elem) : base(elem)
		{
			computerName = elem.GetAttribute("ComputerName");
			Workgroup = elem.GetAttribute("Workgroup");
			version = elem.GetAttribute("Version");
			info = new DeviceInfo(elem.SelectSingleNode("DeviceInfo") as IXmlElement);
			// TryParse does not throw; a missing or invalid count such as "abc" leaves the field
			// at 0.
			UInt32.TryParse(elem.GetAttribute("NumberOfSerialPorts"), NumberStyles.Integer, CultureInfo.InvariantCulture, out numberOfSerialPorts);
			UInt32.TryParse(elem.GetAttribute("NumberOfEthernetPorts"), NumberStyles.Integer, CultureInfo.InvariantCulture, out numberOfEthernetPorts);
		}
		
		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement respElem = base.Export(doc);
			respElem.SetAttribute("Type", "GetDeviceIDResponse");
			respElem.SetAttribute("ComputerName", computerName);
			respElem.SetAttribute("Workgroup", Workgroup);
			respElem.SetAttribute("Version", version);
			respElem.AppendChild(info.Export(doc));
			// Invariant-culture formatting matches the invariant parsing in the XML constructor,
			// so counts survive the round trip.
			respElem.SetAttribute("NumberOfSerialPorts", numberOfSerialPorts.ToString(CultureInfo.InvariantCulture.NumberFormat));
			respElem.SetAttribute("NumberOfEthernetPorts", numberOfEthernetPorts.ToString(CultureInfo.InvariantCulture.NumberFormat));
			return respElem;
		}
	}

	public class RTDiagnosticCommand : DiagnosticCommand
	{
		public RTDiagnosticCommand (DiagCommandInfo info) : base(info)
		{
		}

		public RTDiagnosticCommand(IXmlElement elem) : base(elem)
		{
		}

		/// <summary>
		/// Id placed in each RTDiagnosticEvent these handlers send.
		/// </summary>
		protected int procId;

		/// <summary>
		/// Sends each non-empty output line as an event; nothing is sent while
		/// CommandServer.Instance is null.
		/// </summary>
		public void OutputHandler (object sender, OutputLineEventArgs e)
		{
			if (CommandServer.Instance != null && !String.IsNullOrEmpty(e.Text))
				CommandServer.Instance.SendUnsolicitedResponses(new RTDiagnosticEvent(procId, e.Text), null);
		}

		public void ExitHandler (object sender, ExitedEventArgs e)
		{
			if (CommandServer.Instance != null)
				CommandServer.Instance.SendUnsolicitedResponses(new RTDiagnosticEvent(procId, RTDiagnosticEventType.Exited), null);
		}

		public void AbortHandler (object sender, AbortedEventArgs e)
		{
			if (CommandServer.Instance != null)
				CommandServer.Instance.SendUnsolicitedResponses(new RTDiagnosticEvent(procId, RTDiagnosticEventType.Aborted), null);
		}
	}

	public class LicenseInfoResponse : CommandResponse
	{
		public LicenseInfo LicenseInfo;
		
		public LicenseInfoResponse(int cmdId, LicenseInfo info) : base(cmdId, CommandStatus.GotLicenseInfo)
		{
			this.LicenseInfo = info;
		}

		public LicenseInfoResponse (IXmlElement elem) : base(elem)
		{
			this.LicenseInfo = new LicenseInfo((IXmlElement) elem.SelectSingleNode("LicenseInfo"));
		}
		
		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement respElem = base.Export(doc);
			respElem.SetAttribute("Type", "LicenseInfoResponse");
			respElem.AppendChild(LicenseInfo.Export(doc));
			return respElem;
		}
	}

	public class RTLicenseExpiredEvent : Command
	{
		public RTLicenseExpiredEvent ()
		{
		}
		
		public RTLicenseExpiredEvent (IXmlElement elem) : base(elem)
		{
		}
		
		public override IXmlElement Export (IXmlDocument doc)
		{
			IXmlElement respElem = base.Export(doc);
			respElem.SetAttribute("Type", "RTLicenseExpiredEvent");
			return respElem;
		}

		/// <summary>
		/// Accepts any user, with no provider or config check.
		/// </summary>
		public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
		{
			return true;
		}
	}
	
	public class DownloadFileResponse : CommandResponse
	{
		private byte[] data;
		public byte[] Data { get { return data; } }
		
		/// <summary>
		/// Counts the valid bytes in data; Export encodes only the first size bytes, so a larger
		/// buffer can be passed. Example: a 4096-byte buffer with size 100 exports 100 bytes as
		/// base64.
		/// </summary>
		private int size;
		public int Size { get { return size; } set { size = value; } }

		public DownloadFileResponse (int cmdId, byte[] data, int size) : base(cmdId, CommandStatus.DownloadedData)
		{
			this.data = data;
			this.size = size;
		}
		
		public DownloadFileResponse (IXmlElement elem) : base(elem)
		{
			string dataStr = elem.GetAttribute("Data");
			data = Convert.FromBase64String(dataStr);
			// After decoding, size is the full decoded length, because the XML form carries only
			// the valid bytes.
			size = data.Length;
		}
		
		public override IXmlElement Export (IXmlDocument doc)
		{
			IXmlElement respElem = base.Export(doc);
			respElem.SetAttribute("Type", "DownloadFileResponse");
			respElem.SetAttribute("Data", Convert.ToBase64String(data, 0, size));
			return respElem;
		}
	}
}

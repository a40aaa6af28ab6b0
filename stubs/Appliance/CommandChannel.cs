// Stand-in for the appliance's command channel: the TLS command server (port from the arguments) and the plain TCP
// heartbeat. The server, its client connections, the command handler, the lock, security and licence managers are
// 021 CommBase's own appliance-side classes (SSLCommandServer, CommandHandler, LockManager, SecurityMgr, LicenseMgr);
// this file starts them. CommandChannelCommands.cs gives the commands whose appliance-side Execute is not in the code
// their answers, computed from what this stand-in holds.
//   mono Appliance.exe command <address> <port> <heartbeatPort> <dataDir> <user:password>... [version=4.1.0] [heartbeat-replies=N]
//       [heartbeat-timeout=S] [mass-update=M] [generation=editmodel]
// generation=editmodel answers the EditModel (011) generation of the commands (EditModelChannel.cs) instead of 021's;
// heartbeat-timeout is the heartbeat period in seconds the clients of that generation read from the system limits,
// mass-update their MassUpdateable (011's Util.eMassUpdate by name or number: NO (default), Configuration, License, tManage).
// <dataDir> receives the TLS certificate (ca.pem, the CA clients may trust; command.pfx, the server's, host name
// SSLCommandServer), the licence and grace-period files; module.key/sellelin.key are read from it when present, to
// check a licence's signature; every licence is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SELLELIN;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Commands;
using SELLELIN.valreNo.CommBase.Security;

namespace ApplianceStandIn
{
	static class CommandChannel
	{
		public static string DataDir;
		public static string Version = typeof(Command).Assembly.GetName().Version.ToString(3);
		public static readonly DateTime StartTime = DateTime.Now;

		/// <summary>The hardware id a licence must name (LicenseInfo.HWData): this machine's name.</summary>
		public static string HardwareId
		{
			get { return Environment.MachineName; }
		}

		public static int Run(string[] args)
		{
			if (args.Length < 5)
			{
				Console.Error.WriteLine("usage: Appliance.exe command <address> <port> <heartbeatPort> <dataDir> <user:password>... [version=X.Y.Z] [heartbeat-replies=N] [heartbeat-timeout=S] [mass-update=M] [generation=editmodel]");
				return 2;
			}
			IPAddress address = IPAddress.Parse(args[0]);
			int port = int.Parse(args[1]);
			int heartbeatPort = int.Parse(args[2]);
			DataDir = Path.GetFullPath(args[3]);
			Directory.CreateDirectory(DataDir);
			int heartbeatReplies = int.MaxValue;
			int heartbeatTimeout = 15;
			int massUpdateable = 0;
			bool editModel = false;

			SecurityDB db = new SecurityDB();
			foreach (Permission p in new Permission[] { Permission.ADMIN, Permission.ITADMIN, Permission.RUN, Permission.EDIT, Permission.EDIT_DEVTREE })
				db.AddPermission(p);
			db.AddDefaultRoles();
			for (int i = 4; i < args.Length; i++)
			{
				if (args[i].StartsWith("version="))
					Version = args[i].Substring(8);
				else if (args[i].StartsWith("heartbeat-replies="))
					heartbeatReplies = int.Parse(args[i].Substring(18));
				else if (args[i].StartsWith("heartbeat-timeout="))
					heartbeatTimeout = int.Parse(args[i].Substring(18));
				else if (args[i].StartsWith("mass-update="))
					massUpdateable = (int)Enum.Parse(typeof(SELLELIN.valreNo.EditModel.Util.eMassUpdate), args[i].Substring(12));
				else if (args[i].StartsWith("generation="))
					editModel = args[i].Substring(11) == "editmodel";
				else
				{
					string[] userPw = args[i].Split(new char[] { ':' }, 2);
					User user = SecurityMgr.CreateUser(userPw[0], userPw[1]);
					user.Roles.Add("Administrators");
					db.Users[user.Name] = user;
				}
			}

			log4net.Config.BasicConfigurator.Configure();
			((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level = log4net.Core.Level.Warn;

			SecurityMgr.Instance = new StandInSecurityMgr(db);
			string licenseFile = Path.Combine(DataDir, "license.lic");
			LicenseMgr.Instance = new LicenseMgr(Path.Combine(DataDir, "module.key"), Path.Combine(DataDir, "sellelin.key"),
				licenseFile, Path.Combine(DataDir, "gp.dat"), 30);
			LicenseMgr.Instance.Init(licenseFile, HardwareId);

			StandInConfig config = new StandInConfig();
			CommandHandler handler = new CommandHandler(config, SecurityMgr.Instance);
			CommandFactorySet factories = new CommandFactorySet(new List<ICommandFactory> {
				new StandInCommandFactory(),
				new CommBaseRTCommandFactory(new SELLELIN.valreNo.CommBase.DeviceClasses.DeviceConfigObjectFactory()) });
			if (editModel)
			{
				EditModelChannel.Init(config, heartbeatPort, heartbeatTimeout, massUpdateable);
				factories = EditModelChannel.Factories();
			}
			string certFile = CommandChannelCertificate.Ensure(DataDir);
			new SSLCommandServer(port, factories, handler, certFile);

			TcpListener heartbeat = new TcpListener(address, heartbeatPort);
			heartbeat.Start();
			new Thread(() => AcceptHeartbeats(heartbeat, heartbeatReplies)) { IsBackground = true }.Start();

			Console.WriteLine("command channel listening on port " + port + " (TLS" + (editModel ? ", EditModel generation" : "") + "), heartbeat on " + address + ":" + heartbeatPort + ", version " + Version);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		/// <summary>Heartbeat: each uint32-length-prefixed ASCII string a client sends is answered with one, the
		/// first <paramref name="replies"/> per connection; after that the connection stays silent.</summary>
		static void AcceptHeartbeats(TcpListener listener, int replies)
		{
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() =>
				{
					try
					{
						using (client)
						{
							Stream s = client.GetStream();
							for (int n = 0; ; n++)
							{
								string beat = ByteUtility.ReadString(s);
								if (n < replies)
									ByteUtility.WriteString(s, beat);
							}
						}
					}
					catch (Exception)
					{
					}
				}) { IsBackground = true }.Start();
			}
		}
	}

	/// <summary>The appliance's configuration as the stand-in holds it: mode, locks, profiles, general information, log
	/// settings (ConfigBase's own; the general information starts with the machine's name, the logs at LogSettingsBase's
	/// defaults).</summary>
	class StandInConfig : ConfigBase
	{
		public StandInConfig()
		{
			Name = Environment.MachineName;
			GeneralInfo = new GeneralInfo(Name, "", "", "");
			SystemLogSettings = new LogSettingsBase(LogSettingsBase.SYSTEM_LOG_TYPE);
			AuditLogSettings = new LogSettingsBase(LogSettingsBase.AUDIT_LOG_TYPE);
		}

		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement root = doc.CreateElement("Configuration");
			Export(doc, root);
			return root;
		}

		public override bool CanApplySystemChange()
		{
			return State != Mode.Running;
		}
	}

	/// <summary>The security database is kept in memory for the run.</summary>
	class StandInSecurityMgr : SecurityMgr
	{
		public StandInSecurityMgr(SecurityDB db) : base(db)
		{
		}

		public override void Save()
		{
		}

		public override void Load()
		{
		}
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web.Script.Serialization;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
	/// <summary>Commands specific to HTTP...
	/// </summary>
	///
	#region ValidateConnectionSettingsCommand

	public class ValidateConnectionSettingsCommand : Command
	{
		public ValidateType valType;
		public SMTPSettings SmtpSettings;
		public FTPSettings FtpSettings;

		public override string URL
		{
			get
			{
				// Every valType other than FTPSettings, Adapter included, goes to the SMTP test
				// endpoint.
				if(valType == ValidateType.FTPSettings)
				{
					return "/runtime/core/ftp-test";
				}
				return "/runtime/core/smtp-test";
			}
		}

		public override int HTTPMethod { get { return (int) HTTPCommandMethod.Post; } }

		public override string HTTPPostData
		{
			get
			{
				// The body is built by hand, so each field except the last must end with a comma.
				// When the selected Profile is null, the body is just "{}".
				string json = "{";

				// The settings object matching valType must be non-null here. Only its Profile is
				// checked for null.
				if(valType == ValidateType.FTPSettings)
				{
					if(FtpSettings.Profile != null)
					{
						json += "\"host\":\"" + CreateFTPProfileCommand.JsonEscape(FtpSettings.Profile.Host) + "\",";
						json += "\"port\":" + FtpSettings.Profile.Port + ",";
						json += "\"userName\":\"" + CreateFTPProfileCommand.JsonEscape(FtpSettings.Profile.User) + "\",";
						json += "\"password\":\"" + CreateFTPProfileCommand.JsonEscape(FtpSettings.Profile.Password) + "\",";
						json += "\"ftpFolder\":\"" + CreateFTPProfileCommand.JsonEscape(FtpSettings.Profile.Folder) + "\"";
					}
				}
				else
				{
					if(SmtpSettings.Profile != null)
					{
						json += "\"host\":\"" + CreateFTPProfileCommand.JsonEscape(SmtpSettings.Profile.SMTPHost) + "\",";
						json += "\"port\":" + SmtpSettings.Profile.SMTPPort + ",";
						json += "\"userName\":\"" + CreateFTPProfileCommand.JsonEscape(SmtpSettings.Profile.SMTPUsername) + "\",";
						json += "\"password\":\"" + CreateFTPProfileCommand.JsonEscape(SmtpSettings.Profile.SMTPPassword) + "\",";
						json += "\"fromAddress\":\"" + CreateFTPProfileCommand.JsonEscape(SmtpSettings.Profile.SMTPFromAddr) + "\",";
						// The ';'-separated recipient string becomes a JSON array. The cc field
						// keeps a trailing comma, which stays valid because subject always follows
						// it.
						json += "\"toAddresses\":" + StringUtility.FormatJSONArrayFromString(SmtpSettings.Profile.SMTPToAddr, ';') + ",";
						// Add optional cc addresses only if set.
						if(!string.IsNullOrEmpty(SmtpSettings.Profile.SMTPCCAddr))
						{
							json += "\"ccAddresses\":" + StringUtility.FormatJSONArrayFromString(SmtpSettings.Profile.SMTPCCAddr, ';') + ",";
						}
						json += "\"subject\":\"Test Message\",";
						json += "\"body\":\"This is a test\"";
					}
				}

				json += "}";
				return json;
			}
		}

		/// <summary>
		/// Leaves both settings null, so HTTPPostData must not be read until one is assigned.
		/// </summary>
		public ValidateConnectionSettingsCommand()
		{

		}

		public ValidateConnectionSettingsCommand(SMTPSettings settings)
		{
			valType = ValidateType.SMTPSettings;
			SmtpSettings = settings;
		}

		public ValidateConnectionSettingsCommand(FTPSettings settings)
		{
			valType = ValidateType.FTPSettings;
			FtpSettings = settings;
		}

		public ValidateConnectionSettingsCommand(IXmlElement elem) : base(elem)
		{
			// A missing attribute means Adapter. A name that is not a ValidateType member makes
			// Enum.Parse throw ArgumentException, and the match is case-sensitive.
			string valType = elem.GetAttribute("ValidateType");
			if(string.IsNullOrEmpty(valType))
			{
				this.valType = ValidateType.Adapter;
			}
			else
			{
				this.valType = (ValidateType) Enum.Parse(typeof(ValidateType), valType);
			}
			// Both children are read independently, so an export that holds both settings
			// round-trips intact.
			IXmlElement child = (IXmlElement) elem.SelectSingleNode("SMTPSettings");
			if(child != null)
			{
				this.SmtpSettings = new SMTPSettings(child);
			}
			IXmlElement child2 = (IXmlElement) elem.SelectSingleNode("FTPSettings");
			if(child2 != null)
			{
				this.FtpSettings = new FTPSettings(child2);
			}
		}

		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "ValidateConnectionSettingsCommand");
			// Written by name so that Enum.Parse in the XML constructor can read it back.
			elem.SetAttribute("ValidateType", valType.ToString());
			if(SmtpSettings != null)
			{
				elem.AppendChild(SmtpSettings.Export(doc));
			}
			if(FtpSettings != null)
			{
				elem.AppendChild(FtpSettings.Export(doc));
			}
			return elem;
		}

		public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
		{
			// Anyone can run this command
			return true;
		}
	}

	#endregion

	#region GetModuleStatusCommand

	public class GetModuleStatusCommand : Command
	{
		public override string URL
		{
			get { return "/runtime/appliance/status"; }
		}

		public GetModuleStatusCommand() : base()
		{ }

		public GetModuleStatusCommand(IXmlElement elem) : base(elem)
		{ }

		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "GetModuleStatusCommand");
			return elem;
		}

		public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
		{
			return true;	// Anyone can run this command
		}
	}

	#endregion

	#region LogMessageCommand

	public class LogMessageCommand : Command
	{
		public string LogType;
		public string Message;

		public LogMessageCommand(string logType, string message)
		{
			this.LogType = logType;
			this.Message = message;
		}

		public LogMessageCommand(IXmlElement elem) : base(elem)
		{
			LogType = elem.GetAttribute("LogType");
			Message = elem.GetAttribute("Message");
		}

		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "LogMessageCommand");
			elem.SetAttribute("LogType", LogType);
			elem.SetAttribute("Message", Message);
			return elem;
		}

		public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
		{
			return true;	// Anyone can run this command
		}
	}

	#endregion

	#region SettingsCommand

	/// <summary>Base class for commands that change settings in the Module
	/// </summary>
	public abstract class SettingsCommand : Command
	{
		public static readonly string COMMANDFILE_PATH = CBUtil.MakePath("Commands.xml");

		/// <summary>Values returned by WillRequireRestart: 0 needs no restart; a larger value
		/// scales the time the restart takes.</summary>
		public enum RestartType { None = 0, RestartRuntime = 1, RestartAppliance = 2 }

		/// <summary>Message written to the audit log when the command is executed
		/// </summary>
		public abstract string GetAuditMessage(string username);

		public SettingsCommand() : base()
		{ }

		public SettingsCommand(IXmlElement elem) : base(elem)
		{ }

		#region Load/Save

		/// <summary>Write a command file containing a list of commands - commands in list are written in order
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="cmds"></param>
		public static void WriteCommandFile(string filename, LinkedList<SettingsCommand> cmds)
		{
			IXmlDocument doc = BuildCommandDocument(cmds);
			XmlUtility.WriteXmlDocumentToFile(filename, doc, false);
		}

		/// <summary>Write a command file containing a single command
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="cmds"></param>
		public static void WriteCommandFile(string filename, SettingsCommand cmd)
		{
			LinkedList<SettingsCommand> cmds = new LinkedList<SettingsCommand>();
			cmds.AddLast(cmd);
			WriteCommandFile(filename, cmds);
		}

		/// <summary>Build a Command document
		/// </summary>
		/// <param name="cmds"></param>
		public static IXmlDocument BuildCommandDocument(LinkedList<SettingsCommand> cmds)
		{
			IXmlDocument xmlDoc = new XmlDocumentImpl();
			IXmlElement root = xmlDoc.CreateElement("Commands");
			xmlDoc.AppendChild(root);

			// Document order follows list order, and ReadCommandFile reads elements back in that
			// same order.
			foreach(SettingsCommand cmd in cmds)
			{
				IXmlElement elem = cmd.Export(xmlDoc);
				root.AppendChild(elem);
			}
			return xmlDoc;
		}

		/// <summary>Read a list of commands from a command file
		/// </summary>
		public static LinkedList<SettingsCommand> ReadCommandFile(string filename, CommandFactorySet commandFactories)
		{
			LinkedList<SettingsCommand> commands = new LinkedList<SettingsCommand>();
			try
			{
				IXmlDocument doc = new XmlDocumentImpl();
				doc.Load(filename);

				IXmlNodeList elements = doc.DocumentElement.SelectNodes("Command");
				foreach(IXmlElement elem in elements)
				{
					// A factory result that is not a SettingsCommand throws InvalidCastException.
					// The general catch logs it and returns the commands read before that element.
					commands.AddLast((SettingsCommand) commandFactories.CreateCommand(elem));
				}
			}
			catch(FileNotFoundException) // IOException, SecurityException, NotSupportedException, FileNotFoundException
			{
			}
			catch(Exception e) // XmlException, XPathException)
			{
				systemLog.Error("Exception while loading command file", e);
			}
			return commands;
		}

		#endregion

		/// <summary>Check whether the specified user is allowed to execute this command
		/// </summary>
		/// <param name="username"></param>
		/// <param name="provider"></param>
		/// <returns></returns>
		public override Boolean CheckPermissions(String username, ISecurityProvider provider, ConfigBase cfg)
		{
			// Settings commands override the permissive Command checks and need the ADMIN
			// permission.
			return provider.CheckPermission(username, Permission.ADMIN.Name);	// Settings Commands require admin permission
		}

		#region Settings

		/// <summary>This is called after a command completes successfully: it overwrites the current settings files with the new settings
		/// </summary>
		/// <param name="cmdComplete"></param>
		/// <param name="restartNow"></param>
		public virtual void ApplySettings(out bool cmdComplete, out bool restartNow)
		{
			// Subclasses that get applied must override this, because the base always throws.
			throw new NotSupportedException();
		}

		#endregion

		#region Authentication

		/// <summary>Request a device restart
		/// </summary>
		public virtual void RestartAppliance(string username)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region Getters

		/// <summary>Override this and return the logfile filepath if the command can update the ModuleConfig file, or return null if the command never updates ModuleConfig
		/// </summary>
		public virtual string CommandFile
		{
			get
			{
				return COMMANDFILE_PATH;
			}
		}


		#endregion
	}

	#endregion

	#region ExecuteFWUpdateCommand

	/// <summary>Command to execute a Firmware update file
	/// </summary>
	public class ExecuteFWUpdateCommand : SettingsCommand
	{
		public static readonly TimeSpan DefaultExecuteTime = TimeSpan.FromMinutes(2);
		public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(5);

		public String Filename;
		public int State;                                     // Init, Success or Failure (attached for logging purposes)

		public override string URL
		{
			get { return "/runtime/appliance/fwupdate"; }
		}

		public override int HTTPMethod { get { return (int)HTTPCommandMethod.PostXml; } }

		public ExecuteFWUpdateCommand(string filename)
		{
			this.Filename = filename;
		}

		public ExecuteFWUpdateCommand(IXmlElement elem)
			: base(elem)
		{
			Filename = elem.GetAttribute("Filename");
			string state = elem.GetAttribute("State");
			if(!String.IsNullOrEmpty(state))
			{
				// Parsed with the invariant culture to match the format Export writes.
				this.State = int.Parse(state, CultureInfo.InvariantCulture);
			}
		}

		#region Settings

		public override int WillRequireRestart(ConfigBase config)
		{
			// A firmware update always asks for the largest restart level, a full appliance
			// restart.
			return (int)SettingsCommand.RestartType.RestartAppliance;
		}

		#endregion

		#region Export

		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "ExecuteFWUpdateCommand");
			elem.SetAttribute("Filename", Filename);
			elem.SetAttribute("State", State.ToString(CultureInfo.InvariantCulture.NumberFormat));
			return elem;
		}

		#endregion

		public override string GetAuditMessage(string username)
		{
			return username + " installed a system update";
		}

	}

	#endregion

}

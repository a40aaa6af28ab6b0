using System;
using System.Collections.Generic;
using System.IO;
using System.Net;							// Needed for WebClient
using System.Net.Security;
using System.Threading;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Threading;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
	/// <summary>Command-based HTTP Communications client
	/// </summary>
	public class HTTPCommClient : ICommClient
	{
		public const uint MAGIC_NUMBER = 772143145u;	// DebugPort 'magic number' (ICommClient requirment)

		private object lockObj = new object();
		private const string httpPrefix = "https://";
		private string ipAddr;
		private int port;
		private CommandFactorySet commandFactories;
		private string strAuthParam;
		private Dispatcher dispatcher;
		private CommCallback unsolicitedCommandCallback;
		private ConnectionLostCallback connectionLostCallback;
		private WebClient webClient;
		private EventQueue<CommandInfo> sendQueue;		// Shared queue between CommThread and SendCommand
		private ManualResetEvent disconnectEvent;
		private ManualResetEvent commThreadTerminatedEvent;
		private bool disconnecting;

		// A dictionary of the commands currently being executed indexed by the cmdID of the command
		// (normally there should only be 1)
		private Dictionary<int, CommandInfo> currentCommands;
		private int nextCmdId;

		public HTTPCommClient(string ipAddr, int port, CommandFactorySet commandFactories, Dispatcher dispatcher,
							  CommCallback unsolicitedCommandCallback, ConnectionLostCallback connectionLostCallback)
		{
			this.ipAddr = ipAddr;
			this.port = port;
			this.commandFactories = commandFactories;
			this.dispatcher = dispatcher;

			this.unsolicitedCommandCallback = unsolicitedCommandCallback;
			this.connectionLostCallback = connectionLostCallback;

			disconnectEvent = new ManualResetEvent(false);
			sendQueue = new EventQueue<CommandInfo>(disconnectEvent);

			commThreadTerminatedEvent = new ManualResetEvent(false);
			currentCommands = new Dictionary<int, CommandInfo>();
		}

		public bool Connect()
		{
			try
			{
				ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

				webClient = new OpcUaWebClient();

				//Exceptions that may be thrown: WebException if the .OpenRead observes an error
				Stream stream = webClient.OpenRead(CreateURL("/runtime/appliance/type"));
				StreamReader reader = new StreamReader(stream);

				reader.ReadToEnd();
				stream.Close();
				reader.Close();
				new Thread(CommThread).Start();
				return true;

			}
			catch(Exception) // WebException, IOException, ProtocolViolationException 
			{
				if (webClient != null)
				{
					webClient.Dispose();
					webClient = null;
				}
			}
			return false;
		}

		public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// Accept the certificate only when the platform's standard validation reports no errors
			return sslPolicyErrors == SslPolicyErrors.None;
		}

		public void Disconnect()
		{
			disconnecting = true;
			if (webClient != null)
			{
				webClient.Dispose(); // if the close (dispose?) will wait for currently active command to complete, then interrupt the sendqueue that triggers the interrupted exception in dequeue
				disconnectEvent.Set();

				// Wait for CommThread to exit
				commThreadTerminatedEvent.WaitOne();
			}
			disconnecting = false;
		}

		public CommandResponse SendCommand(Command cmd)
		{
			CommandInfo info;
			lock (lockObj)
			{
				// set by CommThread's failure sweep under this lock, so no command waits after it
				if (disconnectEvent.WaitOne(0))
					return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Failure);
				cmd.CmdId = nextCmdId++;
				info = new CommandInfo(cmd);
				currentCommands[cmd.CmdId] = info;
			}

			// Send command to other thread and wait for response
			sendQueue.Enqueue(info);								// Send command to CommThread for execution
			info.CompleteEvent.WaitOne();							// Wait for command completion

			// Return response to caller
			return info.Response;
		}

		public void SendCommandAsync(Command cmd, Object contextObj, CommCallback callback, Dispatcher dispatcher)
		{
			CommandInfo info;
			lock (lockObj)
			{
				cmd.CmdId = nextCmdId++;
				info = new CommandInfo(cmd, contextObj, callback, dispatcher);
				currentCommands[cmd.CmdId] = info;
			}

			// Send command to other thread (nobody waiting for reply)
			sendQueue.Enqueue(info);
		}

		private void CommThread()
		{
			try
			{
				// Loop forever (until disconnect is executed)
				CommandInfo info = null;
				bool retry = false;

				while (true)
				{
					if (!retry || info == null) 
					{
						// Get next message to be sent
						info = sendQueue.Dequeue();
					}
					try
					{
						retry = false;
						CommandResponse cmdResponse = DoCommand(info.Command);
						lock (lockObj)
						{
							currentCommands.Remove(info.Command.CmdId);
						}
						info.NotifyClient(cmdResponse);
					}
					catch (System.Exception e)
					{
						// handle server unavailable for a full system backup
						if(e.Message.Contains("Server Unavailable"))
						{
							// wait 1 second and try again
							Thread.Sleep(1000);
							retry = true;
							continue;
						}
						else
						{
							List<CommandInfo> pending;
							lock (lockObj)
							{
								disconnectEvent.Set();
								pending = new List<CommandInfo>(currentCommands.Values);
								currentCommands.Clear();
							}
							foreach (CommandInfo waiting in pending)
							{
								waiting.NotifyClient(new CommandResponse(waiting.Command.CmdId, CommandResponse.CommandStatus.Failure, e.Message));
							}
							break;
						}
					}
				}
			}
			catch (ThreadInterruptedException)
			{
			}
			catch (Exception )
			{
			}

			// The only ways to get here are:
			// - ThreadInterruptedException - Disconnect was called
			// - IOException - Connection died
			if (!disconnecting)
			{
				if (webClient != null)
				{
					webClient.Dispose();
				}

				// Notify client of connection failure
				if (connectionLostCallback != null)
				{
					if (dispatcher != null && !dispatcher.HasShutdownFinished)
						dispatcher.BeginInvoke(DispatcherPriority.Normal, connectionLostCallback);
					else
						connectionLostCallback();
				}
			}
			commThreadTerminatedEvent.Set();
		}

		private CommandResponse DoCommand(Command cmd)
		{
			try
			{
				if (cmd is CompositeCommand && !(cmd is CompositeEditCommand))
				{
					var response = new CompositeCommandResponse(cmd.CmdId);

					var composite = cmd as CompositeCommand;
					for (int i = 0; i < composite.Count; i++)
					{
						var newCmd = composite.GetCommand(i);

						var newResponse = DoCommand(newCmd);
						response.AddResponse(newResponse);
					}
					return response;
				}
				if (cmd is LoginCommand)
				{
					return DoLogin(cmd);
				}
				if (cmd is GetSecurityDBCommand)
				{
					return CreateSecurityDBResponse(cmd);
				}
				if (cmd is GetSystemLimitsCommand)
				{
					return GetSystemLimits(cmd);
				}

				if (cmd.HTTPMultiCmdNum > 0)
				{
					return HandleHTTPMultiCommand(cmd);
				}

				return HandleHTTPCommand(cmd);
			}
			catch (Exception ex)
			{
				// Figure out which status to return (use exception message for now)
				if(ex.Message.Contains("(502) Bad Gateway") ||
				   ex.Message.Contains("connection was closed") ||
				   ex.Message.Contains("Server Unavailable") ||
				   ex.Message.Contains("(504) Gateway Timeout"))
				{
					// These errors are considered Communication errors, so throw up to the previous layer so it is
					// handled the same as the Binary protocol
					throw;
				}
				else
				{
					return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Failure, ex.Message);
				}
			}
		}

		private CommandResponse HandleHTTPMultiCommand(Command cmd)
		{
			// Do multiple ones
			for (int i = 0; i < cmd.HTTPMultiCmdNum; i++)
			{
				bool retry = true;
				while (retry)
				{
					retry = false;

					try
					{
						switch (cmd.GetHTTPMultiCmdMethod(i))
						{
							case (int) SettingsCommand.HTTPCommandMethod.Get:
								// Check for text or binary commands
								if (cmd.IsHTTPMultiDataBinary(i))
								{
									return DoHTTPMultiGetBinaryMethod(i, cmd);
								}

								return DoHTTPMultiGetMethod(i, cmd);

							case (int) SettingsCommand.HTTPCommandMethod.Put:
								DoHTTPPutMethod(cmd.GetHTTPMultiCmdURL(i), cmd.GetHTTPMultiPutData(i));
								break;

							case (int) SettingsCommand.HTTPCommandMethod.Post:
							default:
								DoHTTPPostMethod(cmd.GetHTTPMultiCmdURL(i), cmd.GetHTTPMultiPostData(i));
								break;

							case (int) SettingsCommand.HTTPCommandMethod.Delete:
								DoHTTPDeleteMethod(cmd.GetHTTPMultiCmdURL(i), "");
								break;
						}
					}
					catch (Exception e)
					{
						// Figure out which status to return (use exception message for now)
						if(e.Message.Contains("(502) Bad Gateway") ||
						   e.Message.Contains("connection was closed") ||
						   e.Message.Contains("Server Unavailable") ||
						   e.Message.Contains("(504) Gateway Timeout"))
						{
							// These errors are considered Communication errors, so throw up to the previous layer so it is
							// handled the same as the Binary protocol
							throw;
						}
						else if(cmd.HTTPMultiCmdRetry(i) && e.Message.Contains("(404) Not Found"))
						{
							// Wait one second to make extra sure the process has exited if this one is expected to fail.
							Thread.Sleep(1000);
							retry = true;
						}
						else
						{
							return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Failure);
						}
					}
				}
			}
			return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Success);
		}

		private CommandResponse HandleHTTPCommand(Command cmd)
		{
			switch (cmd.HTTPMethod)
			{
				case (int) SettingsCommand.HTTPCommandMethod.Get:
					// Check for text or binary commands
					if (cmd.IsHTTPDataBinary)
					{
						return DoHTTPGetBinaryMethod(cmd);
					}

					return DoHTTPGetMethod(cmd);

				case (int) SettingsCommand.HTTPCommandMethod.PostXml:
					// Special case for persistence commands that use XML over HTTP
					return DoHTTPPostXmlMethod(cmd);

				case (int) SettingsCommand.HTTPCommandMethod.Put:
					if (cmd.IsHTTPDataBinary)
					{
						DoHTTPPutBinaryMethod(cmd.URL, cmd.HTTPBinaryData, cmd.HTTPHeader);
					}
					else
					{
						DoHTTPPutMethod(cmd.URL, cmd.HTTPPutData, cmd.HTTPHeader);
					}

					return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Success);

				case (int) SettingsCommand.HTTPCommandMethod.Delete:
					DoHTTPDeleteMethod(cmd.URL, "");
					return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Success);

				default:
					// use POST as default
					if (cmd.IsHTTPDataBinary)
					{
						DoHTTPPostBinaryMethod(cmd.URL, cmd.HTTPBinaryData, cmd.HTTPHeader);
					}
					else
					{
						DoHTTPPostMethod(cmd.URL, cmd.HTTPPostData);
					}

					return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Success);
			}
		}

		private CommandResponse DoLogin(Command cmd)
		{
			LoginCommand loginCommand = cmd as LoginCommand;
			string strSid = "";

			// Get the session ID for password protecting requests
			var json = GetHTTPResponse("/runtime/core/user/" + loginCommand.Username + "/authentication-token");
			JavaScriptSerializer serial = new JavaScriptSerializer();
			Dictionary<string, string> dict = serial.Deserialize<Dictionary<string, string>>(json);

			// Find the "authentication-token" key
			foreach(var key in dict)
			{
				if(key.Key == "authentication-token")
				{
					strSid = key.Value;
					break;
				}
			}

			// md5 the password and other info then save it for the other commands.
			string toMd5Hash = strSid + loginCommand.Password + strSid + loginCommand.Username + strSid;
			MD5 md5Hash = MD5.Create();
			string strHash = GetMd5Hash(md5Hash, toMd5Hash);
			strAuthParam = "?User=" + loginCommand.Username + "&Signature=" + strHash;

			// Check the login with the server
			try
			{
				GetHTTPResponse("/runtime/core/user/" + loginCommand.Username + "/authentication");
			}
			catch(Exception) // WebException, IOException, ProtocolViolationException)
			{
				return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Failure);
			}

			// Check security + text based access.  Get the user role
			var roleJson = GetHTTPResponse("/runtime/core/user/" + loginCommand.Username + "/group");
			var userRole = SecurityDB.GetUserRolesFromJSONString(roleJson);

			// Get permissions based on role
			Set<Permission> permissions = new Set<Permission>();
			foreach(var role in userRole)
			{
				SecurityDB.GetPermissionsFromRole(role, permissions);
			}
			var response = new LoginResponse(cmd.CmdId, loginCommand.Username, permissions);

			return response;
		}

		static string GetMd5Hash(MD5 md5Hash, string input)
		{
			// Convert the input string to a byte array and compute the hash.
			byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

			// Create a new Stringbuilder to collect the bytes
			// and create a string.
			StringBuilder sBuilder = new StringBuilder();

			// Loop through each byte of the hashed data 
			// and format each one as a hexadecimal string.
			for(int i = 0; i < data.Length; i++)
			{
				sBuilder.Append(data[i].ToString("x2"));
			}

			// Return the hexadecimal string.
			return sBuilder.ToString();
		}

		private CommandResponse CreateSecurityDBResponse(Command cmd)
		{
			// create security db - note: values need to be set depending if offline or connected
			SecurityDB securityDB = new SecurityDB();

			// Add users first
			string usersJson = GetHTTPResponse("/runtime/core/user");
			securityDB.AddUsersFromJSONString(usersJson);

			// Add User's roles from group access
			string groupJson = GetHTTPResponse("/runtime/core/group");
			securityDB.AddRolesFromJSONString(groupJson);

			// Get roles for each user
			foreach(var entry in securityDB.Users)
			{
				string userRolesJson = GetHTTPResponse("/runtime/core/user/" + entry.Value.Name + "/group");
				securityDB.AddUserRolesFromJSONString(entry.Value, userRolesJson);
			}

			// Add to response
			return new GetSecurityDBResponse(cmd.CmdId, securityDB);
		}


		private CommandResponse GetSystemLimits(Command cmd)
		{
			string systemSettingsJson = GetHTTPResponse("/runtime/core/system-limits");
			// if settings received are empty - try to get the defaults
			if(string.IsNullOrEmpty(systemSettingsJson))
			{
				systemSettingsJson = GetHTTPResponse("/runtime/core/system-limits/default");
			}
			// if still empty - use defaults
			if(string.IsNullOrEmpty(systemSettingsJson))
			{
				SystemLimits xsl = new SystemLimits();
				return new GetSystemLimitsResponse(cmd.CmdId, xsl);
			}
			else
			{
				IXmlDocument xmlDoc = new XmlDocumentImpl();

				xmlDoc = new XmlDocumentImpl();
				xmlDoc.LoadXml(systemSettingsJson);
				SystemLimits xsl = new SystemLimits(xmlDoc.DocumentElement);
				var response = new GetSystemLimitsResponse(cmd.CmdId, xsl);
				response.InitOPCSysLimitsDict(xmlDoc.DocumentElement);
				return response;
			}
		}

		// tack the parameters onto the end of the url
		private string CreateURL(string strParams)
		{
			string url = httpPrefix + ipAddr + ":" + String.Format("{0}", port) + strParams + strAuthParam;
			return url;
		}

		// ----- Http Method calls -----
		// Note: The use of the .Replace(" ", "%20") in the url's below.
		// This replaces an unsupported uri format with one that .NET understands in some .NET 4.0 clients
		// due to a behavior change in .NET 4.0.  If the extra replace call is not done, an uri ArgumentException
		// will be thrown for some parameters.
		// By default in .NET 3.x and below, WebClient would convert the spaces to %20, but in .NET 4.0 it throws this
		// exception instead.

		private CommandResponse DoHTTPGetMethod(Command cmd)
		{

			string url = GetHTTPResponse(cmd.URL);

			var response = cmd.ConvertResponse(url, commandFactories);
			return response;
		}

		private CommandResponse DoHTTPGetBinaryMethod(Command cmd)
		{
			Stream stream = webClient.OpenRead(CreateURL(cmd.URL));
			BinaryReader binReader = new BinaryReader(stream);
			List<byte> bytes = new List<byte>();

			try
			{
				while(true)
				{
					bytes.Add(binReader.ReadByte());
				}
			}
			catch(EndOfStreamException)
			{
				// This is to be expected when the read fails at EOF
			}
			finally
			{
				// Closed also when an IO error is passed on, so the connection is given back.
				stream.Close();
				binReader.Close();
			}

			byte[] byteArray = new byte[bytes.Count];
			bytes.CopyTo(byteArray);
			var response = cmd.ConvertBinaryResponse(byteArray, commandFactories);
			return response;
		}

		private CommandResponse DoHTTPMultiGetMethod(int index, Command cmd)
		{
			string json = GetHTTPResponse(cmd.GetHTTPMultiCmdURL(index));
			var response = cmd.ConvertMultiResponse(index, json, commandFactories);
			return response;
		}

		private CommandResponse DoHTTPMultiGetBinaryMethod(int index, Command cmd)
		{
			Stream stream = webClient.OpenRead(CreateURL(cmd.GetHTTPMultiCmdURL(index)));
			BinaryReader binReader = new BinaryReader(stream);
			List<byte> bytes = new List<byte>();

			try
			{
				while(true)
				{
					bytes.Add(binReader.ReadByte());
				}
			}
			catch(EndOfStreamException)
			{
				// This is to be expected when the read fails at EOF
			}
			finally
			{
				// Closed also when an IO error is passed on, so the connection is given back.
				stream.Close();
				binReader.Close();
			}

			byte[] byteArray = new byte[bytes.Count];
			bytes.CopyTo(byteArray);
			var response = cmd.ConvertMultiBinaryResponse(index, byteArray, commandFactories);
			return response;
		}

		private string GetHTTPResponse(string url)
		{ 
			Stream stream = webClient.OpenRead(CreateURL(url));
			StreamReader reader = new StreamReader(stream);
			string json = reader.ReadToEnd();
			stream.Close();
			reader.Close();
			return json;
		}

		// This requires that the data be set, but only works for XML persistence commands
		private CommandResponse DoHTTPPostXmlMethod(Command cmd)
		{
			IXmlDocument xmlDoc = new XmlDocumentImpl();
			IXmlElement element = cmd.Export(xmlDoc);
			xmlDoc.AppendChild(element);

			// Add the XML declaration string manually since WebClient is not preserving it in the download
			string msg = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n";
			msg += xmlDoc.OuterXml;

			string xml = xmlDoc.OuterXml;
			byte[] dataStream = Encoding.UTF8.GetBytes(msg);

			webClient.Headers.Add("Content-Type: application/xml; charset=utf-8");
			byte[] responseBytes = webClient.UploadData(CreateURL(cmd.URL), "POST", dataStream);

			string strResponse = Encoding.UTF8.GetString(responseBytes);
			IXmlDocument respDoc = new XmlDocumentImpl();
			respDoc.Load(new StringReader(strResponse));

			CommandResponse response = commandFactories.CreateCommandResponse(respDoc.DocumentElement);
			return response;
		}


		private string DoHTTPPostMethod(string url, string value)
		{
			byte[] dataStream = Encoding.UTF8.GetBytes(value);
			webClient.Headers.Add("Content-Type: application/text; charset=utf-8");
			byte[] responseBytes = webClient.UploadData(CreateURL(url), "POST", dataStream);

			string strResponse = Encoding.UTF8.GetString(responseBytes);
			return strResponse;
		}

		private string DoHTTPPostBinaryMethod(string url, byte[] byteValue)
		{
			webClient.Headers.Add("Content-Type: application/text; charset=utf-8");
			byte[] responseBytes = webClient.UploadData(CreateURL(url), "POST", byteValue);
			string strResponse = Encoding.UTF8.GetString(responseBytes);
			return strResponse;
		}

		private string DoHTTPPostBinaryMethod(string url, byte[] byteValue, string strHeader)
		{
			webClient.Headers.Add(strHeader);
			byte[] responseBytes = webClient.UploadData(CreateURL(url), "POST", byteValue);
			string strResponse = Encoding.UTF8.GetString(responseBytes);
			return strResponse;
		}


		private string DoHTTPPutMethod(string url, string value)
		{
			byte[] dataStream = Encoding.UTF8.GetBytes(value);
			webClient.Headers.Add("Content-Type: application/text; charset=utf-8");
			byte[] responseBytes = webClient.UploadData(CreateURL(url), "PUT", dataStream);

			string strResponse = Encoding.UTF8.GetString(responseBytes);	// Doesn't look to be needed for anything
			return strResponse;
		}

		private string DoHTTPPutMethod(string url, string value, string strHeader)
		{
			byte[] dataStream = Encoding.UTF8.GetBytes(value);
			webClient.Headers.Add(strHeader);
			byte[] responseBytes = webClient.UploadData(CreateURL(url), "PUT", dataStream);

			string strResponse = Encoding.UTF8.GetString(responseBytes);	// Doesn't look to be needed for anything
			return strResponse;
		}

		private string DoHTTPPutBinaryMethod(string url, byte[] byteValue)
		{
			webClient.Headers.Add("Content-Type: application/text; charset=utf-8");
			byte[] responseBytes = webClient.UploadData(CreateURL(url), "PUT", byteValue);

			string strResponse = Encoding.UTF8.GetString(responseBytes); // Doesn't look to be needed for anything
			return strResponse;
		}

		private string DoHTTPPutBinaryMethod(string url, byte[] byteValue, string strHeader)
		{
			webClient.Headers.Add(strHeader);
			byte[] responseBytes = webClient.UploadData(CreateURL(url), "PUT", byteValue);

			string strResponse = Encoding.UTF8.GetString(responseBytes); // Doesn't look to be needed for anything
			return strResponse;
		}

		private string DoHTTPDeleteMethod(string url, string value)
		{
			byte[] dataStream = Encoding.ASCII.GetBytes(value);
			webClient.Headers.Add("Content-Type: application/text; charset=utf-8");
			byte[] responseBytes = webClient.UploadData(CreateURL(url), "DELETE", dataStream);

			string strResponse = Encoding.UTF8.GetString(responseBytes);	// Doesn't look to be needed for anything
			return strResponse;
		}
	}

	internal class OpcUaWebClient : WebClient
	{
		protected override WebRequest GetWebRequest(Uri uri)
		{
			var request = base.GetWebRequest(uri);
			//Change the WebRequest timeout to 15 minutes (this is used to control longest firmware update time limit)
			request.Timeout = 15 * 60 * 1000;
			return request;
		}
	}
}

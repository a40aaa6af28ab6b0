using SELLELIN.valreNo.EditModel.EditCommands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Threading;
using System.Windows.Threading;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
	// Interface for client code
	public class SslNetCommClient : ICommClient
	{
		/// <summary>
		/// Written before every command so the reader can check where one command starts.
		/// </summary>
		public const uint MagicNumber = 0x2E05F829;								// sent with each command to double check command boundaries while reading
		readonly object _lockObj     = new object();
		/// <summary>
		/// Starts signalled so the write thread can send the first command before any response has
		/// arrived.
		/// </summary>
		readonly AutoResetEvent _readyToSendEvent = new AutoResetEvent(true);       // to avoid race condition on disconnect, ensure read thread sets this event before the dictionary

		private bool _lostConnection;                                               // and if disconnect happens before any requests, we won't try to read or write

		// ctor parameters
		readonly string _ipAddr;
		readonly int    _port;
		readonly ICommandFactory _commandFactory;
		readonly Dispatcher _dispatcher;
		readonly CommCallback _unsolicitedCommandCallback;
		readonly ConnectionLostCallback _connectionLostCallback;

		// worker thread variables
		private SslStream _sslStream;
		readonly EventQueue<CommandInfo> _sendQueue;
		readonly ManualResetEvent _disconnectEvent;                                // signalled to break out of queue if disconnect happens                        
		readonly ManualResetEvent _readThreadTerminatedEvent;
		readonly ManualResetEvent _writeThreadTerminatedEvent;

		// disconnect variables
		bool _disconnecting;
		readonly Dictionary<int, CommandInfo> _currentCommands;                     // current commands that we are waiting for a response on
		int _nextCmdId;

		// ctor
		public SslNetCommClient(string ipAddr, int port, ICommandFactory commandFactory, Dispatcher dispatcher, CommCallback unsolicitedCommandCallback, ConnectionLostCallback connectionLostCallback)
		{
			_ipAddr = ipAddr;
			_port = port;
			_commandFactory = commandFactory;
			_dispatcher = dispatcher;
			_unsolicitedCommandCallback = unsolicitedCommandCallback;
			_connectionLostCallback = connectionLostCallback;

			_disconnectEvent = new ManualResetEvent(false);
			_sendQueue = new EventQueue<CommandInfo>(_disconnectEvent);
			_readThreadTerminatedEvent = new ManualResetEvent(false);
			_writeThreadTerminatedEvent = new ManualResetEvent(false);

			_currentCommands = new Dictionary<int, CommandInfo>();
		}

		// Without a dispatcher the callbacks run on the read thread.
		public SslNetCommClient(string ipAddr, int port, ICommandFactory commandFactory, CommCallback unsolicitedCommandCallback, ConnectionLostCallback connectionLostCallback)
			: this(ipAddr, port, commandFactory, null, unsolicitedCommandCallback, connectionLostCallback)
		{
		}

		public bool Connect()
		{
			try
			{
				TcpClient tcpClient = new TcpClient(_ipAddr, _port);
				// A client that was connected before starts again with its events cleared.
				_disconnectEvent.Reset();
				_readThreadTerminatedEvent.Reset();
				_writeThreadTerminatedEvent.Reset();
				_readyToSendEvent.Set();
				// ValidateServerCertificate accepts the server certificate only when there are no
				// policy errors, and the connection is restricted to TLS 1.2.
				_sslStream = new SslStream(tcpClient.GetStream(), false, ValidateServerCertificate, null);
				_sslStream.AuthenticateAsClient("SSLCommandServer", null, SslProtocols.Tls12, false);

				_lostConnection = false;
				// The two worker threads start only after authentication succeeds; on any failure
				// the stream is closed and false is returned.
				Thread readThread = new Thread(ReadThread);
				readThread.Start();
				Thread writeThread = new Thread(WriteThread);
				writeThread.Start();
				return true;
			}
			catch (Exception)
			{
				if (_sslStream != null)
				{
					_sslStream.Close();
					_sslStream = null;
				}
			}
			return false;
		}

		/// <summary>
		/// Accepts a certificate only when name, chain and availability checks all pass.
		/// </summary>
		public static bool ValidateServerCertificate(
			object sender,
			System.Security.Cryptography.X509Certificates.X509Certificate certificate,
			System.Security.Cryptography.X509Certificates.X509Chain chain,
			SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == SslPolicyErrors.None;
		}

		/// <summary>
		/// Blocks until both worker threads have ended; while _disconnecting is set, the read
		/// thread skips the connection lost handling.
		/// </summary>
		public void Disconnect()
		{
			_disconnecting = true;                                      // prevent worker threads from signalling caller that lost conn

			if (_sslStream != null) // we've connected
			{
				_sslStream.Close();

				// If the read thread is currently reading, it will return an exception at some point
				// If the write thread is currently writing, same as above
				// If the write thread is currently waiting for data to write, needs to break out
				// If the read thread is waiting on a function that's waiting for a response from the program, need to break out
				// It's possible the parties communicating via CommandInfo call methods that could block, not checking
				// the disconnect event. Hopefully they don't.
				_disconnectEvent.Set();
				// Releases a write thread that may be blocked waiting for the ready-to-send
				// signal, so it can reach the dequeue and see the disconnect.
				_readyToSendEvent.Set();

				// wait for worker threads to die
				_readThreadTerminatedEvent.WaitOne();
				_writeThreadTerminatedEvent.WaitOne();

				// The read thread skips its clean-up while disconnecting, so pending commands are
				// failed here and their callers woken.
				FailPendingCommands();
			}

			_disconnecting = false;
		}

		// Sends command to the server and returns the response. ReadThread notifies us when the response has arrived
		// If the connection is lost, all current commands will notify immediately and return a fail response
		// If the connection is lost, will immediately return a fail response
		public CommandResponse SendCommand(Command cmd)
		{
			// if this connection already went down, return a result immediately
			if (_lostConnection)
			{
				// make new response and return it
				return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Failure);
			}

			// Each command gets a fresh ID under the lock, so sends on several threads never share
			// an ID and the read thread can match each response by it.
			CommandInfo cmdInfo;

			// lock so we don't mess with ReadThread's enumeration
			lock (_lockObj)
			{
				// The read thread sets _lostConnection before its sweep takes this lock, so a command
				// that would be added after the sweep fails here instead of waiting forever.
				if (_lostConnection)
					return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Failure);
				// Add this command to the current command list so we can notify it when the entry arrives. Use a dictionary 
				// so we can easily find the info by the id. Need to make sure we can handle multiple commands at the same time in separate threads.
				// Use unique ids and store them in the dict with the commandInfo. Read thread will find the matching entry and call the delegate.
				cmd.CmdId = _nextCmdId++;
				cmdInfo = new CommandInfo(cmd);
				_currentCommands[cmd.CmdId] = cmdInfo;
			}

			// queue it and wait for it to be written to the stream
			_sendQueue.Enqueue(cmdInfo);

			// wait for the read thread to tell us the command has been completed and the result has arrived
			// or the read thread dies in which case it will mark all current commands as complete and return a fail
			cmdInfo.CompleteEvent.WaitOne();

			// After a lost connection this is the Failure response set by the read thread.
			return cmdInfo.Response;
		}

		/// <summary>
		/// Returns at once; the result is delivered later through the callback on the given
		/// dispatcher, and a lost connection delivers Failure.
		/// </summary>
		public void SendCommandAsync(Command cmd, object contextObj, CommCallback callback, Dispatcher dispatcher = null)
		{
			CommandInfo cmdInfo;

			// lock so we don't mess with ReadThread's enumeration
			lock (_lockObj)
			{
				// see synchronous call comments
				cmd.CmdId = _nextCmdId++;
				cmdInfo = new CommandInfo(cmd, contextObj, callback, dispatcher);
				_currentCommands[cmd.CmdId] = cmdInfo;
			}

			// queue it and wait for it to be written to the stream
			_sendQueue.Enqueue(cmdInfo);
		}

		// Writes outgoing commands that appear on _sendQueue
		private void WriteThread()
		{
			// Every exception ends the thread, including the one thrown when the stream is closed;
			// the terminated event is still set so Disconnect can return.
			try
			{
				while (true)
				{
					// block until we've read any pending response, this prevents
					// a possible race condition when the read thread receives a response
					// before we can write the flag saying we've sent this command
					// Signalled by Read Thread after it stores the command but before it waits for more data
					_readyToSendEvent.WaitOne();

					// wait for event queue to have a command added, returns when there is something to send
					// if the client is disconnecting, opens the queue via the disconnect event
					CommandInfo cmdInfo = _sendQueue.Dequeue();

					XmlDocument doc = new XmlDocument();
					XmlElement elem = cmdInfo.Command.Export(doc);
					doc.AppendChild(elem);
					string xml = doc.OuterXml;

					// serialize command to networkStream
					Util.WriteUint(_sslStream, MagicNumber);
					// Frame layout is the magic number followed by the XML string.
					Util.WriteString(_sslStream, xml);
				}
			}
			catch (ThreadInterruptedException)
			{
				// ignore
			}
			catch (Exception)
			{
			}

			_writeThreadTerminatedEvent.Set();
		}

		// Handle responses to commands sent, as well as unsolicited commands
		// If a responses arrives, notify whoever sent the command
		// If an unsolicited command arrives, call the callback
		// if the exception or the connection closed without succesfully reading a full command response, we need
		// to notify everyone waiting so they don't block
		private void ReadThread()
		{
			// Read command response from stream, and notify anyone waiting for the response
			// Response must have same cmdId as what was sent
			string xml = "";
			// Any exception ends the loop, whether from bad XML, the factory, an unknown CmdId or
			// the stream, and the whole connection is treated as lost.
			try
			{
				while (true)
				{
					// deal with out of sequence responses
					xml = Util.ReadString(_sslStream);
					xml = Util.SanitizeXml(xml);        // remove bad characters before trying to process it
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(xml);
					CommandResponse commandResponse = _commandFactory.CreateCommandResponse(doc.DocumentElement);

					// Unsolicited messages match no pending command and do not release the write
					// thread.
					if (commandResponse is UnsolicitedCommandResponse)
					{
						if(_unsolicitedCommandCallback != null)
						{
							if (_dispatcher != null && !_dispatcher.HasShutdownFinished)
							{
								_dispatcher.BeginInvoke(DispatcherPriority.Normal, _unsolicitedCommandCallback, commandResponse, (object)null);
							}
							else
							{
								_unsolicitedCommandCallback(commandResponse, null); // no dispatcher, just execute callback, should only happen for GUI shutdown
							}
						}
						continue;
					}

					// Set before the lookup so the write thread may send its next command while
					// this response is still being handled.
					_readyToSendEvent.Set();                                  // signal write thread to write the command, do this before just in case we process the result before waiting

					// find the command response we're waiting for, if it exists
					bool foundIt = false;
					CommandInfo commandInfo = null;

					// block on _currentCommands dictionary
					// lock hierarchy 2
					lock (_lockObj)
					{
						foundIt = _currentCommands.TryGetValue(commandResponse.CmdId, out commandInfo);
						if (foundIt)
							_currentCommands.Remove(commandResponse.CmdId);
					}

					// notify calling thread of response
					if (foundIt)
						commandInfo.NotifyClient(commandResponse);
					else
						throw new Exception("Couldn't find entry for current command");
				}
			}
			catch (Exception e)
			{
				// Any exception from the command factory, any exception of invalid xml, or causes the thread to die
				// This causes treats the entire valreNo to be in a failed state, not just one endpoint or something
				string msg = "Exception killed SSLNetCommClient ReadThread: " + e;
				string supportingMsg = "";
				if (!String.IsNullOrEmpty(xml))
				{
					supportingMsg = "The following XML caused the error:" + xml;
				}
				LogError(msg, supportingMsg);
			}

			// Kill the connection
			// this triggers the write thread/event queue to break out due to the disconnect event
			if (!_disconnecting)
			{
				// result here doesn't matter except for the logging
				_sslStream?.Close();

				// set the disconnect event so that when write thread tries to get another
				// item off the eventQueue, it will return false and we won't block on a response that's
				// never coming
				_disconnectEvent.Set();
				// From here on SendCommand returns Failure without queuing anything.
				_lostConnection = true;

				// since the connection is broken, we're not going to be able to notify these commands they have a response
				// coming, so let's tell them there is an error
				FailPendingCommands();

				// execute the connection lost callback if we have one
				if (_connectionLostCallback != null)
				{
					if (_dispatcher != null && !_dispatcher.HasShutdownFinished)
					{
						_dispatcher.BeginInvoke(DispatcherPriority.Normal, _connectionLostCallback);
					}
					else
						_connectionLostCallback();  // no dispatcher - execute now (just for GUI shutdown)
				}
			}
			// Set on every path, even while Disconnect is running, because Disconnect waits on
			// this event.
			_readThreadTerminatedEvent.Set();
		}

		/// <summary>
		/// Every pending command gets a Failure response and is woken, so no caller waits for a
		/// reply that cannot arrive.
		/// </summary>
		private void FailPendingCommands()
		{
			List<CommandInfo> pending;
			lock (_lockObj)
			{
				pending = new List<CommandInfo>(_currentCommands.Values);
				_currentCommands.Clear();
			}
			// wake up any callers waiting on a command response from this client, and give async
			// callers their Failure; outside the lock, as a callback may send the next command
			foreach (var v in pending)
				v.NotifyClient(new CommandResponse(v.Command.CmdId, CommandResponse.CommandStatus.Failure));
		}

		private void LogError(string msg1, string msg2)
		{
			try
			{
				// Each call overwrites the log, so only the latest error is kept; a failure to
				// write it is ignored.
				string filename = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + 
								  "\\My eATM tManager Files\\" + 
								  "\\DisconnectError.log";
				AssemblyName a = Assembly.GetExecutingAssembly().GetName();
				using (StreamWriter sw = new StreamWriter(filename))
				{
					sw.WriteLine("Version: " + a.Version + " Timestamp: " + DateTime.Now + ": ");
					sw.WriteLine(msg1);
					if (!String.IsNullOrEmpty(msg2))
					{
						sw.WriteLine(msg2);
					}
					sw.WriteLine();
					sw.WriteLine();
				}
			}
			catch (Exception)
			{
				// nothing we can do
			}
		}
	}

}

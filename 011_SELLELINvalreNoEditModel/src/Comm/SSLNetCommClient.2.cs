using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using System.Xml;
using SELLELIN;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.IO;


namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Represents a connection to the Server over SSL.
    /// </summary>
    public class SSLNetCommClient : ICommClient
    {
        #region Member Variables

        /// <summary>
        /// A magic number that identifies a text stream.
        /// </summary>
        public const uint MAGIC_NUMBER = 0x2DF40CA1;

        private bool lostConnection;
        private string ipAddr;
        private int port;
        private ICommandFactory commandFactory;
        private Dispatcher dispatcher;
        private CommCallback unsolicitedCommandCallback;
        private ConnectionLostCallback connectionLostCallback;
        private SslStream sslStream;
        private EventQueue<CommandInfo> sendQueue;
        private ManualResetEvent disconnectEvent; // used to signal that we have disconnected
        private ManualResetEvent readThreadTerminatedEvent;
        private ManualResetEvent writeThreadTerminatedEvent;
        private AutoResetEvent readyToSendEvent = new AutoResetEvent(true);
        private readonly object lockObj = new object(); // to guard access to currentCommands
        private bool disconnecting;
        private Dictionary<int, CommandInfo> currentCommands;
        private int nextCmdId;

        #endregion

        #region Member Functions
        
        public SSLNetCommClient(string ipAddr, int port, ICommandFactory commandFactory,
            Dispatcher dispatcher, CommCallback unsolicitedCommandCallback,
            ConnectionLostCallback connectionLostCallback)
        {
            this.ipAddr = ipAddr;
            this.port = port;
            this.commandFactory = commandFactory;
            this.dispatcher = dispatcher;
            this.unsolicitedCommandCallback = unsolicitedCommandCallback;
            this.connectionLostCallback = connectionLostCallback;
            this.disconnectEvent = new ManualResetEvent(false);
            this.sendQueue = new EventQueue<CommandInfo>(this.disconnectEvent);
            this.readThreadTerminatedEvent = new ManualResetEvent(false);
            this.writeThreadTerminatedEvent = new ManualResetEvent(false);
            this.currentCommands = new Dictionary<int, CommandInfo>();
        }


        public bool Connect()
        {
            try
            {
                // Create a TCP/IP (IPv4) socket and connect to the remote host.
                TcpClient client = new TcpClient(ipAddr, port);

                // A client that was connected before starts again with its events cleared.
                disconnectEvent.Reset();
                readThreadTerminatedEvent.Reset();
                writeThreadTerminatedEvent.Reset();
                readyToSendEvent.Set();

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 |
                                                       SecurityProtocolType.Tls |
                                                       SecurityProtocolType.Tls11 |
                                                       SecurityProtocolType.Tls12;

                // Create an SSL stream that will close the client's stream.
                sslStream = new SslStream(
                    client.GetStream(),
                    false,
                    new RemoteCertificateValidationCallback(ValidateServerCertificate),
                    null);

                string targetHost = "SSLCommandServer";

                sslStream.AuthenticateAsClient(targetHost);

                lostConnection = false;

                // Create threads for reading and writing.
                Thread readThread = new Thread(new ThreadStart(ReadThread));
                readThread.Start();
                Thread writeThread = new Thread(new ThreadStart(WriteThread));
                writeThread.Start();

                return true;
            }
            catch (Exception)
            {
                if (sslStream != null)
                {
                    sslStream.Close();
                    sslStream = null;
                }
            }

            return false;
        }

        private void FailPendingCommands()
        {
            List<CommandInfo> pending;
            lock (lockObj)
            {
                // clean up any backed up commands
                pending = new List<CommandInfo>(currentCommands.Values);
                currentCommands.Clear();
            }
            // waiting callers and async callbacks get Failure, outside the lock as a callback may send again
            foreach (CommandInfo info in pending)
                info.NotifyClient(new CommandResponse(info.Command.CmdId, CommandResponse.CommandStatus.Failure));
        }

        public static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Disconnects the client from the server.
        /// </summary>
        public void Disconnect()
        {
            disconnecting = true;

            if (sslStream != null)
            {
                sslStream.Close();

                disconnectEvent.Set();
                readyToSendEvent.Set();
                readThreadTerminatedEvent.WaitOne();
                writeThreadTerminatedEvent.WaitOne();

                FailPendingCommands();
            }

            disconnecting = false;
        }

        /// <summary>
        /// Synchronously sends a command to the server, and returns a response.
        /// </summary>
        /// <param name="cmd">A Command object to be sent to the server.</param>
        /// <returns>A CommandResponse that was received from the server.</returns>
        public CommandResponse SendCommand(Command cmd)
        {
            if (lostConnection)
            {
                return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Failure);
            }

            CommandInfo info;
            lock (lockObj)
            {
                // lostConnection is set before the read thread's sweep takes this lock
                if (lostConnection)
                    return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Failure);
                cmd.CmdId = nextCmdId++;
                info = new CommandInfo(cmd);
                currentCommands[cmd.CmdId] = info;
            }

            sendQueue.Enqueue(info);
            info.CompleteEvent.WaitOne();

            return info.Response;
        }

        /// <summary>
        /// Asynchronously sends a command to the server, and calls the given callback
        /// method when a response has been received.
        /// </summary>
        /// <param name="cmd">A Command object to be sent to the server.</param>
        /// <param name="callback">A Delegate to be asynchronously called, and
        /// which takes a CommandResponse as a parameter.</param>
        /// <param name="dispatcher">The Dispatcher on which the given Delegate should be executed.</param>
        public void SendCommandAsync
            (Command cmd, object contextObj, CommCallback callback, Dispatcher dispatcher)
        {
            CommandInfo info;
            lock (lockObj)
            {
                cmd.CmdId = nextCmdId++;
                info = new CommandInfo(cmd, contextObj, callback, dispatcher);
                currentCommands[cmd.CmdId] = info;
            }

            sendQueue.Enqueue(info);
        }
        
        /// <summary>
        /// Function that gets called by the thread that sends commands to the server.
        /// This function listens for events on the SendQueue (sent by SendCommand and
        /// SendCommandAsync, and handles those commands.
        /// </summary>
        private void WriteThread()
        {
            try
            {
                while (true)
                {
                    // Wait until (at least) the read thread has handled all previous command responses.
                    readyToSendEvent.WaitOne();

                    // At this point we are guaranteed that the read thread is listening on the socket.
                    // This means that after we have sent a command (and not before) it is safe to have multiple 
                    // simultaneous threads (one writing, one reading) accessing the sockets stream.
                    CommandInfo info = sendQueue.Dequeue();
                    
                    // serialize command into an Xml document
                    XmlDocument doc = new XmlDocument();
                    XmlElement rootElt = info.Command.Export(doc);
                    doc.AppendChild(rootElt);
                    string xml = doc.OuterXml;

                    Util.WriteUint(sslStream, MAGIC_NUMBER);
                    Util.WriteString(sslStream, xml);
                }
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (Exception)
            {
            }

            writeThreadTerminatedEvent.Set();
        }

        /// <summary>
        /// Function that gets called by the thread that receives commands from the server.
        /// This function waits indefinitely for commands to read, reads them in, and sends them
        /// back to the protocol handler.
        /// </summary>
        private void ReadThread()
        {
            string xml = "";
            try
            {
                while (true)
                {
                    // Read the next command response from the socket
                    xml = Util.ReadString(sslStream);
                    XmlDocument doc = new XmlDocument();
                    doc.Load(new StringReader(xml));
                    CommandResponse response = commandFactory.CreateCommandResponse(doc.DocumentElement);

                    if (response is UnsolicitedCommandResponse)
                    {
                        // If we have an unsolicited command we can handle it in this thread
                        if (this.unsolicitedCommandCallback != null)
                        {
                            if (this.dispatcher != null && !this.dispatcher.HasShutdownFinished)
                            {
                                this.dispatcher.BeginInvoke(DispatcherPriority.Normal, this.unsolicitedCommandCallback, response, null);
                            }
                            else
                            {
                                this.unsolicitedCommandCallback.Invoke(response, null);
                            }
                        }
                    }
                    else
                    {
                        // Since we got a response we will let the WriteThread know that 
                        // it can send the next request
                        readyToSendEvent.Set();

                        bool gotCommand;
                        CommandInfo info;
                        lock (lockObj)
                        {
                            // Its a normal response find the command info that matches
                            gotCommand = currentCommands.TryGetValue(response.CmdId, out info);
                            if (gotCommand)
                            {
                                currentCommands.Remove(response.CmdId);
                            }
                        }
                        if (!gotCommand)
                        {
                            // Shouldn't happen ... a response without a command?
                            break;
                        }

                        info.NotifyClient(response);
                    }
                }
                throw new Exception("Couldn't find entry for current command");
            }
            catch (Exception e)
            {
                string s1 = "Exception killed SSLNetCommClient ReadThread: " + e;
                string s2 = "";
                if (!String.IsNullOrEmpty(xml))
                    s2 = "The following XML caused the error:" + xml;

                LogError(s1, s2);
            }

            // this will only run when an error occurs in the socket or the sending of data.
            // gets skipped if we're disconnecting because sockets get closed.
            if (!disconnecting)
            {
                if (sslStream != null)
                {
                    sslStream.Close();
                }

                // Toggle to close the write thread
                disconnectEvent.Set();

                lostConnection = true;

                FailPendingCommands();

                if (connectionLostCallback != null)
                {
                    if (this.dispatcher != null && !this.dispatcher.HasShutdownFinished)
                    {
                        this.dispatcher.BeginInvoke(DispatcherPriority.Normal, this.connectionLostCallback);
                    }
                    else
                    {
                        this.connectionLostCallback.Invoke();
                    }
                }
            }

            readThreadTerminatedEvent.Set();
        }

        /// <summary>
        /// Logs an error to a log file in My Documents
        /// </summary>
        /// <param name="msg1"></param>
        /// <param name="msg2"></param>
        private void LogError(string msg1, string msg2)
        {
            try
            {
                // get path 
                var folder = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                folder += @"\My eATM tManager Files\";

                // append path for log
                var error1Path = string.Format(@"{0}\DisconnectError.log", folder);

                System.Reflection.AssemblyName assy = Assembly.GetExecutingAssembly().GetName();

                // open file for writng
                var error1 = new StreamWriter(error1Path);

                error1.WriteLine("Version: {1} Timestamp: {0}: ", DateTime.Now.ToString(), assy.Version);
                error1.WriteLine(msg1);
                if (!String.IsNullOrEmpty(msg2))
                    error1.WriteLine(msg2);
                error1.WriteLine();
                error1.WriteLine();

                error1.Close();
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}

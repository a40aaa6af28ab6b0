using System;
using System.Net.Sockets;
using System.IO;

using SELLELIN.Tools;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Threading;
using System.Threading;
using System.Security.Authentication;
using System.Collections.Generic;


namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// SSL client for the valreNo SSL command server.
    /// The read thread reads responses and unsolicited events
    /// The write thread sends the actual commands
    /// Reading/writing means exporting/importing commands encoded
    /// in XML to/from a stream to/from the machine.
    /// </summary>
    public class SSLNetCommClient : ICommClient
    {
        public const uint MAGIC_NUMBER = 0x2E05F829;

        string ipAddr;
        int port;
        private object lockObj = new object();
        private AutoResetEvent readyToSendEvent = new AutoResetEvent(true); // This event is signaled whenever a command is finished so the write thread can send another one

        // Used to import the commands:
        CommandFactorySet commandFactories;
        // We use the dispatcher to invoke a callback when an event command is received
        Dispatcher dispatcher;
        // This callback gets called for all unsolicited commands
        CommCallback unsolicitedCommandCallback;
        // This callback gets called when the connection is lost unexpectedly
        ConnectionLostCallback connectionLostCallback;

        SslStream sslStream;
        
        // This is where the outgoing commands go
        EventQueue<CommandInfo> sendQueue;
        // This is signaled when we get disconnected (triggers a write to the send queue,
        // making the write thread terminate)
        ManualResetEvent disconnectEvent;
        ManualResetEvent readThreadTerminatedEvent;
        ManualResetEvent writeThreadTerminatedEvent;
        // Set to true when disconnecting is started by the user
        bool disconnecting;

        // Maps command ids to CommandInfo objects for current commands waiting for responses
        Dictionary<int, CommandInfo> currentCommands;

        // A new unique id for each command is produced from this
        int nextCmdId;


        public SSLNetCommClient(string ipAddr, int port, CommandFactorySet commandFactories, Dispatcher dispatcher,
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

            readThreadTerminatedEvent = new ManualResetEvent(false);
            writeThreadTerminatedEvent = new ManualResetEvent(false);

            currentCommands = new Dictionary<int, CommandInfo>();
        }

        public bool Connect()
        {
            try
            {
                TcpClient tcpclient = new TcpClient(ipAddr, port);

                // A client that was connected before starts again with its events cleared.
                disconnectEvent.Reset();
                readThreadTerminatedEvent.Reset();
                writeThreadTerminatedEvent.Reset();
                readyToSendEvent.Set();
                
                sslStream = new SslStream(tcpclient.GetStream(), false,
                    new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
                sslStream.AuthenticateAsClient("SSLCommandServer");

                // Start the read thread to receive responses and the write thread to send commands:
                new Thread(new ThreadStart(ReadThread)).Start();
                new Thread(new ThreadStart(WriteThread)).Start();
                return true;
            }
            catch (Exception)
            {
                // If we've gotten so far that the sslstream has been created, close it
                if (sslStream != null)
                {
                    sslStream.Close();
                    sslStream = null;
                }
            }
            return false;
        }

        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }



        public void Disconnect()
        { 
            disconnecting = true;

            if (sslStream != null)
            {
                // Close the stream and signal that we are disconnecting, causing the write thread
                // to terminate
                sslStream.Close();
                disconnectEvent.Set();
                readyToSendEvent.Set();

                // Wait for the read and write threads to finish before cleaning up
                readThreadTerminatedEvent.WaitOne();
                writeThreadTerminatedEvent.WaitOne();

                // The read thread skips its failure sweep while disconnecting, so callers still
                // waiting in SendCommand get their failure here.
                FailWaitingCommands();
            }

            disconnecting = false;
        }

        // Callers still waiting in SendCommand get a failure, so none waits forever.
        void FailWaitingCommands()
        {
            List<CommandInfo> pending;
            lock (lockObj)
            {
                pending = new List<CommandInfo>(currentCommands.Values);
                currentCommands.Clear();
            }
            foreach (CommandInfo waiting in pending)
            {
                if (waiting.CompleteEvent != null)
                    waiting.NotifyClient(new CommandResponse(waiting.Command.CmdId, CommandResponse.CommandStatus.Failure));
            }
        }

        public CommandResponse SendCommand(Command cmd)
        {
            // Make a unique id for the new command:
            CommandInfo ci;
            lock (lockObj)
            {
                // disconnectEvent is set before the read thread's failure sweep takes this lock, so
                // a command that would be added after the sweep fails here instead of waiting forever
                if (disconnectEvent.WaitOne(0))
                    return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Failure);
                cmd.CmdId = nextCmdId++;
                ci = new CommandInfo(cmd);
                currentCommands[cmd.CmdId] = ci;
            }

            sendQueue.Enqueue(ci);
            // Wait until the command info has gotten a response
            ci.CompleteEvent.WaitOne();

            return ci.Response;
        }

        public void SendCommandAsync(Command cmd, object contextObj, CommCallback callback, Dispatcher dispatcher)
        {
            CommandInfo ci;
            lock (lockObj)
            {
                cmd.CmdId = nextCmdId++;
                ci = new CommandInfo(cmd, contextObj, callback, dispatcher);
                currentCommands[cmd.CmdId] = ci;
            }
            sendQueue.Enqueue(ci);
        }

        void WriteThread()
        {
            try
            {
                while (true)
                {
                    readyToSendEvent.WaitOne();
   
                    CommandInfo ci = sendQueue.Dequeue();
                    IXmlDocument doc = new XmlDocumentImpl();
                    IXmlElement elem = ci.Command.Export(doc);
                    doc.AppendChild(elem);
                    String xmlString = doc.OuterXml;
                    // Rember: If you send this over another type of channel than a console app,
                    // you need to take endianness into account
                    ByteUtility.WriteUint(sslStream, MAGIC_NUMBER);
                    ByteUtility.WriteString(sslStream, xmlString);
                }
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (Exception)
            {
                // Do nothing
            }

            writeThreadTerminatedEvent.Set();
        }

        void ReadThread()
        {
            try
            {
                while (true)
                {
                    // Rember: If you send this over another type of channel than a console app,
                    // you need to take endianness into account
                    String xmlString = ByteUtility.ReadString(sslStream);
                    IXmlDocument doc = new XmlDocumentImpl();
                    doc.Load(new StringReader(xmlString));

                    // Get the command response or unsolicited response from the xml:
                    CommandResponse response = commandFactories.CreateCommandResponse(doc.DocumentElement as IXmlElement);

                    if (response is UnsolicitedCommandResponse)
                    {
                        if (unsolicitedCommandCallback != null)
                        {
                            if (dispatcher!=null && !dispatcher.HasShutdownFinished)
                            {
                                dispatcher.BeginInvoke(DispatcherPriority.Normal, unsolicitedCommandCallback, response, null);
                            }
                            else
                                unsolicitedCommandCallback(response, null);
                        }
                    }
                    else // Not an unsolicited response
                    {
                        // We are now ready to send a new command
                        readyToSendEvent.Set();

                        // Find the command info corresponding to this response
                        CommandInfo ci;
                        bool ok;
                        lock (lockObj)
                        {
                            ok = currentCommands.TryGetValue(response.CmdId, out ci);
                            if (ok)
                                currentCommands.Remove(response.CmdId);
                        }
                        if (!ok)
                            throw new Exception("Couldn't find entry for current command");
                        // Notify the client about the response and/or set complete event
                        ci.NotifyClient(response);
                    }
                }
            }
            catch (Exception)
            {
            }

            if (!disconnecting) // The connection died unexpectedly
            {
                if (sslStream != null)
                {
                    sslStream.Close();
                }
                disconnectEvent.Set();

                // Callers still waiting in SendCommand get a failure, so none waits forever.
                FailWaitingCommands();

                // Notify any connection lost listeners:
                if (connectionLostCallback != null)
                {
                    if (dispatcher!=null && !dispatcher.HasShutdownFinished)
                    {
                        dispatcher.BeginInvoke(DispatcherPriority.Normal, connectionLostCallback);
                    }
                    else
                        connectionLostCallback();
                }
            }

            readThreadTerminatedEvent.Set();
        }
    }
}

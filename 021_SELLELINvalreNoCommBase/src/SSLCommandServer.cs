using System;
using System.Collections.Generic;
using System.Threading;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>Implementation of SSL server which processes commands for the
    /// valreNo system.  This server receives commands from remote clients
    /// (i.e. command and control shell).</summary>
    public class SSLCommandServer : AbstractSSLServer, ICommandServer
    {
        /// <summary>
        /// Set by the constructor, so the most recently constructed server replaces any earlier
        /// one.
        /// </summary>
        public static SSLCommandServer Instance;
        /// <summary>List of command factories used to create an appropriate
        /// command object for the command XML received from the client.</summary>
        private CommandFactorySet commandFactories;
        /// <summary>Command hander which executes the commands after they are
        /// created by the command factories.</summary>
        private ICommandHandler commandHandler;

        #region Public Properties

        /// <summary>
        /// List of command factories used to create an appropriate command
        /// object for the command XML received from the client.
        /// </summary>
        public CommandFactorySet CommandFactories
        {
            get { return commandFactories; }
        }

        /// <summary>
        /// Command hander which executes the commands after they are created
        /// by the command factories.
        /// </summary>
        public ICommandHandler CommandHandler
        {
            get { return commandHandler; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Construct a new command server instance which listens on the
        /// specified port.
        /// </summary>
        /// <param name="listenPort">TCP port to listen on for incoming
        /// connections</param>
        /// <param name="commandFactories">List of command factories used to
        /// create an appropriate command object for the command XML received
        /// from the client.</param>
        /// <param name="handler">Command handler which processes commands
        /// created by the command factories.</param>
        /// <param name="certFile">File and path name for this server's SSL
        /// certificate.</param>
        public SSLCommandServer(int listenPort,
            CommandFactorySet commandFactories, ICommandHandler handler,
            string certFile)
            : base("SSLCommandServer", listenPort, certFile)
        {
            this.commandFactories = commandFactories;
            this.commandHandler = handler;
            // Both statics point at the most recently constructed server, so code going through
            // CommandServer.Instance reaches this one.
            Instance = this;
            CommandServer.Instance = this;
        }
        #endregion

        /// <summary>Method called by SSLCommandClientConnection objects to
        /// send unsolicited responses to all other clients.  This method is
        /// called when a request from one client causes the system to generate
        /// a response to all other clients.</summary>
        /// <param name="cmd">Unsolicited command response which should be sent
        /// to all other clients.</param>
        /// <param name="client">SSLCommandClientConnection object which
        /// initiated this command.  Used to avoid having to send the response
        /// back to this client.</param>
        public void SendUnsolicitedResponses(Command cmd, Object client)
        {
            // Holding the list lock keeps connections from being added or removed during the walk.
            // Responses are only queued here, not sent.
            lock (((System.Collections.ICollection)clientConnections).SyncRoot)
            {
                // The cast holds because CreateConnection only ever produces
                // SSLCommandClientConnection.
                foreach (SSLCommandClientConnection conn in clientConnections)
                {
                    // The comparison is by reference and skips the originating connection. Passing
                    // null queues the response for every client.
                    if (conn != client)
                        conn.ResponseQueue.Enqueue(new UnsolicitedCommandResponse(cmd));
                }
            }
        }

        /// <summary>Method implemented from abstract superclass to create the
        /// connection objects used by this class.</summary>
        public override AbstractSSLClientConnection CreateConnection(System.Net.Security.SslStream sslStream, ManualResetEvent terminateEvent)
        {
            return new SSLCommandClientConnection(sslStream, this, terminateEvent);
        }

        /// <summary>Method required by super-class AbstractSSLServer to tell
        /// it if it needs to create a read thread.  The SSL command server
        /// will always need one because it must process commands received from
        /// the indented client.</summary>
        override public bool NeedsReadThread
        {
            // Both properties are constant true, as the base class requires these values to stay
            // fixed, so each client counts as 2 threads.
            get { return true; }
        }

        /// <summary>Method required by super-class AbstractSSLServer to tell
        /// it if it needs to create a write thread.  The SSL command server
        /// will always need one because it may have to send the unsolicited
        /// responses to the client.</summary>
        override public bool NeedsWriteThread
        {
            get { return true; }
        }
    }
}

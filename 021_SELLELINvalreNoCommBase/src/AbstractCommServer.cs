using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Threading;
using log4net;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>Class which implements a standard TCP server used by the
    /// valreNo system.</summary>
    public abstract class AbstractCommServer
    {
        /** Logging channel used by valreNo system for abstract TCP and SSL
         * servers. */
        protected static readonly ILog systemLog =
            LogManager.GetLogger("SystemLog");
        /** Logical name for this valreNo server. */
        private string serverName;
        /** TCP listen port for this valreNo server. */
        private int listenPort;
        /** .NET Socket associated with this Communication Server.  Listens on
         * all IP addresses for the configured TCP port. */
        private Socket serverSocket;
        /** List of valreNo client connections being managed by this
         * server. */
        protected IList<AbstractClientConnection> clientConnections;
        /** Event used to synchronize the listen thread with the thread calling
         * the constructor for this object.  It allows the constructor to wait
         * until the listen socket has been created and is accepting incoming
         * connection requests. */
        private ManualResetEvent startedEvent;
        /** Event used to synchronize the listen thread with shutdown code.  The
         * shutdown code can then make sure the listen thread has exited before
         * exiting. */
        private AutoResetEvent serverThreadTerminatedEvent;
        /** Counter for the number of connected clients.  Each client count for
         * 1 or 2 threads depending on whether it has a read and/or write thread
         * as indicated by the NeedsReadThread and NeedsWriteThread properties
         * sent by subclasses. */
        private int clientThreadCount;
        /** Event used to synchronize client threads with the shutdown code.  It
         * is used to track when all client threads have terminated. */
        private AutoResetEvent clientThreadTerminatedEvent;
        /** List of ManualResetEvent objects used to terminate the client
         * threads.  Each client has its own terminateEvent object so that read
         * and write threads can be terminated when the other thread shuts down
         * due to a communications error. */
        private IList<ManualResetEvent> terminateClientEvents;

        /** Abstract method which must be implemented by subclasses to create a
         * connection object for an incoming client connection. */
        public abstract AbstractClientConnection CreateConnection(
            Socket socket, ManualResetEvent terminateEvent);

        /** Abstract property which subclasses must override to indicate if
         * they require a thread to read messages from the remote client. */
        public abstract bool NeedsReadThread { get; }

        /** Abstract property which subclasses must override to indicate if
         * they require a thread to write messages to the remote client. */
        public abstract bool NeedsWriteThread { get; }

        /// <summary>Name of this instance of AbstractCommServer.</summary>
        public string ServerName
        {
            get { return serverName; }
        }

        /// <summary>Constructor for the abstract communications server.
        /// Starts execution of listen thread and returns once that thread is
        /// ready to accept connections.</summary>
        public AbstractCommServer(string serverName, int listenPort)
        {
            this.serverName = serverName;
            this.listenPort = listenPort;
            clientConnections = new List<AbstractClientConnection>();
            terminateClientEvents = new List<ManualResetEvent>();
            serverThreadTerminatedEvent = new AutoResetEvent(false);
            clientThreadTerminatedEvent = new AutoResetEvent(false);

            serverSocket = new Socket(AddressFamily.InterNetwork,
                SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, listenPort);
            serverSocket.Bind(endpoint);

            startedEvent = new ManualResetEvent(false);
            Thread commListenThread = new Thread(this.ThreadRun, 65536);
            commListenThread.Start();
            startedEvent.WaitOne();
        }

        /// <summary>Method called by client reader and/or writer thread when
        /// the client connection is closing.  Removes the client from the
        /// list and decreases the client thread count.</summary>
        public void ConnectionClosed(AbstractClientConnection conn, ManualResetEvent terminateEvent)
        {
            lock (((System.Collections.ICollection)clientConnections).SyncRoot)
            {
                clientConnections.Remove(conn);
                terminateClientEvents.Remove(terminateEvent);
            }
            Interlocked.Decrement(ref clientThreadCount);
            clientThreadTerminatedEvent.Set();
        }

        /// <summary>Method called to terminate all threads and close the
        /// communications connections.</summary>
        public void Terminate()
        {
            serverSocket.Close();
            serverThreadTerminatedEvent.WaitOne();
            lock (((System.Collections.ICollection)clientConnections).SyncRoot)
            {
                foreach (AbstractClientConnection conn in clientConnections)
                {
                    conn.CloseConnection();
                }
                foreach (ManualResetEvent terminateEvent in terminateClientEvents)
                {
                    terminateEvent.Set();
                }
            }
            while (clientThreadCount != 0)
                clientThreadTerminatedEvent.WaitOne();
        }

        /// <summary>Method called to terminate connections so that the system
        /// can restart itself (e.g. after loading a new configuration</summary>
        public void TerminateForRestart()
        {
            // stop the listen thread
            serverSocket.Close();

            // then shutdown all client connections
            lock (((System.Collections.ICollection)clientConnections).SyncRoot)
            {
                foreach (AbstractClientConnection conn in clientConnections)
                {
                    conn.CloseConnection();
                }
            }
        }

        /// <summary>Thread which listens for incoming connection requests and
        /// creates an object to manage each client.</summary>
        private void ThreadRun()
        {
            Thread.CurrentThread.Name = serverName + "-" +
                Thread.CurrentThread.ManagedThreadId;
            if (systemLog.IsDebugEnabled)
                systemLog.Debug(Thread.CurrentThread.Name + " started");
            try
            {
                serverSocket.Listen(10);
            }
            finally
            {
                startedEvent.Set();
            }

            while (true)
            {
                try
                {
                    Socket socket = serverSocket.Accept();
                    if (!AllowConnection(socket))
                    {
                        socket.Close();
                        continue;
                    }
                    ManualResetEvent terminateEvent = new ManualResetEvent(false);
                    AbstractClientConnection conn = CreateConnection(
                        socket, terminateEvent);
                    if (conn == null)
                    {
                        socket.Close();
                        continue;
                    }
                    if (NeedsReadThread)
                        Interlocked.Increment(ref clientThreadCount);
                    if (NeedsWriteThread)
                        Interlocked.Increment(ref clientThreadCount);
                    lock (((System.Collections.ICollection)clientConnections).SyncRoot)
                    {
                        clientConnections.Add(conn);
                        terminateClientEvents.Add(terminateEvent);
                    }
                    conn.StartThreads();
                    if (systemLog.IsDebugEnabled)
                    {
                        // the connection's threads may already have closed the
                        // socket; that must not end the accept loop
                        try
                        {
                            systemLog.Debug("Connection received from " +
                                socket.RemoteEndPoint.ToString());
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                    }
                }
                catch (SocketException ex)
                {
                    if (ex.SocketErrorCode == SocketError.Interrupted)
                    {
                        break;
                    }
                    systemLog.Error("Exception in AbstractCommServer", ex);
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    systemLog.Error("Exception in AbstractCommServer", ex);
                }
            }
            if (systemLog.IsDebugEnabled)
                systemLog.Debug("AbstractCommServer exiting");
            serverThreadTerminatedEvent.Set();
        }

        /// <summary>This method can be overridden in subclasses to filter
        /// connections based on IP address (e.g. trusted IP)</summary>
        public virtual bool AllowConnection(Socket socket)
        {
            return true;
        }
    }
}

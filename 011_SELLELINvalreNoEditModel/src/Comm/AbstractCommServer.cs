/*
 * Listens for TCP connections on every local IPv4 address at one port and hands each accepted
 * socket to a connection object made by a subclass. The constructor binds the socket, starts the
 * accept thread and blocks until Listen has been attempted. The accept thread and the connection
 * threads share three things: the connection list, the per-connection terminate events and a count
 * of live connection threads. Terminate waits on that count until every connection thread has
 * reported.
 */
using log4net;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public abstract class AbstractCommServer
    {
        protected static readonly ILog systemLog = LogManager.GetLogger("SystemLog");

        private string serverName;

        private int listenPort;

        private Socket serverSocket;

        protected IList<AbstractClientConnection> clientConnections;

        private ManualResetEvent startedEvent;
        private AutoResetEvent serverThreadTerminatedEvent;

        /// <summary>
        /// Number of connection threads started and not yet closed. It is two per connection when
        /// NeedsReadThread and NeedsWriteThread are both true.
        /// </summary>
        private int clientThreadCount;
        private AutoResetEvent clientThreadTerminatedEvent;
        private IList<ManualResetEvent> terminateClientEvents;

        public string ServerName
        {
            get { return serverName; }
        }

        public AbstractCommServer(string serverName, int listenPort)
        {
            this.serverName = serverName;

            this.listenPort = listenPort;

            this.clientConnections = new List<AbstractClientConnection>();
            this.terminateClientEvents = new List<ManualResetEvent>();

            this.serverThreadTerminatedEvent = new AutoResetEvent(false);

            this.clientThreadTerminatedEvent = new AutoResetEvent(false);

            this.serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, this.listenPort);
            this.serverSocket.Bind(localEndPoint);

            this.startedEvent = new ManualResetEvent(false);
            new Thread(new ThreadStart(ThreadRun), 65536).Start();
            // startedEvent is set in a finally block, so this returns even if Listen throws on the
            // accept thread.
            this.startedEvent.WaitOne();
        }

        /// <summary>
        /// Called by each exiting connection thread. Removing an entry that is already gone does
        /// nothing, so a connection's second thread only lowers the count and wakes Terminate.
        /// </summary>
        public void ConnectionClosed(AbstractClientConnection conn, ManualResetEvent terminateEvent)
        {
            lock (((ICollection)this.clientConnections).SyncRoot)
            {
                this.clientConnections.Remove(conn);
                this.terminateClientEvents.Remove(terminateEvent);
            }

            Interlocked.Decrement(ref clientThreadCount);
            this.clientThreadTerminatedEvent.Set();
        }

        /// <summary>
        /// Closing the listening socket makes the blocked Accept throw, which ends the accept loop.
        /// Only after that thread signals are the client sockets closed and the terminate events
        /// set, so no new connection can be added behind this loop.
        /// </summary>
        public void Terminate()
        {
            this.serverSocket.Close();
            this.serverThreadTerminatedEvent.WaitOne();

            lock (((ICollection)this.clientConnections).SyncRoot)
            {
                foreach (AbstractClientConnection conn in this.clientConnections)
                {
                    conn.CloseConnection();
                }

                foreach (ManualResetEvent terminateClientEvent in this.terminateClientEvents)
                {
                    terminateClientEvent.Set();
                }
            }

            // Several thread exits can collapse into one AutoResetEvent signal, so the count
            // decides when to stop, not the number of wakeups. For example, two connections with
            // two threads each start at 4, and four ConnectionClosed calls bring it to 0.
            while (this.clientThreadCount != 0)
            {
                this.clientThreadTerminatedEvent.WaitOne();
            }
        }

        /// <summary>
        /// Closes the listening socket and the client sockets. It does not wait for the accept
        /// thread or the connection threads, and it does not set their terminate events.
        /// </summary>
        public void TerminateForRestart()
        {
            // Close the open client connections and server listening socket
            serverSocket.Close();

            lock (((ICollection)this.clientConnections).SyncRoot)
            {
                foreach (AbstractClientConnection conn in this.clientConnections)
                {
                    conn.CloseConnection();
                }
            }
        }

        private void ThreadRun()
        {
            Thread.CurrentThread.Name = serverName + "-" + Thread.CurrentThread.ManagedThreadId.ToString();
            if (systemLog.IsDebugEnabled)
                systemLog.Debug(Thread.CurrentThread.Name + " started");
            try
            {
                serverSocket.Listen(10);
            }
            finally
            {
                this.startedEvent.Set();
            }

            while (true)
            {
                try
                {
                    Socket clientSocket = serverSocket.Accept();

                    if (!AllowConnection(clientSocket))
                    {
                        clientSocket.Close();
                        continue;
                    }

                    ManualResetEvent terminateEvent = new ManualResetEvent(false);
                    AbstractClientConnection conn = CreateConnection(clientSocket, terminateEvent);

                    if (conn == null)
                    {
                        clientSocket.Close();
                        continue;
                    }

                    // The count rises before StartThreads, so a thread that exits at once cannot
                    // push it below the true number of live threads.
                    if (this.NeedsReadThread)
                        Interlocked.Increment(ref this.clientThreadCount);
                    if (this.NeedsWriteThread)
                        Interlocked.Increment(ref this.clientThreadCount);

                    // The connection joins the list before its threads start, so ConnectionClosed
                    // finds it to remove.
                    lock (((ICollection)this.clientConnections).SyncRoot)
                    {
                        this.clientConnections.Add(conn);
                        this.terminateClientEvents.Add(terminateEvent);
                    }

                    conn.StartThreads();

                    if (systemLog.IsDebugEnabled)
                    {
                        try
                        {
                            systemLog.Debug("Connection received from " + clientSocket.RemoteEndPoint.ToString());
                        }
                        catch (ObjectDisposedException)
                        {
                            // A connection thread may already have closed the socket; that is not a shutdown.
                        }
                    }
                }
                catch (SocketException e)
                {
                    // An interrupted Accept, or the disposed socket caught below, means the
                    // listening socket was closed, so the loop ends. Any other error is logged and
                    // accepting continues.
                    if (e.SocketErrorCode == SocketError.Interrupted)
                        break;
                    systemLog.Error("Exception in AbstractCommServer", e);
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (Exception e)
                {
                    systemLog.Error("Exception in AbstractCommServer", e);
                }
            }

            if (systemLog.IsDebugEnabled)
                systemLog.Debug("AbstractCommServer exiting");

            this.serverThreadTerminatedEvent.Set();
        }

        /// <summary>
        /// A false return makes the accept loop close the socket before any connection object is
        /// made.
        /// </summary>
        public virtual bool AllowConnection(Socket socket)
        {
            return true;
        }

        public abstract AbstractClientConnection CreateConnection(Socket socket, ManualResetEvent terminateEvent);

        public abstract bool NeedsReadThread { get; }
        public abstract bool NeedsWriteThread { get; }
    }
}

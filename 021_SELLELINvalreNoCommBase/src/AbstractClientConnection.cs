using System;
using System.Threading;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using log4net;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>Class which manages communications for a client connection.
    /// Includes methods which send messages to the client and also sets up
    /// a listen thread so that incoming messages can be processed.</summary>
    public abstract class AbstractClientConnection
    {
        /** Logging channel used by valreNo system for abstract TCP and SSL
         * servers. */
        private static readonly ILog systemLog =
            LogManager.GetLogger("SystemLog");

        /// <summary>
        /// Called repeatedly on the read thread. Return true to keep reading and false to end the
        /// connection. An exception also ends it.
        /// </summary>
        public abstract bool ReadMessage();

        /// <summary>
        /// Same contract on the write thread. Subclasses can watch terminateEvent and return false
        /// once the read side has gone.
        /// </summary>
        public abstract bool WriteMessage();

        /** Network socket to communicate with this client */
        protected Socket socket;
        /** AbstractCommServer object that created this object */
        protected AbstractCommServer server;
        /** ManualResetEvent used to terminate the threads if the other thread
         * encounters an error and terminates. */
        protected ManualResetEvent terminateEvent;

        public AbstractClientConnection(Socket socket,
            AbstractCommServer server, ManualResetEvent terminateEvent)
        {
            this.socket = socket;
            this.server = server;
            this.terminateEvent = terminateEvent;
        }

        /// <summary>Start any threads desired by subclasses.</summary>
        public void StartThreads()
        {
            // The server counted this connection's threads from these same properties, so they
            // must return the same values every time or clientThreadCount never gets back to zero.
            if (server.NeedsReadThread)
            {
                // Each thread gets a 64 KB maximum stack, so ReadMessage and WriteMessage must not
                // need deep stacks.
                Thread listenThread = new Thread(this.ReadThread,
                    65536);
                listenThread.Start();
            }
            if (server.NeedsWriteThread)
            {
                Thread writeThread = new Thread(this.WriteThread,
                    65536);
                writeThread.Start();
            }
        }

        /// <summary>Close the connection.</summary>
        public virtual void CloseConnection()
        {
            socket.Close();
        }

        /// <summary>Method which processes the messages from the client.  This
        /// thread is started during construction and runs until the client
        /// closes the socket.</summary>
        private void ReadThread()
        {
            Thread.CurrentThread.Name = server.ServerName + "ReadThread-" +
                Thread.CurrentThread.ManagedThreadId;
            if (systemLog.IsDebugEnabled)
                systemLog.Debug(Thread.CurrentThread.Name + " started");

            try
            {
                while (ReadMessage()) {}
            }
            catch (SocketException ex)
            {
                if (systemLog.IsDebugEnabled)
                    systemLog.Debug("Socket error: " + ex.SocketErrorCode +
                        " killed AbstractCommServer read thread", ex);
            }
            catch (ObjectDisposedException)
            {
                // A socket closed by CloseConnection while a read is blocked ends up here, and it
                // is treated as a normal exit.
                if (systemLog.IsDebugEnabled)
                    systemLog.Debug("AbstractCommServer read thread exiting");
            }
            catch (Exception e)
            {
                systemLog.Error("Exception killed AbstractCommServer read thread", e);
            }

            // make sure the other thread exits
            terminateEvent.Set();

            // The other thread or Terminate may already have closed the socket. Close errors are
            // swallowed so that ConnectionClosed always runs, and without it Terminate waits
            // forever on the thread count.
            try
            {
                socket.Close();
            }
            catch (Exception) { }
            // Both threads of a connection call this. The second call's Remove finds nothing but
            // still decrements the count once.
            server.ConnectionClosed(this, terminateEvent);
            if (systemLog.IsDebugEnabled)
                systemLog.Debug("AbstractCommServer read thread exiting");
        }

        /// <summary>Thread used to send messages to clients.</summary>
        void WriteThread()
        {
            Thread.CurrentThread.Name = server.ServerName + "WriteThread-" +
                Thread.CurrentThread.ManagedThreadId;
            if (systemLog.IsDebugEnabled)
                systemLog.Debug(Thread.CurrentThread.Name + " started");

            try
            {
                while (WriteMessage()) {}
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                // fall through, setting the event will cause client reader
                // thread to exit.
            }
            catch (SocketException ex)
            {
                // Connection resets and similar socket errors are logged at debug level only, and
                // cleanup is the same as on a normal exit.
                if (systemLog.IsDebugEnabled)
                    systemLog.Debug("Socket error: " + ex.SocketErrorCode +
                        " killed AbstractCommServer write thread", ex);
            }
            catch (System.ObjectDisposedException)
            {
                // fall through, setting the event will cause client reader
                // thread to exit.
            }
            catch (Exception e)
            {
                systemLog.Error("Exception killed AbstractCommServer write thread", e);
            }

            // make sure the other thread exits
            terminateEvent.Set();

            try
            {
                socket.Close();
            }
            catch (Exception) { }
            server.ConnectionClosed(this, terminateEvent);
            if (systemLog.IsDebugEnabled)
                systemLog.Debug("AbstractCommServer write thread exiting");
        }
    }
}

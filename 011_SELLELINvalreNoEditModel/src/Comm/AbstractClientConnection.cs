/*
 * Runs one accepted socket on up to two threads: one loops on ReadMessage and one on WriteMessage,
 * and the owning server decides which of them start. Subclasses supply the per-message work, and
 * each loop keeps going while its method returns true. A loop can end by a false return or by an
 * exception. Either way, that thread sets the shared terminate event, closes the socket and
 * reports to the server through ConnectionClosed. A connection with both threads therefore reports
 * twice.
 */
using log4net;

using System;
using System.Net.Sockets;
using System.Threading;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public abstract class AbstractClientConnection
    {
        private static readonly ILog systemLog = LogManager.GetLogger("SystemLog");

        protected Socket socket;
        protected AbstractCommServer server;
        protected ManualResetEvent terminateEvent;

        public AbstractClientConnection(Socket socket, AbstractCommServer server, ManualResetEvent terminateEvent)
        {
            this.socket = socket;
            this.server = server;
            this.terminateEvent = terminateEvent;
        }

        /// <summary>
        /// Each thread gets a 64 KB maximum stack size. The server counts threads from the same
        /// NeedsReadThread and NeedsWriteThread values before this call, so the two must agree.
        /// </summary>
        public void StartThreads()
        {
            if (this.server.NeedsReadThread)
                new Thread(new ThreadStart(ReadThread), 65536).Start();
            if (this.server.NeedsWriteThread)
                new Thread(new ThreadStart(WriteThread), 65536).Start();
        }

        public abstract bool ReadMessage();
        public abstract bool WriteMessage();

        public virtual void CloseConnection()
        {
            socket.Close();
        }

        private void ReadThread()
        {
            Thread.CurrentThread.Name = this.server.ServerName + "ReadThread-" + Thread.CurrentThread.ManagedThreadId.ToString();
            if (systemLog.IsDebugEnabled)
                systemLog.Debug(Thread.CurrentThread.Name + " started");
            try
            {
                // The loop body is empty because ReadMessage does all the work; a false return
                // ends the connection normally.
                while (ReadMessage())
                {
                }
            }
            catch (SocketException e)
            {
                if (systemLog.IsDebugEnabled)
                    systemLog.Debug("Socket error: " + e.SocketErrorCode.ToString() + " killed AbstractCommServer read thread", e);
            }
            catch (ObjectDisposedException)
            {
                if (systemLog.IsDebugEnabled)
                    systemLog.Debug("AbstractCommServer read thread exiting");
            }
            catch (Exception e)
            {
                systemLog.Error("Exception killed AbstractCommServer read thread", e);
            }

            // The event is set before the socket is closed, so anything waiting on it learns the
            // connection is ending. The close is wrapped in a try because the other thread may
            // already have closed the socket.
            terminateEvent.Set();

            try
            {
                socket.Close();
            }
            catch (Exception)
            {
            }

            // Each thread calls this once on exit, and the server lowers its thread count per
            // call. The first call removes the connection, and the second only lowers the count.
            this.server.ConnectionClosed(this, this.terminateEvent);

            if (systemLog.IsDebugEnabled)
                systemLog.Debug("AbstractCommServer read thread exiting");
        }

        private void WriteThread()
        {
            Thread.CurrentThread.Name = this.server.ServerName + "WriteThread-" + Thread.CurrentThread.ManagedThreadId.ToString();
            if (systemLog.IsDebugEnabled)
                systemLog.Debug(Thread.CurrentThread.Name + " started");
            try
            {
                while (WriteMessage())
                {
                }
            }
            catch (SocketException e)
            {
                if (systemLog.IsDebugEnabled)
                    systemLog.Debug("Socket error: " + e.SocketErrorCode.ToString() + " killed AbstractCommServer write thread", e);
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                systemLog.Error("Exception killed AbstractCommServer write thread", e);
            }

            terminateEvent.Set();

            try
            {
                socket.Close();
            }
            catch (Exception)
            {
            }

            this.server.ConnectionClosed(this, this.terminateEvent);

            if (systemLog.IsDebugEnabled)
                systemLog.Debug("AbstractCommServer write thread exiting");
        }
    }
}

using System;
using System.Threading;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Net.Security;
using log4net;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>Class which manages communications for a client connection.
    /// Includes methods which send messages to the client and also sets up
    /// a listen thread so that incoming messages can be processed.</summary>
    public abstract class AbstractSSLClientConnection
    {
        /** Logging channel used by valreNo system for abstract TCP and SSL
         * servers. */
        private static readonly ILog systemLog =
            LogManager.GetLogger("SystemLog");

        /// <summary>
        /// Called repeatedly on the read thread. True keeps reading and false ends the connection.
        /// </summary>
        public abstract bool ReadMessage();

        public abstract bool WriteMessage();

        /** SSL stream used to communicate with the client securely */
        protected SslStream sslStream;
        /** AbstractSSLServer object that created this object */
        protected AbstractSSLServer server;
        /** ManualResetEvent used to terminate the threads if the other thread
         * encounters an error and terminates. */
        protected ManualResetEvent terminateEvent;

        public AbstractSSLClientConnection(SslStream sslStream,
            AbstractSSLServer server, ManualResetEvent terminateEvent)
        {
            this.sslStream = sslStream;
            this.server = server;
            this.terminateEvent = terminateEvent;
        }

        /// <summary>Start any threads desired by subclasses.</summary>
        public void StartThreads()
        {
            if (server.NeedsReadThread)
            {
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
        public void CloseConnection()
        {
            // The stream was created with leaveInnerStreamOpen false, so closing it also closes
            // the network stream and stops a blocked read or write.
            sslStream.Close();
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
            catch (IOException ex)
            {
                // An IOException is the usual result of the peer disconnecting or the stream being
                // closed, so it is logged at debug level only. Any other exception is logged as an
                // error.
                if (systemLog.IsDebugEnabled)
                    systemLog.Debug("Exception killed AbstractSSLServer read thread", ex);
            }
            catch (Exception e)
            {
                systemLog.Error("Exception killed AbstractSSLServer read thread", e);
            }

            // make sure the other thread exits
            terminateEvent.Set();

            // The other thread may already have closed the stream. Errors are swallowed so that
            // ConnectionClosed always runs and the server's thread count still reaches zero.
            try
            {
                sslStream.Close();
            }
            catch (Exception) { }
            // Called once by each thread. The second call removes nothing but still decrements the
            // count.
            server.ConnectionClosed(this, terminateEvent);
            if (systemLog.IsDebugEnabled)
                systemLog.Debug("AbstractSSLServer read thread exiting");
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
            catch (Exception e)
            {
                // There is no separate IOException case here, so a failed write is logged as an
                // error. Cleanup is the same either way.
                systemLog.Error("Exception killed AbstractSSLServer write thread", e);
            }

            // make sure the other thread exits
            terminateEvent.Set();

            try
            {
                sslStream.Close();
            }
            catch (Exception) { }
            server.ConnectionClosed(this, terminateEvent);
            if (systemLog.IsDebugEnabled)
                systemLog.Debug("AbstractSSLServer write thread exiting");
        }
    }
}

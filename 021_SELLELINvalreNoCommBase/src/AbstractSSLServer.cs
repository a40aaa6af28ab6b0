using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using log4net;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>Class which implements a standard SSL server used by the
    /// valreNo system.</summary>
    public abstract class AbstractSSLServer
    {
        /** Logging channel used by valreNo system for abstract TCP and SSL
         * servers. */
        private static readonly ILog systemLog =
            LogManager.GetLogger("SystemLog");
        /** Logical name for this valreNo server. */
        private string serverName;
        /** SSL certificate for this server. This certificate is sent to all
         * clients connecting to the port. */
        private X509Certificate serverCertificate;
        /** TCP server listener manages the incoming connection requests and
         * queues them to be processed by the listen thread.  Listens on all
         * IP addresses for the configured TCP port. */
        TcpListener listener;
        /** TCP listen port for this valreNo server. */
        private int listenPort;
        /** List of valreNo client connections being managed by this
         * server. */
        protected IList<AbstractSSLClientConnection> clientConnections;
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
        /** Exception raised by the listen thread while opening the listen
         * socket, reported to the thread calling the constructor. */
        private Exception startException;
        /** Time in milliseconds a client has to complete the SSL handshake
         * before its connection is closed. */
        private const int HandshakeTimeout = 10000;

        /** Abstract method which must be implemented by subclasses to create a
         * connection object for an incoming client connection. */
        public abstract AbstractSSLClientConnection CreateConnection(
            SslStream sslStream, ManualResetEvent terminateEvent);

        /** Abstract property which subclasses must override to indicate if
         * they require a thread to read messages from the remote client. */
        public abstract bool NeedsReadThread { get; }

        /** Abstract property which subclasses must override to indicate if
         * they require a thread to write messages to the remote client. */
        public abstract bool NeedsWriteThread { get; }

        /// <summary>Name of this instance of AbstractSSLServer.</summary>
        public string ServerName
        {
            get { return serverName; }
        }

        /// <summary>Constructor for the abstract SSL server.  Reads the SSL
        /// certificate and starts execution of listen thread.</summary>
        public AbstractSSLServer(string serverName, int listenPort,
            string certFile)
        {
            this.serverName = serverName;
            this.listenPort = listenPort;
            clientConnections = new List<AbstractSSLClientConnection>();
            terminateClientEvents = new List<ManualResetEvent>();
            serverThreadTerminatedEvent = new AutoResetEvent(false);
            clientThreadTerminatedEvent = new AutoResetEvent(false);
            serverCertificate = X509Certificate.CreateFromCertFile(certFile);
            startedEvent = new ManualResetEvent(false);
            Thread listenThread = new Thread(ThreadRun, 65536);
            listenThread.Start();
            startedEvent.WaitOne();
            if (startException != null)
                throw startException;
        }

        /// <summary>Method called by client reader and/or writer thread when
        /// the client connection is closing.  Removes the client from the
        /// list and decreases the client thread count.</summary>
        public void ConnectionClosed(AbstractSSLClientConnection conn, ManualResetEvent terminateEvent)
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
            listener.Stop();
            serverThreadTerminatedEvent.WaitOne();
            lock (((System.Collections.ICollection)clientConnections).SyncRoot)
            {
                foreach (AbstractSSLClientConnection conn in clientConnections)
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
            listener.Stop();

            // then shutdown all client connections
            lock (((System.Collections.ICollection)clientConnections).SyncRoot)
            {
                foreach (AbstractSSLClientConnection conn in clientConnections)
                {
                    conn.CloseConnection();
                }
            }
        }

        /// <summary>Method to close all connections, but leave the listen port
        /// open for future connections.</summary>
        public void CloseAllConnections()
        {
            lock (((System.Collections.ICollection)clientConnections).SyncRoot)
            {
                foreach (AbstractSSLClientConnection conn in clientConnections)
                {
                    conn.CloseConnection();
                }
                foreach (ManualResetEvent terminateEvent in terminateClientEvents)
                {
                    terminateEvent.Set();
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
                listener = new TcpListener(IPAddress.Any, listenPort);
                listener.Start();
            }
            catch (Exception ex)
            {
                systemLog.Error("Exception starting AbstractSSLServer", ex);
                startException = ex;
                serverThreadTerminatedEvent.Set();
                return;
            }
            finally
            {
                startedEvent.Set();
            }

            while (true)
            {
                try
                {
                    TcpClient client = listener.AcceptTcpClient();
                    SslStream sslStream = ProcessClient(client);
                    if (sslStream == null)
                        continue;
                    if (NeedsReadThread)
                        Interlocked.Increment(ref clientThreadCount);
                    if (NeedsWriteThread)
                        Interlocked.Increment(ref clientThreadCount);
                    ManualResetEvent terminateEvent = new ManualResetEvent(false);
                    AbstractSSLClientConnection conn =
                        CreateConnection(sslStream, terminateEvent);
                    lock (((System.Collections.ICollection)clientConnections).SyncRoot)
                    {
                        clientConnections.Add(conn);
                        terminateClientEvents.Add(terminateEvent);
                    }
                    conn.StartThreads();
                    if (systemLog.IsDebugEnabled)
                        systemLog.Debug("Connection received");
                }
                catch (SocketException ex)
                {
                    if (ex.ErrorCode == 10004)
                    {
                        break;
                    }
                    systemLog.Error("Exception in AbstractSSLServer", ex);
                }
                catch (InvalidOperationException)
                {
                    break;
                }
                catch (System.Exception ex)
                {
                    systemLog.Error("Exception in AbstractSSLServer", ex);
                }
            }
            if (systemLog.IsDebugEnabled)
                systemLog.Debug("AbstractSSLServer exiting");
            serverThreadTerminatedEvent.Set();
        }

        /// <summary>Process a connection request.  This method establishes a
        /// TLS (SSL) session using the Microsoft .NET SslStream class.  Once
        /// the stream is established, it returns the corresponding object.</summary>
        SslStream ProcessClient(TcpClient client)
        {
            SslStream sslStream = new SslStream(client.GetStream(), false);
            try
            {
                // the handshake runs on the listen thread, so a client that
                // stalls in it is dropped after HandshakeTimeout
                if (!sslStream.AuthenticateAsServerAsync(serverCertificate, false,
                    System.Security.Authentication.SslProtocols.Tls12 |
                    System.Security.Authentication.SslProtocols.Tls11 |
                    System.Security.Authentication.SslProtocols.Tls, true).Wait(HandshakeTimeout))
                    throw new TimeoutException("SSL handshake not completed in time");
                return sslStream;
            }
            catch (Exception ex)
            {
                systemLog.Error("Exception while establishing SSL connection",
                    ex);
                sslStream.Close();
                client.Close();
                return null;
            }
        }

        /// <summary>Display information about the security level of the SSL
        /// session.  Only used for debugging.</summary>
        static void DisplaySecurityLevel(SslStream stream)
        {
            Console.WriteLine("Cipher: {0} strength {1}", stream.CipherAlgorithm, stream.CipherStrength);
            Console.WriteLine("Hash: {0} strength {1}", stream.HashAlgorithm, stream.HashStrength);
            Console.WriteLine("Key exchange: {0} strength {1}", stream.KeyExchangeAlgorithm, stream.KeyExchangeStrength);
            Console.WriteLine("Protocol: {0}", stream.SslProtocol);
        }

        /// <summary>Display information about the security services of the
        /// session.  Only used for debugging.</summary>
        static void DisplaySecurityServices(SslStream stream)
        {
            Console.WriteLine("Is authenticated: {0} as server? {1}", stream.IsAuthenticated, stream.IsServer);
            Console.WriteLine("IsSigned: {0}", stream.IsSigned);
            Console.WriteLine("Is Encrypted: {0}", stream.IsEncrypted);
        }

        /// <summary>Display information about the property settings of this
        /// session.  Only used for debugging.</summary>
        static void DisplayStreamProperties(SslStream stream)
        {
            Console.WriteLine("Can read: {0}, write {1}", stream.CanRead, stream.CanWrite);
            Console.WriteLine("Can timeout: {0}", stream.CanTimeout);
        }

        /// <summary>Display information about the security certificates of the
        /// session.  Only used for debugging.</summary>
        static void DisplayCertificateInformation(SslStream stream)
        {
            Console.WriteLine("Certificate revocation list checked: {0}", stream.CheckCertRevocationStatus);

            X509Certificate localCertificate = stream.LocalCertificate;
            if (stream.LocalCertificate != null)
            {
                Console.WriteLine("Local cert was issued to {0} and is valid from {1} until {2}.",
                    localCertificate.Subject,
                    localCertificate.GetEffectiveDateString(),
                    localCertificate.GetExpirationDateString());
            }
            else
            {
                Console.WriteLine("Local certificate is null.");
            }
            // Display the properties of the client's certificate.
            X509Certificate remoteCertificate = stream.RemoteCertificate;
            if (stream.RemoteCertificate != null)
            {
                Console.WriteLine("Remote cert was issued to {0} and is valid from {1} until {2}.",
                    remoteCertificate.Subject,
                    remoteCertificate.GetEffectiveDateString(),
                    remoteCertificate.GetExpirationDateString());
            }
            else
            {
                Console.WriteLine("Remote certificate is null.");
            }
        }
    }
}

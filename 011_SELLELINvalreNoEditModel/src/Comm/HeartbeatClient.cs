using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;

namespace SELLELIN.valreNo.EditModel.Comm {
    /// <summary>
    /// Client side of the heartbeat connection.
    /// </summary>
    public class HeartbeatClient {
        /// <summary>
        /// The IP to connect to.
        /// </summary>
        private string ipAddr;
        /// <summary>
        /// The port to connect to.
        /// </summary>
        private int port;
        /// <summary>
        /// The WPF Dispatcher used to dispatch result callbacks
        /// </summary>
        public Dispatcher dispatcher;
        /// <summary>
        /// The callback to invoke when the heartbeat is lost.
        /// </summary>
        private ConnectionLostCallback connectionLostCallback;
        
        /// <summary>
        /// The underlying stream.
        /// </summary>
        private Stream stream;

        /// <summary>
        /// Notifies the write thread when the previous heartbeat has been answered.
        /// </summary>
        private AutoResetEvent readyToSendEvent = new AutoResetEvent(true);
        /// <summary>
        /// Notifies the write thread when it should send the heartbeat.
        /// </summary>
        private AutoResetEvent heartbeatSentEvent = new AutoResetEvent(false);

        /// <summary>
        /// Set by the read thread when it detects the stream has closed.
        /// </summary>
        private ManualResetEvent readThreadTerminatedEvent;
        /// <summary>
        /// Set by the write thread when it detects the stream has closed.
        /// </summary>
        private ManualResetEvent writeThreadTerminatedEvent;

        /// <summary>
        /// True while Disconnect is closing the stream. The read thread then treats its stream
        /// error as a requested shutdown and does not report a lost connection.
        /// </summary>
        private bool disconnecting;

        /// <summary>
        /// The callback to invoke for each heartbeat received.
        /// </summary>
        private HeartbeatCallback m_heartbeatCallback;

        /// <summary>
        /// Delegate for invoking heartbeat acknowledgement callbacks.
        /// </summary>
        public delegate void HeartbeatCallback();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ipAddr">IP to connect to.</param>
        /// <param name="port">Port to connect to.</param>
        /// <param name="dispatcher">WPF Dispatcher to use for result callbacks.</param>
        /// <param name="connectionLostCallback">Callback to call if the heartbeat is lost.</param>
        public HeartbeatClient(string ipAddr, int port, Dispatcher dispatcher, ConnectionLostCallback connectionLostCallback) {
            this.ipAddr = ipAddr;
            this.port = port;
            this.dispatcher = dispatcher;
            this.connectionLostCallback = connectionLostCallback;
            
            // Manual reset: once a thread has ended, its event stays set, so the waits in
            // Disconnect return even if the thread ended before Disconnect was called.
            readThreadTerminatedEvent = new ManualResetEvent(false);
            writeThreadTerminatedEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Connects to the server.
        /// </summary>
        public bool Connect() {
            try {
                // Connects synchronously. A failure throws and is caught below, so no threads are
                // started for a failed connect.
                TcpClient client = new TcpClient(ipAddr, port);
                stream = client.GetStream();

                // The threads are started only after the stream is set, because both use the
                // stream field directly.
                new Thread(ReadThread).Start();
                new Thread(WriteThread).Start();

                return true;
            } catch(Exception ) {
                // Closes any stream that is set so that a failed connect leaves none open.
                if (stream != null) {
                    stream.Close();
                    stream = null;
                }
            }
            return false;
        }

        /// <summary>
        /// Disconnects from the server.
        /// </summary>
        public void Disconnect()     {
            // Set before closing the stream. The read thread fails on the closed stream and must
            // see this flag to skip the connection-lost callback.
            disconnecting = true;
            if (stream != null) {
                stream.Close();
                // Both events are set so a write thread blocked in either WaitOne wakes up. It
                // then writes to the closed stream, throws and exits.
                readyToSendEvent.Set();
                heartbeatSentEvent.Set();
                // Blocks until both threads have set their terminated events.
                readThreadTerminatedEvent.WaitOne();
                writeThreadTerminatedEvent.WaitOne();
            }
            disconnecting = false;
        }

        /// <summary>
        /// Sends a heartbeat request that will cause the given callback to be called when the heartbeat is acknowledged.
        /// </summary>
        /// <param name="callback">Callback to use when heartbeat is received. </param>
        public void SendHeartbeatAsync(HeartbeatCallback callback) {
            // The callback is stored before signalling, so the read thread uses it for the next
            // acknowledgement. Only one callback is held, and a later call replaces an earlier
            // one.
            m_heartbeatCallback = callback;
            heartbeatSentEvent.Set();
        }

        /// <summary>
        /// Thread for writing to the stream.
        /// </summary>
        private void WriteThread() {
            try {
                while (true) {
                    // Order matters: first wait until the previous heartbeat was answered, then
                    // wait until one is requested. readyToSendEvent starts signalled, so the first
                    // request is sent at once and at most one heartbeat is outstanding. Several
                    // requests made while waiting collapse into one send, because an auto-reset
                    // event holds only one signal.
                    readyToSendEvent.WaitOne();
                    heartbeatSentEvent.WaitOne();
                    Util.WriteString(stream, "Lub dub");
                }
            }
            catch (ThreadInterruptedException ) { }
            catch (Exception ) { }

            // Reached whenever the loop ends by an exception, including a write that fails on a
            // stream closed by Disconnect.
            writeThreadTerminatedEvent.Set();
        }

        /// <summary>
        /// Thread for reading from the stream.
        /// </summary>
        private void ReadThread() {
            try {
                while (true) {
                    // The content of the reply is ignored; any string received counts as an
                    // acknowledgement. A closed or broken stream throws and ends the loop.
                    Util.ReadString(stream);
                    // The callback runs on the dispatcher thread, not on this one. It is skipped
                    // once the dispatcher has finished shutting down.
                    if (m_heartbeatCallback != null && dispatcher != null && !dispatcher.HasShutdownFinished) {
                        dispatcher.BeginInvoke(DispatcherPriority.Normal, m_heartbeatCallback);
                    }

                    // Allows the write thread to send the next heartbeat.
                    readyToSendEvent.Set();
                }
            }
            catch (Exception ) {
            }

            //Stream error
            if (!disconnecting) {
                // Only a loss that was not requested gets here. Closing the stream releases the
                // connection.
                if (stream != null) {
                    stream.Close();
                }

                if (connectionLostCallback != null) {
                    // When there is no usable dispatcher, the callback is called on this thread
                    // instead, so the loss is still reported.
                    if (dispatcher != null && !dispatcher.HasShutdownFinished) {
                        dispatcher.BeginInvoke(DispatcherPriority.Normal, connectionLostCallback);
                    } else {
                        connectionLostCallback();
                    }
                }
            }

            // Set last, after the callback has been queued or run, so Disconnect cannot return
            // before then.
            readThreadTerminatedEvent.Set();
        }

        /// <summary>
        /// Should be called when a heartbeat times out.  Calls the heartbeat lost callback on the provided dispatcher.
        /// </summary>
        public void HeartbeatTimeout() {
            // Unlike the read thread, this does nothing when no usable dispatcher is available.
            if (connectionLostCallback != null) {
                if (dispatcher != null && !dispatcher.HasShutdownFinished) {
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, connectionLostCallback);
                }
            }
        }
    }
}

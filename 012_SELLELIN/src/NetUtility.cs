using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace SELLELIN
{
    /// <summary>
    /// Utility methods used around the SELLELIN project
    /// </summary>
    public sealed class NetUtility
    {
        /// <summary>
        /// Resolves a host name or ip string to an ip address.
        /// </summary>
        /// <param name="host">Host name or ip string to resolve.</param>
        /// <returns>The first resolved ip address, or null if none was found.</returns>
        public static IPAddress ResolveHostOrIP(string host)
        {
            try
            {
                // An IP literal is accepted as-is, without any DNS lookup.
                return IPAddress.Parse(host);
            }
            catch (FormatException)
            {
                IPHostEntry he;
                // Attempt to resolve as host name
                he = Dns.GetHostEntry(host);
                IPAddress[] adresses = he.AddressList;
                if (adresses.Length == 0)
                {
                    return null;
                }

                // Takes the first address in resolver order, which may be IPv4 or IPv6.
                return adresses[0];
            }
        }

        /// <summary>
        /// Quick check for an ip string.
        /// </summary>
        /// <param name="ipAddr">Ip string to check.</param>
        /// <returns>True if string represents ip address without resolving.</returns>
        public static bool ValidateIP(string ipAddr)
        {
            if (string.IsNullOrEmpty(ipAddr))
            {
                return false;
            }

            // Accepts only dotted IPv4 with exactly four parts.
            string[] address = ipAddr.Split(new char[] { '.' });
            if (address.Length != 4)
            {
                return false;
            }

            int val;
            foreach (var s in address)
            {
                // NumberStyles.Integer allows surrounding whitespace and a leading sign, so parts
                // such as " 10" or "+10" pass.
                if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out val))
                {
                    return false;
                }

                if (val < 0 || val > 255)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tries to connect to a host endpoint.
        /// </summary>
        /// <param name="host">Host name to connect to.</param>
        /// <param name="port">Port to connect to.</param>
        /// <param name="connTimeoutMs">Connection timeout.</param>
        /// <param name="txTimeoutMs">Transmission timeout in milliseconds. (Applies to send and receive.)</param>
        /// <param name="errMsg">Error message. Set to null if a success.</param>
        /// <returns>Tcp connection to the host.</returns>
        public static Socket TryTCPConnect(string host, int port, int connTimeoutMs, int txTimeoutMs, out string errMsg)
        {
            try
            {
                IPAddress ip = NetUtility.ResolveHostOrIP(host);
                if (ip == null)
                {
                    errMsg = "Couldn't resolve hostname: " + host;
                    return null;
                }

                // The socket family comes from the resolved address, so the method works for both
                // IPv4 and IPv6.
                Socket socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // Disables Nagle buffering so small messages are sent immediately.
                socket.NoDelay = true;

                IAsyncResult ia = socket.BeginConnect(ip, port, null, null);
                // Waits at most connTimeoutMs for the asynchronous connect; a timeout leaves it
                // pending until the socket is closed below.
                bool bWin = ia.AsyncWaitHandle.WaitOne(connTimeoutMs, true);

                bool bFailed = false;
                if (bWin == true)
                {
                    try
                    {
                        socket.EndConnect(ia);
                        errMsg = null;
                    }
                    catch (Exception ex)
                    {
                        errMsg = "Connection failed: " + ex.Message;
                        bFailed = true;
                    }
                }
				else
				{
					errMsg = "Connection timed out";
				}

                // On timeout or a failed EndConnect, the socket is closed and null is returned
                // with errMsg set.
                if (!bWin || bFailed)
                {
                    socket.Close();
                    return null;
                }

                // Send and receive timeouts take effect only once the connection is established.
                socket.SendTimeout = socket.ReceiveTimeout = txTimeoutMs;
                return socket;
            }
            catch (Exception ex)
            {
                // Any other exception, including resolution errors and a null host, also becomes a
                // null return with errMsg set.
                errMsg = "Connection failed: " + ex.Message;
                return null;
            }
        }
    }
}

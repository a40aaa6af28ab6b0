// Stand-in helper shared by stubs/Oracle and stubs/DB2 (vendor database clients that are not served
// for net48). It reaches the server named in the connection string over TCP, so an unreachable or
// wrong address fails as it would with the vendor client; it then refuses, because the vendor's wire
// protocol is not available here.
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace DbStandIn
{
    internal static class StandInConnection
    {
        /// <summary>
        /// Reads "key=value;..." pairs (keys case-insensitive).
        /// </summary>
        internal static Dictionary<string, string> Parse(string connectionString)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in (connectionString ?? "").Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                    result[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
            }
            return result;
        }

        /// <summary>
        /// Connects to host:port, then throws: the client protocol is not part of this build.
        /// </summary>
        internal static void Open(string product, string host, int port)
        {
            if (string.IsNullOrEmpty(host))
                throw new InvalidOperationException(product + ": no server given in the connection string");
            using (TcpClient client = new TcpClient())
            {
                client.Connect(host, port);
            }
            throw new NotSupportedException(product + " client is not available in this build (stand-in); server " + host + ":" + port + " was reached");
        }
    }
}

/*
 * Runs AccessProxy.exe under mono as a child process in a fresh temp folder, whose config.xml
 * names a free loopback port and one allowed appliance address, then drives it over a TCP socket
 * with length-prefixed, big-endian framing. Start must come first in each test: it writes the
 * config, launches the process and blocks until the proxy prints its listening line. Connect then
 * sends the version string. A request is a message-type uint, a connection string and a
 * file-version uint, and the proxy answers it with one length-prefixed ASCII string. Refusals show
 * as end of stream on the socket plus a line in the captured standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using AccessProxy;
using Xunit;

namespace Program.Tests.AccessProxy
{
    /// <summary>
    /// AccessProxy.exe as it starts: config.xml in its working folder, the version handshake and the
    /// address allow-list per connection, then one request. OLE DB (the Access engine) is Windows-only,
    /// so under Mono every database request takes the error path.
    /// </summary>
    public sealed class AccessProxyTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "accessproxy-" + Guid.NewGuid().ToString("N"));
        readonly StringBuilder output = new StringBuilder();
        Process proxy;
        int port;

        /// <summary>
        /// Read from the informational version of the assembly holding AccessProxyServer, so the
        /// handshake sends exactly what the proxy compares against; OtherVersionIsRefused relies on
        /// 3.9.0 being different from it.
        /// </summary>
        static readonly string Version = typeof(AccessProxyServer).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

        void Start(string allowedAddress)
        {
            // Binding port 0 lets the system pick a free port, and the listener is stopped at once
            // so the proxy can bind that port itself.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "config.xml"),
                "<AccessProxy ListenPort=\"" + port + "\" DbTimeout=\"30\" CheckAddresses=\"true\"><Appliance Address=\"" + allowedAddress + "\" /></AccessProxy>");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AccessProxy.exe") + "\"");
            info.WorkingDirectory = folder;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            proxy = Process.Start(info);
            // The handler runs on another thread, so both the appends and Output lock the same
            // builder; a null Data marks the end of the stream and is skipped.
            proxy.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            proxy.BeginOutputReadLine();
            Assert.True(WaitFor("Listening for connection on port " + port), Output);
        }

        string Output { get { lock (output) return output.ToString(); } }

        bool WaitFor(string text)
        {
            // Polls every 50 ms for up to 30 seconds and returns false on timeout, leaving the
            // assertion to the caller, which uses the output so far as its message.
            for (DateTime end = DateTime.Now.AddSeconds(30); DateTime.Now < end; Thread.Sleep(50))
                if (Output.Contains(text))
                    return true;
            return false;
        }

        Socket Connect(string version)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.ReceiveTimeout = 30000;
            socket.Connect(IPAddress.Loopback, port);
            WriteString(socket, version);
            return socket;
        }

        static void WriteUint(Socket socket, uint value)
        {
            // Most significant byte first: 258 is sent as 00 00 01 02.
            socket.Send(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }

        static void WriteString(Socket socket, string s)
        {
            // The prefix counts characters, which equals the ASCII byte count only for ASCII text.
            WriteUint(socket, (uint)s.Length);
            socket.Send(Encoding.ASCII.GetBytes(s));
        }

        static byte[] Read(Socket socket, int count)
        {
            byte[] buf = new byte[count];
            // Receive may return fewer bytes than asked, so this loops until count bytes have
            // arrived; a zero return means the peer closed, and the result is then null.
            for (int got = 0, n; got < count; got += n)
                if ((n = socket.Receive(buf, got, count - got, SocketFlags.None)) == 0)
                    return null;
            return buf;
        }

        static string ReadString(Socket socket)
        {
            byte[] size = Read(socket, 4);
            return Encoding.ASCII.GetString(Read(socket, size[0] << 24 | size[1] << 16 | size[2] << 8 | size[3]));
        }

        static bool IsClosed(Socket socket)
        {
            return Read(socket, 1) == null;
        }

        const string ConnStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=/nonexistent/orders.accdb";

        [Fact]
        public void AllowedApplianceGetsAnErrorReplyForADatabaseItCannotOpen()
        {
            Start("127.0.0.1");
            using (Socket socket = Connect(Version))
            {
                WriteUint(socket, (uint)SELLELIN.valreNo.EditModel.Adapters.AccessAdapter.ProxyMessageType.ListTables);
                WriteString(socket, ConnStr);
                WriteUint(socket, (uint)SELLELIN.valreNo.EditModel.Adapters.AccessAdapter.FileVersion.Access2007);
                Assert.StartsWith("Access connection failed", ReadString(socket));

                // a failed connection is no reason to drop the appliance: the next request is served too
                WriteUint(socket, (uint)SELLELIN.valreNo.EditModel.Adapters.AccessAdapter.ProxyMessageType.ListTables);
                WriteString(socket, ConnStr);
                WriteUint(socket, (uint)SELLELIN.valreNo.EditModel.Adapters.AccessAdapter.FileVersion.Access2007);
                Assert.StartsWith("Access connection failed", ReadString(socket));
            }
        }

        [Fact]
        public void OtherVersionIsRefused()
        {
            Start("127.0.0.1");
            using (Socket socket = Connect("3.9.0"))
                Assert.True(IsClosed(socket));
            Assert.True(WaitFor("Version mismatch: Proxy version=" + Version + ", Appliance version=3.9.0"), Output);
        }

        [Fact]
        public void AddressNotListedIsRefused()
        {
            Start("127.0.0.2");
            using (Socket socket = Connect(Version))
                Assert.True(IsClosed(socket));
            Assert.True(WaitFor("Client not allowed - closing connection"), Output);
        }

        public void Dispose()
        {
            if (proxy != null && !proxy.HasExited)
                proxy.Kill();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }
}

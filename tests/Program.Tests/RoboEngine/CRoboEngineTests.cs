/*
 * Runs CRoboEngine against a local RoboHelp test server that serves a temporary project folder.
 * xUnit builds a new instance for each test, so each test gets its own folder and server on a
 * fresh loopback port, and Dispose removes both. The constructor writes the ATMHelp project: two
 * pages and a context map. The offline checks use another freed port that has nothing listening on
 * it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using RoboEngine;
using Xunit;

namespace Program.Tests.Help
{
    /// <summary>
    /// CRoboEngine against the RoboHelp Server stand-in (stubs/RoboHelp/Server) on 127.0.0.1.
    /// </summary>
    public class CRoboEngineTests : IDisposable
    {
        readonly string m_root = Path.Combine(Path.GetTempPath(), "robohelp-" + Guid.NewGuid().ToString("N"));
        readonly string m_server;
        readonly global::RoboHelpServer.RoboHelpServer m_stand_in;

        public CRoboEngineTests()
        {
            string project = Path.Combine(m_root, "ATMHelp");
            Directory.CreateDirectory(project);
            // adapters.htm contains the search word twice and logs.htm contains it once.
            // SearchReturnsRankedResults expects the results in that order, with the first at rank
            // 2.
            File.WriteAllText(Path.Combine(project, "adapters.htm"), "<html><head><title>Adapters</title></head><body>An adapter links a trigger to an endpoint. Adapter settings.</body></html>");
            File.WriteAllText(Path.Combine(project, "logs.htm"), "<html><head><title>System Log</title></head><body>The log lists each adapter event.</body></html>");
            // Maps context ids to pages, so the id "21" passed to RoboWindow resolves to logs.htm.
            File.WriteAllText(Path.Combine(project, "context.map"), "2=adapters.htm\n21=logs.htm\n");

            int port = FreePort();
            m_server = "127.0.0.1:" + port;
            m_stand_in = new global::RoboHelpServer.RoboHelpServer("http://" + m_server + "/", m_root);
        }

        public void Dispose()
        {
            m_stand_in.Dispose();
            Directory.Delete(m_root, true);
        }

        static int FreePort()
        {
            // Port 0 lets the OS choose an unused port. The listener is then stopped so the port
            // is free again, either for the server or as an address where no one answers.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void IsServerOnlineOnlyWhileServerAnswers()
        {
            var engine = new CRoboEngine();
            Assert.True(engine.IsServerOnline(m_server));
            Assert.False(engine.IsServerOnline("127.0.0.1:" + FreePort()));
        }

        [Fact]
        public void SearchReturnsRankedResults()
        {
            CRoboEngineResultEnum results = new CRoboEngine().Search(m_server, "ATMHelp", "adapter");

            CRoboEngineResult first = results.Next();
            Assert.Equal("Adapters", first.m_strTitle);
            Assert.Equal(2, first.m_nRank);
            Assert.Equal("ATMHelp/adapters.htm", first.m_strURL);
            Assert.Equal("System Log", results.Next().m_strTitle);
            // Next returns null once the results are used up, which proves that exactly two pages
            // matched.
            Assert.Null(results.Next());
        }

        [Fact]
        public void RoboWindowPointsAtTheTopicPage()
        {
            CRoboEngineWindow window = new CRoboEngine().RoboWindow(m_server, "Context", "ATMHelp", "21");

            // The help URL is built from the server address, Robo/Bin, the project and the page
            // that id 21 maps to.
            Assert.Equal("http://" + m_server + "/Robo/Bin/ATMHelp/logs.htm", window.m_strHelpURL);
            Assert.Equal(90, window.m_nWidth);
            Assert.True(window.m_bWidthPercent);
            // Downloading the URL shows that the server really serves that page.
            Assert.Contains("System Log", new WebClient().DownloadString(window.m_strHelpURL));
        }

        [Fact]
        public void UnreachableServerGivesNull()
        {
            string offline = "127.0.0.1:" + FreePort();
            Assert.Null(new CRoboEngine().Search(offline, "ATMHelp", "adapter"));
            Assert.Null(new CRoboEngine().RoboWindow(offline, "Context", "ATMHelp", "21"));
        }
    }
}

using SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using Xunit;

namespace Program.Tests.Plugin
{
    /// <summary>
    /// The network diagnostics' Ping and Trace Route tabs (NetworkDiagnosticsCtrl.Send_Click): the host and timeout typed into the
    /// tab's view model, its field check, and the DiagnosticCommand sent as the appliance reads it back.
    /// </summary>
    [Collection("Plugin screens")]
    public class NetworkDiagnosticsTests
    {
        readonly PluginHarness.ScreenDomain screens;

        public NetworkDiagnosticsTests(PluginHarness.ScreenDomain screens)
        {
            this.screens = screens;
        }

        public class Runner : PluginHarness.Runner
        {
            public Runner(string standIn) : base(standIn)
            {
            }

            /// <returns>The tab's field error (none expected), then the command line the appliance is asked to run</returns>
            public string[] Send(string viewModel, string host, string timeout = null)
            {
                // The tabs' view models are internal to the library; NetworkDiagnosticsCtrl.Init creates them.
                var tab = (DiagnosticInfoViewModel)System.Activator.CreateInstance(typeof(DiagnosticInfoViewModel).Assembly
                    .GetType("SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace." + viewModel));
                tab.Host = host;
                if (timeout != null)
                    tab.Timeout = timeout;
                IXmlDocument doc = new XmlDocumentImpl();
                var sent = new DiagnosticCommand(new DiagnosticCommand(tab.Info).Export(doc));
                return new[] { tab.Error, sent.CmdInfo.GetCommand() + " " + sent.CmdInfo.GetArgs() };
            }
        }

        [Fact]
        public void PingAndTraceRouteSendTheHostWithTheirDefaults()
        {
            var runner = PluginHarness.Create<Runner>(screens);
            Assert.Equal(new[] { null, "ping -n 4 -w 4000 127.0.0.1" }, runner.Send("PingViewModel", "127.0.0.1"));
            Assert.Equal(new[] { null, "tracert -h 30 -w 4000 127.0.0.1" }, runner.Send("TraceRouteViewModel", "127.0.0.1"));
            // A timeout that is no number is refused by its field check and leaves the command's default.
            string[] refused = runner.Send("PingViewModel", "127.0.0.1", "soon");
            Assert.NotNull(refused[0]);
            Assert.Equal("ping -n 4 -w 4000 127.0.0.1", refused[1]);
        }
    }
}

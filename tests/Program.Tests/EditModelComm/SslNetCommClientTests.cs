using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using Xunit;
using ApplianceFixture = Program.Tests.CommBase.ApplianceFixture;

namespace Program.Tests.EditModelComm
{
    /// <summary>
    /// EditModel's command client against the appliance stand-in's command channel. The client takes the
    /// server certificate only when it chains to a trusted root, so the stand-in's CA is trusted first.
    /// </summary>
    public class SslNetCommClientTests : IClassFixture<ApplianceFixture>
    {
        private readonly ApplianceFixture appliance;
        private readonly CommandFactory factory = new CommandFactory(new ConfigObjectFactory());

        public SslNetCommClientTests(ApplianceFixture appliance)
        {
            this.appliance = appliance;
            // Mono's TLS (BoringSSL) reads the user's trusted roots from new-certs/Trust, one PEM file per CA named
            // by its subject hash.
            string ca = Path.Combine(appliance.DataDir, "ca.pem");
            ProcessStartInfo hash = new ProcessStartInfo("openssl", "x509 -subject_hash -noout -in \"" + ca + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            string trust = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(trust);
            using (Process p = Process.Start(hash))
                File.Copy(ca, Path.Combine(trust, p.StandardOutput.ReadToEnd().Trim() + ".0"), true);
        }

        private SslNetCommClient Connect(CommCallback unsolicited = null)
        {
            SslNetCommClient client = new SslNetCommClient("127.0.0.1", appliance.Port, factory, unsolicited, null);
            Assert.True(client.Connect());
            return client;
        }

        [Fact]
        public void ConnectsOverTlsAndLogsIn()
        {
            SslNetCommClient client = Connect();
            try
            {
                Assert.NotEqual(CommandResponse.CommandStatus.LoginSuccessful, client.SendCommand(new LoginCommand("admin", "wrong")).Status);

                LoginResponse login = Assert.IsType<LoginResponse>(client.SendCommand(new LoginCommand("admin", "secret")));
                Assert.Equal(CommandResponse.CommandStatus.LoginSuccessful, login.Status);
                Assert.True(login.Permissions.Count > 0);
                Assert.IsType<GetModeResponse>(client.SendCommand(new GetModeCommand()));
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void ChangeByAnotherConnectionArrivesAsUnsolicitedCommand()
        {
            UnsolicitedCommandResponse received = null;
            ManualResetEvent arrived = new ManualResetEvent(false);
            SslNetCommClient watcher = Connect((resp, ctx) => { received = resp as UnsolicitedCommandResponse; arrived.Set(); });
            SslNetCommClient admin = Connect();
            try
            {
                Assert.Equal(CommandResponse.CommandStatus.LoginSuccessful, watcher.SendCommand(new LoginCommand("operator", "op")).Status);
                Assert.Equal(CommandResponse.CommandStatus.LoginSuccessful, admin.SendCommand(new LoginCommand("admin", "secret")).Status);

                Assert.Equal(CommandResponse.CommandStatus.Success, admin.SendCommand(new SetModeCommand(Config.Mode.Suspended)).Status);

                Assert.True(arrived.WaitOne(10000));
                Assert.Equal(Config.Mode.Suspended, Assert.IsType<SetModeCommand>(received.Cmd).Mode);
            }
            finally
            {
                admin.Disconnect();
                watcher.Disconnect();
            }
        }
    }
}

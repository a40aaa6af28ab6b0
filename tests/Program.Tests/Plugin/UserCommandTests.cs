using System;
using System.Collections.Generic;
using System.Threading;
using Program.Tests.CommBase;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Commands;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Commands;
using SELLELIN.valreNo.CommBase.DeviceClasses;
using SELLELIN.valreNo.CommBase.Security;
using Xunit;

namespace Program.Tests.Plugin
{
    /// <summary>
    /// The users screen's change list (as UserEditDlg.GetUserChanges and UserViewModel build it) sent to the appliance
    /// stand-in's command channel, and the plug-in's AdminCommandFactory reading the echo another connection receives.
    /// </summary>
    public class UserCommandTests : IClassFixture<ApplianceFixture>
    {
        readonly ApplianceFixture appliance;

        public UserCommandTests(ApplianceFixture appliance)
        {
            this.appliance = appliance;
        }

        /// <summary>
        /// The watcher parses unsolicited echoes with the plug-in's factories, so admin commands
        /// come back as their own types. It logs in as a different user from the admin connection
        /// that sends the change.
        /// </summary>
        SSLNetCommClient ConnectWithPluginFactories(CommCallback unsolicited)
        {
            // The factory set BasePlugin.CreateCommandFactorySet hands to the appliance's connection.
            CommandFactorySet factories = new CommandFactorySet(new List<ICommandFactory> {
                new AdminCommandFactory(), new CommBaseCommandFactory(new DeviceConfigObjectFactory()) });
            SSLNetCommClient client = (SSLNetCommClient)Activator.CreateInstance(typeof(SSLNetCommClient), "127.0.0.1", appliance.Port, factories, null, unsolicited, null);
            Assert.True(client.Connect());
            Assert.Equal(CommandResponse.CommandStatus.LoginSuccessful, client.SendCommand(new LoginCommand("operator", "op")).Status);
            return client;
        }

        [Fact]
        public void NewUserChangeIsAnsweredAndReachesTheOtherConnectionAsAdminCommand()
        {
            List<Command> echoed = new List<Command>();
            ManualResetEvent received = new ManualResetEvent(false);
            // The callback runs off the test thread, hence the lock and the event the test waits
            // on.
            SSLNetCommClient watcher = ConnectWithPluginFactories((resp, ctx) =>
            {
                // The cast expects every unsolicited response here to be an
                // UnsolicitedCommandResponse.
                lock (echoed) echoed.Add(((UnsolicitedCommandResponse)resp).Cmd);
                received.Set();
            });
            SSLNetCommClient admin = appliance.Login("admin", "secret");
            try
            {
                CompositeCommand change = new CompositeCommand();
                change.AddCommand(new AdminCreateUserCommand("jdoe", "pw1"));
                change.AddCommand(new AdminAddRoleCommand("jdoe", "Administrators"));
                CompositeCommandResponse resp = Assert.IsType<CompositeCommandResponse>(admin.SendCommand(change));
                Assert.True(resp.WasSuccessful());

                // The echo arrives asynchronously, after the sender's reply. The 10-second bound
                // turns a missing echo into a failure instead of a hang.
                Assert.True(received.WaitOne(10000));
                lock (echoed)
                {
                    // One echo is expected for the whole change, not one per sub-command.
                    Command echo = Assert.Single(echoed);
                    CompositeCommand composite = echo as CompositeCommand;
                    // Either the composite itself or its first command alone is accepted as the
                    // echo.
                    Command created = composite != null ? composite.GetCommand(0) : echo;
                    Assert.Equal("jdoe", Assert.IsType<AdminCreateUserCommand>(created).Username);
                }
            }
            finally
            {
                // Both connections are closed even on failure, because the appliance fixture is
                // shared by every test in the class.
                admin.Disconnect();
                watcher.Disconnect();
            }
        }
    }
}

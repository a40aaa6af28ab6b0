/*
 * Tests that a user change sent over one connection to the appliance fixture is answered and
 * pushed to a second logged-in connection, and that the users screen's delete is refused while
 * another session holds that user's lock. The fixture supplies the port and the logins, and the
 * screen domain comes from the "Plugin screens" collection, where PluginHarness runs Runner and
 * hands back the string its method returns. Each test opens its own connections and disconnects
 * them in a finally block, so a failed assertion does not leave sessions logged in on the shared
 * fixture.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Program.Tests.CommBase;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Commands;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Users;
using SELLELIN.Tools.Tasking;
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
    [Collection("Plugin screens")]
    public class UserCommandTests : IClassFixture<ApplianceFixture>
    {
        /// <summary>
        /// Shared through the xUnit collection, so these tests run one at a time with the other
        /// tests of "Plugin screens".
        /// </summary>
        readonly PluginHarness.ScreenDomain screens;
        /// <summary>
        /// One fixture instance is built for the class and passed to every test's constructor, as
        /// IClassFixture provides.
        /// </summary>
        readonly ApplianceFixture appliance;

        public UserCommandTests(PluginHarness.ScreenDomain screens, ApplianceFixture appliance)
        {
            this.screens = screens;
            this.appliance = appliance;
        }

        /// <summary>
        /// Created inside the screen domain by PluginHarness, which returns the string its method
        /// gives back to the calling test.
        /// </summary>
        public class Runner : PluginHarness.Runner
        {
            public Runner(string standIn) : base(standIn)
            {
            }

            /// <returns>How the users screen's delete of <paramref name="name"/> ended</returns>
            public string Delete(string name)
            {
                // The answer for get_SecurityDatabase is set before the view model is built, so
                // the delete sees it from its first call.
                StandIn.Answers["get_SecurityDatabase"] = null;
                var user = new UserViewModel { Model = new User(name), Appliance = App };
                ((OperationWithStatus)user.DeleteOperation).Start();
                // Start is called on the cast operation and Outcome reads the same operation; the
                // test compares that string with "saved".
                return Outcome(user.DeleteOperation);
            }
        }

        /// <summary>
        /// Opens a connection that decodes commands with the plug-in's own factories, so echoed
        /// commands come back as the plug-in's admin command types; it asserts that connect and
        /// login succeed before returning.
        /// </summary>
        SSLNetCommClient ConnectWithPluginFactories(CommCallback unsolicited)
        {
            // The factory set BasePlugin.CreateCommandFactorySet hands to the appliance's connection.
            CommandFactorySet factories = new CommandFactorySet(new List<ICommandFactory> {
                new AdminCommandFactory(), new CommBaseCommandFactory(new DeviceConfigObjectFactory()) });
            // The fifth constructor argument is the callback that receives unsolicited responses
            // caused by other connections.
            SSLNetCommClient client = (SSLNetCommClient)Activator.CreateInstance(typeof(SSLNetCommClient), "127.0.0.1", appliance.Port, factories, null, unsolicited, null);
            Assert.True(client.Connect());
            // Logs in with an account other than the one that sends the change, so the echo is
            // seen on a different session.
            Assert.Equal(CommandResponse.CommandStatus.LoginSuccessful, client.SendCommand(new LoginCommand("operator", "op")).Status);
            return client;
        }

        [Fact]
        public void NewUserChangeIsAnsweredAndReachesTheOtherConnectionAsAdminCommand()
        {
            // Locked on both sides because the callback can run on another thread than the test's.
            List<Command> echoed = new List<Command>();
            ManualResetEvent received = new ManualResetEvent(false);
            SSLNetCommClient watcher = ConnectWithPluginFactories((resp, ctx) =>
            {
                lock (echoed) echoed.Add(((UnsolicitedCommandResponse)resp).Cmd);
                received.Set();
            });
            // The watcher is connected and logged in before this session sends, so the broadcast
            // has somewhere to go.
            SSLNetCommClient admin = appliance.Login("admin", "secret");
            try
            {
                CompositeCommand change = new CompositeCommand();
                change.AddCommand(new AdminCreateUserCommand("jdoe", "pw1"));
                change.AddCommand(new AdminAddRoleCommand("jdoe", "Administrators"));
                CompositeCommandResponse resp = Assert.IsType<CompositeCommandResponse>(admin.SendCommand(change));
                Assert.True(resp.WasSuccessful());

                // Waits up to ten seconds; the callback adds to the list before setting the event,
                // so the list is filled once this returns true.
                Assert.True(received.WaitOne(10000));
                lock (echoed)
                {
                    // Exactly one echo is expected for the whole composite; it may arrive as the
                    // composite or as the create command alone, so index 0 is taken only in the
                    // composite case.
                    Command echo = Assert.Single(echoed);
                    CompositeCommand composite = echo as CompositeCommand;
                    Command created = composite != null ? composite.GetCommand(0) : echo;
                    Assert.Equal("jdoe", Assert.IsType<AdminCreateUserCommand>(created).Username);
                }
            }
            finally
            {
                admin.Disconnect();
                watcher.Disconnect();
            }
        }

        [Fact]
        public void DeletingAUserIsRefusedWhileAnotherSessionHoldsItsLock()
        {
            SSLNetCommClient admin = appliance.Login("admin", "secret");
            SSLNetCommClient other = appliance.Login("operator", "op");
            try
            {
                Assert.True(admin.SendCommand(new AdminCreateUserCommand("held", "pw1")).WasSuccessful());
                var locks = new List<Lock> { new Lock(CommBaseLockType.USER, "held") };
                // While this lock is held, the screen's delete must end with anything but "saved";
                // after the unlock the same delete must end with "saved", which shows the lock
                // alone decided the first result.
                Assert.True(other.SendCommand(new LockCommand { Locks = locks }).WasSuccessful());
                Assert.NotEqual("saved", PluginHarness.Run(screens, appliance, (Runner r) => r.Delete("held")));
                Assert.True(other.SendCommand(new UnlockCommand { Locks = locks }).WasSuccessful());
                Assert.Equal("saved", PluginHarness.Run(screens, appliance, (Runner r) => r.Delete("held")));
            }
            finally
            {
                // Runs even when an assertion fails, so no session stays logged in for the next
                // test.
                admin.Disconnect();
                other.Disconnect();
            }
        }
    }
}

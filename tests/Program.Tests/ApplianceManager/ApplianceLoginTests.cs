/*
 * Tests the Appliance Manager's link to an appliance. The first test starts Appliance.exe with
 * user admin:secret and waits for it to report "listening". It then puts a connected
 * ClientConnection into a new Appliance through the private m_client field and calls the private
 * Login by reflection. Other tests use a ClientConnection that is never connected, or one whose
 * own m_client reports a lost link in the middle of a send. The last test drives
 * ApplianceViewModel's private finish handlers. Each test instance gets its own data directory
 * path, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Program.Tests.Consoles;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.ApplianceManager.ServiceImplementations;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Commands;
using SELLELIN.valreNo.CommBase.DeviceClasses;
using SELLELIN.valreNo.CommBase.Security;
using Xunit;

namespace Program.Tests.ApplianceManager
{
    // Inside the namespace: the appliance stand-in's namespace `Appliance` would hide the class otherwise.
    using SELLELIN.ApplianceManager.ApplianceNamespace;

    /// <summary>
    /// 013's Appliance logs in on load with the session's credentials: the appliance stand-in's login reply
    /// (LoginSuccessful) is taken, and the granted permissions are what the appliance's security then allows.
    /// </summary>
    public class ApplianceLoginTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so this GUID-named directory belongs to
        /// one test only, and Dispose removes just that one.
        /// </summary>
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "appmgr-login-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void LoginWithTheSessionsCredentialsIsTakenAndAuthorizes()
        {
            // The client dials this port. The second FreePort result goes only onto the program's
            // command line.
            int port = ConsoleProgram.FreePort();
            using (var standIn = new ConsoleProgram("Appliance.exe", "command 127.0.0.1 " + port + " " + ConsoleProgram.FreePort() + " \"" + dataDir + "\" admin:secret"))
            {
                // WaitFor's failure message is the program's output so far, so a start that fails
                // shows its reason.
                Assert.True(standIn.WaitFor("listening"), standIn.Output);
                ConsoleProgram.TrustCertificateAuthority(dataDir);
                var appliance = new Appliance();
                var factories = new CommandFactorySet(new List<ICommandFactory> { new CommBaseCommandFactory(new DeviceConfigObjectFactory()) });
                // Built through reflection: the constructor's WPF Dispatcher parameter (null here) is in WindowsBase.
                var comm = (ClientConnection)Activator.CreateInstance(typeof(ClientConnection), appliance, "127.0.0.1", factories, port, null);
                Assert.True(comm.Connect());
                // Login is called directly below, so the connected link is handed to the Appliance
                // by setting its private m_client field.
                typeof(Appliance).GetField("m_client", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(appliance, comm);
                var session = new Session();
                // These credentials match the admin:secret user given on the program's command
                // line.
                session.Login("admin", "secret");

                // Login is private and takes the session and a cancellation token. Invoke returns
                // its bool result boxed as object.
                object loggedIn = typeof(Appliance).GetMethod("Login", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(appliance, new object[] { session, CancellationToken.None });

                Assert.True((bool)loggedIn);
                // A true result alone is not enough: the permissions granted in the login reply
                // must now let the appliance's Security allow ADMIN.
                Assert.True(appliance.Security.Allowed(Permission.ADMIN));
                comm.Disconnect();
            }
        }

        [Fact]
        public void CommandSentBeforeTheConnectionIsUpFailsInsteadOfThrowing()
        {
            var factories = new CommandFactorySet(new List<ICommandFactory> { new CommBaseCommandFactory(new DeviceConfigObjectFactory()) });
            // Connect is never called, so the connection is not up when the commands below are
            // sent.
            var comm = (ClientConnection)Activator.CreateInstance(typeof(ClientConnection), new Appliance(), "127.0.0.1", factories, ConsoleProgram.FreePort(), null);
            var login = new LoginCommand("admin", "secret");

            // Both the task-based send and the blocking send must come back with a Failure status,
            // rather than throwing or hanging.
            Assert.Equal(CommandResponse.CommandStatus.Failure, comm.SendCommand(login, CancellationToken.None).Result.Status);
            Assert.Equal(CommandResponse.CommandStatus.Failure, comm.SendCommandAndWait(login, CancellationToken.None).Status);
        }

        /// <summary>A link that drops while the command is in flight, as when the appliance goes down to restart.</summary>
        class DroppingClient : ICommClient
        {
            /// <summary>
            /// Set through the object initializer after the ClientConnection exists, because that
            /// connection is built first and then given this client.
            /// </summary>
            public ClientConnection Comm;
            public bool Connect() { return true; }
            public void Disconnect() { }
            public CommandResponse SendCommand(Command cmd) { throw new NotSupportedException(); }
            /// <summary>
            /// Instead of sending anything, this calls OnConnectionLost on the owning connection
            /// and never calls the callback, so every command is cut off in flight.
            /// </summary>
            public void SendCommandAsync(Command cmd, object contextObj, CommCallback callback, Dispatcher dispatcher) { Comm.OnConnectionLost(); }
        }

        [Fact]
        public void BlockingSendCutOffByAnAwaitedRestartSucceedsAndKeepsTheReconnect()
        {
            string logFile = Path.Combine(Path.GetTempPath(), "appmgr-send-" + Guid.NewGuid().ToString("N") + ".log");
            // Swaps ServicesContainer's static Log for a FileLogger writing to a unique temp file.
            // The FileLogger type is looked up by name in ClientConnection's assembly and built
            // with that file path.
            typeof(ServicesContainer).GetProperty("Log").SetValue(null, Activator.CreateInstance(typeof(ClientConnection).Assembly
                .GetType("SELLELIN.ApplianceManager.ServiceImplementations.Logging.FileLogger"), logFile));
            var appliance = new Appliance();
            var factories = new CommandFactorySet(new List<ICommandFactory> { new CommBaseCommandFactory(new DeviceConfigObjectFactory()) });
            var comm = (ClientConnection)Activator.CreateInstance(typeof(ClientConnection), appliance, "127.0.0.1", factories, ConsoleProgram.FreePort(), null);
            // Replaces the connection's own m_client with DroppingClient, so no network or process
            // is involved.
            typeof(ClientConnection).GetField("m_client", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(comm, new DroppingClient { Comm = comm });
            // The restart is announced, with a one-minute window, before the send, so the drop
            // that follows is one the appliance awaits.
            appliance.InitiateReconnect("Restarting", TimeSpan.FromMinutes(1));

            var result = comm.SendAndWait(new GetModuleStatusCommand());

            // Despite the drop, the send must count as successful, and the reconnect that was
            // initiated must still be flagged.
            Assert.True(result.Successful, result.Detail);
            Assert.True(appliance.ReconnectInitiated);
        }

        [Fact]
        public void FailedLoadOrReconnectShowsTheErrorState()
        {
            var appliance = new Appliance();
            // A failed load result carries LoginFailed and a message, as after a refused login.
            appliance.Load.Data = new LoadResult(LoadResult.Result.LoginFailed) { Message = "User login failed" };

            // Each handler gets a fresh view model over the same failed appliance, so one
            // handler's result cannot carry over to the other.
            foreach (string handler in new[] { "Load_Finished", "Reconnect_Finished" })
            {
                var view = new ApplianceViewModel { Model = appliance };
                // Each handler is invoked with a null argument, so it must read the outcome from
                // the model and not from its argument.
                typeof(ApplianceViewModel).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { null });
                Assert.Equal(ApplianceViewState.Error, view.ViewState);
            }
        }

        public void Dispose()
        {
            // Only the first test gives this directory to a program, so it may be absent.
            // Directory.Delete would throw on a missing directory.
            if (Directory.Exists(dataDir))
                Directory.Delete(dataDir, true);
        }
    }
}

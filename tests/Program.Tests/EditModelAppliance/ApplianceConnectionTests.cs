using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using System.Xml;
using Program.Tests.Consoles;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.Services;
using Xunit;

namespace Program.Tests.EditModelAppliance
{
	using Appliance = SELLELIN.valreNo.EditModel.ManagerObjects.Appliance;

	/// <summary>
	/// The appliance stand-in in the EditModel generation (users admin and operator) holding a configuration of the
	/// projects Line1, Line3 and Plant; its CA is trusted the way SslNetCommClient needs under Mono (new-certs/Trust, by
	/// subject hash). EditModel's Appliance runs its connect and its callbacks on a WPF dispatcher of its own thread.
	/// </summary>
	public class StandIn : IDisposable
	{
		public readonly int Port;
		public readonly string DataDir = Path.Combine(Path.GetTempPath(), "editmodel-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Static, so every StandIn in the process shares the one dispatcher thread started on
		/// first use of the class.
		/// </summary>
		static readonly Dispatcher UIDispatcher = StartDispatcher();
		public readonly Dispatcher Dispatcher = UIDispatcher;
		/// <summary>
		/// Holds the message of the last Connected event; on the shared fixture, each connect
		/// overwrites it.
		/// </summary>
		public string Message;
		readonly ConsoleProgram appliance;

		public StandIn(string arguments)
		{
			Directory.CreateDirectory(DataDir);
			XmlDocument doc = new XmlDocument();
			// The starting configuration is a root element with a halted startup state and config
			// version 0. The three projects are added to it before it is exported to config.xml in
			// the data folder.
			doc.LoadXml("<TSConfig StartupState=\"Halted\" _CfgName=\"Plant\" _ScnrVer=\"1\" _ConfigVersion=\"0\" />");
			Config config = new Config(doc.DocumentElement, new ConfigObjectFactory());
			config.AddProject(new Project("Line1"));
			config.AddProject(new Project("Line3"));
			config.AddProject(new Project("Plant"));
			doc = new XmlDocument();
			config.Export(doc);
			doc.Save(Path.Combine(DataDir, "config.xml"));

			// Port is the port that clients connect to; a second free port follows it on the
			// command line.
			Port = FreePort();
			appliance = new ConsoleProgram("Appliance.exe", "command 127.0.0.1 " + Port + " " + FreePort() + " \"" + DataDir
				+ "\" admin:secret operator:op generation=editmodel " + arguments);
			Assert.True(appliance.WaitFor("listening"), appliance.Output);
			ConsoleProgram.TrustCertificateAuthority(DataDir);
		}

		/// <summary>One dispatcher thread for the test run, as a program has one UI thread (Mono's Dispatcher.Run
		/// serves one thread per process).</summary>
		static Dispatcher StartDispatcher()
		{
			ManualResetEvent ready = new ManualResetEvent(false);
			Dispatcher dispatcher = null;
			// The new thread publishes its own dispatcher and signals before Dispatcher.Run blocks
			// to serve it. IsBackground keeps the thread from holding the test process open. The
			// WaitOne below guarantees that dispatcher is assigned before it is returned.
			new Thread(() => { dispatcher = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.Run(); }) { IsBackground = true }.Start();
			ready.WaitOne();
			return dispatcher;
		}

		static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>Connects as the Manager does: Appliance.Connect, then waits for its Connected event.</summary>
		public Appliance Connect(string user, string password, out ConnectionResults result)
		{
			UIConfigObjectFactory factory = new UIConfigObjectFactory();
			Appliance app = new Appliance(factory, new CommandFactory(factory));
			app.SetLogin(user, password);
			ConnectedEventArgs connected = null;
			ManualResetEvent done = new ManualResetEvent(false);
			app.Connected += (s, e) => { connected = e; done.Set(); };
			app.Connect("127.0.0.1", Port, Dispatcher);
			// Allows up to 60 s for connect and login. The result comes back even when it is a
			// refusal, so callers can check for one.
			Assert.True(done.WaitOne(60000), appliance.Output);
			result = connected.Result;
			Message = connected.Message;
			return app;
		}

		public Appliance Connect(string user, string password)
		{
			ConnectionResults result;
			Appliance app = Connect(user, password, out result);
			Assert.True(result == ConnectionResults.CONNECT_SUCCESS, result + ": " + Message + "\n" + appliance.Output);
			return app;
		}

		/// <summary>Sends an edit through the appliance's EditCommandHandler and waits for its callback.</summary>
		public CommandResponse Edit(Appliance app, EditCommand cmd)
		{
			CommandResponse answer = null;
			ManualResetEvent done = new ManualResetEvent(false);
			// Unlike Execute below, the edit goes through ExecuteCommandWithResolveReferences.
			// Both wait up to 30 s for the callback.
			app.EditHandler.ExecuteCommandWithResolveReferences(cmd, (resp, c, ctx) => { answer = resp; done.Set(); }, Dispatcher);
			Assert.True(done.WaitOne(30000));
			return answer;
		}

		public CommandResponse Execute(Appliance app, Command cmd)
		{
			CommandResponse answer = null;
			ManualResetEvent done = new ManualResetEvent(false);
			app.EditHandler.ExecuteCommand(cmd, (resp, c, ctx) => { answer = resp; done.Set(); }, Dispatcher);
			Assert.True(done.WaitOne(30000));
			return answer;
		}

		public static bool Eventually(Func<bool> condition)
		{
			// Checks up to 100 times with 100 ms between checks, about 10 s in all, then returns
			// one last check of the condition.
			for (int i = 0; i < 100 && !condition(); i++)
				Thread.Sleep(100);
			return condition();
		}

		public void Dispose()
		{
			appliance.Dispose();
			// The program is killed before its data folder is deleted; a folder that cannot be
			// removed is left behind.
			try { Directory.Delete(DataDir, true); } catch (IOException) { }
		}
	}

	public sealed class MainStandIn : StandIn
	{
		public MainStandIn() : base("")
		{
		}
	}

	/// <summary>
	/// xUnit creates one MainStandIn for all tests here, so edits made by one test stay in the
	/// configuration that later tests see.
	/// </summary>
	public class ApplianceConnectionTests : IClassFixture<MainStandIn>
	{
		readonly StandIn appliance;

		public ApplianceConnectionTests(MainStandIn appliance)
		{
			this.appliance = appliance;
		}

		[Fact]
		public void AnApplianceOfAnotherMajorMinorVersionIsRefused()
		{
			using (StandIn other = new StandIn("version=4.2.0"))
			{
				ConnectionResults result;
				other.Connect("admin", "secret", out result);
				Assert.Equal(ConnectionResults.VERSION_MISMATCH, result);
			}
		}

		[Fact]
		public void LoginWithTheRightPasswordDownloadsTheConfiguration()
		{
			ConnectionResults result;
			appliance.Connect("admin", "wrong", out result);
			Assert.Equal(ConnectionResults.LOGIN_FAILED, result);

			Appliance app = appliance.Connect("admin", "secret");
			try
			{
				Version mine = typeof(Config).Assembly.GetName().Version;
				Assert.Equal(mine.Major + "." + mine.Minor, app.MajorVersion + "." + app.MinorVersion);
				Assert.True(app.Config.Projects.Contains("Plant"));
				Assert.NotNull(app.SecurityDatabase);
			}
			finally
			{
				app.Disconnect();
			}
		}

		[Fact]
		public void AnEditIsAnsweredAppliedAndReachesTheOtherConnection()
		{
			Appliance admin = appliance.Connect("admin", "secret");
			Appliance watcher = appliance.Connect("operator", "op");
			try
			{
				Project line1 = admin.Config.Projects["Line1"];
				// Replaces Line1 with a project named Line2, given the configuration version that
				// the admin connection holds.
				CommandResponse resp = appliance.Edit(admin, new EditProjectCommand(admin.Config.ConfigVersion, line1, new Project("Line2")));

				Assert.Equal(CommandResponse.CommandStatus.Success, resp.Status);
				Assert.True(admin.Config.Projects.Contains("Line2"));
				// The other connection learns of the edit asynchronously, so its configuration is
				// polled instead of checked at once.
				Assert.True(StandIn.Eventually(() => watcher.Config.Projects.Contains("Line2")));
				Assert.False(watcher.Config.Projects.Contains("Line1"));
			}
			finally
			{
				watcher.Disconnect();
				admin.Disconnect();
			}
		}

		[Fact]
		public void AnEditIsRefusedWhileAnotherConnectionHoldsTheLock()
		{
			Appliance admin = appliance.Connect("admin", "secret");
			Appliance other = appliance.Connect("operator", "op");
			try
			{
				// What the ConfigTool's EditDialog does when it opens an object for editing.
				LockCommand lockCmd = new LockCommand();
				// Line3 is left as it is by the edit test above, so the lock target exists
				// whichever order the tests run in.
				lockCmd.Locks.Add(new Lock(LockType.Project, "Line3"));
				Assert.Equal(CommandResponse.CommandStatus.Success, appliance.Execute(admin, lockCmd).Status);

				CommandResponse resp = appliance.Edit(other, new EditProjectCommand(other.Config.ConfigVersion, other.Config.Projects["Line3"], new Project("Line4")));

				// The edit from the second connection is refused with LockFailed, and its copy of
				// the configuration keeps Line3.
				Assert.Equal(CommandResponse.CommandStatus.LockFailed, resp.Status);
				Assert.True(other.Config.Projects.Contains("Line3"));
			}
			finally
			{
				other.Disconnect();
				admin.Disconnect();
			}
		}

		[Fact]
		public void TheRefusedLicenceLeavesTheLicensedFeaturesOff()
		{
			Appliance app = appliance.Connect("admin", "secret");
			try
			{
				Assert.True(app.LicensedModuleTransactionsHalted);
				Assert.Equal("License expired!", app.GetLicenseExpirationWarningText());

				LicenseInfo received = null;
				// The callback stores the licence info it receives, and GetLicenseInfoImmediate is
				// expected to have called it before returning.
				LicenseActivation licences = new LicenseActivation(null, info => received = info) { CurAppliance = app };
				licences.GetLicenseInfoImmediate(app.DeviceDetails.ProductCode);

				Assert.NotNull(received);
				Assert.False(received.IsValid);
				// The adapter kinds' checks (IsMySQLLicensed etc.) cannot run under Mono: they return WPF's
				// MessageBoxResult, which has no assembly there. The driver kinds and transaction kinds can.
				Assert.False(licences.IsModbusTCPLicensed());
				TCPAdapter adapter = new TCPAdapter(new Project("P"), "Tcp1", "127.0.0.1", 5000);
				Assert.Throws<ValidationException>(() => licences.ValidateTriggerToDatabaseTransactionLicense(new TCPTrigger(adapter) { Name = "In1" }));
			}
			finally
			{
				app.Disconnect();
			}
		}

		[Fact]
		public void ACommandPendingWhenTheConnectionDropsGetsFailureThroughItsCallback()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			Program.Tests.CommBase.CommandChannelTests.ServeOneCommandUnanswered(appliance.DataDir, listener, new ManualResetEventSlim(), null);
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			try
			{
				SslNetCommClient client = new SslNetCommClient("127.0.0.1", port, new CommandFactory(new ConfigObjectFactory()), null, null);
				Assert.True(client.Connect());
				CommandResponse answer = null;
				ManualResetEvent done = new ManualResetEvent(false);
				client.SendCommandAsync(new GetModeCommand(), null, (resp, ctx) => { answer = resp; done.Set(); });
				// The pending GetModeCommand must still reach its callback within 10 s, with
				// status Failure.
				Assert.True(done.WaitOne(10000), "the callback was never called");
				Assert.Equal(CommandResponse.CommandStatus.Failure, answer.Status);
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void TheHeartbeatDropsTheConnectionWhenItsAnswersStop()
		{
			using (StandIn silent = new StandIn("heartbeat-replies=1 heartbeat-timeout=1"))
			{
				Appliance app = silent.Connect("admin", "secret");
				DisconnectedEventArgs dropped = null;
				// Attached after Connect returns, so only a later drop is recorded.
				app.Disconnected += (s, e) => dropped = e;

				Assert.True(StandIn.Eventually(() => dropped != null));
				Assert.True(dropped.LostConnection);
				Assert.True(StandIn.Eventually(() => !app.IsConnected));
			}
		}
	}
}

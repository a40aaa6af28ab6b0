/*
 * Tests the CommBase command channel and the pieces around it. ApplianceFixture starts
 * Appliance.exe once for each class that uses it, with fresh RSA keys and two users, and hands out
 * connected SSLNetCommClient instances. CommandChannelTests run login, version, composite, lock,
 * unsolicited-event, reconnect and licence checks against that one process. It also uses a
 * one-shot TLS server from ServeOneCommandUnanswered to cut links. DeviceModelTests and
 * CommBaseOfflineTests start no process; they cover device lookup and addressing, edit commands on
 * a minimal ConfigBase, JSON escaping, role checks and password hashing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Program.Tests.Consoles;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Commands;
using SELLELIN.valreNo.CommBase.DeviceClasses;
using SELLELIN.valreNo.CommBase.Security;
using Xunit;

namespace Program.Tests.CommBase
{
    /// <summary>
    /// Starts the appliance stand-in's command channel once (users admin and operator); the module key and the vendor's
    /// public key it reads are throwaway keys made here, so that a licence reaches the signature check.
    /// </summary>
    public sealed class ApplianceFixture : IDisposable
    {
        /// <summary>
        /// The command channel port every client in the class dials; fixed once in the constructor.
        /// </summary>
        public readonly int Port;
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "commbase-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A 1024-bit key pair. Its private XML goes to module.key, and the licence test passes the
        /// same object to LicenseInfo.Save.
        /// </summary>
        public readonly RSACryptoServiceProvider ModuleKey = new RSACryptoServiceProvider(1024);
        readonly ConsoleProgram appliance;

        public ApplianceFixture()
        {
            Directory.CreateDirectory(DataDir);
            File.WriteAllText(Path.Combine(DataDir, "module.key"), ModuleKey.ToXmlString(true));
            // A second fresh key whose public half alone is written as sellelin.key. Its private
            // half is dropped, so no test can make a signature that matches it, which the licence
            // test relies on.
            File.WriteAllText(Path.Combine(DataDir, "sellelin.key"), new RSACryptoServiceProvider(1024).ToXmlString(false));
            Port = FreePort();
            // Arguments: address, command port, a second free port, the data directory (quoted for
            // spaces), then users as name:password.
            appliance = new ConsoleProgram("Appliance.exe", "command 127.0.0.1 " + Port + " " + FreePort() + " \"" + DataDir + "\" admin:secret operator:op");
            // An assert failing in a fixture constructor fails every test of the class, with the
            // program's output as the message.
            Assert.True(appliance.WaitFor("listening"), appliance.Output);
            ConsoleProgram.TrustCertificateAuthority(DataDir);
        }

        internal static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port. The listener is stopped at once,
            // so only the number is kept.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public SSLNetCommClient Connect(CommCallback unsolicited = null)
        {
            // Each call builds its own factory set and a new client, so tests never share a
            // connection.
            CommandFactorySet factories = new CommandFactorySet(new List<ICommandFactory> { new CommBaseCommandFactory(new DeviceConfigObjectFactory()) });
            // Built through reflection: the constructor's WPF Dispatcher parameter (null here) is in WindowsBase, which
            // the test project does not reference.
            SSLNetCommClient client = (SSLNetCommClient)Activator.CreateInstance(typeof(SSLNetCommClient), "127.0.0.1", Port, factories, null, unsolicited, null);
            Assert.True(client.Connect());
            return client;
        }

        public SSLNetCommClient Login(string user, string password, CommCallback unsolicited = null)
        {
            SSLNetCommClient client = Connect(unsolicited);
            // The login must answer LoginSuccessful; the caller gets back a client already logged
            // in as that user.
            Assert.Equal(CommandResponse.CommandStatus.LoginSuccessful, client.SendCommand(new LoginCommand(user, password)).Status);
            return client;
        }

        /// <summary>Waits until the stand-in has logged <paramref name="text"/>.</summary>
        public bool Logged(string text)
        {
            // Passes WaitFor's result straight through, so a text that never appears gives false.
            return appliance.WaitFor(text);
        }

        public void Dispose()
        {
            // The program is disposed before its directory is removed. An IOException from the
            // delete is swallowed, so cleanup cannot fail the class.
            appliance.Dispose();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// All tests here share the single process of the fixture, so each one disconnects its clients
    /// in finally and leaves locks released.
    /// </summary>
    public class CommandChannelTests : IClassFixture<ApplianceFixture>
    {
        readonly ApplianceFixture appliance;

        public CommandChannelTests(ApplianceFixture appliance)
        {
            this.appliance = appliance;
        }

        [Fact]
        public void AClientStalledInTheHandshakeDoesNotKeepOthersOut()
        {
            // This raw TCP connection never starts the TLS handshake and stays open while another
            // client connects. That client must get through within 30 seconds.
            using (new TcpClient("127.0.0.1", appliance.Port))
            {
                Task<SSLNetCommClient> later = Task.Run(() => appliance.Connect());
                Assert.True(later.Wait(30000));
                later.Result.Disconnect();
            }
        }

        [Fact]
        public void ConnectsChecksVersionAndLogsIn()
        {
            SSLNetCommClient client = appliance.Connect();
            try
            {
                GetApplianceTypeResponse type = Assert.IsType<GetApplianceTypeResponse>(client.SendCommand(new GetApplianceTypeCommand()));
                Version mine = typeof(Command).Assembly.GetName().Version;
                Version theirs = new Version(type.ApplianceVersion);
                Assert.Equal(mine.Major + "." + mine.Minor, theirs.Major + "." + theirs.Minor);

                // A wrong password gives AccessDenied without closing the connection, so the same
                // client can then log in.
                Assert.Equal(CommandResponse.CommandStatus.AccessDenied, client.SendCommand(new LoginCommand("admin", "wrong")).Status);
                LoginResponse login = Assert.IsType<LoginResponse>(client.SendCommand(new LoginCommand("admin", "secret")));
                Assert.Equal("admin", login.Username);
                Assert.Contains(Permission.ADMIN, login.Permissions);
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void CompositeCommandRoundTrip()
        {
            SSLNetCommClient client = appliance.Connect();
            try
            {
                CompositeCommand cmd = new CompositeCommand();
                cmd.AddCommand(new GetGenericDeviceIDCommand());
                cmd.AddCommand(new GetModeCommand());
                CompositeCommandResponse resp = Assert.IsType<CompositeCommandResponse>(client.SendCommand(cmd));
                Assert.True(resp.WasSuccessful());
                // Responses arrive in the order the commands were added. The device ID names this
                // machine because the program runs locally.
                Assert.Equal(Environment.MachineName, Assert.IsType<GetDeviceIDResponse>(resp.Responses[0]).ComputerName);
                Assert.IsType<GetModeResponse>(resp.Responses[1]);
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void CommandBeforeLoginIsRefused()
        {
            SSLNetCommClient client = appliance.Connect();
            try
            {
                // The same connection is refused with NotLoggedIn before the login, and it gets
                // the security database after it.
                Assert.Equal(CommandResponse.CommandStatus.NotLoggedIn, client.SendCommand(new GetSecurityDBCommand()).Status);
                client.SendCommand(new LoginCommand("admin", "secret"));
                Assert.Equal(CommandResponse.CommandStatus.GotSecurityDB, client.SendCommand(new GetSecurityDBCommand()).Status);
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void LockHeldByAnotherUserFails()
        {
            SSLNetCommClient admin = appliance.Login("admin", "secret");
            SSLNetCommClient op = appliance.Login("operator", "op");
            try
            {
                LockCommand take = new LockCommand();
                take.Locks.Add(new Lock(CommBaseLockType.FILE, "backup.dat"));
                // Admin takes a FILE lock on backup.dat.
                Assert.Equal(CommandResponse.CommandStatus.Success, admin.SendCommand(take).Status);

                LockCommand again = new LockCommand();
                again.Locks.Add(new Lock(CommBaseLockType.FILE, "backup.dat"));
                // The operator's request for the same lock yields a LockFailedResponse whose
                // single conflict is owned by admin.
                LockFailedResponse failed = Assert.IsType<LockFailedResponse>(op.SendCommand(again));
                Assert.Equal("admin", Assert.Single(failed.ConflictingLocks).Owner);

                UnlockCommand release = new UnlockCommand();
                release.Locks.Add(new Lock(CommBaseLockType.FILE, "backup.dat"));
                // The operator cannot release a lock it does not hold (LocksRequired). Admin's
                // release frees the lock again for the other tests in the shared process.
                Assert.Equal(CommandResponse.CommandStatus.LocksRequired, op.SendCommand(release).Status);
                Assert.Equal(CommandResponse.CommandStatus.Success, admin.SendCommand(release).Status);
            }
            finally
            {
                admin.Disconnect();
                op.Disconnect();
            }
        }

        [Fact]
        public void ModeChangeReachesTheOtherConnection()
        {
            List<UnsolicitedCommandResponse> events = new List<UnsolicitedCommandResponse>();
            ManualResetEvent received = new ManualResetEvent(false);
            // The callback runs off the test thread, so it adds to the list under a lock and sets
            // the event only after adding.
            SSLNetCommClient watcher = appliance.Login("operator", "op", (resp, ctx) => { lock (events) events.Add((UnsolicitedCommandResponse)resp); received.Set(); });
            SSLNetCommClient admin = appliance.Login("admin", "secret");
            try
            {
                // Admin's mode change must reach the operator's connection as a single unsolicited
                // response whose Cmd is the SetModeCommand itself, within 10 seconds.
                Assert.Equal(CommandResponse.CommandStatus.Success, admin.SendCommand(new SetModeCommand(ConfigBase.Mode.Suspended)).Status);
                Assert.True(received.WaitOne(10000));
                lock (events)
                    Assert.Equal(ConfigBase.Mode.Suspended, Assert.IsType<SetModeCommand>(Assert.Single(events).Cmd).Mode);
                // The watcher's own query confirms that the appliance now reports the new mode.
                Assert.Equal(ConfigBase.Mode.Suspended, Assert.IsType<GetModeResponse>(watcher.SendCommand(new GetModeCommand())).Mode);
            }
            finally
            {
                admin.Disconnect();
                watcher.Disconnect();
            }
        }

        [Fact]
        public void ConnectAgainAfterDisconnectStillSendsCommands()
        {
            SSLNetCommClient client = appliance.Connect();
            // The client object is disconnected and then connected again, so the second connection
            // reuses its state.
            client.Disconnect();
            try
            {
                Assert.True(client.Connect());
                // Sending on a task turns a hang into a failed 10-second wait instead of a blocked
                // test run.
                Task<CommandResponse> mode = Task.Run(() => client.SendCommand(new GetModeCommand()));
                Assert.True(mode.Wait(10000), "no reply on the second connection");
                Assert.IsType<GetModeResponse>(mode.Result);
            }
            finally
            {
                client.Disconnect();
            }
        }

        /// <summary>
        /// Starts a server with the stand-in's certificate that takes one command unanswered, sets received, then drops
        /// the connection, once release is set when one is given.
        /// </summary>
        public static Task ServeOneCommandUnanswered(string dataDir, TcpListener listener, ManualResetEventSlim received, ManualResetEventSlim release)
        {
            // The server presents command.pfx from the program's data directory, a certificate the
            // client accepts once the fixture has trusted the authority.
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert =
                new System.Security.Cryptography.X509Certificates.X509Certificate2(Path.Combine(dataDir, "command.pfx"), "");
            // Started before the task runs, so the caller can read the listener's port as soon as
            // this returns.
            listener.Start();
            return Task.Run(() =>
            {
                using (TcpClient peer = listener.AcceptTcpClient())
                using (System.Net.Security.SslStream tls = new System.Net.Security.SslStream(peer.GetStream()))
                {
                    tls.AuthenticateAsServer(cert);
                    // Reads a uint and then a string from the TLS stream and never writes a reply.
                    // Leaving the using blocks closes TLS and the socket, which is the drop.
                    SELLELIN.ByteUtility.ReadUint(tls);
                    SELLELIN.ByteUtility.ReadString(tls);
                    received.Set();
                    // Without release the connection drops at once; with release it is held until
                    // release is set, or for up to 20 seconds.
                    if (release != null)
                        release.Wait(20000);
                }
            });
        }

        [Fact]
        public void ConnectionLostWhileACallerWaitsFailsItsCommand()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            // release is null, so the server drops the link right after the command arrives.
            Task server = ServeOneCommandUnanswered(appliance.DataDir, listener, new ManualResetEventSlim(), null);
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                CommandFactorySet factories = new CommandFactorySet(new List<ICommandFactory> { new CommBaseCommandFactory(new DeviceConfigObjectFactory()) });
                SSLNetCommClient client = (SSLNetCommClient)Activator.CreateInstance(typeof(SSLNetCommClient), "127.0.0.1", port, factories, null, null, null);
                Assert.True(client.Connect());
                // The waiting send must end within 10 seconds with Failure once the link drops.
                Task<CommandResponse> mode = Task.Run(() => client.SendCommand(new GetModeCommand()));
                Assert.True(mode.Wait(10000), "the caller still waits after the connection was lost");
                Assert.Equal(CommandResponse.CommandStatus.Failure, mode.Result.Status);
                // A send made after the loss must also return, whatever its status.
                Task<CommandResponse> after = Task.Run(() => client.SendCommand(new GetModeCommand()));
                Assert.True(after.Wait(10000), "a command sent after the connection was lost waits forever");
                // Task.Wait would throw if the server task had faulted, so this also checks that
                // the server ran cleanly.
                Assert.True(server.Wait(10000));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void DisconnectWhileACallerWaitsFailsItsCommand()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            ManualResetEventSlim received = new ManualResetEventSlim();
            ManualResetEventSlim done = new ManualResetEventSlim();
            // done keeps the server holding the link, so only the client's Disconnect can end the
            // caller's wait. It is set in finally so the server task ends.
            ServeOneCommandUnanswered(appliance.DataDir, listener, received, done);
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                CommandFactorySet factories = new CommandFactorySet(new List<ICommandFactory> { new CommBaseCommandFactory(new DeviceConfigObjectFactory()) });
                SSLNetCommClient client = (SSLNetCommClient)Activator.CreateInstance(typeof(SSLNetCommClient), "127.0.0.1", port, factories, null, null, null);
                Assert.True(client.Connect());
                Task<CommandResponse> mode = Task.Run(() => client.SendCommand(new GetModeCommand()));
                // Waiting for received places Disconnect while the command is known to be
                // outstanding.
                Assert.True(received.Wait(10000));
                client.Disconnect();
                Assert.True(mode.Wait(10000), "the caller still waits after Disconnect");
                Assert.Equal(CommandResponse.CommandStatus.Failure, mode.Result.Status);
            }
            finally
            {
                done.Set();
                listener.Stop();
            }
        }

        [Fact]
        public void LicenceWithForeignSignatureIsRefused()
        {
            // Right module key, this machine, next version, not expired: only the signature (by a key that is not the
            // vendor's) is wrong.
            LicenseInfo licence = new LicenseInfo();
            // The next version, this machine's name, and expiry a year ahead pass the other
            // checks.
            licence.Version = 1;
            licence.HWData = Environment.MachineName;
            licence.ExpirationTime = DateTime.Now.AddYears(1);
            string file = Path.Combine(appliance.DataDir, "foreign.lic");
            // Signed with a new random key, not the one whose public half is in sellelin.key, so
            // only the signature is wrong.
            licence.Save(file, new RSACryptoServiceProvider(1024), appliance.ModuleKey);

            SSLNetCommClient admin = appliance.Login("admin", "secret");
            try
            {
                CommandResponse resp = admin.SendCommand(new InstallLicenseCommand(File.ReadAllBytes(file), false, false));
                Assert.False(resp.WasSuccessful());
                // The program's log must name the signature as the reason for the refusal, not
                // some other check. GetLicenseInfo then reports a licence that is not valid.
                Assert.True(appliance.Logged("License signature invalid"));
                LicenseInfoResponse info = Assert.IsType<LicenseInfoResponse>(admin.SendCommand(new GetLicenseInfoCommand()));
                Assert.False(info.LicenseInfo.IsValid);
            }
            finally
            {
                admin.Disconnect();
            }
        }

        [Fact]
        public void ServerOnAPortInUseFailsItsConstructor()
        {
            // The stand-in already listens on the port: the second server's listen thread cannot open it, and the failure
            // reaches the constructor instead of ending the process.
            string certFile = Path.Combine(appliance.DataDir, "command.pfx");
            CommandFactorySet factories = new CommandFactorySet(new List<ICommandFactory> { new CommBaseCommandFactory(new DeviceConfigObjectFactory()) });
            // The fixture's port is already taken, so a SocketException must come out of the
            // constructor.
            Assert.ThrowsAny<SocketException>(() => new SSLCommandServer(appliance.Port, factories, null, certFile));
        }
    }

    /// <summary>
    /// Devices and tags as the appliance's configuration builds them: found by their numbers, reloaded from their
    /// export, and addressed.
    /// </summary>
    public class DeviceModelTests
    {
        [Fact]
        public void ModulesAreFoundByTheirNumbersAndReloaded()
        {
            // A module from a rack enumeration is looked up by serial number and vendor id.
            CLXBPDevInst module = new CLXBPDevInst(new CBModuleInfo(CBModuleInfo.CLX_MODFAM_LGX_CPU, 3, 1, 14, 0x6B, 20, 11, 0x1234ABCD, "CPU", "", "", ""), "CPU");
            // Looking up the serial number given to CBModuleInfo together with vendor id 1 returns
            // the module instance itself.
            Assert.Same(module, module.GetDeviceFromSerialNumberAndVendorID(0x1234ABCD, 1));

            // A serial number above the signed 32-bit range comes back from the export.
            DeviceInfo info = new DeviceInfo(1, 12, 97, 2, 5, 3000000000, 0, "appliance", "build");
            SELLELIN.Tools.IXmlDocument doc = new SELLELIN.Tools.XmlDocumentImpl();
            // 3000000000 is above Int32.MaxValue (2147483647). Export to XML and reconstruction
            // from that element must give back the same number.
            Assert.Equal(3000000000, new DeviceInfo(info.Export(doc)).SerialNum);
        }

        [Fact]
        public void DevicesAndArrayElementsAreAddressed()
        {
            // An INT element of an array on discrete inputs %I 10 lies 16 bits per subscript further on.
            GETcpTagInst array = new GETcpTagInst(null, "inputs", SELLELIN.valreNo.CommBase.DeviceModel.BinaryDataType.INT16);
            array.Address = "I 10";
            GETcpTagInst element = new GETcpTagInst(null, "inputs[3]", SELLELIN.valreNo.CommBase.DeviceModel.BinaryDataType.INT16);
            element.CalculateAddress(array, 3);
            // The element's address is the array's offset plus subscript times width: 10 + 3 × 16
            // = 58.
            Assert.Equal("I 58", element.Address);

            // A device with no network address yet sorts before the addressed ones.
            Assert.True(SELLELIN.valreNo.CommBase.DeviceModel.HWObject.CompareAddresses(null, null, "10.0.0.5", null) < 0);
        }
    }

    /// <summary>CommBase commands and the security store on their own, without the stand-in.</summary>
    public class CommBaseOfflineTests
    {
        /// <summary>
        /// The smallest ConfigBase the commands need: Export gives an empty TSConfig element and
        /// system changes cannot be applied.
        /// </summary>
        sealed class TestConfig : ConfigBase
        {
            public override SELLELIN.Tools.IXmlElement Export(SELLELIN.Tools.IXmlDocument doc) { return doc.CreateElement("TSConfig"); }
            public override bool CanApplySystemChange() { return false; }
        }

        /// <summary>
        /// Adds its lock at construction, passes the permission check, and throws in DoIt. Execute
        /// therefore fails while a lock is claimed.
        /// </summary>
        sealed class FailingEdit : EditCommand
        {
            public FailingEdit(int configVersion, Lock l) : base(configVersion) { locks.Add(l); }
            public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg) { return true; }
            protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo) { throw new InvalidOperationException("edit failed"); }
            protected override CommandResponse UndoIt(string username, ConfigBase cfg) { return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success); }
        }

        /// <summary>Parses the JSON (throws when it is malformed) and gives each top-level field's text.</summary>
        static Dictionary<string, string> JsonFields(string json)
        {
            // JsonReaderWriterFactory maps a JSON object to XML with one element per top-level
            // member. InnerText gives that member's unescaped value.
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), System.Xml.XmlDictionaryReaderQuotas.Max));
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (System.Xml.XmlNode n in doc.DocumentElement.ChildNodes)
                fields[n.Name] = n.InnerText;
            return fields;
        }

        [Fact]
        public void FailedEditReleasesItsLocks()
        {
            TestConfig cfg = new TestConfig();
            Lock l = new Lock(CommBaseLockType.FTP_PROFILE, "\\Ftp1");
            // Execute lets the exception through.
            Assert.Throws<InvalidOperationException>(() => new FailingEdit(cfg.ConfigVersion, l).Execute("admin", cfg));

            IList<LockConflict> conflicts;
            // The operator can claim the very lock afterwards, so the failed edit released it.
            Assert.True(cfg.LockManager.ClaimLocks("operator", new[] { l }, out conflicts));
        }

        [Fact]
        public void RenameOntoASiblingsNameIsRefusedAndKeepsBothDevices()
        {
            TestConfig cfg = new TestConfig();
            SELLELIN.valreNo.CommBase.DeviceModel.DrvInst drv = new SELLELIN.valreNo.CommBase.DeviceModel.DrvInst("Drv1");
            cfg.DrvInsts.Add(drv);
            drv.DevInsts.Add(new SELLELIN.valreNo.CommBase.DeviceModel.DevInst(drv, "Dev1"));
            drv.DevInsts.Add(new SELLELIN.valreNo.CommBase.DeviceModel.DevInst(drv, "Dev2"));
            EditDevInstCommand rename = new EditDevInstCommand(cfg.ConfigVersion, "\\Drv1", "\\Drv1",
                new SELLELIN.valreNo.CommBase.DeviceModel.DevInst(null, "Dev1"), new SELLELIN.valreNo.CommBase.DeviceModel.DevInst(null, "Dev2"));

            // Renaming Dev1 to Dev2 under Drv1 is refused as ObjectAlreadyExists, and both devices
            // stay in the driver's list.
            Assert.Equal(CommandResponse.CommandStatus.ObjectAlreadyExists, rename.Execute("admin", cfg).Status);
            Assert.True(drv.DevInsts.Contains("Dev1") && drv.DevInsts.Contains("Dev2"));
        }

        sealed class ClosingServer : AbstractCommServer
        {
            /// <summary>
            /// Released once for each connection the server creates, so the test can count accepts.
            /// </summary>
            public readonly SemaphoreSlim Accepted = new SemaphoreSlim(0);
            public ClosingServer(int port) : base("ClosingServer", port) { }
            public override AbstractClientConnection CreateConnection(Socket socket, ManualResetEvent terminateEvent) { Accepted.Release(); return new ClosingConnection(socket, this, terminateEvent); }
            public override bool NeedsReadThread { get { return true; } }
            // Read again once the read thread has started: the pause lets that thread close the socket before the
            // accept loop logs the connection.
            public override bool NeedsWriteThread { get { Thread.Sleep(200); return false; } }
        }

        sealed class ClosingConnection : AbstractClientConnection
        {
            public ClosingConnection(Socket socket, AbstractCommServer server, ManualResetEvent terminateEvent) : base(socket, server, terminateEvent) { }
            /// <summary>
            /// Returning false at once ends the connection as soon as its read thread starts.
            /// </summary>
            public override bool ReadMessage() { return false; }
            public override bool WriteMessage() { return false; }
        }

        [Fact]
        public void ServerWithDebugLoggingKeepsAcceptingAfterAConnectionClosedAtOnce()
        {
            // BasicConfigurator enables log4net, so the server's logging calls run. The
            // ForwardingAppender has no appenders attached, so nothing is written.
            log4net.Config.BasicConfigurator.Configure(new log4net.Appender.ForwardingAppender());
            int port = ApplianceFixture.FreePort();
            ClosingServer server = new ClosingServer(port);
            try
            {
                // Two connections in a row: the second accept shows that the loop survived the
                // first connection closing at once.
                for (int i = 0; i < 2; i++)
                    using (new TcpClient("127.0.0.1", port))
                        Assert.True(server.Accepted.Wait(5000));
            }
            finally
            {
                // Terminate runs in finally so the listen loop stops even when an assert fails.
                server.Terminate();
            }
        }

        [Fact]
        public void QuotesAndBackslashesStayInsideTheirJsonFields()
        {
            // Quotes and a backslash. JsonFields throws on malformed JSON, so a field left
            // unescaped fails the test before any value is compared.
            const string text = "say \"hi\" C:\\dir";
            TestConfig cfg = new TestConfig();

            FTPProfile ftpOld = new FTPProfile("Ftp1");
            FTPProfile ftpNew = new FTPProfile("Ftp1") { Host = "ftp.example", User = text, Password = text, Folder = text };
            Dictionary<string, string> ftp = JsonFields(new EditFTPProfileCommand(cfg, ftpOld, ftpNew).HTTPPostData);
            Assert.Equal(text, ftp["userName"]);
            Assert.Equal(text, ftp["password"]);
            Assert.Equal(text, ftp["ftpFolder"]);

            SMTPProfile smtpOld = new SMTPProfile("Mail1");
            SMTPProfile smtpNew = new SMTPProfile("Mail1") { SMTPHost = "smtp.example", SMTPUsername = text, SMTPPassword = text, SMTPFromAddr = "a@example.com", SMTPToAddr = "b@example.com" };
            Dictionary<string, string> smtp = JsonFields(new EditSMTPProfileCommand(cfg, smtpOld, smtpNew).HTTPPostData);
            Assert.Equal(text, smtp["userName"]);
            Assert.Equal(text, smtp["password"]);

            LogSettingsBase trace = new LogSettingsBase("SYSTEM");
            trace.SMTPSettings = new SMTPSettings("Mail1") { SMTPSubject = text, SMTPMessagePrefix = "line1\nline2" };
            Dictionary<string, string> export = JsonFields(new EditLogSettingsCommand(cfg.ConfigVersion, trace).GetHTTPMultiPostData(2));
            Assert.Equal(text, export["smtpMailSubject"]);
            // A newline in the message prefix must come back as the same two-line text.
            Assert.Equal("line1\nline2", export["smtpMailContent"]);

            FTPSettings test = new FTPSettings("Ftp1");
            test.Profile = ftpNew;
            // Validation takes the user name from the settings' FTP profile, so the escaping must
            // hold there too.
            Dictionary<string, string> validate = JsonFields(new ValidateConnectionSettingsCommand(test).HTTPPostData);
            Assert.Equal(text, validate["userName"]);
        }

        [Fact]
        public void RoleNamesOutsideTheRoleTableDoNotBreakTheSecurityDB()
        {
            SecurityDB db = new SecurityDB();
            db.AddDefaultRoles();
            User u = new User("op");
            // "Imported" matches no role in the table. The user's rights must still come from OT
            // Administrators: EditDevTree is granted and Run is not.
            u.Roles.Add("Imported");
            u.Roles.Add("OT Administrators");
            db.Users[u.Name] = u;
            Assert.True(db.CheckPermission("op", "EditDevTree"));
            Assert.False(db.CheckPermission("op", "Run"));

            // Renaming onto the existing "Administrators" is refused and changes neither role.
            Assert.False(db.RenameRole("IT Administrators", "Administrators", "Administrators", true));
            Assert.Contains("Run", db.Roles["Administrators"].Permissions);
            Assert.Equal("IT Administrators", db.Roles["IT Administrators"].Name);
        }

        [Fact]
        public void DiagnosticRouteThatChangesTheTableNeedsAnAdministrator()
        {
            SecurityDB db = new SecurityDB();
            db.AddDefaultRoles();
            User u = new User("op");
            u.Roles.Add("OT Administrators");
            db.Users[u.Name] = u;
            // Read-only route forms (-n, -v -ee, no arguments) are allowed for OT Administrators;
            // add, delete and flush are not.
            Assert.True(new DiagnosticCommand(new RouteCommandInfo("-n")).CheckPermissions("op", db, null));
            Assert.False(new DiagnosticCommand(new RouteCommandInfo("add -net 10.1.0.0 netmask 255.255.0.0 dev eth0")).CheckPermissions("op", db, null));
            Assert.False(new DiagnosticCommand(new RouteCommandInfo("delete -net 10.1.0.0 netmask 255.255.0.0")).CheckPermissions("op", db, null));
            Assert.False(new DiagnosticCommand(new RouteCommandInfo("flush")).CheckPermissions("op", db, null));
            Assert.True(new DiagnosticCommand(new RouteCommandInfo("-v -ee")).CheckPermissions("op", db, null));
            Assert.True(new DiagnosticCommand(new RouteCommandInfo()).CheckPermissions("op", db, null));
            u.Roles.Add("IT Administrators");
            // Once the user also holds IT Administrators, a "del" route is allowed.
            Assert.True(new DiagnosticCommand(new RouteCommandInfo("del -net 10.1.0.0 netmask 255.255.0.0")).CheckPermissions("op", db, null));
        }

        sealed class TestSecurityMgr : SecurityMgr
        {
            /// <summary>
            /// Save and Load do nothing, so the manager works only on the in-memory database it is
            /// given.
            /// </summary>
            public TestSecurityMgr(SecurityDB db) : base(db) { }
            public override void Save() { }
            public override void Load() { }
        }

        [Fact]
        public void NewPasswordsAreStretchedAndOldSingleHashesStillLogIn()
        {
            byte[] oldSalt = new byte[8];
            byte[] salted = Encoding.UTF8.GetBytes("secret").Concat(oldSalt).ToArray();
            // The old format: one SHA-256 pass over the UTF-8 password followed by an 8-byte salt,
            // both stored as Base64.
            string oldHash = Convert.ToBase64String(new SHA256Managed().ComputeHash(salted));
            SecurityDB db = new SecurityDB();
            db.Users["old"] = new User("old", oldHash, Convert.ToBase64String(oldSalt));
            TestSecurityMgr mgr = new TestSecurityMgr(db);
            Assert.True(mgr.CheckLogin("old", "secret"));

            Assert.True(mgr.AddNewUser("new", "secret"));
            User fresh = db.Users["new"];
            // A new salt string carries a prefix before ':' and the Base64 salt after it.
            byte[] freshSalt = Convert.FromBase64String(fresh.Salt.Substring(fresh.Salt.IndexOf(':') + 1));
            byte[] freshSalted = Encoding.UTF8.GetBytes("secret").Concat(freshSalt).ToArray();
            // A single SHA-256 over password and salt must not give the stored hash, so the new
            // hash is not one plain pass.
            Assert.NotEqual(Convert.ToBase64String(new SHA256Managed().ComputeHash(freshSalted)), fresh.HashedPassword);
            Assert.True(mgr.CheckLogin("new", "secret"));

            Assert.True(mgr.ChangePassword("old", "other"));
            // After ChangePassword, the old user's salt has the same length as a new user's, so
            // the change moved it to the new format.
            Assert.Equal(fresh.Salt.Length, db.Users["old"].Salt.Length);
            Assert.True(mgr.CheckLogin("old", "other"));
            // The previous password no longer logs in.
            Assert.False(mgr.CheckLogin("old", "secret"));
        }

        [Fact]
        public void FileTagAndTimeSettingCommandsNeedAnAutomationOrAdministratorRight()
        {
            SecurityDB db = new SecurityDB();
            db.AddDefaultRoles();
            User it = new User("it");
            it.Roles.Add("IT Administrators");
            db.Users[it.Name] = it;
            User ot = new User("ot");
            ot.Roles.Add("OT Administrators");
            db.Users[ot.Name] = ot;
            TestConfig cfg = new TestConfig();
            SELLELIN.valreNo.CommBase.DeviceModel.DevInst dev = new SELLELIN.valreNo.CommBase.DeviceModel.DevInst(null, "Dev1");
            SELLELIN.valreNo.CommBase.DeviceModel.TagInst speed = new SELLELIN.valreNo.CommBase.DeviceModel.TagInst(dev, "Speed", SELLELIN.valreNo.CommBase.DeviceModel.BinaryDataType.INT16);
            SELLELIN.valreNo.CommBase.DeviceModel.TagInst rate = new SELLELIN.valreNo.CommBase.DeviceModel.TagInst(dev, "Rate", SELLELIN.valreNo.CommBase.DeviceModel.BinaryDataType.INT16);

            // Two file commands, a tag edit and a time-settings rename.
            Command[] commands =
            {
                new CopyFileCommand("EnumTagsDev1.xml", "TagEnumBackup.bak", true),
                new DeleteFileCommand("TagEnumBackup.bak"),
                new EditTagInstCommand(cfg, dev.Path, speed, rate, false),
                new TimeSettingsRenameCommand(cfg.ConfigVersion, dev.Path, @"\Dev2"),
            };
            foreach (Command c in commands)
            {
                // Each command is refused for an IT Administrator and allowed for an OT
                // Administrator.
                Assert.False(c.CheckPermissions("it", db, cfg));
                Assert.True(c.CheckPermissions("ot", db, cfg));
            }
        }
    }
}

/*
 * Checks the EditModel command layer without a network. Commands and replies are exported to XML,
 * reparsed from text by OverTheWire, rebuilt through CommandFactory, and compared with what was
 * sent. Further tests check which permissions the file, tag and time-setting commands require and
 * that file commands stay within the program's base folder. The last test checks that
 * UploadFileHandler recovers from failed uploads when its client refuses every command.
 */
using System;
using System.IO;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Security;
using Xunit;

namespace Program.Tests.EditModelComm
{
    /// <summary>
    /// The command channel carries each command and reply as the XML text of its Export; the other
    /// end rebuilds the class from the Type attribute through CommandFactory.
    /// </summary>
    public class CommandWireTests
    {
        /// <summary>
        /// One factory rebuilds both commands and replies; xUnit makes a new instance of the class
        /// for each test.
        /// </summary>
        private readonly CommandFactory factory = new CommandFactory(new ConfigObjectFactory());

        /// <summary>
        /// Serializing to text and loading into a new document means the rebuilt object shares
        /// nothing with the original but the XML.
        /// </summary>
        private static XmlElement OverTheWire(XmlElement elem)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(elem.OuterXml);
            return doc.DocumentElement;
        }

        [Fact]
        public void CommandAndReplyAreRebuiltFromTheirXml()
        {
            CompositeCommand init = new CompositeCommand();
            init.AddCommand(new GetDeviceIDCommand());
            init.AddCommand(new LoginCommand("admin", "secret"));
            init.CmdId = 7;

            // The rebuilt composite keeps the command id 7, the order of its parts and the login
            // credentials.
            CompositeCommand sent = Assert.IsType<CompositeCommand>(factory.CreateCommand(OverTheWire(init.Export(new XmlDocument()))));
            Assert.Equal(7, sent.CmdId);
            Assert.IsType<GetDeviceIDCommand>(sent.GetCommand(0));
            LoginCommand login = Assert.IsType<LoginCommand>(sent.GetCommand(1));
            Assert.Equal("admin", login.Username);
            Assert.Equal("secret", login.Password);

            Set<Permission> permissions = new Set<Permission>();
            permissions.Add(Permission.EDIT);
            CompositeCommandResponse reply = new CompositeCommandResponse(7);
            reply.AddResponse(new LoginResponse(7, "admin", permissions));

            // A login reply with one permission is rebuilt as a LoginResponse with status
            // LoginSuccessful; its permissions are compared by Name.
            CompositeCommandResponse got = Assert.IsType<CompositeCommandResponse>(factory.CreateCommandResponse(OverTheWire(reply.Export(new XmlDocument()))));
            Assert.Equal(7, got.CmdId);
            Assert.True(got.WasSuccessful());
            LoginResponse loginReply = Assert.IsType<LoginResponse>(got.Responses[0]);
            Assert.Equal(CommandResponse.CommandStatus.LoginSuccessful, loginReply.Status);
            Assert.Contains(loginReply.Permissions, p => p.Name == Permission.EDIT.Name);
        }

        [Fact]
        public void OneFailedPartFailsTheCompositeReply()
        {
            CompositeCommandResponse reply = new CompositeCommandResponse(3);
            reply.AddResponse(new CommandResponse(3, CommandResponse.CommandStatus.GotMode));
            reply.AddResponse(new CommandResponse(3, CommandResponse.CommandStatus.AccessDenied, "no"));

            // Next to a GotMode part, one AccessDenied part turns the rebuilt composite's status
            // into CompositeCommandFailed.
            CommandResponse got = factory.CreateCommandResponse(OverTheWire(reply.Export(new XmlDocument())));
            Assert.Equal(CommandResponse.CommandStatus.CompositeCommandFailed, got.Status);
            Assert.False(got.WasSuccessful());
        }

        [Fact]
        public void FileTagAndTimeSettingCommandsNeedAnAutomationOrAdministratorRight()
        {
            SecurityDB db = new SecurityDB();
            // Three users, each with one permission: EDIT, EDIT_DEVTREE or ADMIN.
            db.Users["editor"] = new User("editor") { Permissions = { Permission.EDIT.Name } };
            db.Users["ot"] = new User("ot") { Permissions = { Permission.EDIT_DEVTREE.Name } };
            db.Users["admin"] = new User("admin") { Permissions = { Permission.ADMIN.Name } };
            Config config = new Config(new ConfigObjectFactory());
            DevInst dev = new DevInst(null, "Dev1");
            TagInst speed = new TagInst(dev, "Speed", BinaryDataType.INT16);

            // The tag list update backs up and removes its file; a tag edit and a device rename change the configuration.
            Command copy = factory.CreateCommand(OverTheWire(new CopyFileCommand("EnumTagsDev1.xml", "TagEnumBackup.bak", true).Export(new XmlDocument())));
            Command delete = factory.CreateCommand(OverTheWire(new DeleteFileCommand("TagEnumBackup.bak").Export(new XmlDocument())));
            Command editTag = factory.CreateCommand(OverTheWire(new EditTagInstCommand(config, dev.Path, speed, new TagInst(dev, "Rate", BinaryDataType.INT16), false).Export(new XmlDocument())));
            Command rename = factory.CreateCommand(OverTheWire(new TimeSettingsRenameCommand(config.ConfigVersion, dev.Path, @"\Dev2").Export(new XmlDocument())));

            // Copy, delete and rename are refused to the EDIT user and allowed to the EDIT_DEVTREE
            // user, checked on their rebuilt forms.
            foreach (Command c in new[] { copy, delete, rename })
            {
                Assert.False(c.CheckPermissions("editor", db, config));
                Assert.True(c.CheckPermissions("ot", db, config));
            }
            // A tag edit that keeps the writeable flag takes any edit right, as creating the tag does.
            Assert.False(editTag.CheckPermissions("viewer", db, config));
            Assert.True(editTag.CheckPermissions("editor", db, config));
            // ADMIN is also enough for both file commands.
            Assert.True(copy.CheckPermissions("admin", db, config));
            Assert.True(delete.CheckPermissions("admin", db, config));
        }

        [Fact]
        public void FileCommandsReachOnlyTheFilesOfTheApplianceFolder()
        {
            string name = "Wire" + Guid.NewGuid().ToString("N") + ".xml";
            // Creates a uniquely named file in the program's base folder, against which the plain
            // names below are expected to resolve. GetTempFileName creates an empty file outside
            // that folder.
            string inside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            string outside = Path.GetTempFileName();
            File.WriteAllText(inside, "<Tags />");
            try
            {
                // The copy creates name.bak next to the file, and the delete removes it again.
                Assert.Equal(CommandResponse.CommandStatus.Success, new CopyFileCommand(name, name + ".bak", true).Execute("ot", null).Status);
                Assert.True(File.Exists(inside + ".bak"));
                Assert.Equal(CommandResponse.CommandStatus.Success, new DeleteFileCommand(name + ".bak").Execute("ot", null).Status);
                Assert.False(File.Exists(inside + ".bak"));

                // A full path names a file outside the folder: it is neither written nor deleted.
                Assert.NotEqual(CommandResponse.CommandStatus.Success, new CopyFileCommand(name, outside, true).Execute("ot", null).Status);
                Assert.NotEqual(CommandResponse.CommandStatus.Success, new DeleteFileCommand(outside).Execute("ot", null).Status);
                // The outside file still exists with length 0, so the copy wrote nothing into it
                // and the delete left it in place.
                Assert.True(File.Exists(outside));
                Assert.Equal(0, new FileInfo(outside).Length);
            }
            finally
            {
                File.Delete(inside);
                File.Delete(inside + ".bak");
                File.Delete(outside);
            }
        }

        [Fact]
        public void UnsolicitedEventCarriesTheWholeCommand()
        {
            UnsolicitedCommandResponse evt = new UnsolicitedCommandResponse(new BFEndpointStatusEvent(@"\Line1\Tcp\Out", EndpointState.Running));

            // The rebuilt reply's Cmd must be a BFEndpointStatusEvent with the same path and
            // state, and with event type StateChanged.
            UnsolicitedCommandResponse got = Assert.IsType<UnsolicitedCommandResponse>(factory.CreateCommandResponse(OverTheWire(evt.Export(new XmlDocument()))));
            BFEndpointStatusEvent status = Assert.IsType<BFEndpointStatusEvent>(got.Cmd);
            Assert.Equal(@"\Line1\Tcp\Out", status.Path);
            Assert.Equal(EndpointEventType.StateChanged, status.EventType);
            Assert.Equal(EndpointState.Running, status.State);
        }

        /// <summary>Answers every command at once with a failure.</summary>
        private sealed class RefusingClient : ICommClient
        {
            public bool Connect() { return true; }
            public void Disconnect() { }
            public CommandResponse SendCommand(Command cmd) { return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Failure); }
            /// <summary>
            /// Calls the callback inside SendCommandAsync and ignores the dispatcher, so a refused
            /// send is finished before the call returns.
            /// </summary>
            public void SendCommandAsync(Command cmd, object contextObj, CommCallback callback, System.Windows.Threading.Dispatcher dispatcher) { callback(SendCommand(cmd), contextObj); }
        }

        [Fact]
        public void AnUploadThatFailsLeavesTheHandlerFreeForTheNextOne()
        {
            UploadFileHandler handler = new UploadFileHandler(new RefusingClient());
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
            // A missing file makes UploadFileAsync throw an IOException or a subclass, and the
            // handler must not be left marked as uploading.
            Assert.ThrowsAny<IOException>(() => handler.UploadFileAsync(missing, ctx => { }, null, null));
            Assert.False(handler.IsUploading, "a file that could not be opened left the handler uploading");

            string file = Path.GetTempFileName();
            try
            {
                // An empty temporary file opens, but the client refuses its chunk. Because the
                // callback runs synchronously, IsUploading can be checked right after the call.
                handler.UploadFileAsync(file, ctx => { }, null, null);
                Assert.False(handler.IsUploading, "a refused chunk left the handler uploading");
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}

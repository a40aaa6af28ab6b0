using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using Program.Tests.CommBase;
using SELLELIN.ApplianceManager.ApplianceNamespace;
using SELLELIN.ApplianceManager.ServiceImplementations;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.AdminComponents.LogSettings;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools.Tasking;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Commands;
using SELLELIN.valreNo.CommBase.DeviceClasses;
using Xunit;

namespace Program.Tests.Plugin
{
    /// <summary>
    /// The log settings screen's save (CombinedLogSettingsViewModel, as LogSettingsComponent builds it): the system log's
    /// edits go over 013's ClientConnection to the appliance stand-in, which applies them (021 RTEditLogSettingsCommand)
    /// and tells its other connections.
    /// </summary>
    public class LogSettingsTests : IClassFixture<ApplianceFixture>
    {
        readonly ApplianceFixture appliance;

        public LogSettingsTests(ApplianceFixture appliance)
        {
            this.appliance = appliance;
        }

        /// <summary>The appliance as the screen and the connection ask it: loaded, its configuration, its connection.</summary>
        class ApplianceStandIn : RealProxy
        {
            public readonly Dictionary<string, object> Answers = new Dictionary<string, object> {
                { "get_IsLoaded", true }, { "get_ReconnectInitiated", false }, { "get_Load", new OperationWithStatusAndData<LoadResult>() } };

            public ApplianceStandIn() : base(typeof(IAppliance))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                return new ReturnMessage(Answers[call.MethodName], null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Runs in an AppDomain of its own, where PresentationFramework (absent under Mono; the export view models hold
        /// WPF FrameworkElements) resolves to the stand-in in stubs/PresentationFramework.
        /// </summary>
        public class Runner : MarshalByRefObject
        {
            public Runner(string standIn)
            {
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                    args.Name.StartsWith("PresentationFramework,") ? Assembly.LoadFrom(standIn) : null;
            }

            /// <returns>How the save ended, then the system log's file count and size the screen holds after it</returns>
            public object[] Save(int port, int numFiles, int fileSize, string logFile)
            {
                // What the Appliance Manager hands the library (ServicesContainer.Create): its file logger, worker tasks.
                typeof(ServicesContainer).GetProperty("Log").SetValue(null, Activator.CreateInstance(typeof(ClientConnection).Assembly
                    .GetType("SELLELIN.ApplianceManager.ServiceImplementations.Logging.FileLogger"), logFile));
                typeof(ServicesContainer).GetProperty("WorkerTasks").SetValue(null, new TaskFactory(TaskScheduler.Default));

                var standIn = new ApplianceStandIn();
                var app = (IAppliance)standIn.GetTransparentProxy();
                var factories = new CommandFactorySet(new List<ICommandFactory> { new CommBaseCommandFactory(new DeviceConfigObjectFactory()) });
                // Built through reflection: the constructor's WPF Dispatcher parameter (null here) is in WindowsBase.
                var comm = (ClientConnection)Activator.CreateInstance(typeof(ClientConnection), app, "127.0.0.1", factories, port, null);
                // The configuration as the appliance starts: version 0, the logs at LogSettingsBase's defaults.
                standIn.Answers["get_Config"] = new EmptyConfig(app) { SystemLogSettings = new LogSettingsBase(LogSettingsBase.SYSTEM_LOG_TYPE),
                    AuditLogSettings = new LogSettingsBase(LogSettingsBase.AUDIT_LOG_TYPE) };
                standIn.Answers["get_Comm"] = comm;
                standIn.Answers["get_CommandFactories"] = factories;
                if (!comm.Connect() || comm.SendCommandAndWait(new LoginCommand("admin", "secret")).Status != CommandResponse.CommandStatus.LoginSuccessful)
                    throw new InvalidOperationException("no connection to the appliance stand-in");
                using (var screen = new CombinedLogSettingsViewModel(app))
                {
                    LogSettingsViewModel system = screen.SystemLogSettings;
                    system.NumLogFiles = numFiles;
                    system.LogFileSize = fileSize;
                    system.Save();
                    var saved = ((OperationWithStatusBase)system.SaveLogOperation).Task;
                    bool done = saved.Wait(20000);
                    comm.Disconnect();
                    return new object[] { !done ? "no answer" : saved.Result.Successful ? "saved" : saved.Result.Detail, system.Model.NumFiles, system.Model.FileSize };
                }
            }
        }

        [Fact]
        public void SavedSystemLogSettingsAreClampedAppliedAndTold()
        {
            List<Command> told = new List<Command>();
            ManualResetEvent received = new ManualResetEvent(false);
            SSLNetCommClient watcher = appliance.Login("operator", "op", (resp, ctx) => { lock (told) told.Add(((UnsolicitedCommandResponse)resp).Cmd); received.Set(); });
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string logFile = Path.GetTempFileName();
            AppDomain domain = AppDomain.CreateDomain("logsettings", null, new AppDomainSetup { ApplicationBase = bin });
            try
            {
                var runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName, false, BindingFlags.Default,
                    null, new object[] { Path.GetFullPath(Path.Combine(bin, "../../../../stubs/PresentationFramework/bin/Debug/PresentationFramework.dll")) }, null, null);

                // 1 file of 15 MB is out of range: the screen clamps it to 2 files of 10 MB.
                Assert.Equal(new object[] { "saved", 2, 10 }, runner.Save(appliance.Port, 1, 15, logFile));
                Assert.True(received.WaitOne(10000));
                lock (told)
                {
                    LogSettingsBase settings = Assert.IsType<EditLogSettingsCommand>(Assert.Single(told)).LogSettings;
                    Assert.Equal(new object[] { "SYSTEM", 2, 10 }, new object[] { settings.Type, settings.NumFiles, settings.FileSize });
                }
            }
            finally
            {
                AppDomain.Unload(domain);
                watcher.Disconnect();
                File.Delete(logFile);
            }
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using Program.Tests.CommBase;
using SELLELIN.ApplianceManager.ApplianceNamespace;
using SELLELIN.ApplianceManager.ServiceImplementations;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.Tasking;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Commands;
using SELLELIN.valreNo.CommBase.DeviceClasses;
using Xunit;

namespace Program.Tests.Plugin
{
    /// <summary>
    /// What the admin screens stand on: an appliance (IAppliance) answering Comm (013's own ClientConnection, logged in
    /// to the appliance stand-in of ApplianceFixture), Config (013 EmptyConfig), IsLoaded, Load; the services the Appliance
    /// Manager hands the library; an AppDomain where PresentationFramework resolves to stubs/PresentationFramework.
    /// </summary>
    public static class PluginHarness
    {
        /// <summary>The appliance as the screen and the connection ask it; answers are added under the member's name.</summary>
        public class ApplianceStandIn : RealProxy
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
        /// Runs in the screens' AppDomain (ScreenDomain; the view models name WPF types, absent under Mono); a test's runner
        /// derives from it and drives the screen's view model on App.
        /// </summary>
        public class Runner : MarshalByRefObject
        {
            static bool resolving;
            protected ApplianceStandIn StandIn;
            protected IAppliance App;
            protected ClientConnection Comm;

            public Runner(string standIn)
            {
                if (!resolving)
                    AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                        args.Name.StartsWith("PresentationFramework,") ? Assembly.LoadFrom(standIn) : null;
                resolving = true;
            }

            public void Connect(int port, string logFile)
            {
                // What the Appliance Manager hands the library (ServicesContainer.Create): its file logger, session, worker tasks.
                typeof(ServicesContainer).GetProperty("Log").SetValue(null, Activator.CreateInstance(typeof(ClientConnection).Assembly
                    .GetType("SELLELIN.ApplianceManager.ServiceImplementations.Logging.FileLogger"), logFile));
                typeof(ServicesContainer).GetProperty("WorkerTasks").SetValue(null, new TaskFactory(TaskScheduler.Default));
                var session = new Session();
                session.Login("admin", "secret");
                typeof(ServicesContainer).GetProperty("Session").SetValue(null, session);

                StandIn = new ApplianceStandIn();
                App = (IAppliance)StandIn.GetTransparentProxy();
                var factories = new CommandFactorySet(new List<ICommandFactory> { new CommBaseCommandFactory(new DeviceConfigObjectFactory()) });
                // Built through reflection: the constructor's WPF Dispatcher parameter (null here) is in WindowsBase.
                Comm = (ClientConnection)Activator.CreateInstance(typeof(ClientConnection), App, "127.0.0.1", factories, port, null);
                // The configuration as the appliance starts: version 0, the logs at LogSettingsBase's defaults.
                StandIn.Answers["get_Config"] = new EmptyConfig(App) { SystemLogSettings = new LogSettingsBase(LogSettingsBase.SYSTEM_LOG_TYPE),
                    AuditLogSettings = new LogSettingsBase(LogSettingsBase.AUDIT_LOG_TYPE) };
                StandIn.Answers["get_Comm"] = Comm;
                StandIn.Answers["get_CommandFactories"] = factories;
                var login = Comm.Connect() ? Comm.SendCommandAndWait(new LoginCommand("admin", "secret")) as LoginResponse : null;
                if (login == null)
                    throw new InvalidOperationException("no connection to the appliance stand-in");
                // What the appliance's connect and load take from the answers (013 Appliance.DoConnect, load): identity,
                // granted permissions, system limits (which the name validators read).
                var security = new ApplianceSecurity();
                security.Authorize(login.Permissions);
                StandIn.Answers["get_Security"] = security;
                var id = (GetDeviceIDResponse)Comm.SendCommandAndWait(new GetGenericDeviceIDCommand());
                var description = new ApplianceDescription();
                description.Initialize(id);
                StandIn.Answers["get_Description"] = description;
                StandIn.Answers["get_Name"] = id.ComputerName;
                StandIn.Answers["get_SerialNum"] = id.DeviceID.SerialNum;
                StandIn.Answers["get_ApplianceVersion"] = new Version(((GetApplianceTypeResponse)Comm.SendCommandAndWait(new GetApplianceTypeCommand())).ApplianceVersion);
                SystemLimits.Instance = ((GetSystemLimitsResponse)Comm.SendCommandAndWait(new GetSystemLimitsCommand())).SysLimits;
            }

            public void Disconnect()
            {
                if (Comm != null)
                    Comm.Disconnect();
            }

            /// <returns>How the operation the screen started ended: "saved", its detail, or "no answer" after 20 s</returns>
            protected static string Outcome(IOperation operation)
            {
                Task<StatusResult> task = ((OperationWithStatusBase)operation).Task;
                return !task.Wait(20000) ? "no answer" : task.Result.Successful ? "saved" : task.Result.Detail;
            }
        }

        /// <summary>A runner of type <typeparamref name="TRunner"/> in the screens' AppDomain, not connected.</summary>
        public static TRunner Create<TRunner>(ScreenDomain screens) where TRunner : Runner
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            return (TRunner)screens.Domain.CreateInstanceAndUnwrap(typeof(TRunner).Assembly.FullName, typeof(TRunner).FullName, false, BindingFlags.Default,
                null, new object[] { Path.GetFullPath(Path.Combine(bin, "../../../../stubs/PresentationFramework/bin/Debug/PresentationFramework.dll")) }, null, null);
        }

        /// <summary>Runs <paramref name="job"/> on a connected runner of type <typeparamref name="TRunner"/> in the screens'
        /// AppDomain, then disconnects it.</summary>
        public static TResult Run<TRunner, TResult>(ScreenDomain screens, ApplianceFixture appliance, Func<TRunner, TResult> job) where TRunner : Runner
        {
            string logFile = Path.GetTempFileName();
            try
            {
                var runner = Create<TRunner>(screens);
                try
                {
                    runner.Connect(appliance.Port, logFile);
                    return job(runner);
                }
                finally
                {
                    runner.Disconnect();
                }
            }
            finally
            {
                File.Delete(logFile);
            }
        }

        /// <summary>
        /// The one AppDomain the screen tests' runners share, where PresentationFramework resolves to the stand-in in
        /// stubs/PresentationFramework; unloaded after the last of them. With a domain per test, Mono 6.8 was seen to abort
        /// the test host in a later domain's view model code (class.c assertion in mono_class_from_mono_type_internal).
        /// </summary>
        public sealed class ScreenDomain : IDisposable
        {
            public readonly AppDomain Domain = AppDomain.CreateDomain("plugin screens", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });

            public void Dispose()
            {
                AppDomain.Unload(Domain);
            }
        }

        [CollectionDefinition("Plugin screens")]
        public class Screens : ICollectionFixture<ScreenDomain>
        {
        }

        /// <summary>A second connection (user operator) and the commands the appliance tells it.</summary>
        public sealed class Watcher : IDisposable
        {
            readonly BlockingCollection<Command> told = new BlockingCollection<Command>();
            readonly SSLNetCommClient client;

            public Watcher(ApplianceFixture appliance)
            {
                client = appliance.Login("operator", "op", (resp, ctx) => told.Add(((UnsolicitedCommandResponse)resp).Cmd));
            }

            /// <summary>The next command told, waited for up to 10 s.</summary>
            public Command Next()
            {
                Command cmd;
                Assert.True(told.TryTake(out cmd, 10000), "the other connection was told nothing");
                return cmd;
            }

            public void Dispose()
            {
                client.Disconnect();
            }
        }
    }
}

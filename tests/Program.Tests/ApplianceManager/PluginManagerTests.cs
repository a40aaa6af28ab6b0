using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Program.Tests.Consoles;
using SELLELIN.ApplianceManager.ServiceImplementations;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Plugin;
using SELLELIN.Tools.ProgressNamespace;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Commands;
using SELLELIN.valreNo.CommBase.Commands.Files;
using SELLELIN.valreNo.CommBase.DeviceClasses;
using Xunit;

namespace Program.Tests.ApplianceManager
{
    /// <summary>
    /// 013's PluginManager downloads the plug-in the appliance stand-in offers (stubs/AppliancePlugin, plugin.dll) over
    /// 013's own ClientConnection and loads it from its plug-in folder.
    /// </summary>
    public class PluginManagerTests : IDisposable
    {
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "appmgr-appliance-" + Guid.NewGuid().ToString("N"));
        readonly string pluginDir = Path.Combine(Path.GetTempPath(), "appmgr-plugins-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Walks up from the test's base directory to the first folder holding Program.sln and
        /// joins the parts under it, so Repo("stubs", "X") gives that folder's stubs/X.
        /// </summary>
        static string Repo(params string[] path)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Program.sln")))
                dir = dir.Parent;
            return Path.Combine(new[] { dir.FullName }.Concat(path).ToArray());
        }

        static IPluginManager NewPluginManager(string path)
        {
            // Looked up by full name in the assembly that holds Serializer and built with the
            // plug-in folder as its only constructor argument; the tests show that building it is
            // already enough to prune that folder.
            var type = typeof(Serializer).Assembly.GetType("SELLELIN.ApplianceManager.ServiceImplementations.PluginManager");
            return (IPluginManager)Activator.CreateInstance(type, path);
        }

        /// <summary>The appliance as PluginManager asks it: its type and its command connection.</summary>
        class ApplianceStandIn : RealProxy
        {
            public IComm Comm;

            public ApplianceStandIn() : base(typeof(IAppliance))
            {
            }

            /// <summary>
            /// Only the ApplianceType and Comm getters are answered; any other member PluginManager
            /// touches throws NotSupportedException back into the calling test.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result;
                if (call.MethodName == "get_ApplianceType")
                    result = "eATM";
                else if (call.MethodName == "get_Comm")
                    result = Comm;
                else
                    throw new NotSupportedException(call.MethodName);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Runs in an AppDomain of its own, where PresentationFramework (WPF, absent under Mono; every plug-in's base
        /// class has a field of its Control type) resolves to the stand-in in stubs/PresentationFramework.
        /// </summary>
        public class Runner : MarshalByRefObject
        {
            public Runner(string presentationFramework)
            {
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                    args.Name.StartsWith("PresentationFramework,") ? Assembly.LoadFrom(presentationFramework) : null;
            }

            static int FreePort()
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return port;
            }

            /// <summary>Returns the found plug-in's type and version, and the file it was loaded from.</summary>
            public string[] DownloadAndLoad(string dataDir, string pluginDir)
            {
                int port = FreePort();
                // Two free ports are drawn, and the first is the one the ClientConnection below
                // connects to; admin:secret matches the credentials the LoginCommand sends.
                using (var appliance = new ConsoleProgram("Appliance.exe", "command 127.0.0.1 " + port + " " + FreePort() + " \"" + dataDir + "\" admin:secret"))
                {
                    if (!appliance.WaitFor("listening"))
                        throw new InvalidOperationException(appliance.Output);
                    ConsoleProgram.TrustCertificateAuthority(dataDir);

                    var standIn = new ApplianceStandIn();
                    var app = (IAppliance)standIn.GetTransparentProxy();
                    var factories = new CommandFactorySet(new List<ICommandFactory> { new CommBaseCommandFactory(new DeviceConfigObjectFactory()) });
                    // Built through reflection: the constructor's WPF Dispatcher parameter (null here) is in WindowsBase.
                    var comm = (ClientConnection)Activator.CreateInstance(typeof(ClientConnection), app, "127.0.0.1", factories, port, null);
                    // Set only after the connection exists, because ClientConnection takes the
                    // appliance proxy in its constructor; PluginManager later reaches the
                    // connection through get_Comm.
                    standIn.Comm = comm;
                    // The login is sent only if Connect succeeded; either failure aborts with the
                    // same message.
                    if (!comm.Connect() || comm.SendCommandAndWait(new LoginCommand("admin", "secret")).Status != CommandResponse.CommandStatus.LoginSuccessful)
                        throw new InvalidOperationException("no connection to the appliance stand-in");
                    var info = (GetPluginInfoResponse)comm.SendCommandAndWait(new GetPluginInfoCommand());

                    IPluginManager plugins = NewPluginManager(pluginDir);
                    // No plug-in may be found before UpdatePlugin, so the one found afterwards
                    // must come from the download.
                    if (plugins.LocatePlugin("eATM", info.PluginVersion) != null)
                        throw new InvalidOperationException("a plug-in before the download");
                    if (!plugins.UpdatePlugin(app, info, CancellationToken.None, new Progress<SequentialFileProgress>()))
                        throw new InvalidOperationException("no download");
                    IPlugin1 plugin = plugins.LocatePlugin("eATM", info.PluginVersion);
                    if (plugins.LocatePlugin("cATM", info.PluginVersion) != null)
                        throw new InvalidOperationException("a plug-in for another appliance type");
                    // Only strings cross back to the test's AppDomain, while the plug-in object
                    // and its assembly stay in this domain, which the test unloads. Index 0 is the
                    // type name, 1 the loaded version, 2 the offered version and 3 the file in the
                    // plug-in's folder.
                    return new[] { plugin.GetType().FullName, plugin.Version.ToString(), info.PluginVersion.ToString(),
                        Path.Combine(plugins.GetPluginFolder(plugin), "plugin.dll") };
                }
            }
        }

        [Fact]
        public void PluginDownloadedFromTheApplianceIsFoundAndLoaded()
        {
            // The stand-in offers the plug-in it finds in its data folder.
            string standInPlugin = Repo("stubs", "AppliancePlugin", "bin", "Debug", "plugin.dll");
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(dataDir);
            File.Copy(standInPlugin, Path.Combine(dataDir, "plugin.dll"));

            // A fresh domain with the test's bin folder as its base, so the resolver and the
            // loaded plug-in assembly go away with AppDomain.Unload in the finally block.
            AppDomain domain = AppDomain.CreateDomain("plugin", null, new AppDomainSetup { ApplicationBase = bin });
            try
            {
                var runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName, false,
                    BindingFlags.Default, null, new object[] { Repo("stubs", "PresentationFramework", "bin", "Debug", "PresentationFramework.dll") }, null, null);
                string[] found = runner.DownloadAndLoad(dataDir, pluginDir);

                Assert.Equal("AppliancePlugin.StandInPlugin", found[0]);
                Assert.Equal(found[2], found[1]);
                // The byte-for-byte comparison shows that the file in the plug-in folder is the
                // one the appliance offered.
                Assert.Equal(File.ReadAllBytes(standInPlugin), File.ReadAllBytes(found[3]));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void LoadKeepsOnlyTheNewestBuildOfEachPluginVersion()
        {
            // Folder names carry a type and three version numbers, and for each type and first two
            // numbers only the highest third number stays. Here eATM 4.1.0 goes because of 4.1.2,
            // while eATM 4.0.5 and cATM 4.1.1 have no rival and stay.
            foreach (var name in new[] { "eATM_Plugin_4_1_0", "eATM_Plugin_4_1_2", "eATM_Plugin_4_0_5", "cATM_Plugin_4_1_1" })
                Directory.CreateDirectory(Path.Combine(pluginDir, name));

            // Only the constructor runs; the pruning checked below happens there.
            NewPluginManager(pluginDir);

            Assert.Equal(new[] { "cATM_Plugin_4_1_1", "eATM_Plugin_4_0_5", "eATM_Plugin_4_1_2" },
                Directory.GetDirectories(pluginDir).Select(Path.GetFileName).OrderBy(name => name));
        }

        [Fact]
        public void CancelledDownloadOfANewerBuildLeavesTheOlderBuildInPlace()
        {
            Directory.CreateDirectory(Path.Combine(pluginDir, "eATM_Plugin_4_1_1"));
            IPluginManager plugins = NewPluginManager(pluginDir);
            var app = (IAppliance)new ApplianceStandIn().GetTransparentProxy();
            // Offers 4.1.2, a newer build of the existing 4.1.1, with a token that is already
            // cancelled, so UpdatePlugin must throw OperationCanceledException.
            var info = new GetPluginInfoResponse(1, "1", new Version(4, 1, 2), new FileDetails("plugin.dll", DateTime.Now, 1024), new FileDetails[0]);

            Assert.Throws<OperationCanceledException>(() =>
                plugins.UpdatePlugin(app, info, new CancellationToken(true), new Progress<SequentialFileProgress>()));

            // The next start keeps the newest build of each version: that must be the older one, not the broken download.
            NewPluginManager(pluginDir);
            Assert.Equal(new[] { "eATM_Plugin_4_1_1" }, Directory.GetDirectories(pluginDir).Select(Path.GetFileName));
        }

        public void Dispose()
        {
            foreach (var dir in new[] { dataDir, pluginDir })
            {
                // Errors are ignored so that a failure on one folder does not skip the other; a
                // folder that a test never created raises DirectoryNotFoundException, which is an
                // IOException.
                try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }
}

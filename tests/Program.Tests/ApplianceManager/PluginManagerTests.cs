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
    /// 013's PluginManager and its plug-in folder.
    /// </summary>
    public class PluginManagerTests : IDisposable
    {
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "appmgr-appliance-" + Guid.NewGuid().ToString("N"));
        readonly string pluginDir = Path.Combine(Path.GetTempPath(), "appmgr-plugins-" + Guid.NewGuid().ToString("N"));

        static string Repo(params string[] path)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Program.sln")))
                dir = dir.Parent;
            return Path.Combine(new[] { dir.FullName }.Concat(path).ToArray());
        }

        static IPluginManager NewPluginManager(string path)
        {
            var type = typeof(Serializer).Assembly.GetType("SELLELIN.ApplianceManager.ServiceImplementations.PluginManager");
            return (IPluginManager)Activator.CreateInstance(type, path);
        }

        [Fact]
        public void LoadKeepsOnlyTheNewestBuildOfEachPluginVersion()
        {
            foreach (var name in new[] { "eATM_Plugin_4_1_0", "eATM_Plugin_4_1_2", "eATM_Plugin_4_0_5", "cATM_Plugin_4_1_1" })
                Directory.CreateDirectory(Path.Combine(pluginDir, name));

            NewPluginManager(pluginDir);

            Assert.Equal(new[] { "cATM_Plugin_4_1_1", "eATM_Plugin_4_0_5", "eATM_Plugin_4_1_2" },
                Directory.GetDirectories(pluginDir).Select(Path.GetFileName).OrderBy(name => name));
        }

        public void Dispose()
        {
            foreach (var dir in new[] { dataDir, pluginDir })
            {
                try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }
}

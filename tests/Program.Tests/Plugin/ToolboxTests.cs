using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SELLELIN.ApplianceManager.ApplianceNamespace;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Plugin;
using SELLELIN.AppliancePluginLibrary.Toolbox;
using SELLELIN.valreNo.CommBase.Security;
using Xunit;

namespace Program.Tests.Plugin
{
    /// <summary>
    /// The plug-in's toolbox (017 PluginLevel5) for a user the appliance granted RUN only, no EDIT: the tools 013's
    /// ToolboxControl lists (CreateToolData reads each one's Name).
    /// </summary>
    [Collection("Plugin screens")]
    public class ToolboxTests
    {
        readonly PluginHarness.ScreenDomain screens;

        public ToolboxTests(PluginHarness.ScreenDomain screens)
        {
            this.screens = screens;
        }

        public class Runner : PluginHarness.Runner
        {
            public Runner(string standIn) : base(standIn)
            {
            }

            /// <returns>The tools of the toolbox as OnLoad builds it for a user granted RUN only, less the categories'
            /// icons (WPF images), of the plug-in the appliance stand-in hands out (stubs/AppliancePlugin)</returns>
            public string[] ToolsOfRunOnlyUser(string pluginFile)
            {
                var security = new ApplianceSecurity();
                security.Authorize(new[] { Permission.RUN });
                var appliance = new PluginHarness.ApplianceStandIn();
                appliance.Answers["get_Security"] = security;
                var plugin = (PluginLevel5)Activator.CreateInstance(Assembly.LoadFrom(pluginFile).GetType("AppliancePlugin.StandInPlugin"));
                plugin.Appliance = (IAppliance)appliance.GetTransparentProxy();
                const BindingFlags own = BindingFlags.NonPublic | BindingFlags.Instance;
                foreach (string category in new[] { "m_configTools", "m_diagnosticTools" })
                    typeof(PluginLevel5).GetField(category, own).SetValue(plugin, new GenericToolCategory());
                foreach (string step in new[] { "LoadSystemLogTool", "LoadAuditLogTool", "LoadNetworkDiagnosticTool", "LoadTools" })
                    typeof(PluginLevel5).GetMethod(step, own).Invoke(plugin, null);
                return plugin.Tools.SelectMany(category => category.Tools).Select(tool => tool == null ? "(null)" : tool.Name).ToArray();
            }
        }

        [Fact]
        public void UserWithoutEditGetsTheDiagnosticToolsOnly()
        {
            Assert.Equal(new[] { "System Log", "Audit Log", "Network Diagnostics" }, PluginHarness.Create<Runner>(screens)
                .ToolsOfRunOnlyUser(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/AppliancePlugin/bin/Debug/plugin.dll"))));
        }
    }
}

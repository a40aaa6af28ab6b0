using Program.Tests.CommBase;
using SELLELIN.AppliancePluginLibrary.AdminComponents.LogSettings;
using SELLELIN.valreNo.CommBase;
using Xunit;

namespace Program.Tests.Plugin
{
    /// <summary>
    /// The log settings screen's save (CombinedLogSettingsViewModel, as LogSettingsComponent builds it): the system log's
    /// edits go over 013's ClientConnection to the appliance stand-in, which applies them (021 RTEditLogSettingsCommand)
    /// and tells its other connections.
    /// </summary>
    [Collection("Plugin screens")]
    public class LogSettingsTests : IClassFixture<ApplianceFixture>
    {
        readonly PluginHarness.ScreenDomain screens;
        readonly ApplianceFixture appliance;

        public LogSettingsTests(PluginHarness.ScreenDomain screens, ApplianceFixture appliance)
        {
            this.screens = screens;
            this.appliance = appliance;
        }

        public class Runner : PluginHarness.Runner
        {
            public Runner(string standIn) : base(standIn)
            {
            }

            /// <returns>How the save ended, then the system log's file count and size the screen holds after it</returns>
            public object[] Save(int numFiles, int fileSize)
            {
                using (var screen = new CombinedLogSettingsViewModel(App))
                {
                    LogSettingsViewModel system = screen.SystemLogSettings;
                    system.NumLogFiles = numFiles;
                    system.LogFileSize = fileSize;
                    system.Save();
                    return new object[] { Outcome(system.SaveLogOperation), system.Model.NumFiles, system.Model.FileSize };
                }
            }
        }

        [Fact]
        public void SavedSystemLogSettingsAreClampedAppliedAndTold()
        {
            using (var watcher = new PluginHarness.Watcher(appliance))
            {
                // 1 file of 15 MB is out of range: the screen clamps it to 2 files of 10 MB.
                Assert.Equal(new object[] { "saved", 2, 10 }, PluginHarness.Run(screens, appliance, (Runner r) => r.Save(1, 15)));
                LogSettingsBase settings = Assert.IsType<EditLogSettingsCommand>(watcher.Next()).LogSettings;
                Assert.Equal(new object[] { "SYSTEM", 2, 10 }, new object[] { settings.Type, settings.NumFiles, settings.FileSize });
            }
        }
    }
}

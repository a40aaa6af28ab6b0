using System;
using Program.Tests.CommBase;
using SELLELIN.AppliancePluginLibrary.AdminComponents;
using SELLELIN.valreNo.CommBase;
using Xunit;

namespace Program.Tests.Plugin
{
    /// <summary>
    /// The general information screen's save (GeneralInfoViewModel.Save): the edited description, location and contact
    /// go to the appliance stand-in, which applies them (021 EditGeneralInfoCommand) and tells its other connections.
    /// </summary>
    [Collection("Plugin screens")]
    public class GeneralInfoTests : IClassFixture<ApplianceFixture>
    {
        readonly PluginHarness.ScreenDomain screens;
        readonly ApplianceFixture appliance;

        public GeneralInfoTests(PluginHarness.ScreenDomain screens, ApplianceFixture appliance)
        {
            this.screens = screens;
            this.appliance = appliance;
        }

        public class Runner : PluginHarness.Runner
        {
            public Runner(string standIn) : base(standIn)
            {
            }

            /// <returns>How the save ended, then the location the screen's model holds after it</returns>
            public object[] Save()
            {
                // The general information as the configuration loaded from the appliance holds it.
                App.Config.GeneralInfo = new GeneralInfo(App.Name, "", "", "");
                using (var screen = new GeneralInfoViewModel(App))
                {
                    screen.Description = "line controller";
                    screen.Location = "hall 2";
                    screen.Contact = "ops@example.com";
                    screen.Save();
                    return new object[] { Outcome(screen.SaveChanges), screen.Model.Location };
                }
            }
        }

        [Fact]
        public void SavedInformationIsAppliedOnTheApplianceAndTold()
        {
            using (var watcher = new PluginHarness.Watcher(appliance))
            {
                Assert.Equal(new object[] { "saved", "hall 2" }, PluginHarness.Run(screens, appliance, (Runner r) => r.Save()));
                GeneralInfo told = Assert.IsType<EditGeneralInfoCommand>(watcher.Next()).Info;
                Assert.Equal(new object[] { Environment.MachineName, "line controller", "hall 2", "ops@example.com" }, new object[] { told.Name, told.Description, told.Location, told.Contact });
            }
        }
    }
}

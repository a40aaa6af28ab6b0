using System.Linq;
using System.Threading;
using Program.Tests.CommBase;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Profiles;
using SELLELIN.valreNo.CommBase;
using Xunit;

namespace Program.Tests.Plugin
{
    /// <summary>
    /// The SMTP profile manager (SMTPProfileManagerView: New Profile, then Save): the profile's create command goes to the
    /// appliance stand-in, which adds it to its configuration (021 CreateSMTPProfileCommand) and tells its other connections.
    /// </summary>
    [Collection("Plugin screens")]
    public class SmtpProfileTests : IClassFixture<ApplianceFixture>
    {
        readonly PluginHarness.ScreenDomain screens;
        readonly ApplianceFixture appliance;

        public SmtpProfileTests(PluginHarness.ScreenDomain screens, ApplianceFixture appliance)
        {
            this.screens = screens;
            this.appliance = appliance;
        }

        public class Runner : PluginHarness.Runner
        {
            public Runner(string standIn) : base(standIn)
            {
            }

            /// <returns>How the save ended, then the profiles of the configuration the screen holds</returns>
            public object[] CreateAndSave()
            {
                // Save ends on the screen's thread (TaskScheduler.FromCurrentSynchronizationContext).
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
                var manager = new SMTPProfileManagerViewModel(App) { Model = App.Config };
                manager.Create();
                SMTPProfileViewModel profile = manager.SelectedProfile;
                profile.Model.SMTPHost = "mail.example.com";
                profile.Port = "25";
                profile.Model.SMTPFromAddr = "appliance@example.com";
                profile.Model.SMTPToAddr = "ops@example.com";
                profile.Save();
                return new object[] { Outcome(profile.SMTPEditOperation), string.Join(",", App.Config.SMTPProfiles.Select(p => p.Name)) };
            }
        }

        [Fact]
        public void CreatedProfileIsAddedOnTheApplianceAndTold()
        {
            using (var watcher = new PluginHarness.Watcher(appliance))
            {
                Assert.Equal(new object[] { "saved", "Profile" }, PluginHarness.Run(screens, appliance, (Runner r) => r.CreateAndSave()));
                SMTPProfile told = Assert.IsType<CreateSMTPProfileCommand>(watcher.Next()).SMTPProfile;
                Assert.Equal(new object[] { "Profile", "mail.example.com", 25 }, new object[] { told.Name, told.SMTPHost, told.SMTPPort });
            }
        }
    }
}

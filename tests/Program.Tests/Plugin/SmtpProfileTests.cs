using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Program.Tests.CommBase;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Profiles;
using SELLELIN.AppliancePluginLibrary.Appliance;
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

            /// <summary>Holds the tasks queued to it until RunAll runs them in their order.</summary>
            class HeldScheduler : TaskScheduler
            {
                readonly List<Task> held = new List<Task>();

                protected override void QueueTask(Task task)
                {
                    held.Add(task);
                }

                protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
                {
                    return false;
                }

                protected override IEnumerable<Task> GetScheduledTasks()
                {
                    return held.ToArray();
                }

                public void RunAll()
                {
                    foreach (Task task in held.ToArray())
                        TryExecuteTask(task);
                }
            }

            /// <returns>
            /// The commands generated when the profile screens' edit operation (EditCommandOperation, and its form with an
            /// argument) is asked to create and at once to delete, the runs starting only after both calls
            /// </returns>
            public string CreateThenDelete()
            {
                var held = new HeldScheduler();
                var generated = new List<string>();
                Func<string, EditCommand> generate = kind => { generated.Add(kind); return null; };
                typeof(ServicesContainer).GetProperty("WorkerTasks").SetValue(null, new TaskFactory(held));
                var plain = new EditCommandOperation(this, App.Comm, null, () => generate("create"), () => generate("edit"), () => generate("delete"));
                var withArg = new EditCommandOperation<string>(this, App.Comm, null, p => generate("create " + p), p => generate("edit " + p), p => generate("delete " + p));
                plain.Create();
                plain.Delete();
                withArg.Create("Profile");
                withArg.Delete("Profile");
                held.RunAll();
                return string.Join(",", generated);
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

        [Fact]
        public void DeleteCalledBeforeThePendingCreateRunsLeavesThatRunACreate()
        {
            Assert.Equal("create,delete,create Profile,delete Profile", PluginHarness.Run(screens, appliance, (Runner r) => r.CreateThenDelete()));
        }
    }
}

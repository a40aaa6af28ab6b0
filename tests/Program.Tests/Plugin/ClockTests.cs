using System;
using System.Globalization;
using System.Threading;
using Program.Tests.CommBase;
using SELLELIN.AppliancePluginLibrary.AdminComponents.ClockSyncSettings;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Commands.System;
using Xunit;

namespace Program.Tests.Plugin
{
    /// <summary>
    /// The clock screen's set time (TimeAdminViewModel.SetApplianceTime): the time entered goes to the appliance stand-in
    /// as a SetTimeCommand, which it answers and tells its other connections; the screen then shows that time.
    /// </summary>
    [Collection("Plugin screens")]
    public class ClockTests : IClassFixture<ApplianceFixture>
    {
        readonly PluginHarness.ScreenDomain screens;
        readonly ApplianceFixture appliance;

        public ClockTests(PluginHarness.ScreenDomain screens, ApplianceFixture appliance)
        {
            this.screens = screens;
            this.appliance = appliance;
        }

        public class Runner : PluginHarness.Runner
        {
            public Runner(string standIn) : base(standIn)
            {
            }

            /// <returns>Whether the screen reports the time set (or its error), then the appliance time it shows</returns>
            public object[] SetTime(DateTime time)
            {
                // The appliance's status as its status poll fills it; zone and DST before the zone list has come.
                var status = new ApplianceStatus();
                status.UpdateApplianceStatus((GetModuleStatusResponse)Comm.SendCommandAndWait(new GetModuleStatusCommand()));
                StandIn.Answers["get_Status"] = status;
                StandIn.Answers["get_CurrentTimezone"] = null;
                StandIn.Answers["get_DST"] = false;
                using (var screen = new TimeAdminViewModel(App))
                using (var ended = new ManualResetEvent(false))
                {
                    // The answer's handling ends with the time shown, or with the error message.
                    status.PropertyChanged += (s, e) => { if (e.PropertyName == "CurrentTime") ended.Set(); };
                    screen.PropertyChanged += (s, e) => { if (e.PropertyName == "SetTimeErrorMessage" && screen.SetTimeErrorMessage != null) ended.Set(); };
                    DateTimeFormatInfo format = CultureInfo.CurrentUICulture.DateTimeFormat;
                    screen.SetYear = time.Year;
                    screen.SetMonth = format.GetMonthName(time.Month);
                    screen.SetDay = time.Day;
                    screen.SetHour = int.Parse(time.ToString("%h", format));
                    screen.SetMinute = time.Minute;
                    screen.SetMeridiem = time.ToString("tt", format);
                    screen.SetApplianceTime();
                    if (!ended.WaitOne(20000))
                        return new object[] { "no answer" };
                    return new object[] { screen.SetTimeWasSuccessful ? "set" : screen.SetTimeErrorMessage, screen.Model.CurrentTime };
                }
            }

            /// <returns>Whether the screen reports an error, then whether it still shows itself busy</returns>
            public object[] SetDayPastMonthEnd()
            {
                var status = new ApplianceStatus();
                status.UpdateApplianceStatus((GetModuleStatusResponse)Comm.SendCommandAndWait(new GetModuleStatusCommand()));
                StandIn.Answers["get_Status"] = status;
                using (var screen = new TimeAdminViewModel(App))
                {
                    // Day 31 is picked in January, then the month is switched to April.
                    DateTimeFormatInfo format = CultureInfo.CurrentUICulture.DateTimeFormat;
                    screen.SetYear = 2030;
                    screen.SetMonth = format.GetMonthName(1);
                    screen.SetDay = 31;
                    screen.SetMonth = format.GetMonthName(4);
                    screen.SetApplianceTime();
                    return new object[] { screen.SetTimeHasError, screen.IsSettingTime };
                }
            }
        }

        [Fact]
        public void TimeSetIsAnsweredToldAndShown()
        {
            var time = new DateTime(2030, 3, 5, 15, 7, 0);
            using (var watcher = new PluginHarness.Watcher(appliance))
            {
                Assert.Equal(new object[] { "set", time }, PluginHarness.Run(screens, appliance, (Runner r) => r.SetTime(time)));
                SetTimeCommand told = Assert.IsType<SetTimeCommand>(watcher.Next());
                Assert.Equal(new object[] { true, time }, new object[] { told.SetLocalTime, told.NewLocalTime });
            }
        }

        [Fact]
        public void ADayPastTheMonthsEndIsReportedNotThrown()
        {
            Assert.Equal(new object[] { true, false }, PluginHarness.Run(screens, appliance, (Runner r) => r.SetDayPastMonthEnd()));
        }
    }
}

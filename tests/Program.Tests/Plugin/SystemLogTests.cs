using System;
using System.IO;
using System.Linq;
using System.Text;
using SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer;
using SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer.LogInstances;
using SELLELIN.valreNo.CommBase;
using Xunit;

namespace Program.Tests.Plugin
{
    /// <summary>
    /// The log viewer's reading of a downloaded system log (Log.DownloadLog hands the file to its instance's Import).
    /// </summary>
    public class SystemLogTests
    {
        [Fact]
        public void SystemLogIsGroupedIntoEntriesNewestFirst()
        {
            string log =
                "2024-03-05 10:00:00,123 [main] 17 INFO - started\n" +
                "2024-03-05 10:00:01,000 [worker] 18 ERROR - failed\n" +
                "  at line two\n" +
                "2024-03-05 10:00:02,500 [main] x WARN - an id that is no number\n";

            var entries = new SystemLogInstance().Import(new MemoryStream(Encoding.ASCII.GetBytes(log))).Cast<SystemLogEntry>().ToList();

            // The entry whose id does not parse is dropped; continuation lines stay with their entry.
            Assert.Equal(2, entries.Count);
            Assert.Equal(LogSettingsBase.Levels.ERROR, entries[0].Level);
            Assert.Equal("worker", entries[0].Thread);
            Assert.Equal(18, entries[0].ID);
            Assert.Equal(" failed" + Environment.NewLine + "  at line two", entries[0].Message);
            Assert.Equal(1, entries[0].LogOrder);
            Assert.Equal(LogSettingsBase.Levels.INFO, entries[1].Level);
            Assert.Equal(new DateTime(2024, 3, 5, 10, 0, 0, 123), entries[1].TimeStamp);
            Assert.Equal(0, entries[1].LogOrder);
        }
    }
}

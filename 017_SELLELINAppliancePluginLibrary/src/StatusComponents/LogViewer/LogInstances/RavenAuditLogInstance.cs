/*
 * Describes the appliance audit log: where it lives, its file prefix and pattern, how its text
 * splits into entries, which filters apply and how entries sort. Import groups lines into records.
 * A line whose first space-separated token parses as a date starts a new record, and any other
 * line continues the previous one. Each record becomes a RavenAuditLogEntry. The static members
 * build a Log named "AUDIT" over this instance and show it in a resizable overlay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.ComponentModel;

using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;
using SELLELIN.AppliancePluginLibrary.Appliance;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer.LogInstances
{
    public class RavenAuditLogInstance : ILogInstance
    {
        public string LogLocation
        {
            get { return @"/opc/datadir/audit"; }
        }

        public string LogPrefix
        {
            get { return "AuditLog.log"; }
        }

        public string LogPattern
        {
            get { return "Audit"; }
        }

        /// <summary>
        /// A null stream yields an empty list and an empty stream yields null. Otherwise entries
        /// come back in reverse file order, with LogOrder counting up from 0 in file order.
        /// </summary>
        public IEnumerable<LogEntry> Import(Stream log)
        {
            List<LogEntry> logEntries = new List<LogEntry>();

            if (log != null)
            {
                int logOrder = 0;

                StreamReader reader = new StreamReader(log);
                List<String> lines = new List<string>();

                // The first line always opens the first record, even if it does not start with a
                // date.
                var line1 = reader.ReadLine();
                if (line1 == null) return null;
                lines.Add(line1);

                String line = reader.ReadLine();
                while (line != null)
                {
                    String[] parts = line.Split(' ');
                    DateTime temp;
                    // Only a date-led line closes the pending record; for example, lines A
                    // (dated), B (undated), C (dated) give records [A, B] and [C].
                    if (DateTime.TryParse(parts[0], CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeLocal, out temp))
                    {
                        try
                        {
                            RavenAuditLogEntry newEntry = new RavenAuditLogEntry(
                                lines);
                            // LogOrder advances only after construction succeeds, so a record that
                            // throws one of the caught exceptions is dropped without using a
                            // number.
                            newEntry.LogOrder = logOrder++;
                            logEntries.Insert(0, newEntry);
                        }
                        catch (ArgumentException) { }
                        catch (OverflowException) { }
                        catch (FormatException) { }

                        // Cleared before the current line is added, so that line starts the next
                        // record.
                        lines.Clear();
                    }
                    lines.Add(line);
                    line = reader.ReadLine();
                }
                try
                {
                    // The loop only emits a record when the next one begins, so the last record is
                    // built here.
                    RavenAuditLogEntry newEntry = new RavenAuditLogEntry(lines);
                    newEntry.LogOrder = logOrder++;
                    logEntries.Insert(0, newEntry);
                }
                catch (ArgumentException) { }
                catch (OverflowException) { }
                catch (FormatException) { }
            }
            return logEntries;
        }

        public IEnumerable<ILogFilter> SupportedFilters
        {
            get
            {
                // Each read returns new filter instances.
                return new ILogFilter[]{ new DateFilter(),
                    new TimeFilter(),
                    new MessageFilter(),
                    new RegexFilter()
                };
            }
        }

        public IEnumerable<SortDescription> SortDescriptions
        {
            get
            {
                // Descending LogOrder puts the last record in the file first; Message breaks ties.
                return new SortDescription[] {
                    new SortDescription("LogOrder", ListSortDirection.Descending),
                    new SortDescription("Message", ListSortDirection.Ascending)
                };
            }
        }

        public static Log CreateAuditLog(IAppliance appliance)
        {
            return new Log(appliance, "AUDIT", new RavenAuditLogInstance());
        }

        public static ILogColumnProvider AuditColumnProvider
        {
            get { return new AuditLogColumnProvider(); }
        }

        public static void DisplayAuditLog(IAppliance appliance)
        {
            LogViewerViewModel viewModel = new LogViewerViewModel(appliance) {
                Model = CreateAuditLog(appliance)
            };

            LogViewer viewer = new LogViewer() {
                DataContext = viewModel,
                ColumnProvider = AuditColumnProvider,
                LogName = "Audit Log Viewer"
            };

            // Centred with both scales set to 0.9.
            OverlayDetails overlayDetails = new OverlayDetails(viewer,
                new AbsoluteCenter() { VerticalScale = .9, HorizontalScale = .9 })
            {
                ViewModel = viewModel,
                Identifier = "Audit Log"
            };
            var overlay = ServicesContainer.ScreenOverlays.FindOrOpenFlexibleContent<LogViewer>(overlayDetails);
            overlay.AllowResize = true;
        }
    }
}

/*
 * Describes the system log for the log viewer: where its files live, how to turn a log stream into
 * entries, which filters and sort order apply, and how to open the viewer in an overlay. Import
 * groups each dated line with the undated lines after it into one SystemLogEntry, and gives each
 * entry an increasing LogOrder. DisplaySystemLog wires a Log model, a view model and a LogViewer
 * into a resizable flexible overlay.
 */
using System;
using System.Collections.Generic;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.valreNo.CommBase;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer.LogInstances
{
    public class SystemLogInstance : ILogInstance
    {
        public string LogLocation
        {
            get { return "logs"; }
        }

        public string LogPrefix
        {
            get { return "SystemLog.log"; }
        }

        public string LogPattern
        {
            get { return LogPrefix + "*"; }
        }

        /// <summary>
        /// Returns an empty list for a null stream but null for a stream with no lines, so callers
        /// must handle both.
        /// </summary>
        public IEnumerable<LogEntry> Import(Stream log)
        {
            var entryList = new List<LogEntry>();
            if(log != null)
            {
                int logOrder = 0;
                var streamReader = new StreamReader(log);
                var strings = new List<string>();
                string line = streamReader.ReadLine();
                if(line == null)
                    return null;
                // The first line always opens the first group, even if it does not start with a
                // date.
                strings.Add(line);
                line = streamReader.ReadLine();
                while(line != null)
                {
                    var parsedLine = line.Split(' ');
                    DateTime time;
                    // Only the first space-separated token is tested. A line that starts with a
                    // date closes the group collected so far, while other lines, such as trace
                    // lines, join the current group.
                    if(DateTime.TryParse(parsedLine[0], CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeLocal, out time))
                    {
                        // A group that fails to parse is dropped without a trace. LogOrder only
                        // advances when an entry is built, because logOrder++ runs in the
                        // initializer after the constructor succeeds.
                        try
                        {
                            // This will add a new entry for the previous line collected.  In the event
                            // that the previous line and the current line are stack traces, this should
                            // put all the trace lines into one log entry.
                            LogEntry entry = new SystemLogEntry(strings)
                            {
                                LogOrder = logOrder++
                            };
                            // For dated lines A, B (plus two trace lines) and C, the orders are
                            // A=0, B=1 and C=2, and the list ends as C, B, A.
                            entryList.Insert(0, entry); // Insert(0) to easily reverse the lists
                        }
                        catch (System.ArgumentException)
                        {}
                        catch (System.OverflowException)
                        {}
                        catch (System.FormatException)
                        {}
                        // Clearing happens whether or not the entry was built, so a bad group
                        // never merges into the next one.
                        strings.Clear();
                    }
                    strings.Add(line);
                    line = streamReader.ReadLine();
                }

                // The last group has no dated line after it to trigger its entry, so it is built
                // here. It uses the current, still unused logOrder value.
                try
                {
                    // Finish by adding the final entry, it never gets added if there are no more lines to scan.
                    LogEntry entry = new SystemLogEntry(strings)
                    {
                        LogOrder = logOrder
                    };
                    entryList.Insert(0, entry);
                }
                catch (System.ArgumentException)
                {}
                catch (System.OverflowException)
                {}
                catch (System.FormatException)
                {}
            }
            return entryList;
        }

        /// <summary>
        /// New filter instances are made on each read, so filter settings are not shared between
        /// callers.
        /// </summary>
        public IEnumerable<ILogFilter> SupportedFilters
        {
            get
            {
                return new ILogFilter[]
                {
                    new DateFilter(),
                    new TimeFilter(),
                    new MessageFilter(),
                    new LevelFilter(),
                    new RegexFilter()
                };
            }
        }

        public IEnumerable<SortDescription> SortDescriptions
        {
            get
            {

                // Within one import LogOrder values are all different. Level and Message only
                // matter when LogOrder values are equal.
                return new SortDescription[]
                    {
                        new SortDescription("LogOrder", ListSortDirection.Descending),
                        new SortDescription("Level", ListSortDirection.Descending),
                        new SortDescription("Message", ListSortDirection.Ascending)
                    };
            }
        }

        public static Log CreateSystemLog(IAppliance appliance)
        {
            return new Log(appliance, "SYSTEM", new SystemLogInstance());
        }

        public static ILogColumnProvider SystemColumnProvider
        {
            get
            {
                return new SystemLogColumnProvider();
            }
        }

        public static void DisplaySystemLog(IAppliance appliance)
        {
            var viewModel = new LogViewerViewModel(appliance)
            {
                Model = CreateSystemLog(appliance)
            };

            var view = new LogViewer
            {
                DataContext = viewModel,
                ColumnProvider = SystemColumnProvider,
                LogName = "System Log Viewer"
            };

            // The view is centred at 90% of the available width and height.
            var overlayDetails = new Overlays.OverlayDetails(view, new LayoutTranslators.IFlexibleLayoutTranslator[]
                {
                    new LayoutTranslators.AbsoluteCenter
                    {
                        VerticalScale = 0.9,
                        HorizontalScale = 0.9
                    }
                })
            {
                ViewModel = viewModel,
                Identifier = "System Log"
            };
            // Resizing is enabled on whichever overlay the find-or-open call returns.
            var overlay = ServicesContainer.ScreenOverlays.FindOrOpenFlexibleContent<LogViewer>(overlayDetails);
            overlay.AllowResize = true;
        }
    }
}

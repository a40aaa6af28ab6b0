/*
 * Describes the system log to the log viewer and parses it. The fixed location, prefix and pattern
 * identify the files, Import turns a stream into entries, and the filter and sort lists tell the
 * viewer how to present them. Import groups lines into multi-line events, starting a new event at
 * each line whose first space-separated word parses as a date, and returns the entries in reverse
 * file order. DisplaySystemLog builds a view model and a viewer over the system log and opens them
 * as a resizable overlay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using SELLELIN.Tools;
using SELLELIN.AppliancePluginLibrary.Appliance;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer.LogInstances
{
    using SELLELIN.AppliancePluginLibrary.Overlays;
    using SELLELIN.AppliancePluginLibrary.Plugin;
    using SELLELIN.Tools.Services;

    /// <summary>
    /// Log Instance handling Raven Log Instance log files.
    /// </summary>
    public class RavenSystemLogInstance : ILogInstance
    {
        #region ILogInstance Members
        public string LogLocation
        {
            get { return "/opc/datadir/logs"; }
        }

        public string LogPrefix
        {
            get { return "SystemLog.log"; }
        }

        public string LogPattern
        {
            get { return "Raven"; }
        }

        public IEnumerable<LogEntry> Import(Stream log)
        {
            List<LogEntry> logEntries = new List<LogEntry>();
            if (log != null)
            {
                // lineNum counts entries that were built, not file lines; it becomes LogOrder, so
                // 0 is the first entry in the file.
                int lineNum = 0;

                StreamReader streamReader = new StreamReader(log);

                List<String> eventLines = new List<string>();
                String lastLine = streamReader.ReadLine();
                if (lastLine == null)
                {
                    // An empty stream returns null, while a null stream returns an empty list.
                    return null;
                }

                // The first line always opens the first event, whether or not it starts with a
                // date.
                eventLines.Add(lastLine);
                lastLine = streamReader.ReadLine();

                while (lastLine != null)
                {
                    String[] splitLine = lastLine.Split(' ');
                    DateTime date;
                    // A dated line closes the event collected so far. For example, a dated line,
                    // an indented continuation line and another dated line give two entries, and
                    // the first entry holds two lines.
                    if (DateTime.TryParse(splitLine[0], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out date))
                    {
                        try
                        {
                            // Events that the entry constructor rejects with an argument, overflow
                            // or format error are dropped, and lineNum advances only on success.
                            LogEntry logEntry = new RavenSystemLogEntry(eventLines);
                            logEntry.LogOrder = lineNum;
                            lineNum = lineNum + 1;
                            logEntries.Insert(0, logEntry);
                        }
                        catch (ArgumentException)
                        {
                        }
                        catch (OverflowException)
                        {
                        }
                        catch (FormatException)
                        {
                        }
                        // The buffer is cleared even when building the entry failed, so a rejected
                        // event does not merge into the next one.
                        eventLines.Clear();
                    }

                    eventLines.Add(lastLine);
                    lastLine = streamReader.ReadLine();
                }

                try
                {
                    // No dated line follows the last event to close it, so it is built here after
                    // the loop.
                    LogEntry logEntry = new RavenSystemLogEntry(eventLines);
                    logEntry.LogOrder = lineNum;
                    logEntries.Insert(0, logEntry);
                }
                catch (ArgumentException)
                {
                }
                catch (OverflowException)
                {
                }
                catch (FormatException)
                {
                }
            }
            return logEntries;
        }

        public IEnumerable<ILogFilter> SupportedFilters
        {
            get
            {
                return new List<ILogFilter>{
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
                // Sorting by LogOrder descending puts the last entry in the file at the top; Level
                // and Message only order entries whose LogOrder is equal.
                return new List<SortDescription>   
                                  {
                                    new SortDescription ("LogOrder",  ListSortDirection.Descending),
                                    new SortDescription ("Level",  ListSortDirection.Descending),
                                    new SortDescription ("Message",  ListSortDirection.Ascending),
                                  };     
            }
        }
        #endregion

        public static Log CreateSystemLog(IAppliance appliance)
        {
            return new Log(appliance,"SYSTEM", new RavenSystemLogInstance());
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

            LogViewerViewModel viewModel = new LogViewerViewModel(appliance)
            {
                Model = CreateSystemLog(appliance)
            };
            
            LogViewer viewer = new LogViewer()
            {
                DataContext = viewModel,
                ColumnProvider = SystemColumnProvider,
                LogName = "System Log Viewer"
            };

            OverlayDetails details = new OverlayDetails(viewer, new LayoutTranslators.IFlexibleLayoutTranslator[]{ new LayoutTranslators.AbsoluteCenter() { VerticalScale = .9, HorizontalScale = .9}})
            {
                  ViewModel = viewModel,
                  Identifier = "System Log"
            };


            // The overlay comes from FindOrOpenFlexibleContent, keyed on the LogViewer type and
            // these details, and resizing is switched on afterwards.
            IOverlay overlay = ServicesContainer.ScreenOverlays.FindOrOpenFlexibleContent<LogViewer>(details);
            overlay.AllowResize = true; 



      
        }
    }
}

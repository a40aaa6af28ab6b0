using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Overlays;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer.LogInstances
{
    /// <summary>
    /// Reads audit log files, where one entry may span several lines and a line that begins with a
    /// parsable date starts a new entry.
    /// </summary>
    public class AuditLogInstance : ILogInstance
    {
        public string LogLocation
        {
            get { return "logs"; }
        }

        public string LogPrefix
        {
            get { return "AuditLog.log"; }
        }

        public string LogPattern
        {
            // Matches the base file and any files whose names extend it, such as numbered
            // rollovers.
            get { return LogPrefix + "*"; }
        }

        public IEnumerable<LogEntry> Import(Stream log)
        {
            List<LogEntry> entries = new List<LogEntry>();
            if (log != null)
            {
                Int32 order = 0;
                StreamReader reader = new StreamReader(log);
                List<String> strings = new List<string>();

                // Add first string
                String line = reader.ReadLine();
                if (line == null)
                {
                    // An empty stream returns null, not an empty list; a null stream returns an
                    // empty list.
                    return null;
                }
                strings.Add(line);

                // Cycle through lines in log
                line = reader.ReadLine();
                while (line != null)
                {
                    // Check if this is the first line of a log entry
                    String[] substrings = line.Split(' ');
                    DateTime dummy;
                    // Only the first space-separated token is checked, so a continuation line that
                    // happens to start with a date also splits the entry.
                    if (DateTime.TryParse(substrings[0], CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dummy))
                    {
                        try
                        {
                            // Process last log entry
                            LogEntry entry = new LogEntry(strings);
                            // Order counts parsed entries from the top of the file; rejected
                            // entries do not use up a number.
                            entry.LogOrder = order;
                            order += 1;
                            // Inserting at the front leaves the list newest first; the first entry
                            // read ends up last.
                            entries.Insert(0, entry);
                        }
                        catch (ArgumentException)
                        {
                            // Do nothing: we don't want to add this entry
                        }
                        catch (OverflowException)
                        {
                            // Do nothing: we don't want to add this entry
                        }
                        catch (FormatException)
                        {
                            // Do nothing: we don't want to add this entry
                        }

                        // Start new log entry
                        strings.Clear();
                    }

                    // Add new line to string list
                    strings.Add(line);
                    line = reader.ReadLine();
                }

                // Process last log entry in the file
                try
                {
                    // Process last log entry
                    LogEntry entry = new LogEntry(strings);
                    // The trailing entry receives the next order value without incrementing it,
                    // because nothing follows it.
                    entry.LogOrder = order;
                    entries.Insert(0, entry);
                }
                catch (ArgumentException)
                {
                    // Do nothing: we don't want to add this entry
                }
                catch (OverflowException)
                {
                    // Do nothing: we don't want to add this entry
                }
                catch (FormatException)
                {
                    // Do nothing: we don't want to add this entry
                }
            }
            return entries;
        }

        public IEnumerable<ILogFilter> SupportedFilters
        {
            // A new list is returned on every read, so callers never share filter instances.
            get { return new List<ILogFilter> { new DateFilter(), new TimeFilter(), new MessageFilter(), new RegexFilter() }; }
        }

        public IEnumerable<SortDescription> SortDescriptions
        {
            get
            {
                // Higher LogOrder comes first, which shows later file entries at the top; Message
                // breaks ties.
                return new List<SortDescription>
                {
                    new SortDescription("LogOrder", ListSortDirection.Descending), 
                    new SortDescription("Message", ListSortDirection.Ascending) 
                };
            }
        }

        #region Statics
		/// <summary>
		/// Create a new audit log for the specified appliance.
		/// </summary>
		/// <param name="appliance">The appliance whose audit log is to be created.</param>
        public static Log CreateAuditLog(IAppliance appliance)
        {
            return new Log(appliance, "AUDIT", new AuditLogInstance());
        }

        public static ILogColumnProvider AuditColumnProvider
        {
            get { return new AuditLogColumnProvider(); }
        }

        /// <summary>
		/// Show the audit log for a specified appliance.
	    /// </summary>
		/// <param name="appliance">The appliance whose audit log is to be displayed.</param>
		public static void DisplayAuditLog(IAppliance appliance)
		{
            // The view model and the view receive the same Log, and the overlay keeps the view
            // model through its details.
            LogViewerViewModel logVM = new LogViewerViewModel(appliance)
            {
                Model = AuditLogInstance.CreateAuditLog(appliance)
            };
            
            LogViewer view = new LogViewer()
            {
                DataContext = logVM,
                ColumnProvider = AuditLogInstance.AuditColumnProvider,
                LogName = "Audit Log Viewer"
            };
            // The viewer fills 90 percent of the screen in each direction, centered.
            var details = new OverlayDetails(view, new SELLELIN.AppliancePluginLibrary.LayoutTranslators.AbsoluteCenter
            {
                VerticalScale = 0.9,
                HorizontalScale = 0.9
            })
            {
                ViewModel = logVM,
                Identifier = "Audit Log",
            };
		    IOverlay overlay = ServicesContainer.ScreenOverlays.FindOrOpenFlexibleContent<LogViewer>(details);
		    // Resizing is enabled on the returned overlay, whether it was newly opened or already
		    // open.
		    overlay.AllowResize = true;
		}
	    #endregion //Statics
    }
}

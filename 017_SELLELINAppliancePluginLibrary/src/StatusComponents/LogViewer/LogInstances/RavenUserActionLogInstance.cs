/*
 * Describes the user action log to the log viewer and parses it one line per entry, unlike the
 * system log, where an event can span several lines. Import reads each line, drops those the entry
 * constructor rejects, numbers the rest in file order and returns them in reverse file order. The
 * filters and sort order match the system log instance.
 */
using System;
using System.IO;
using SELLELIN.Tools;
using System.Collections.Generic;
using System.ComponentModel;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer.LogInstances
{
    /// <summary>
    /// Log Instance handling Raven Log Instance log files.
    /// </summary>
    public class RavenUserActionLogInstance : ILogInstance
    {
        #region ILogInstance Members
        public string LogLocation
        {
            get { return "/opc/datadir/logs"; }
        }

        public string LogPrefix
        {
            get { return "UserActionLog.log"; }
        }

        public string LogPattern
        {
            get { return "UserAction"; }
        }

        public IEnumerable<LogEntry> Import(Stream log)
        {
            // A null stream yields an empty list, and so does an empty stream.
            List<LogEntry> logEntries = new List<LogEntry>();
            if (log != null)
            {
                int lineNum = 0;

                StreamReader streamReader = new StreamReader(log);
                string line;
                while ((line = streamReader.ReadLine()) != null)
                {
                    try
                    {
                        LogEntry logEntry = new RavenUserActionLogEntry(line);
                        // LogOrder counts accepted lines only; for example, if the second of three
                        // lines is rejected, the other two get 0 and 1.
                        logEntry.LogOrder = lineNum;
                        lineNum = lineNum + 1;
                        // Inserting at index 0 reverses the file order, the same order the
                        // LogOrder descending sort gives.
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
            }
            return logEntries;
        }

        public IEnumerable<ILogFilter> SupportedFilters
        {
            get
            {
                // A new list is built on each read.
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
                // Each read returns a new list, so one caller's changes do not reach another.
                return new List<SortDescription>   
                                  {
                                    new SortDescription ("LogOrder",  ListSortDirection.Descending),
                                    new SortDescription ("Level",  ListSortDirection.Descending),
                                    new SortDescription ("Message",  ListSortDirection.Ascending),
                                  };     
            }
        }
        #endregion
    }
}

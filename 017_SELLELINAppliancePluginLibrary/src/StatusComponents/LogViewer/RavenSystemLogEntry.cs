/*
 * Parses one system log record, read from the first of the lines it is given, into a timestamp,
 * level, thread and message. After the two timestamp tokens, tokens are counted by non-blank
 * position. The second non-blank token after the time is the level, the second after that is the
 * thread, and the next one begins the message. The message's remaining tokens are joined by single
 * spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
    public class RavenSystemLogEntry : LogEntry
    {
        public string Thread { get; set; }
        public LogSettingsBase.Levels Level { get; set; }
        public int ID { get; set; }

        public RavenSystemLogEntry(IEnumerable<string> lines)
        {
            try
            {
                // Parse System log lines
                var enumerator = lines.GetEnumerator();
                if (!enumerator.MoveNext())
                {
                    throw new ArgumentException("No lines passed into system log constructor.");
                }

                var line = enumerator.Current;
                var index = 0;
                var parts = line.Split(' ');

                var strDate = String.Concat(parts[0], ' ', parts[1]);
                TimeStamp = DateTime.ParseExact(strDate, "yyyy.MM.dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo);

                index = GetNextNonBlankIndex(index + 1, parts); // Skip timestamp
                index = GetNextNonBlankIndex(index + 1, parts);
                index = GetNextNonBlankIndex(index + 1, parts);
                // Example: tokens D T x Warn y T1 disk full give Level WARN, Thread "T1" and
                // Message "disk full"; x and y are skipped.
                Level = GetLogLevel(parts[index]);

                index = GetNextNonBlankIndex(index + 1, parts); // Skip level
                index = GetNextNonBlankIndex(index + 1, parts);
                Thread = parts[index];

                index = GetNextNonBlankIndex(index + 1, parts); // Skip thread
                Message = parts[index];

                index = GetNextNonBlankIndex(index + 1, parts);

                while (index < parts.Length)
                {
                    Message = Message + ' ' + parts[index];
                    index = GetNextNonBlankIndex(index + 1, parts);
                }
            }
            catch (Exception)
            {
                // Parse failures are expected.
                if (Message == null)
                {
                    // Any exception lands here: fields parsed before the failure keep their
                    // values, the rest stay at their defaults, and Message is made non-null.
                    Message = "";
                }
            }
        }
            
        /// <summary>
        /// Same scan as in the audit entry: the first non-empty token at or after index, else
        /// parts.Length.
        /// </summary>
        private int GetNextNonBlankIndex(int index, string[] parts)
        {
            while (index < parts.Length)
            {
                if (parts[index] != "")
                {
                    break;
                }
                index++;
            }

            return index;
        }

        private LogSettingsBase.Levels GetLogLevel(string strLevel)
        {
            // Matches exactly and case-sensitively; any other text, such as "Info" or "error",
            // maps to INFO.
            if (strLevel == "Error")
            {
                return LogSettingsBase.Levels.ERROR;
            }
            else if (strLevel == "Warn")
            {
                return LogSettingsBase.Levels.WARN;
            }
            else if (strLevel == "Fatal")
            {
                return LogSettingsBase.Levels.FATAL;
            }
            else if (strLevel == "Debug")
            {
                return LogSettingsBase.Levels.DEBUG;
            }
            else
            {
                // Default to INFO log level
                return LogSettingsBase.Levels.INFO;
            }
        }

        public override string Export()
        {
            // {2,-5} pads the level name to five characters, as in "<time> [T1] WARN  - disk
            // full".
            return string.Format(CultureInfo.InvariantCulture, "{0} [{1}] {2,-5} - {3}",
                this.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss,fff", CultureInfo.InvariantCulture), this.Thread, this.Level, this.Message);
        }
    }
}

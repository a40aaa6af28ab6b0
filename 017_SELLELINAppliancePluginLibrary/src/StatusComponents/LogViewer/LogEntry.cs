/*
 * Parses and exports log entries made of one or more text lines. The first line starts with a
 * timestamp in the form "yyyy-MM-dd HH:mm:ss,fff", and the remaining lines are continuation text.
 * The base class reads the timestamp and message. SystemLogEntry also reads the thread, numeric ID
 * and level from fixed markers in the first line. Export writes the same first-line layout back
 * out, using the invariant culture.
 */
using SELLELIN.valreNo.CommBase;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
    public class LogEntry
    {
        public DateTime TimeStamp { get; set; }
        public string Message { get; set; }
        public int LogOrder { get; set; }
        public LogEntry()
        { }
        /// <summary>
        /// Throws ArgumentException when no lines are given. Parsing errors surface as exceptions
        /// from Substring and ParseExact.
        /// </summary>
        public LogEntry(IEnumerable<string> lines)
        {
            var lineEnumerator = lines.GetEnumerator();
            if(!lineEnumerator.MoveNext())
                throw new ArgumentException("No lines passed into system log constructor.");
            string line = lineEnumerator.Current;
            // The timestamp is everything before the second space, since the date and the time are
            // separated by one space. With fewer than two spaces the index becomes -1 and
            // Substring throws.
            int index = line.IndexOf(' ');
            index = line.IndexOf(' ', index + 1);
            TimeStamp = DateTime.ParseExact(
                line.Substring(0, index),
                "yyyy-MM-dd HH:mm:ss,fff", DateTimeFormatInfo.InvariantInfo);
            // The message is the rest of the first line. Each later line is appended after a
            // newline, so a stack trace stays in one entry.
            var msg = new StringBuilder(line.Substring(index + 1, line.Length - index - 1));
            while(lineEnumerator.MoveNext())
            {
                msg.AppendLine();
                msg.Append(lineEnumerator.Current);
            }
            Message = msg.ToString();
        }
        public virtual string Export()
        {
            return string.Format("{0} {1}",
                this.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss,fff", CultureInfo.InvariantCulture),
                this.Message);
        }
    }
    public class SystemLogEntry : LogEntry
    {
        public string Thread { get; set; }
        public int ID { get; set; }
        public LogSettingsBase.Levels Level { get; set; }
        /// <summary>
        /// This calls the base parameterless constructor and repeats the timestamp parse itself.
        /// The line must continue as "[thread] id LEVEL - message".
        /// </summary>
        public SystemLogEntry(IEnumerable<string> lines)
        {
            var lineEnumerator = lines.GetEnumerator();
            if(!lineEnumerator.MoveNext())
                throw new ArgumentException("No lines passed into system log constructor.");
            string line = lineEnumerator.Current;
            int index = line.IndexOf(' ');
            index = line.IndexOf(' ', index + 1);
            TimeStamp = DateTime.ParseExact(
                line.Substring(0, index),
                "yyyy-MM-dd HH:mm:ss,fff", DateTimeFormatInfo.InvariantInfo);
            // For "[main] 12 ERROR - Disk full" after the timestamp: Thread is "main". Skipping "]
            // " gives the ID text "12" up to the next space. The level is read from after that
            // space up to the first dash.
            int openBracket = line.IndexOf('[', index);
            int closeBracket = line.IndexOf(']', openBracket);
            Thread = line.Substring(openBracket + 1, closeBracket - openBracket - 1);
            index = line.IndexOf(' ', closeBracket + 2);
            // int.Parse can throw FormatException or OverflowException, and SystemLogInstance
            // catches both.
            ID = int.Parse(line.Substring(closeBracket + 2, (index) - (closeBracket + 2)));
            int dash = line.IndexOf('-', index);
            // Enum.Parse throws ArgumentException for unknown level text.
            Level = (LogSettingsBase.Levels)Enum.Parse(typeof(LogSettingsBase.Levels), line.Substring(index + 1, (dash) - (index + 1)));
            // The message starts right after the dash, so it keeps the space that follows it.
            var msg = new StringBuilder(line.Substring(dash + 1, line.Length - dash - 1));
            while (lineEnumerator.MoveNext())
            {
                msg.AppendLine();
                msg.Append(lineEnumerator.Current);
            }
            Message = msg.ToString();

        }
        /// <summary>
        /// The level is left-aligned and padded to five characters, so "INFO" is written as "INFO "
        /// before the " - ".
        /// </summary>
        public override string Export()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "{0} [{1}] {2} {3,-5} - {4}", 
                this.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss,fff", CultureInfo.InvariantCulture),
                this.Thread,
                this.ID,
                this.Level,
                this.Message);
        }
    }
}

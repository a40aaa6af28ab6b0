/*
 * Turns groups of log text lines into entries and writes entries back as text. Each parser reads a
 * leading "yyyy-MM-dd HH:mm:ss,fff" timestamp from the first line and joins any later lines onto
 * the message with line breaks. The base class keeps the rest of the first line as the message.
 * SystemLogEntry also splits out a bracketed thread, a numeric ID and a level, and
 * EndpointLogEntry matches a regular expression with an optional pair of bracketed paths.
 * Malformed input fails with exceptions, and each Export writes the entry back in its own layout.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SELLELIN.valreNo.EditModel.LogObjects
{
    public class LogEntry
    {
        public DateTime TimeStamp
        {
            get;
            protected set;
        }

        public string Message
        {
            get;
            protected set;
        }

        /// <summary>
        /// Not set by any parser here; it is left for the caller to assign.
        /// </summary>
        public int LogOrder
        {
            get;
            set;
        }

        public LogEntry()
        {

        }

        public LogEntry(System.Collections.Generic.IEnumerable<string> lines)
        {
            var lineEnum = lines.GetEnumerator();
            if (!lineEnum.MoveNext())
            {
                throw new ArgumentException("No lines passed into system log constructor.");
            }

            var line = lineEnum.Current;
            // Date and time are separated by one space, so the timestamp ends at the second space
            // and the message starts one character after it.
            var index = line.IndexOf(' ');
            index = line.IndexOf(' ', index + 1);

            // Throws FormatException when the text before the second space does not fit the
            // pattern. With fewer than two spaces, index is -1 and Substring throws instead.
            TimeStamp = DateTime.ParseExact(line.Substring(0, index), "yyyy-MM-dd HH:mm:ss,fff", DateTimeFormatInfo.InvariantInfo);

            var sb = new StringBuilder(line.Substring(index + 1, line.Length - index - 1));
            // Each continuation line is added after a line break, so three input lines give a
            // message containing two line breaks.
            while (lineEnum.MoveNext())
            {
                sb.AppendLine();
                sb.Append(lineEnum.Current);
            }

            Message = sb.ToString();
        }

        /// <summary>
        /// Writes the timestamp in the parsing pattern, a space, then the message, so a single-line
        /// entry can be parsed back the same way.
        /// </summary>
        public virtual string Export()
        {
            return TimeStamp.ToString("yyyy-MM-dd HH:mm:ss,fff", CultureInfo.InvariantCulture) + " " + Message;
        }
    }

    public class SystemLogEntry : LogEntry
    {
        public string Thread { get; set; }
        public LogSettings.Levels Level { get; set; }
        public int ID { get; set; }
        public bool Ambiguous { get; set; }
        public bool WindowsEvent { get; set; }
        // all these are Windows Application Log fields
        public string Category { get; set; }
        public short CategoryNumber { get; set;}
        public byte[] Data { get; set;}
        public EventLogEntryType EntryType { get; set;}
        public int Index { get; set;}
        public long InstanceID { get; set;}
        public string MachineName { get; set;}
        public string[] ReplacementStrings { get; set;}
        public string Source { get; set;}
        public string UserName { get; set;}

        public SystemLogEntry()
        {
        }

        public SystemLogEntry(System.Collections.Generic.IEnumerable<string> lines)
        {
            var lineEnum = lines.GetEnumerator();
            if(!lineEnum.MoveNext())
            {
                throw new ArgumentException("No lines passed into system log constructor.");
            }

            var line = lineEnum.Current;
            var index = line.IndexOf(' ');
            index = line.IndexOf(' ', index + 1);

            TimeStamp = DateTime.ParseExact(line.Substring(0, index), "yyyy-MM-dd HH:mm:ss,fff", DateTimeFormatInfo.InvariantInfo);

            // The first line is expected as timestamp, [thread], numeric ID, level, '-' and then
            // the message. Each field is found by searching from where the previous one ended.
            var threadStart = line.IndexOf('[', index);
            var threadEnd = line.IndexOf(']', threadStart);
            Thread = line.Substring(threadStart + 1, threadEnd - threadStart - 1);

            index = line.IndexOf(' ', threadEnd + 2);
            //int.TryParse can output 0 on parse error
            int idTemp;
            // The ID runs from two characters past ']' to the next space; a non-numeric ID yields
            // 0 instead of failing.
            int.TryParse(line.Substring(threadEnd + 2, index - (threadEnd + 2)), out idTemp);
            ID = idTemp;


            var levelEnd = line.IndexOf('-', index);
            // Enum.Parse throws ArgumentException when the text between the ID and the '-' is not
            // a Levels name.
            Level = (LogSettings.Levels)Enum.Parse(typeof(LogSettings.Levels), line.Substring(index + 1, levelEnd - index - 1));

            // The message keeps everything after that '-', including any leading space.
            var sb = new StringBuilder(line.Substring(levelEnd + 1, line.Length - levelEnd - 1));
            while (lineEnum.MoveNext())
            {
                sb.AppendLine();
                sb.Append(lineEnum.Current);
            }

            Message = sb.ToString();
            // Entries parsed from text always take the text layout branch of Export.
            WindowsEvent = false;
        }
        
        /// <summary> Exports the log in a format robust to valreNo log changes </summary>
        /// <returns> The log exported to a CSV string </returns>
        public override string Export()
        {
            // Comma-separated event layout: date, time, source, entry type, category ("None" when
            // it is "(0)"), instance ID, user ("N/A" when null), machine and message.
            if (WindowsEvent)
                    return string.Format(CultureInfo.InvariantCulture, "{0:M/d/yyyy},{0:h:mm:ss tt},{1},{2},{3},{4},{5},{6},{7}",
                            TimeStamp, Source, EntryType, (Category != "(0)") ? Category : "None", InstanceID, UserName ?? "N/A", MachineName, Message);
            // Text layout with the level padded to five characters, so a four-letter level name is
            // followed by one space before " - ".
            return string.Format(CultureInfo.InvariantCulture, "{0} [{1}] {2} {3,-5}" +
                    " - {4}", TimeStamp.ToString("yyyy-MM-dd HH:mm:ss,fff", CultureInfo.InvariantCulture),
                    Thread, ID, Level, Message);
        }
  }

    public class EndpointLogEntry : LogEntry
    {
        public string TriggerPath { get; private set; }
        public string MessagePath { get; private set; }

        public EndpointLogEntry()
        {

        }

        public EndpointLogEntry(System.Collections.Generic.IEnumerable<string> lines)
        {
            Load(lines);
        }

        /// <summary>
        /// Throws ArgumentException for null or empty input. Otherwise all lines are joined with
        /// newlines and matched as one string.
        /// </summary>
        public void Load(System.Collections.Generic.IEnumerable<string> lines)
        {
            if(lines == null || !lines.Any())
            {
                throw new ArgumentException("No lines passed into system log constructor.");
            }

            string line = string.Join(Environment.NewLine, lines.ToArray());

            // Singleline lets the message group span the joined line breaks. The trigger and path
            // are optional only as a pair; when absent, both groups give empty strings.
            var regex = new Regex(@"^(?<timestamp>\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2},\d{3}) ?(?:\[(?<trigger>.+?)\] ?\[(?<path>.+?)\])? (?<message>.*)$", RegexOptions.Compiled | RegexOptions.Singleline);
            var match = regex.Match(line);
            if(!match.Success)
            {
                throw new ArgumentException("Log entry is not formatted correctly!");
            }

            var groups = match.Groups;

            string dateTime = groups["timestamp"].Value;
            TimeStamp = DateTime.ParseExact(dateTime, "yyyy-MM-dd HH:mm:ss,fff", DateTimeFormatInfo.InvariantInfo);

            TriggerPath = groups["trigger"].Value;
            MessagePath = groups["path"].Value;

            Message = groups["message"].Value;
        }

        /// <summary>
        /// Always writes both bracket pairs, so an entry parsed without them exports with "[] []"
        /// before the message.
        /// </summary>
        public override string Export()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} [{1}] [{2}] {3}", TimeStamp.ToString("yyyy-MM-dd HH:mm:ss,fff", CultureInfo.InvariantCulture), TriggerPath, MessagePath, Message);
        }
    }
}

/*
 * Parses one audit record into a timestamp and a message, reading only the first of the lines it
 * is given. The first two space-separated tokens are joined and parsed as "yyyy.MM.dd
 * HH:mm:ss.fff". The remaining non-blank tokens are joined with single spaces into Message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
    public class RavenAuditLogEntry : LogEntry
    {
        public string Thread { get; set; }
        public int ID { get; set; }

        public RavenAuditLogEntry(IEnumerable<string> lines)
        {
            try
            {
                // Parse Audit log lines
                var enumerator = lines.GetEnumerator();
                if (!enumerator.MoveNext())
                {
                    // This constructor's own catch handles the exception, so an empty sequence
                    // gives an entry with an empty Message and a default TimeStamp.
                    throw new ArgumentException("No lines passed into audit log constructor.");
                }

                var line = enumerator.Current;
                var index = 0;
                var parts = line.Split(' ');

                var strDate = String.Concat(parts[0], ' ', parts[1]);
                TimeStamp = DateTime.ParseExact(strDate, "yyyy.MM.dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo);

                index = GetNextNonBlankIndex(index + 1, parts); // Skip timestamp
                index = GetNextNonBlankIndex(index + 1, parts);

                // Runs of spaces collapse: tokens after the time such as "user", "", "logged",
                // "in" yield "user logged in".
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
                    // Any failure lands here. For example, a line holding only the timestamp
                    // indexes past the end of parts, which leaves TimeStamp set and Message empty.
                    Message = "";
                }
            }
        }
            
        /// <summary>
        /// Returns the first index at or after index whose token is non-empty, or parts.Length if
        /// none remains.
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

        public override string Export()
        {
            // Writes the timestamp with dashes and a comma before the milliseconds, unlike the
            // dotted input format.
            return String.Format("{0} {1}",
                this.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss,fff", CultureInfo.InvariantCulture), this.Message);
        }
    }
}

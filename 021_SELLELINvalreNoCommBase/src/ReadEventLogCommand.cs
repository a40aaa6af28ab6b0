/*
 * Asks for event log entries limited to a set of source names, and carries the entries back in a
 * response. The response's list travels as a Base64 BinaryFormatter blob in an "Events" XML
 * attribute. When the blob is read, a binder admits only List<EventLogEntry>, EventLogEntry and
 * EventLogEntry[] and throws on any other type. The command sends its source names as "Source"
 * child elements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class ReadEventLogResponse : CommandResponse
    {
        /// <summary>
        /// Starts as an empty list, which each constructor then replaces.
        /// </summary>
        public IList<EventLogEntry> Events = new List<EventLogEntry>();

        public ReadEventLogResponse(int cmdId, IList<EventLogEntry> events)
            : base(cmdId, CommandResponse.CommandStatus.ReadEventLog)
        {
            this.Events = events;
        }

        public ReadEventLogResponse(IXmlElement elem):
            base(elem)
        {
            // Text that is not valid Base64 throws FormatException before any deserializing
            // starts.
            byte[] b = Convert.FromBase64String(elem.GetAttribute("Events"));
            using (MemoryStream ms = new MemoryStream(b))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // The binder is attached before Deserialize so that every type named in the stream
                // passes through BindToType.
                formatter.Binder = new EventLogEntryBinder();
                Events = (IList<EventLogEntry>)formatter.Deserialize(ms);
            }
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);

            elem.SetAttribute("Type", "ReadEventLogResponse");
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // Serialization uses no binder; only reading is restricted.
                formatter.Serialize(ms, Events);
                elem.SetAttribute("Events", Convert.ToBase64String(ms.ToArray()));
            }

            return elem;
        }

        // Only lets the event list types through when reading the serialized events
        private sealed class EventLogEntryBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType returns null for a name it cannot resolve, which matches none of
                // the three types and so also throws.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == typeof(List<EventLogEntry>) || type == typeof(EventLogEntry) || type == typeof(EventLogEntry[]))
                    return type;
                throw new SerializationException("Unexpected type in event log data: " + typeName);
            }
        }
    }

    public class ReadEventLogCommand : Command
    {
        /// <summary>
        /// A static set shared by every command built with the parameterless constructor; the
        /// static constructor fills it once with three source names.
        /// </summary>
        public static Set<string> DefaultAllowedSources;

        public int StartIndex;
        public int NumEvents;
        public Set<string> AllowedSources = new Set<string>();

        static ReadEventLogCommand()
        {
            DefaultAllowedSources = new Set<string>();
            DefaultAllowedSources.Add("Tcpip");
            DefaultAllowedSources.Add("W32Time");
            DefaultAllowedSources.Add("Dhcp");
        }

        public ReadEventLogCommand()
        {
            this.AllowedSources = DefaultAllowedSources;
        }

        public ReadEventLogCommand(Set<string> allowedSources)
        {
            this.AllowedSources = allowedSources;
        }

        /// <summary>
        /// Starts from the empty set created by the field initializer and adds each Source
        /// element's Name attribute.
        /// </summary>
        public ReadEventLogCommand(IXmlElement elem) : base(elem)
        {
            IXmlNodeList lst = elem.SelectNodes("Source");
            foreach (IXmlElement el in lst)
            {
                 AllowedSources.Add(el.GetAttribute("Name"));
            }
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);

            elem.SetAttribute("Type", "ReadEventLogCommand");
            // Writes one "Source" element per name, which is the form the element constructor
            // reads back.
            foreach (string src in AllowedSources)
            {
                IXmlElement sel = doc.CreateElement("Source");
                sel.SetAttribute("Name", src);
                elem.AppendChild(sel);
            }
           
            return elem;
        }

        /// <summary>
        /// Every user passes this check.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return true;
        }
    }
}

/*
 * Carries event log entries back to the client by binary-serializing the whole list and storing it
 * as a Base64 attribute named Events. The XML constructor decodes that attribute and deserializes
 * it through a nested SerializationBinder. The binder admits EventLogEntry, arrays of it, and
 * types from the assembly that defines List<> that implement IList<EventLogEntry>; any other type
 * raises SerializationException.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System;
using System.Runtime.Serialization;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class ReadEventLogResponse : CommandResponse
    {
        public IList<EventLogEntry> Events = new List<EventLogEntry>();

        public ReadEventLogResponse(int cmdId, IList<EventLogEntry> events)
            : base(cmdId, CommandStatus.ReadEventLog)
        {
            Events = events;
        }

        public ReadEventLogResponse(XmlElement elem)
            : base(elem)
        {

            // A missing attribute decodes to an empty stream, which Deserialize rejects with
            // SerializationException; text that is not Base64 throws FormatException first.
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(elem.GetAttribute("Events"))))
            {
                var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                bf.Binder = new EventLogBinder();
                // The cast throws InvalidCastException if the root object is not an
                // IList<EventLogEntry>.
                Events = (IList<EventLogEntry>)bf.Deserialize(stream);
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ReadEventLogResponse");

            using (MemoryStream stream = new MemoryStream())
            {
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // The list is serialized with its concrete type; a List<EventLogEntry> passes the
                // binder on the other side because it lives in the same assembly as List<>.
                formatter.Serialize(stream, Events);
                elem.SetAttribute("Events", Convert.ToBase64String(stream.ToArray()));
            }

            return elem;
        }

        /// <summary>Only lets event log entries and framework lists of them be deserialized.</summary>
        private sealed class EventLogBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false, a name that cannot be resolved yields null, which fails
                // both checks and ends in the exception.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == typeof(EventLogEntry) || type == typeof(EventLogEntry[]))
                {
                    return type;
                }
                // List<EventLogEntry> from the core library passes; a list type from any other
                // assembly is refused even if it implements IList<EventLogEntry>.
                if (type != null && type.Assembly == typeof(List<>).Assembly && typeof(IList<EventLogEntry>).IsAssignableFrom(type))
                {
                    return type;
                }
                throw new SerializationException("Type not allowed: " + typeName);
            }
        }
    }
}

/*
 * Models WebSphere MQ configuration: an adapter flagged as both input and output that carries a
 * queue manager name, and an endpoint holding the queue, channel and per-message options. Both
 * types load in XML constructors that run the base constructor first. Both export with a Type
 * attribute plus their own attributes. The endpoint reads its optional enum and number attributes
 * only when they are present, so a sparse element keeps the defaults. Export, however, always
 * writes every attribute. For example, an element without Expiry loads as 0 and is saved back with
 * Expiry="0".
 */
using System;
using System.Globalization;
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    /// <summary>
    /// WebSphere MQ adapter: a queue manager reached on host:port; WMQTriggers read its queues and
    /// WmqEndpoints write to them.
    /// </summary>
    public class WmqAdapter : Adapter
    {
        /// <summary>The MQ listener's standard port.</summary>
        public const int DefaultPort = 1414;

        /// <summary>An empty name selects the host's default queue manager.</summary>
        public const string DefaultQueueManager = "";

        public string QueueManager { get; set; }

        public override string Type() { return "WmqAdapter"; }

        public WmqAdapter(Project project)
            : base(project)
        {
            // Only the new-adapter constructor sets these defaults; the XML constructor leaves
            // Port to the base constructor.
            Port = DefaultPort;
            QueueManager = DefaultQueueManager;
            CommonInit();
        }

        public WmqAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
            : base(project, factory, elem)
        {
            // A missing attribute reads as "", which equals DefaultQueueManager, so an older
            // element without it selects the default queue manager.
            QueueManager = elem.GetAttribute("QueueManager");
            CommonInit();
        }

        private void CommonInit()
        {
            InputAdapter = true;
            OutputAdapter = true;
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", Type());
            // A null name is written as "", the same value as the default queue manager.
            elem.SetAttribute("QueueManager", QueueManager ?? "");
            return elem;
        }

        public override void CopySettings(Adapter adapter)
        {
            base.CopySettings(adapter);
            // This uses 'as' rather than a cast, so copying from another adapter class copies only
            // the base settings and leaves QueueManager unchanged.
            WmqAdapter other = adapter as WmqAdapter;
            if (other != null)
                QueueManager = other.QueueManager;
        }
    }

    /// <summary>
    /// An endpoint that puts its document on a WebSphere MQ queue.
    /// </summary>
    public class WmqEndpoint : Endpoint
    {
        /// <summary>
        /// Persistence of the messages put: as the queue defines, or always (not) persistent.
        /// </summary>
        public enum Persistence
        {
            /// <summary>
            /// AsQueueDef is 0, so a new endpoint, whose field starts at zero, defers to the queue
            /// definition. The XML stores the member name, not the number.
            /// </summary>
            AsQueueDef = 0,
            Persistent,
            NotPersistent
        }

        public string QueueName { get; set; }
        public string ChannelName { get; set; }
        public Persistence WMQPersistence { get; set; }
        public int WMQExpiry { get; set; }
        public int WMQPriority { get; set; }
        public string WMQCorrelationId { get; set; }
        public string WMQReplyToQueueMgr { get; set; }
        public string WMQReplyToQueue { get; set; }

        public override AdapterType GetAdapterType() { return AdapterType.Application; }

        /// <summary>
        /// A new endpoint has null strings, AsQueueDef persistence and zero expiry and priority
        /// until they are set.
        /// </summary>
        public WmqEndpoint(Adapter adapter)
            : base(adapter)
        {
        }

        public WmqEndpoint(Adapter adapter, XmlElement elem)
            : base(adapter, elem)
        {
            QueueName = elem.GetAttribute("QueueName");
            ChannelName = elem.GetAttribute("ChannelName");
            string persistence = elem.GetAttribute("Persistence");
            if (!string.IsNullOrEmpty(persistence))
                WMQPersistence = (Persistence)Enum.Parse(typeof(Persistence), persistence);
            string expiry = elem.GetAttribute("Expiry");
            if (!string.IsNullOrEmpty(expiry))
                WMQExpiry = int.Parse(expiry, CultureInfo.InvariantCulture);
            string priority = elem.GetAttribute("Priority");
            if (!string.IsNullOrEmpty(priority))
                WMQPriority = int.Parse(priority, CultureInfo.InvariantCulture);
            WMQCorrelationId = elem.GetAttribute("CorrelationId");
            WMQReplyToQueueMgr = elem.GetAttribute("ReplyToQueueMgr");
            WMQReplyToQueue = elem.GetAttribute("ReplyToQueue");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement n = base.Export(doc);
            n.SetAttribute("Type", "WmqEndpoint");
            n.SetAttribute("QueueName", QueueName ?? "");
            n.SetAttribute("ChannelName", ChannelName ?? "");
            // Written as the member name, for example "NotPersistent", which the XML constructor
            // parses back by name.
            n.SetAttribute("Persistence", WMQPersistence.ToString());
            n.SetAttribute("Expiry", WMQExpiry.ToString(CultureInfo.InvariantCulture));
            n.SetAttribute("Priority", WMQPriority.ToString(CultureInfo.InvariantCulture));
            n.SetAttribute("CorrelationId", WMQCorrelationId ?? "");
            n.SetAttribute("ReplyToQueueMgr", WMQReplyToQueueMgr ?? "");
            n.SetAttribute("ReplyToQueue", WMQReplyToQueue ?? "");
            return n;
        }

        public override void CopySettings(Endpoint endpoint)
        {
            base.CopySettings(endpoint);
            // A direct cast, so any other endpoint class throws InvalidCastException after
            // base.CopySettings has already run.
            WmqEndpoint other = (WmqEndpoint)endpoint;
            QueueName = other.QueueName;
            ChannelName = other.ChannelName;
            WMQPersistence = other.WMQPersistence;
            WMQExpiry = other.WMQExpiry;
            WMQPriority = other.WMQPriority;
            WMQCorrelationId = other.WMQCorrelationId;
            WMQReplyToQueueMgr = other.WMQReplyToQueueMgr;
            WMQReplyToQueue = other.WMQReplyToQueue;
        }

        public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            // Accepts ASCII, Binary, XML and JSON schemas; every other schema type returns false.
            return schemaType == SchemaType.ASCII || schemaType == SchemaType.Binary
                || schemaType == SchemaType.XML || schemaType == SchemaType.JSON;
        }
    }
}

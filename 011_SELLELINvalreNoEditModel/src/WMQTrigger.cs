/*
 * Describes a trigger that reads from a named queue over a named channel, with a polling rate and
 * a correlation id. It is built either with fixed defaults or from an XML element. Export writes
 * it back in the form the XML constructor reads, and Clone duplicates it through CopySettings.
 */
using System;
using System.Xml;
using System.Globalization;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// WMQTrigger class
    /// </summary>
    public class WMQTrigger : Trigger
    {
        private string queueName;
        private string channelName;
        private int pollingRate;
        private string correlationId;

        public override AdapterType GetAdapterType()
        {
            return AdapterType.Application;
        }

        public string QueueName
        {
            get { return queueName; }
            set { queueName = value; }
        }

        public string ChannelName
        {
            get { return channelName; }
            set { channelName = value; }
        }

        public int PollingRate
        {
            get { return pollingRate; }
            set { pollingRate = value; }
        }

        public string CorrelationId
        {
            get { return correlationId; }
            set { correlationId = value; }
        }

        public override string GetTriggerType()
        {
            return "WMQTrigger";
        }

        /// <summary>
        /// A new trigger starts with fixed default queue and channel names, a polling rate of 250
        /// and an empty correlation id.
        /// </summary>
        public WMQTrigger(Adapter parent)
            : base(parent)
        {
            queueName = "XQ";
            channelName = "XQChannel";
            pollingRate = 250;
            correlationId = "";
        }

        public WMQTrigger(Adapter parent, XmlElement elem, IConfigObjectFactory factory)
            : base(parent, elem, factory)
        {
            // GetAttribute returns an empty string for a missing attribute, so an absent or empty
            // QueueName or ChannelName stops loading with an exception.
            queueName = elem.GetAttribute("QueueName");
            if (queueName.Length == 0)
            {
                throw new Exception("QueueName is required");
            }
            channelName = elem.GetAttribute("ChannelName");
            if (channelName.Length == 0)
            {
                throw new Exception("ChannelName is required");
            }

            // The Message child only decides whether PollingRate and CorrelationId are read; their
            // values come from attributes on elem itself. Without the child, both fall back to 250
            // and an empty string.
            XmlElement message = (XmlElement)elem.SelectSingleNode("Message");
            if (message != null)
            {
                if (!String.IsNullOrEmpty(elem.GetAttribute("PollingRate")))
                {
                    // Parsed with the invariant culture to match Export; non-numeric text throws
                    // FormatException.
                    pollingRate = int.Parse(elem.GetAttribute("PollingRate"), CultureInfo.InvariantCulture);
                }
                else
                {
                    pollingRate = 250;
                }
                correlationId = elem.GetAttribute("CorrelationId");
            }
            else
            {
                pollingRate = 250;
                correlationId = "";
            }
        }

        public override XmlElement Export(string elemName, XmlDocument doc)
        {
            XmlElement result = base.Export(elemName, doc);

            result.SetAttribute("Type", "WMQTrigger");
            result.SetAttribute("ChannelName", ChannelName);
            result.SetAttribute("QueueName", QueueName);

            // The empty Message element is appended so that loading this output again takes the
            // branch that reads PollingRate and CorrelationId.
            XmlElement message = doc.CreateElement("Message");
            
            result.SetAttribute("PollingRate", this.PollingRate.ToString(CultureInfo.InvariantCulture.NumberFormat));
            result.SetAttribute("CorrelationId", this.CorrelationId);
            result.AppendChild(message);

            return result;
        }

        public override object Clone()
        {
            WMQTrigger trigger = new WMQTrigger(this.Adapter);
            trigger.CopySettings(this);
            return trigger;
        }

        public override void CopySettings(Trigger trigger)
        {
            base.CopySettings(trigger);
            // The cast throws InvalidCastException if the argument is some other Trigger subclass.
            WMQTrigger t = (WMQTrigger)trigger;
            this.queueName = t.queueName;
            this.channelName = t.channelName;
            this.pollingRate = t.pollingRate;
            this.correlationId = t.correlationId;
        }

        /// <summary>
        /// Only ASCII, XML and JSON schemas can be used with this trigger; every other schema type
        /// returns false.
        /// </summary>
        public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            switch (schemaType)
            {
                case SchemaType.ASCII:
                case SchemaType.XML:
                case SchemaType.JSON:
                    return true;
                default:
                    break;
            }
            return false;
        }

    }
}

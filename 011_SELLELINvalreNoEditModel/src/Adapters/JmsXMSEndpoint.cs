/*
 * Holds the settings of a message endpoint of application adapter type (target type, connection
 * factory, target name, and per-message time to live, delivery mode, priority, reply-to and an
 * optional selector) and moves them to and from XML. Either constructor fills every setting. The
 * adapter-only one uses fixed defaults; the XML one reads attributes, with the Message child
 * element supplying the message options. Export writes the same attribute and element names that
 * the XML constructor reads, so an exported element loads back. Clone builds a default instance
 * and then overwrites it through CopySettings.
 */
using System;
using System.Xml;
using System.Globalization;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class JmsXMSEndpoint : Endpoint
    {
        private string targetType;
        private string connectionFactory;
        private string targetName;
        private int msgTTL;
        private int jmsPriority;
        private string jmsReplyTo;
        private JMSMsgSelectorSettings msgSelSettings;

        public override AdapterType GetAdapterType()
        {
            return AdapterType.Application;
        }

        public string TargetType
        {
            get
            {
                return targetType;
            }
            set
            {
                targetType = value;
            }
        }

        public string ConnectionFactory
        {
            get
            {
                return connectionFactory;
            }
            set
            {
                connectionFactory = value;
            }
        }

        public string TargetName
        {
            get
            {
                return targetName;
            }
            set
            {
                targetName = value;
            }
        }

        public int MsgTimeToLive
        {
            get
            {
                return msgTTL;
            }
            set
            {
                msgTTL = value;
            }
        }

        public DeliveryMode JMSDeliveryMode { get; set; }

        public int JMSPriority
        {
            get
            {
                return jmsPriority;
            }
            set
            {
                // Priorities outside 0 to 9 are dropped without error, so setting 12 leaves the
                // previous value in place.
                if (value >= 0 && value <= 9)
                {
                    jmsPriority = value;
                }
            }
        }

        public string JMSReplyTo
        {
            get
            {
                return jmsReplyTo;
            }
            set
            {
                jmsReplyTo = value;
            }
        }

        public JMSMsgSelectorSettings MsgSelectorSettings
        {
            get
            {
                return msgSelSettings;
            }
            set
            {
                // Compares references, so only assigning a different instance (or null over a
                // value) raises the change notification; no other property here raises one.
                if ((object)value != (object)msgSelSettings)
                {
                    msgSelSettings = value;
                    OnPropertyChanged("MsgSelectorSettings");
                }
            }
        }


        /// <summary>
        /// Defaults for a new endpoint; the XML constructor falls back to the same message values
        /// when there is no Message element.
        /// </summary>
        public JmsXMSEndpoint(Adapter adapter) : base(adapter)
        {
            targetType = "Queue";
            connectionFactory = "myConnectionFactory";
            targetName = "myQueue";
            MsgTimeToLive = 0;
            JMSDeliveryMode = DeliveryMode.PERSISTENT;
            JMSPriority = 4;
            JMSReplyTo = "";
        }

        public JmsXMSEndpoint(Adapter adapter, XmlElement elem) : base(adapter, elem)
        {
            // TargetType, ConnectionFactory and TargetName are mandatory: GetAttribute returns an
            // empty string for a missing attribute, and that triggers the exception.
            targetType = elem.GetAttribute("TargetType");
            if (targetType.Length == 0)
            {
                throw new Exception("TargetType is required");
            }

            connectionFactory = elem.GetAttribute("ConnectionFactory");
            if (connectionFactory.Length == 0)
            {
                throw new Exception("ConnectionFactory is required");
            }

            targetName = elem.GetAttribute("TargetName");
            if (targetName.Length == 0)
            {
                throw new Exception("TargetName is required");
            }

            // Once a Message element exists, its attributes must all parse. A missing _TimeToLive
            // or _JMSPriority gives an empty string and int.Parse throws, and _JMSDeliveryMode
            // must match a DeliveryMode member name exactly.
            if (elem.SelectSingleNode("Message") is XmlElement msgElem)
            {
                MsgTimeToLive = int.Parse(msgElem.GetAttribute("_TimeToLive"), CultureInfo.InvariantCulture);
                JMSDeliveryMode = (DeliveryMode)Enum.Parse(typeof(DeliveryMode), msgElem.GetAttribute("_JMSDeliveryMode"));
                // Goes through the range-checked setter, so a stored priority such as 12 is
                // ignored and the field keeps its default of 0 rather than 4.
                JMSPriority = int.Parse(msgElem.GetAttribute("_JMSPriority"), CultureInfo.InvariantCulture);
                JMSReplyTo = msgElem.GetAttribute("_JMSReplyTo");

                // The selector is optional; without one, msgSelSettings stays null.
                if (msgElem.SelectSingleNode("Selector") is XmlElement elm)
                {
                    msgSelSettings = new JMSMsgSelectorSettings(elm);
                }
            }
            else
            {
                MsgTimeToLive = 0;
                JMSDeliveryMode = DeliveryMode.PERSISTENT;
                JMSPriority = 4;
                JMSReplyTo = "";
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement element = base.Export(doc);
            element.SetAttribute("Type", "JmsXMSEndpoint");
            element.SetAttribute("TargetType", targetType);
            element.SetAttribute("ConnectionFactory", connectionFactory);
            element.SetAttribute("TargetName", targetName);

            // The Message element is always written, with the selector nested inside it, matching
            // the Message/Selector path the XML constructor reads.
            XmlElement msgElem = doc.CreateElement("Message");
            msgElem.SetAttribute("_TimeToLive", msgTTL.ToString(CultureInfo.InvariantCulture.NumberFormat));
            msgElem.SetAttribute("_JMSDeliveryMode", JMSDeliveryMode.ToString());
            msgElem.SetAttribute("_JMSPriority", JMSPriority.ToString(CultureInfo.InvariantCulture.NumberFormat));
            msgElem.SetAttribute("_JMSReplyTo", JMSReplyTo);
            element.AppendChild(msgElem);

            if (msgSelSettings != null)
            {
                msgElem.AppendChild(msgSelSettings.Export(doc));
            }

            return element;
        }


        public override object Clone()
        {
            // The default constructor only supplies an instance bound to the same adapter;
            // CopySettings then overwrites every setting.
            JmsXMSEndpoint clone = new JmsXMSEndpoint(Adapter);
            clone.CopySettings(this);
            return clone;
        }

        public override void CopySettings(Endpoint endpoint)
        {
            base.CopySettings(endpoint);

            // The cast throws InvalidCastException if the source endpoint is of another type.
            JmsXMSEndpoint ep = (JmsXMSEndpoint)endpoint;
            targetType = ep.targetType;
            connectionFactory = ep.connectionFactory;
            targetName = ep.targetName;
            msgTTL = ep.msgTTL;
            JMSDeliveryMode = ep.JMSDeliveryMode;
            // Copies the field directly, skipping the 0 to 9 check in the setter.
            jmsPriority = ep.jmsPriority;
            jmsReplyTo = ep.jmsReplyTo;
            if (ep.msgSelSettings != null)
            {
                // The selector is cloned, so the copy and the source never share one selector
                // instance.
                msgSelSettings = (JMSMsgSelectorSettings)ep.msgSelSettings.Clone();
            }
            else
            {
                msgSelSettings = null;
            }
        }

        /// <summary>
        /// Only ASCII, XML and JSON schema types are accepted for this endpoint.
        /// </summary>
        public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            switch(schemaType)
            {
                case SchemaType.ASCII:
                case SchemaType.XML:
                case SchemaType.JSON:
                    return true;
            }
            return false;
        }
    }
}

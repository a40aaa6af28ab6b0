/*
 * Holds the settings of a messaging endpoint: target type, connection factory and target name,
 * message header values (time to live, delivery mode, priority, reply-to), and an optional message
 * selector. The adapter-only constructor sets defaults for a new queue target. The XML constructor
 * requires the three target attributes, then reads an optional Message child and falls back to the
 * same defaults if it is missing. Export mirrors that layout and always writes Message, so an
 * exported element loads back. Clone copies through CopySettings, which deep-copies the selector.
 * This endpoint accepts Binary schemas as well as text-based ones.
 */
using System;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Adapters
{

    public class JmsEndpoint : Endpoint
    {
        #region members
        private string targetType; public string TargetType { get { return targetType; } set { targetType = value; } }
        private string connectionFactory; public string ConnectionFactory { get { return connectionFactory; } set { connectionFactory = value; } }
        private string targetName; public string TargetName { get { return targetName; } set { targetName = value; } }
        private int msgTTL; public int MsgTimeToLive { get { return msgTTL; } set { msgTTL = value; } }
        public DeliveryMode JMSDeliveryMode { get; set; }
        /// <summary>
        /// An assignment outside 0 to 9 is dropped and the old value stays. For example, loading
        /// _JMSPriority="-1" parses successfully but leaves the field at its initial 0.
        /// </summary>
        private int jmsPriority; public int JMSPriority { get { return jmsPriority; } set { if (value >= 0 && value <= 9) { jmsPriority = value; } } }
        private string jmsReplyTo; public string JMSReplyTo { get { return jmsReplyTo; } set { jmsReplyTo = value; } }
        /// <summary>
        /// Notifies only when the reference actually changes. The constructors and CopySettings set
        /// the field directly and raise no notification.
        /// </summary>
        private JMSMsgSelectorSettings msgSelSettings; public JMSMsgSelectorSettings MsgSelectorSettings { get { return msgSelSettings; } set { if (value != this.msgSelSettings) { msgSelSettings = value; OnPropertyChanged("MsgSelectorSettings"); } } }
        #endregion

        #region construction/destruction
        public JmsEndpoint(Adapter adapter)
            : base(adapter)
        {
            // Editor defaults for a new endpoint. They are non-empty, so an exported new endpoint
            // passes the required-attribute checks on load.
            targetType = "Queue";
            connectionFactory = "myJmsQueueConnectionFactory";
            targetName = "myJmsQueue";

            this.MsgTimeToLive = 0;
            this.JMSDeliveryMode = DeliveryMode.PERSISTENT;
            // 4 lies inside 0 to 9, so the range-checked setter keeps it.
            this.JMSPriority = 4;
            this.JMSReplyTo = "";
        }

        public JmsEndpoint(Adapter adapter, XmlElement elem)
            : base(adapter, elem)
        {
            // An absent attribute comes back as an empty string, so each Length test covers both
            // missing and blank values. The first failure stops construction.
            targetType = elem.GetAttribute("TargetType");

            if (targetType.Length == 0)
            {
                throw new System.Exception("TargetType is required");
            }
            connectionFactory = elem.GetAttribute("ConnectionFactory");
            if (connectionFactory.Length == 0)
            {
                throw new System.Exception("ConnectionFactory is required");
            }
            targetName = elem.GetAttribute("TargetName");

            if (targetName.Length == 0)
            {
                throw new System.Exception("TargetName is required");
            }
            // Searches only direct children for the first element named Message. A null result
            // selects the default branch.
            XmlElement msg = elem.SelectSingleNode("Message") as XmlElement;
            if (msg != null)
            {
                // When Message is present, all three numeric and enum attributes must parse. An
                // empty _TimeToLive or _JMSPriority makes int.Parse throw FormatException, and an
                // empty or misspelled _JMSDeliveryMode makes Enum.Parse throw.
                this.MsgTimeToLive = int.Parse(msg.GetAttribute("_TimeToLive"), CultureInfo.InvariantCulture);
                this.JMSDeliveryMode = (DeliveryMode)Enum.Parse(typeof(DeliveryMode), msg.GetAttribute("_JMSDeliveryMode"));
                this.JMSPriority = int.Parse(msg.GetAttribute("_JMSPriority"), CultureInfo.InvariantCulture);
                this.JMSReplyTo = msg.GetAttribute("_JMSReplyTo");
                // The selector is optional. If it is absent, msgSelSettings remains null.
                XmlElement sel = msg.SelectSingleNode("Selector") as XmlElement;
                if (sel != null)
                    this.msgSelSettings = new JMSMsgSelectorSettings(sel);
            }
            else
            {
                // These match the adapter-only defaults, so an element without Message loads like
                // a new endpoint.
                this.MsgTimeToLive = 0;
                this.JMSDeliveryMode = DeliveryMode.PERSISTENT;
                this.JMSPriority = 4;
                this.JMSReplyTo = "";
            }
        }
        #endregion

        #region methods
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement n = base.Export(doc);
            n.SetAttribute("Type", "JmsEndpoint");
            n.SetAttribute("TargetType", targetType);
            n.SetAttribute("ConnectionFactory", connectionFactory);
            n.SetAttribute("TargetName", targetName);
            // Always written, so reloading an exported endpoint always takes the parsing branch.
            XmlElement msg = doc.CreateElement("Message");
            // Invariant number formatting pairs with the invariant parse on load.
            msg.SetAttribute("_TimeToLive", msgTTL.ToString(CultureInfo.InvariantCulture.NumberFormat));
            // The enum name is written, matching Enum.Parse on load.
            msg.SetAttribute("_JMSDeliveryMode", this.JMSDeliveryMode.ToString());
            msg.SetAttribute("_JMSPriority", this.JMSPriority.ToString(CultureInfo.InvariantCulture.NumberFormat));
            msg.SetAttribute("_JMSReplyTo", this.JMSReplyTo);
            n.AppendChild(msg);
            // Nesting the selector under Message is what the XML constructor expects.
            if (msgSelSettings != null)
            {
                msg.AppendChild(msgSelSettings.Export(doc));
            }
            return n;

        }

        public override object Clone()
        {
            // Starts from defaults, which CopySettings then replaces field by field.
            JmsEndpoint epNew = new JmsEndpoint(this.Adapter);
            epNew.CopySettings(this);
            return (epNew);
        }

        public override void CopySettings(Endpoint endpoint)
        {
            base.CopySettings(endpoint);
            // Throws InvalidCastException if the argument is not this endpoint class.
            JmsEndpoint ep = (JmsEndpoint)endpoint;
            this.targetType = ep.targetType;
            this.connectionFactory = ep.connectionFactory;
            this.targetName = ep.targetName;
            // Direct field copies skip the priority range check and the selector notification.
            this.msgTTL = ep.msgTTL;
            this.JMSDeliveryMode = ep.JMSDeliveryMode;
            this.jmsPriority = ep.jmsPriority;
            this.jmsReplyTo = ep.jmsReplyTo;
            // A cloned selector keeps the two endpoints independent. A shared one would let edits
            // to either endpoint change both.
            if (ep.msgSelSettings != null)
                this.msgSelSettings = (JMSMsgSelectorSettings)ep.msgSelSettings.Clone();
            else
                this.msgSelSettings = null;
        }

        override public AdapterType GetAdapterType()
        {
            return AdapterType.Application;
        }

        /// <summary>
        /// Binary, ASCII, XML and JSON are accepted, and every other schema type returns false.
        /// </summary>
        public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            switch (schemaType)
            {
                case SchemaType.Binary:
                case SchemaType.ASCII:
                case SchemaType.XML:
                case SchemaType.JSON:
                    return true;
            }
            return false;
        }
        #endregion
    }
}

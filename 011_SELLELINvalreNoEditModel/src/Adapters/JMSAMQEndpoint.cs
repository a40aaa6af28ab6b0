/*
 * Holds the settings of a messaging endpoint: target type, connection factory, target name, and
 * message header values (time to live, delivery mode, priority, reply-to), plus an optional
 * message selector. The adapter-only constructor fills in working defaults. The XML constructor
 * requires three attributes, reads an optional Message child, and falls back to the same defaults
 * when that child is missing. Export always writes a Message child and nests the selector inside
 * it, matching what the XML constructor reads, so an exported endpoint loads back unchanged. Clone
 * starts from a default instance and overwrites it through CopySettings, which deep-copies the
 * selector.
 */
using System;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class JmsAMQEndpoint : Endpoint
    {
        #region members
        private string targetType; public string TargetType { get { return targetType; } set { targetType = value; } }
        private string connectionFactory; public string ConnectionFactory { get { return connectionFactory; } set { connectionFactory = value; } }
        private string targetName; public string TargetName { get { return targetName; } set { targetName = value; } }
        private int msgTTL; public int MsgTimeToLive { get { return msgTTL; } set { msgTTL = value; } }
        public DeliveryMode JMSDeliveryMode { get; set; }
        /// <summary>
        /// Values outside 0 to 9 are silently ignored and the previous value is kept. For example,
        /// on an XML load with _JMSPriority="12", int.Parse succeeds but the setter drops the
        /// value, so the field keeps its default of 0.
        /// </summary>
        private int jmsPriority; public int JMSPriority { get { return jmsPriority; } set { if (value >= 0 && value <= 9){jmsPriority = value;} } }
        private string jmsReplyTo; public string JMSReplyTo { get { return jmsReplyTo; } set { jmsReplyTo = value; }}
        /// <summary>
        /// Raises a change notification only when a different reference is assigned. The
        /// constructors and CopySettings write the field directly, so they raise no notification.
        /// </summary>
        private JMSMsgSelectorSettings msgSelSettings; public JMSMsgSelectorSettings MsgSelectorSettings { get { return msgSelSettings; } set { if (value != this.msgSelSettings) { msgSelSettings = value; OnPropertyChanged("MsgSelectorSettings"); } } }

        #endregion

        #region construction/destruction
        public JmsAMQEndpoint(Adapter adapter)
            : base(adapter)
        {
            // Defaults for an endpoint created in the editor. These values satisfy the non-empty
            // checks, so Export followed by the XML constructor accepts them.
            targetType = "Queue";
            connectionFactory = "myConnectionFactory";
            targetName = "myQueue";

            this.MsgTimeToLive = 0;
            this.JMSDeliveryMode = DeliveryMode.PERSISTENT;
            // Goes through the setter, and 4 lies inside the 0 to 9 range, so it is stored.
            this.JMSPriority = 4;
            this.JMSReplyTo = "";
        }

        public JmsAMQEndpoint(Adapter adapter, XmlElement elem)
            :base(adapter, elem)
        {
            // A missing attribute reads as an empty string, so each of the three checks below
            // rejects both absent and empty values.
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
            // Finds the first direct child element named Message. A null result selects the
            // default branch below.
            XmlElement msg = elem.SelectSingleNode("Message") as XmlElement;
            if (msg != null)
            {
                // Once a Message element exists, its numeric attributes are mandatory: an absent
                // attribute reads as an empty string, and int.Parse throws FormatException on it.
                // Enum.Parse is case-sensitive here and throws on an empty or unknown name.
                this.MsgTimeToLive = int.Parse(msg.GetAttribute("_TimeToLive"), CultureInfo.InvariantCulture);
                this.JMSDeliveryMode = (DeliveryMode)Enum.Parse(typeof(DeliveryMode), msg.GetAttribute("_JMSDeliveryMode"));
                this.JMSPriority = int.Parse(msg.GetAttribute("_JMSPriority"), CultureInfo.InvariantCulture);
                this.JMSReplyTo = msg.GetAttribute("_JMSReplyTo");
                // The selector is optional. Without it, msgSelSettings stays null and Export
                // writes no Selector element.
                XmlElement sel = msg.SelectSingleNode("Selector") as XmlElement;
                if (sel != null)
                    this.msgSelSettings = new JMSMsgSelectorSettings(sel);
            }
            else
            {
                // Same defaults as the adapter-only constructor, so an element without Message
                // behaves like a new endpoint.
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
            n.SetAttribute("Type", "JmsAMQEndpoint");
            n.SetAttribute("TargetType", targetType);
            n.SetAttribute("ConnectionFactory", connectionFactory);
            n.SetAttribute("TargetName", targetName);
            // Message is written even when every value is a default, so a re-load always takes the
            // parsing branch and needs all of these attributes.
            XmlElement msg = doc.CreateElement("Message");
            // Invariant formatting matches the invariant parse in the XML constructor. A
            // culture-specific format could produce text that does not parse back.
            msg.SetAttribute("_TimeToLive", msgTTL.ToString(CultureInfo.InvariantCulture.NumberFormat));
            // The enum name is written as text, which is the form Enum.Parse expects on load.
            msg.SetAttribute("_JMSDeliveryMode", this.JMSDeliveryMode.ToString());
            msg.SetAttribute("_JMSPriority", this.JMSPriority.ToString(CultureInfo.InvariantCulture.NumberFormat));
            msg.SetAttribute("_JMSReplyTo", this.JMSReplyTo);
            n.AppendChild(msg);
            // The selector goes inside Message because that is where the XML constructor looks for
            // it.
            if (msgSelSettings != null)
            {
                msg.AppendChild(msgSelSettings.Export(doc));
            }
            return n;

        }

        public override object Clone()
        {
            // The adapter-only constructor sets defaults, and CopySettings then overwrites every
            // field, including the base settings.
            JmsAMQEndpoint epNew = new JmsAMQEndpoint(this.Adapter);
            epNew.CopySettings(this);
            return (epNew);
        }

        public override void CopySettings(Endpoint endpoint)
        {
            base.CopySettings(endpoint);
            // Throws InvalidCastException if the argument is another endpoint class.
            JmsAMQEndpoint ep = (JmsAMQEndpoint)endpoint;
            this.targetType = ep.targetType;
            this.connectionFactory = ep.connectionFactory;
            this.targetName = ep.targetName;
            // Fields are copied directly, bypassing the priority range check and the selector
            // change notification.
            this.msgTTL = ep.msgTTL;
            this.JMSDeliveryMode = ep.JMSDeliveryMode;
            this.jmsPriority = ep.jmsPriority;
            this.jmsReplyTo = ep.jmsReplyTo;
            // The selector is cloned rather than shared, so editing the copy's selector or its
            // application properties leaves the original untouched.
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
        /// Only ASCII, XML and JSON schemas are accepted. Every other schema type, including
        /// Binary, falls through and returns false.
        /// </summary>
        public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            switch (schemaType)
            {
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

/*
 * Holds the per-endpoint MQTT publish settings of an adapter and moves them to and from XML. The
 * adapter-only constructor takes ClientID and topic from the adapter's Azure device ID when there
 * is one, and otherwise generates a random ClientID and a placeholder topic. The XML constructor
 * reads ClientID and PublishTopic from the element and the message options from a child "Message"
 * element, using defaults for anything missing. Export writes the same layout back. Clone builds a
 * fresh endpoint and then overwrites it through CopySettings.
 */
using SELLELIN.valreNo.EditModel.UISchemas;
using System;
using System.Globalization;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class MqttEndpoint : Endpoint
    {
        /// <summary>
        /// MQTT endpoints are reported as the Application adapter type.
        /// </summary>
        public override AdapterType GetAdapterType() 
        {
            return AdapterType.Application;
        }

        /// <summary> 
        /// MQTT by default must have a globally unique ID specified per client. If left  
        /// blank or unspecified, a unique one is generated. You may include alphanumeric
        /// characters or dash, and should be between 1 and 23 characters in length. 
        /// </summary> 
        private string clientID;
        public string ClientID
        {
            get { return clientID; }
            set { clientID = value; }
        }

        private string publishTopic;
        public string PublishTopic
        {
            get { return publishTopic; }
            set { publishTopic = value; }
        }

        private int keepAliveInterval;
        public int KeepAliveInterval
        {
            get { return keepAliveInterval; }
            set { keepAliveInterval = value; }
        }

        /// <summary>
        /// Values outside 0 to 2 are ignored and the previous value is kept. Setting 3 on a new
        /// endpoint therefore leaves it at 0.
        /// </summary>
        private int qualityOfService;
        public int QualityOfService
        {
            get { return qualityOfService; }
            set
            {
                if (value >= 0 && value <= 2)
                {
                    qualityOfService = value;
                }
            }
        }

        private bool enableRetained;
        public bool EnableRetained
        {
            get { return enableRetained; }
            set { enableRetained = value; }
        }

        private bool cleanSession;
        public bool CleanSession
        {
            get { return cleanSession; }
            set { cleanSession = value; }
        }

        /// <summary>
        /// No range check is made here, unlike the two QoS properties.
        /// </summary>
        private int maxInflight;
        public int MaxInflight
        {
            get { return maxInflight; }
            set { maxInflight = value; }
        }

        private bool enableLwt;
        public bool EnableLwt
        {
            get { return enableLwt; }
            set { enableLwt = value; }
        }

        /// <summary>
        /// Uses the same 0 to 2 guard as QualityOfService. Out-of-range values leave the field
        /// unchanged.
        /// </summary>
        private int lwtQos;
        public int LwtQos
        {
            get { return lwtQos; }
            set
            {
                if (value >= 0 && value <= 2)
                {
                    lwtQos = value;
                }
            }
        }

        private bool enableLwtRetained;
        public bool EnableLwtRetained
        {
            get { return enableLwtRetained; }
            set { enableLwtRetained = value; }
        }

        /// <summary>
        /// Free text with no validation. It is written to and read from the Message child element.
        /// </summary>
        private string will;
        public string Will
        {
            get { return will; }
            set { will = value; }
        }

        private string testament;
        public string Testament
        {
            get { return testament; }
            set { testament = value; }
        }

        /// <summary>
        /// The adapter must be an MqttAdapter. Otherwise the "as" cast yields null and the next
        /// line throws NullReferenceException. When CloudIoT is "None", HostStr must also be
        /// non-null.
        /// </summary>
        public MqttEndpoint(Adapter adapter) : base(adapter) {
            MqttAdapter mqttAdapter = adapter as MqttAdapter;
            bool deviceIDValid = false;

            // For Azure the ClientID is taken from the Device ID when one is set.
            if (mqttAdapter.CloudIoT.Equals(MqttAdapter.CLOUD_IOT_MICROSOFT_AZURE) || (mqttAdapter.CloudIoT.Equals(MqttAdapter.CLOUD_IOT_NONE) && mqttAdapter.HostStr.EndsWith(MqttAdapter.AZURE_HOSTNAME_POSTFIX))) {
                // DeviceID is filled by MqttAdapter.Export or by loading from XML. An empty one
                // falls through to the random ClientID below.
                if (!string.IsNullOrEmpty(mqttAdapter.DeviceID)) {
                    ClientID = mqttAdapter.DeviceID;
                    // With DeviceID "dev1", ClientID is "dev1" and PublishTopic is
                    // "devices/dev1/messages/events/".
                    PublishTopic = "devices/" + mqttAdapter.DeviceID + "/messages/events/";
                    deviceIDValid = true;
                }
            }

            if (!deviceIDValid) {
                // Generate random ClientID; Initializes is here so minimum required 
                // parameters are populated to save the endpoint. Will be overwritten with defined parameters later on from configuration.
                string uniqueStringNoDashes = System.Guid.NewGuid().ToString();
                // The default GUID text has 32 hex digits in five dash-separated groups. Removing
                // the dashes leaves the 32 digits, which are appended to the prefix.
                uniqueStringNoDashes = uniqueStringNoDashes.Replace("-", "");
                ClientID = "UniqueEndpointClientId_" + uniqueStringNoDashes;

                // Give generic publish topic that must be updated by the user per endpoint.
                PublishTopic = "mqtt/publishTopic/name";
            }

            // The same defaults appear in the XML constructor's else branch and its fallbacks.
            // Keep them in step.
            KeepAliveInterval = 60;
            QualityOfService = 0;
            EnableRetained = false;
            CleanSession = true;
            MaxInflight = 20;

            EnableLwt = false;
            LwtQos = 0;
            EnableLwtRetained = false;
            Will = "";
            Testament = "";
        }

        /// <summary>
        /// This constructor does not apply the Azure device ID rule. ClientID comes only from the
        /// attribute, or is random when the attribute is empty.
        /// </summary>
        public MqttEndpoint(Adapter adapter, XmlElement elem) : base(adapter, elem)
        {
            string s = elem.GetAttribute("ClientID");
            if (!string.IsNullOrEmpty(s)) {
                ClientID = s;
            } else {
                // Generate random ClientID since it does not need to match a specific topic; Initializes is here so minimum required 
                // parameters are populated to save the endpoint. Will be overwritten with defined parameters later on from configuration.
                string uniqueStringNoDashes = System.Guid.NewGuid().ToString();
                uniqueStringNoDashes = uniqueStringNoDashes.Replace("-", "");
                ClientID = "UniqueEndpointClientId_" + uniqueStringNoDashes;
            }

            s = elem.GetAttribute("PublishTopic");
            if (!string.IsNullOrEmpty(s)) {
                PublishTopic = s;
            } else {
                // Give generic publish topic that must be updated by the user per endpoint.
                PublishTopic = "mqtt/publishTopic/name";
            }

            // Only the first child named "Message" is read. If it is absent, every message option
            // takes the defaults in the else branch.
            XmlElement messageElem = elem.SelectSingleNode("Message") as XmlElement;
            if (messageElem != null) {

                // TryParse sets the out variable to 0 on failure, so this initial value does not
                // act as a fallback; the default is assigned in the else branch instead.
                int numAttempt = 60;
                if (int.TryParse(messageElem.GetAttribute("KeepAliveInterval"), out numAttempt))
                {
                    KeepAliveInterval = numAttempt;
                }
                else
                {
                    KeepAliveInterval = 60;
                }

                // There is no else branch. A failed parse leaves the field at its initial 0, and a
                // parsed value outside 0 to 2 is dropped by the setter, so "5" also gives 0.
                int qos = 0;
                if (int.TryParse(messageElem.GetAttribute("QualityOfService"), out qos))
                {
                    QualityOfService = qos;
                }

                // A failed parse skips the assignment, but the field has not been set before, so
                // it stays false, the same as the default.
                bool enableRetained = false;
                if (bool.TryParse(messageElem.GetAttribute("EnableRetained"), out enableRetained))
                {
                    EnableRetained = enableRetained;
                }

                bool cleanSession = true;
                if (bool.TryParse(messageElem.GetAttribute("CleanSession"), out cleanSession))
                {
                    CleanSession = cleanSession;
                }
                else
                {
                    CleanSession = true;
                }

                // As with KeepAliveInterval, a failed TryParse sets maxI to 0, so the else branch
                // restores 20 explicitly.
                int maxI = 20;
                if (int.TryParse(messageElem.GetAttribute("MaxInflight"), out maxI))
                {
                    MaxInflight = maxI;
                }
                else
                {
                    MaxInflight = 20;
                }

                bool enableLwt = false;
                if (bool.TryParse(messageElem.GetAttribute("EnableLwt"), out enableLwt))
                {
                    EnableLwt = enableLwt;
                }

                // Same as QualityOfService: a missing, invalid or out-of-range value leaves LwtQos
                // at 0.
                int lwtqos = 0;
                if (int.TryParse(messageElem.GetAttribute("LwtQos"), out lwtqos))
                {
                    LwtQos = lwtqos;
                }

                bool enableLwtRetained = false;
                if (bool.TryParse(messageElem.GetAttribute("EnableLwtRetained"), out enableLwtRetained))
                {
                    EnableLwtRetained = enableLwtRetained;
                }

                // GetAttribute returns "" for a missing attribute, so Will and Testament are never
                // null after loading.
                Will = messageElem.GetAttribute("Will");
                Testament = messageElem.GetAttribute("Testament");
            } else {
                // Default Values
                KeepAliveInterval = 60;
                QualityOfService = 0;
                EnableRetained = false;
                CleanSession = true;
                MaxInflight = 20;

                EnableLwt = false;
                LwtQos = 0;
                EnableLwtRetained = false;
                Will = "";
                Testament = "";
            }
        }

        /// <summary>
        /// The ClientID and PublishTopic attributes sit on the endpoint element, and every other
        /// setting goes into a new "Message" child. The XML constructor expects exactly that split.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement xmlElem = base.Export(doc);
            xmlElem.SetAttribute("Type", "MqttEndpoint");
            xmlElem.SetAttribute("ClientID", this.clientID);
            xmlElem.SetAttribute("PublishTopic", this.publishTopic);

            XmlElement messageElem = doc.CreateElement("Message");

            // Integers are written with invariant culture so the text is plain digits. Booleans
            // use "True" or "False", which bool.TryParse reads back.
            messageElem.SetAttribute("KeepAliveInterval", this.keepAliveInterval.ToString(CultureInfo.InvariantCulture.NumberFormat));
            messageElem.SetAttribute("QualityOfService", this.qualityOfService.ToString(CultureInfo.InvariantCulture.NumberFormat));
            messageElem.SetAttribute("EnableRetained", this.enableRetained.ToString());
            messageElem.SetAttribute("CleanSession", this.cleanSession.ToString());
            messageElem.SetAttribute("MaxInflight", this.maxInflight.ToString(CultureInfo.InvariantCulture.NumberFormat));
            messageElem.SetAttribute("EnableLwt", this.enableLwt.ToString());
            messageElem.SetAttribute("LwtQos", this.lwtQos.ToString(CultureInfo.InvariantCulture.NumberFormat));
            messageElem.SetAttribute("EnableLwtRetained", this.enableLwtRetained.ToString());
            messageElem.SetAttribute("Will", this.will);
            messageElem.SetAttribute("Testament", this.testament);

            xmlElem.AppendChild(messageElem);

            return xmlElem;
        }

        /// <summary>
        /// The new endpoint first runs the adapter constructor, which may generate a fresh random
        /// ClientID. CopySettings then overwrites every value, so the clone ends up with this
        /// endpoint's ClientID.
        /// </summary>
        public override object Clone()
        {
            MqttEndpoint p = new MqttEndpoint(this.Adapter);
            p.CopySettings(this);
            return p;
        }

        /// <summary>
        /// The cast throws InvalidCastException for other endpoint types. Fields are assigned
        /// directly, bypassing the QoS range checks, but the source values already passed them.
        /// </summary>
        public override void CopySettings(Endpoint endpoint)
        {
            base.CopySettings(endpoint);
            MqttEndpoint mqttEndpoint = (MqttEndpoint)endpoint;

            this.clientID = mqttEndpoint.clientID;
            this.publishTopic = mqttEndpoint.publishTopic;
            this.keepAliveInterval = mqttEndpoint.keepAliveInterval;
            this.qualityOfService = mqttEndpoint.qualityOfService;
            this.enableRetained = mqttEndpoint.enableRetained;
            this.cleanSession = mqttEndpoint.cleanSession;
            this.maxInflight = mqttEndpoint.maxInflight;
            this.enableLwt = mqttEndpoint.enableLwt;
            this.lwtQos = mqttEndpoint.lwtQos;
            this.enableLwtRetained = mqttEndpoint.enableLwtRetained;
            this.will = mqttEndpoint.will;
            this.testament = mqttEndpoint.testament;
        }

        /// <summary>
        /// Only ASCII, XML and JSON schemas are accepted. Every other schema type returns false.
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
                    return false;
            }
        }
    }
}

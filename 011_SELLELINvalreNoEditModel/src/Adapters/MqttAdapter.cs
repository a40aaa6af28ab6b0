/*
 * Holds the connection settings for an MQTT adapter and moves them to and from an XML element. The
 * XML constructor first calls CommonInit for defaults and then overrides each value with the
 * matching attribute when one is present. Export writes the same attributes back. Before writing,
 * it appends the cloud host suffix to HostStr, clears DeviceID and, for Azure-style hosts,
 * rebuilds Username and DeviceID from the text after the slash. Export therefore changes the
 * object's own state as well as producing XML. CopySettings copies every backing field from
 * another MqttAdapter.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class MqttAdapter : Adapter
    {
        /// <summary>
        /// 1883 and 8883 are the standard MQTT ports without and with TLS. The string
        /// MQTT_SSL_TLS_PORT is the default PortStr in both CommonInit and the XML constructor,
        /// even though EnableSslTls defaults to false.
        /// </summary>
        public static int NON_SSL_TLS_PORT = 1883;

        public static int SSL_TLS_PORT     = 8883;
        public static string MQTT_SSL_TLS_PORT = "8883";

        /// <summary>
        /// Export and the MqttEndpoint constructor compare CloudIoT with these values using Equals,
        /// which is exact and case-sensitive. Only None, Amazon AWS and Microsoft Azure change
        /// behaviour in the code here.
        /// </summary>
        public static string CLOUD_IOT_NONE              = "None";
        public static string CLOUD_IOT_AMAZON_AWS        = "Amazon AWS";
        public static string CLOUD_IOT_MICROSOFT_AZURE   = "Microsoft Azure";
        public static string CLOUD_IOT_IBM_WATSON        = "IBM Watson";
        public static string CLOUD_IOT_GOOGLE_CLOUD      = "Google Cloud";

        /// <summary>
        /// UI texts for the Azure case. Export appends AZURE_HOSTNAME_POSTFIX when the host lacks
        /// it, so "myAzureIoTHub" is stored as "myAzureIoTHub.azure-devices.net".
        /// </summary>
        public static string AZURE_HOST = "Host (IoT Hostname): ";
        public static string AZURE_HOST_TOOLTIP = "Enter the Azure IoT Hub name; if necessary, \".azure-devices.net\" will automatically be appended to your entry.";
        public static string AZURE_HOST_EXAMPLE = "Host example: myAzureIoTHub.azure-devices.net";
        public static string AZURE_HOSTNAME_POSTFIX = ".azure-devices.net";

        public static string AZURE_USERNAME = "Username (Host/DeviceID): ";
        public static string AZURE_USERNAME_TOOLTIP = "Enter the Host/DeviceID.";
        public static string AZURE_USERNAME_EXAMPLE = "Username example: myAzureIoTHub.azure-devices.net/myAzureDeviceID";

        /// <summary>
        /// UI texts for the Amazon case. Export appends AMAZON_HOSTNAME_POSTFIX when HostStr does
        /// not already end with it.
        /// </summary>
        public static string AMAZON_HOST = "Host (IoT Custom Endpoint): ";
        public static string AMAZON_HOST_TOOLTIP = "Enter the AWS IoT Custom Endpoint prefix; if necessary, \".amazonaws.com\" will automatically be appended to your entry.";
        public static string AMAZON_HOST_EXAMPLE = "Host example: amwXXXXXXXXX.iot.us-east-2.amazonaws.com";
        public static string AMAZON_HOSTNAME_POSTFIX = ".amazonaws.com";

        public static string STD_HOST = "Host: ";
        public static string STD_USERNAME = "Username: ";
        public static string STD_HOST_TOOLTIP = "The IP address or DNS name of the device.";
        public static string STD_USERNAME_TOOLTIP = "If required, enter a username.";

        /// <summary>
        /// The first member is pinned to 3, so v3_1_1 is 4 and v5_0_0 is 5. Export stores the
        /// member name, such as "v3_1_1", not the number.
        /// </summary>
        public enum eMqttProtocolVersion { v3_1 = 3, v3_1_1, v5_0_0 };
        /// <summary>
        /// Export stores the member name, and the XML constructor parses it back. When the
        /// attribute is missing or unknown, TLSv1_2 is used.
        /// </summary>
        public enum eProtocol 
        {
            None,            //!< No protocol
            SSLv3,           //!< SSL 3.0
            TLSv1_0,         //!< TLS 1.0
            TLSv1_1,         //!< TLS 1.1
            TLSv1_2,         //!< TLS 1.2
            TLSv1_3          //!< TLS 1.3
        };

        /// <summary>
        /// Export may extend this value in place with the Amazon or Azure host suffix.
        /// </summary>
        private string hostStr;
        public string HostStr
        {
            get { return hostStr; }
            set { hostStr = value; }
        }
        private string portStr;
        public string PortStr
        {
            get { return portStr; }
            set { portStr = value; }
        }
        private string username;
        public string Username
        {
            get { return username; }
            set { username = value; }
        }
        /// <summary>
        /// Export recomputes this from Username, so a value assigned directly is overwritten or
        /// cleared on the next export.
        /// </summary>
        private string deviceID;
        public string DeviceID
        {
            get { return deviceID; }
            set { deviceID = value; }
        }
        /// <summary>
        /// Stored in XML through Util.PasswordToBase64 and read back through
        /// Util.PasswordFromBase64.
        /// </summary>
        private string password;
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        private string cloudIoT;
        public string CloudIoT
        {
            get { return cloudIoT; }
            set { cloudIoT = value; }
        }
        private eMqttProtocolVersion mqttVersion;
        public eMqttProtocolVersion MqttVersion
        {
            get { return mqttVersion; }
            set { mqttVersion = value; }
        }
        private bool enableSslTls;
        public bool EnableSslTls
        {
            get { return enableSslTls; }
            set { enableSslTls = value; }
        }

        private eProtocol protocol;
        public eProtocol Protocol
        {
            get { return protocol; }
            set { protocol = value; }
        }

        private bool noCertificate;
        public bool NoCertificate
        {
            get { return noCertificate; }
            set { noCertificate = value; }
        }

        private bool caSignedServerCertificate;
        public bool CaSignedServerCertificate
        {
            get { return caSignedServerCertificate; }
            set { caSignedServerCertificate = value; }
        }

        /// <summary>
        /// Whether a CA certificate file is used. It round-trips through the CaCertificateFile
        /// attribute.
        /// </summary>
        private bool caCertificateFile;
        public bool CaCertificateFile
        {
            get { return caCertificateFile; }
            set { caCertificateFile = value; }
        }

        /// <summary>
        /// The XML attribute for this flag is named "SelfSignedCertificates", not
        /// "UserCertificates". Changing that name would stop existing files from loading the value.
        /// </summary>
        private bool userCertificates;
        public bool UserCertificates
        {
            get { return userCertificates; }
            set { userCertificates = value; }
        }

        /// <summary>
        /// Certificate content is kept as a string. These three fields have no empty-string
        /// fallback when loaded, but XmlElement.GetAttribute already returns "" for a missing
        /// attribute.
        /// </summary>
        protected string caSignedCertCer;
        public string CASignedCertCer
        {
            get { return caSignedCertCer; }
            set { caSignedCertCer = value; }
        }

        /// <summary>
        /// Round-trips through the "SelfSignedCertCer" attribute.
        /// </summary>
        protected string userCertCer;
        public string UserCertCer
        {
            get { return userCertCer; }
            set { userCertCer = value; }
        }

        /// <summary>
        /// Round-trips through the "SelfSignedCertPfx" attribute.
        /// </summary>
        protected string userCertPfx;
        public string UserCertPfx
        {
            get { return userCertPfx; }
            set { userCertPfx = value; }
        }

        /// <summary>
        /// These paths have no public accessor here. Only CommonInit, the XML constructor, Export
        /// and CopySettings read or write them in this class.
        /// </summary>
        protected string caCertPath;
        protected string caPath;
        protected string clientPath;

        /// <summary>
        /// Saved in base64 form through Util.PasswordToBase64, like Password.
        /// </summary>
        protected string clientKeyPassword; // Password of client side private key and certificate if one was used to encrypt it

        /// <summary>
        /// CommonInit does not set HostStr, Username, DeviceID or Password, so they stay null after
        /// this constructor until a caller assigns them. Export and MqttEndpoint call string
        /// methods on HostStr and Username, so those must be set first.
        /// </summary>
        public MqttAdapter(Project project) : base(project)
        {
            CommonInit();
        }

        public MqttAdapter(Project project, string name) : base(project, name)
        {
            CommonInit();
        }

        /// <summary>
        /// CommonInit runs first so that every field has a default. Each attribute then overrides
        /// only its own field.
        /// </summary>
        public MqttAdapter(Project project, IConfigObjectFactory factory, XmlElement elem) : base(project, factory, elem)
        {
            CommonInit();
            string s = elem.GetAttribute("Host");
            // GetAttribute returns "" when an attribute is absent, so the empty fallback matters
            // only for Port, which becomes "8883", and CloudIoT, which becomes "None".
            HostStr = (!string.IsNullOrEmpty(s)) ? s : "";
            s = elem.GetAttribute("Port");
            PortStr = (!string.IsNullOrEmpty(s)) ? s : MQTT_SSL_TLS_PORT;
            s = elem.GetAttribute("Username");
            Username = (!string.IsNullOrEmpty(s)) ? s : "";
            s = elem.GetAttribute("DeviceID");
            DeviceID = (!string.IsNullOrEmpty(s)) ? s : "";
            s = Util.PasswordFromBase64(elem.GetAttribute("Password"));
            Password = (!string.IsNullOrEmpty(s)) ? s : "";
            s = elem.GetAttribute("CloudIoT");
            CloudIoT = (!string.IsNullOrEmpty(s)) ? s : CLOUD_IOT_NONE;
            // Enum.TryParse accepts the member names that Export writes. A missing attribute gives
            // "", the parse fails, and the v3_1_1 default assigned just before stays in place.
            MqttVersion = eMqttProtocolVersion.v3_1_1;
            eMqttProtocolVersion mqttProtocolVersion;
            if (System.Enum.TryParse(elem.GetAttribute("MqttVersion"), out mqttProtocolVersion))
            {
                MqttVersion = mqttProtocolVersion;
            }
            // bool.TryParse accepts "True" and "False" without regard to case, which matches the
            // bool.ToString output of Export. Any other value, or an empty one, leaves the default
            // false.
            EnableSslTls = false;
            bool enableSslTls;
            if (bool.TryParse(elem.GetAttribute("EnableSslTls"), out enableSslTls))
            {
                EnableSslTls = enableSslTls;
            }
            Protocol = eProtocol.TLSv1_2;
            eProtocol protocol;
            if (System.Enum.TryParse(elem.GetAttribute("Protocol"), out protocol))
            {
                Protocol = protocol;
            }
            NoCertificate = false;
            bool noCertificate;
            if (bool.TryParse(elem.GetAttribute("NoCertificate"), out noCertificate))
            {
                NoCertificate = noCertificate;
            }
            CaSignedServerCertificate = false;
            bool caSignedServerCertificate;
            if (bool.TryParse(elem.GetAttribute("CaSignedServerCertificate"), out caSignedServerCertificate))
            {
                CaSignedServerCertificate = caSignedServerCertificate;
            }
            CaCertificateFile = false;
            bool caCertificateFile;
            if (bool.TryParse(elem.GetAttribute("CaCertificateFile"), out caCertificateFile))
            {
                CaCertificateFile = caCertificateFile;
            }
            UserCertificates = false;
            bool userCertificates;
            if (bool.TryParse(elem.GetAttribute("SelfSignedCertificates"), out userCertificates))
            {
                UserCertificates = userCertificates;
            }

            // CACertPath, CAPath and ClientPath default to "" when absent, matching what
            // CommonInit set.
            s = elem.GetAttribute("CACertPath");
            caCertPath = (!string.IsNullOrEmpty(s)) ? s : "";
            s = elem.GetAttribute("CAPath");
            caPath = (!string.IsNullOrEmpty(s)) ? s : "";
            s = elem.GetAttribute("ClientPath");
            clientPath = (!string.IsNullOrEmpty(s)) ? s : "";
            s = Util.PasswordFromBase64(elem.GetAttribute("ClientKeyPassword"));
            clientKeyPassword = (!string.IsNullOrEmpty(s)) ? s : "";
            caSignedCertCer = elem.GetAttribute("CASignedCertCer");
            userCertCer = elem.GetAttribute("SelfSignedCertCer");
            userCertPfx = elem.GetAttribute("SelfSignedCertPfx");
        }

        /// <summary>
        /// Both the Port default and the boolean flags set here are reapplied by the XML
        /// constructor before parsing. Keep the two places in step when changing a default.
        /// </summary>
        private void CommonInit()
        {
            InputAdapter = true;
            OutputAdapter = true;

            CloudIoT = CLOUD_IOT_NONE;
            PortStr = MQTT_SSL_TLS_PORT;
            MqttVersion = eMqttProtocolVersion.v3_1_1;
            EnableSslTls = false;

            Protocol = eProtocol.TLSv1_2;
            NoCertificate = false;
            CaSignedServerCertificate = false;
            CaCertificateFile = false;
            UserCertificates = false;
            caCertPath = "";
            caPath = "";
            clientPath = "";
            clientKeyPassword = "";
        }

        public override string Type()
        {
            return "MqttAdapter";
        }

        /// <summary>
        /// Always true for this adapter type.
        /// </summary>
        public override bool UsesCertificates()
        {
            return true;
        }

        /// <summary>
        /// Export changes HostStr, DeviceID and Username on this object. Callers see the updated
        /// values after exporting, and a second Export of the same object writes the same result.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement e = base.Export(doc);
            e.SetAttribute("Type", this.Type());

            e.SetAttribute("CloudIoT", CloudIoT);
            // With CloudIoT "Amazon AWS" and HostStr "amwXXXX.iot.us-east-2", the host becomes
            // "amwXXXX.iot.us-east-2.amazonaws.com". A host that already ends with the suffix is
            // left as it is.
            if (CloudIoT.Equals(CLOUD_IOT_AMAZON_AWS)) {
                if (!HostStr.EndsWith(AMAZON_HOSTNAME_POSTFIX)) {
                    HostStr += AMAZON_HOSTNAME_POSTFIX;
                }
            } else if (CloudIoT.Equals(CLOUD_IOT_MICROSOFT_AZURE)) {
                if (!HostStr.EndsWith(AZURE_HOSTNAME_POSTFIX)) {
                    HostStr += AZURE_HOSTNAME_POSTFIX;
                }
            }

            e.SetAttribute("Host", HostStr);
            e.SetAttribute("Port", PortStr);
            // DeviceID is cleared on every export and is refilled only by the Azure branch below.
            // For all other hosts, an empty DeviceID is written.
            DeviceID = "";
            // The Azure-style test accepts an explicit Azure choice, or None with a host ending in
            // ".azure-devices.net". The MqttEndpoint constructor uses the same test. The null
            // check covers only the None path, because the Azure path has already called EndsWith
            // on HostStr.
            if (CloudIoT.Equals(CLOUD_IOT_MICROSOFT_AZURE) || (CloudIoT.Equals(CLOUD_IOT_NONE) && HostStr != null && HostStr.EndsWith(AZURE_HOSTNAME_POSTFIX))) {
                // Split the username on "/" to get the host and device ids in place.
                if (Username.Contains("/")) {
                    // For example, Username "oldHub/dev1" with HostStr "myHub.azure-devices.net"
                    // becomes "myHub.azure-devices.net/dev1", and DeviceID becomes "dev1". Only
                    // the second segment is used, so "a/b/c" gives DeviceID "b".
                    string[] usernameSplit = Username.Split('/');
                    Username = HostStr + "/" + usernameSplit[1];
                    DeviceID = usernameSplit[1];
                }
            }

            // The rest of the attributes mirror the names read by the XML constructor. Renaming
            // any of them here breaks reloading unless the constructor changes too.
            e.SetAttribute("Username", Username);
            e.SetAttribute("DeviceID", DeviceID);
            e.SetAttribute("Password", Util.PasswordToBase64(Password));
            e.SetAttribute("MqttVersion", MqttVersion.ToString());
            e.SetAttribute("EnableSslTls", EnableSslTls.ToString());
            e.SetAttribute("Protocol", Protocol.ToString());
            e.SetAttribute("NoCertificate", NoCertificate.ToString());
            e.SetAttribute("CaSignedServerCertificate", CaSignedServerCertificate.ToString());
            e.SetAttribute("CaCertificateFile", CaCertificateFile.ToString());
            e.SetAttribute("SelfSignedCertificates", UserCertificates.ToString());

            e.SetAttribute("CACertPath", caCertPath);
            e.SetAttribute("CAPath", caPath);
            e.SetAttribute("ClientPath", clientPath);
            e.SetAttribute("ClientKeyPassword", Util.PasswordToBase64(clientKeyPassword));
            e.SetAttribute("CASignedCertCer", caSignedCertCer);
            e.SetAttribute("SelfSignedCertCer", userCertCer);
            e.SetAttribute("SelfSignedCertPfx", userCertPfx);
            return e;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the argument is not an MqttAdapter. Fields are
        /// copied directly, so no property logic runs.
        /// </summary>
        public override void CopySettings(Adapter adapter)
        {
            base.CopySettings(adapter);
            MqttAdapter mqtt = (MqttAdapter)adapter;
            this.cloudIoT       = mqtt.cloudIoT;
            this.hostStr        = mqtt.hostStr;
            this.portStr        = mqtt.portStr;
            this.username       = mqtt.username;
            this.deviceID       = mqtt.deviceID;
            this.password       = mqtt.password;
            this.mqttVersion    = mqtt.mqttVersion;
            this.enableSslTls   = mqtt.enableSslTls;
            this.protocol       = mqtt.protocol;

            this.noCertificate   = mqtt.noCertificate;
            this.caSignedServerCertificate = mqtt.caSignedServerCertificate;
            this.caCertificateFile = mqtt.caCertificateFile;
            this.userCertificates  = mqtt.userCertificates;

            this.caCertPath      = mqtt.caCertPath;
            this.caPath          = mqtt.caPath;
            this.clientPath      = mqtt.clientPath;
            this.clientKeyPassword = mqtt.clientKeyPassword;
            
            this.caSignedCertCer = mqtt.caSignedCertCer;
            this.userCertCer     = mqtt.userCertCer;
            this.userCertPfx     = mqtt.userCertPfx;
        }
    }
}

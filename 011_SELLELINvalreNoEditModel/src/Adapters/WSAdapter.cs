/*
 * Models the configuration of SOAP web-service connections. WSAdapter is flagged as an input
 * adapter whose WSTriggers accept only XML schemas, and WSClientAdapter is flagged as an output
 * adapter whose WSClientEndpoints hold a host, port, namespace and optional credentials. Each XML
 * constructor runs its base constructor first and then reads its own attributes. Each Export
 * extends the base element with a Type attribute naming the class, so the element can be rebuilt
 * as the same kind. The endpoint's password goes through Util.PasswordToBase64 on export and back
 * through Util.PasswordFromBase64 on load.
 */
using System.Globalization;
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    /// <summary>
    /// SOAP web-service adapter: the appliance's web service receives documents for its WSTriggers
    /// (settings in WebServiceSettings).
    /// </summary>
    public class WSAdapter : Adapter
    {
        public override string Type() { return "WSAdapter"; }

        public WSAdapter(Project project)
            : base(project)
        {
            CommonInit();
        }

        public WSAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
            : base(project, factory, elem)
        {
            CommonInit();
        }

        /// <summary>
        /// Both constructors call this, so an adapter built new or loaded from XML gets the input
        /// flag either way; the flag is not read from the XML.
        /// </summary>
        private void CommonInit() { InputAdapter = true; }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", Type());
            return elem;
        }

        public override bool HasBiDirectionalEndpoints { get { return false; } }
    }

    /// <summary>
    /// A trigger fired by a document posted to the appliance's SOAP web service.
    /// </summary>
    public class WSTrigger : Trigger
    {
        public override string GetTriggerType() { return "WSTrigger"; }

        public override AdapterType GetAdapterType() { return AdapterType.Application; }

        public WSTrigger(Adapter parent)
            : base(parent)
        {
        }

        public WSTrigger(Adapter parent, XmlElement elem, IConfigObjectFactory factory)
            : base(parent, elem, factory)
        {
        }

        public override XmlElement Export(string elemName, XmlDocument doc)
        {
            XmlElement elem = base.Export(elemName, doc);
            elem.SetAttribute("Type", "WSTrigger");
            return elem;
        }

        /// <summary>
        /// Only SchemaType.XML is accepted; every other schema type returns false.
        /// </summary>
        public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            return schemaType == SchemaType.XML;
        }
    }

    /// <summary>
    /// SOAP web-service client adapter: its endpoints call a web service.
    /// </summary>
    public class WSClientAdapter : Adapter
    {
        public override string Type() { return "WSClientAdapter"; }

        public WSClientAdapter(Project project)
            : base(project)
        {
            CommonInit();
        }

        public WSClientAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
            : base(project, factory, elem)
        {
            CommonInit();
        }

        /// <summary>
        /// Both constructors call this, so a new or loaded client adapter is always flagged as
        /// output.
        /// </summary>
        private void CommonInit() { OutputAdapter = true; }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", Type());
            return elem;
        }
    }

    /// <summary>
    /// An endpoint that sends its document to a SOAP web service at Host:Port (the SOAP twin of
    /// RESTWSClientEndpoint), optionally with a user name and password.
    /// </summary>
    public class WSClientEndpoint : Endpoint
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Namespace { get; set; }
        public bool Authenticated { get; set; }
        public string Username { get; set; }

        /// <summary>
        /// Kept Base64-encoded in the XML like the other passwords.
        /// </summary>
        public string Password { get; set; }

        public override AdapterType GetAdapterType() { return AdapterType.Application; }

        public WSClientEndpoint(Adapter adapter)
            : base(adapter)
        {
            // A new endpoint starts on port 9500; the XML constructor replaces it with the stored
            // value.
            Port = 9500;
        }

        public WSClientEndpoint(Adapter adapter, XmlElement elem)
            : base(adapter, elem)
        {
            Host = elem.GetAttribute("Host");
            // XmlElement.GetAttribute returns an empty string for a missing attribute, so an
            // element without Port makes int.Parse throw a FormatException.
            Port = int.Parse(elem.GetAttribute("Port"), CultureInfo.InvariantCulture);
            Namespace = elem.GetAttribute("Namespace");
            // Only the exact text "True" sets the flag, matching what bool.ToString writes in
            // Export; "true", "False" or a missing attribute all give false.
            Authenticated = elem.GetAttribute("Authenticated") == "True";
            Username = elem.GetAttribute("Username");
            Password = Util.PasswordFromBase64(elem.GetAttribute("Password"));
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement n = base.Export(doc);
            n.SetAttribute("Type", "WSClientEndpoint");
            // Null strings are written as empty attributes, so after an export and reload they
            // come back as "" rather than null.
            n.SetAttribute("Host", Host ?? "");
            n.SetAttribute("Port", Port.ToString(CultureInfo.InvariantCulture));
            n.SetAttribute("Namespace", Namespace ?? "");
            n.SetAttribute("Authenticated", Authenticated.ToString());
            n.SetAttribute("Username", Username ?? "");
            n.SetAttribute("Password", Util.PasswordToBase64(Password));
            return n;
        }

        public override void CopySettings(Endpoint endpoint)
        {
            base.CopySettings(endpoint);
            // A direct cast, so passing an endpoint of any other class throws InvalidCastException
            // before any field is copied, although base.CopySettings has already run.
            WSClientEndpoint other = (WSClientEndpoint)endpoint;
            Host = other.Host;
            Port = other.Port;
            Namespace = other.Namespace;
            Authenticated = other.Authenticated;
            Username = other.Username;
            Password = other.Password;
        }

        public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            return schemaType == SchemaType.XML;
        }
    }
}

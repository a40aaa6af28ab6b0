/*
 * Holds the settings of a mail-sending endpoint: server host and port, login, sender and recipient
 * addresses, subject prefix, body, and flags for TLS and for sending data as an attachment. The
 * XML constructor reads these from attributes and Export writes them back under the same names, so
 * the two must change together. Clone and CopySettings copy every field from one endpoint to
 * another. The password goes through Util.PasswordToBase64 when exported and through
 * Util.PasswordFromBase64 when loaded.
 */
using System;
using SELLELIN.valreNo.EditModel.UISchemas; 
using SELLELIN.valreNo.EditModel;
using System.Xml;
using System.Net.Sockets;

namespace SELLELIN.valreNo.EditModel
{
    namespace Adapters
    {
        /// <summary>
        /// Config endpoint for the Smpt adapter.
        /// </summary>
        public class SmtpEndpoint : Endpoint
        {
            #region Properties

            /// <summary>
            /// Reports the Application adapter type, as the other endpoint classes here do.
            /// </summary>
            public override AdapterType GetAdapterType()
            {
                return AdapterType.Application;
            }

            /// <summary>
            /// The SMTP server host.
            /// </summary>
            public string Host
            {
                get { return host; }
                set { host = value; }
            }

            /// <summary>
            /// The SMTP server port.
            /// </summary>
            public int Port
            {
                get { return port; }
                set { port = value; }
            }

            /// <summary>
            /// The SMTP username.
            /// </summary>
            public string Username
            {
                get { return username; }
                set { username = value; }
            }

            /// <summary>
            /// The SMTP password.
            /// </summary>
            public string Password
            {
                get { return password; }
                set { password = value; }
            }

            /// <summary>
            /// The email FROM address.
            /// </summary>
            public string FromAddr
            {
                get { return fromAddr; }
                set { fromAddr = value; }
            }

            /// <summary>
            /// The email TO address.
            /// </summary>
            public string ToAddr
            {
                get { return toAddr; }
                set { toAddr = value; }
            }

            public string SubjectPrefix
            {
                get { return subjectPrefix; }
                set { subjectPrefix = value; }
            }

            /// <summary>
            /// Indicates if SSL/TLS encryption should be used, default no.
            /// </summary>
            public bool UseSslTls
            {
                get { return useSslTls; }
                set { useSslTls = value; }
            }

            /// <summary>
            /// Indicates if output data should be inline text or an attachment
            /// </summary>
            public bool UseAttachment
            {
                get { return useAttachment; }
                set { useAttachment = value; }
            }

            /// <summary>
            /// The email body
            /// </summary>
            public string Body
            {
                get { return body; }
                set { body = value; }
            }

            #endregion

            #region Variables

            private string host;
            /// <summary>
            /// The value 25 applies only to endpoints built with the adapter-only constructor; the
            /// XML constructor always replaces it with the Port attribute.
            /// </summary>
            private int port = 25;

            private string username;
            /// <summary>
            /// Starts as an empty string rather than null.
            /// </summary>
            private string password = "";
            /// <summary>
            /// Defaults to true, and the XML constructor keeps this default when the UseAttachment
            /// attribute is missing or empty.
            /// </summary>
            private bool useAttachment = true;

            private string fromAddr;
            private string toAddr;
            private string subjectPrefix;

            /// <summary>
            /// Defaults to false, and the XML constructor also yields false when UseSslTls is
            /// absent.
            /// </summary>
            private bool useSslTls;

            private string body;
            #endregion

            #region Constructor

            /// <summary>
            /// Constructs a SmtpEndpoint for the specified adapter.
            /// </summary>
            /// <param name="adapter">The parent adapter.</param>
            public SmtpEndpoint(Adapter adapter)
                : base(adapter)
            {
            }

            /// <summary>
            /// Constructs a SmtpEndpoint for the specified adapter, filling in information from the
            /// given XML config element.
            /// </summary>
            /// <param name="adapter">The parent adapter.</param>
            /// <param name="elem">The XML config element.</param>
            public SmtpEndpoint(Adapter adapter, XmlElement elem)
                : base(adapter, elem)
            {
                host       = elem.GetAttribute("Host");
                // Port is required in the XML: a missing attribute comes back as an empty string,
                // and int.Parse then throws. The invariant culture matches the format Export
                // writes.
                port       = int.Parse(elem.GetAttribute("Port"), System.Globalization.CultureInfo.InvariantCulture);
                username   = elem.GetAttribute("Username");
                // Decodes with the counterpart of the PasswordToBase64 call in Export, so the
                // stored value round-trips back to the in-memory password.
                password   = Util.PasswordFromBase64(elem.GetAttribute("Password"));
                fromAddr   = elem.GetAttribute("FromAddr");
                toAddr     = elem.GetAttribute("ToAddr");
                subjectPrefix = elem.GetAttribute("SubjectPrefix");

                body       = elem.GetAttribute("Body");

                string useSslTlsStr = elem.GetAttribute("UseSslTls");
                // The short-circuit keeps bool.Parse away from an empty string, so a missing
                // attribute gives false. Otherwise "True" or "false" parse in any letter case, and
                // any other text throws.
                useSslTls = !string.IsNullOrEmpty(useSslTlsStr) && bool.Parse(useSslTlsStr);

                string useAttachmentStr = elem.GetAttribute("UseAttachment");
                // Only a non-empty value overrides the default of true. The same parsing rules
                // apply here as for UseSslTls.
                if (!string.IsNullOrEmpty(useAttachmentStr))
                {
                    useAttachment = bool.Parse(useAttachmentStr);
                }
           }

            public override XmlElement Export(XmlDocument doc)
            {
                XmlElement elem = base.Export(doc);
                elem.SetAttribute("Type", "SmtpEndpoint");
                elem.SetAttribute("Host", host);
                // Formatted with the invariant culture so the constructor's int.Parse reads it
                // back. For example, port 587 is written as "587".
                elem.SetAttribute("Port", port.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                elem.SetAttribute("Username", username);
                elem.SetAttribute("Password", Util.PasswordToBase64(password));
                elem.SetAttribute("FromAddr", fromAddr);
                elem.SetAttribute("ToAddr", toAddr);
                elem.SetAttribute("SubjectPrefix", subjectPrefix);
                // bool.ToString writes "True" or "False", and both are accepted by bool.Parse on
                // load.
                elem.SetAttribute("UseSslTls", useSslTls.ToString());

                elem.SetAttribute("Body", body);
                elem.SetAttribute("UseAttachment", useAttachment.ToString());
                return elem;
            }

            public override object Clone()
            {
                // The copy is built under the same parent Adapter, and CopySettings then fills in
                // the base settings and every SMTP field.
                SmtpEndpoint endpoint = new SmtpEndpoint(Adapter);
                endpoint.CopySettings(this);

                return endpoint;
            }

            public override void CopySettings(Endpoint endpoint)
            {
                base.CopySettings(endpoint);

                // The direct cast means the argument must be an SmtpEndpoint; any other Endpoint
                // type throws InvalidCastException after the base settings have already been
                // copied.
                SmtpEndpoint clientEndpoint = (SmtpEndpoint)endpoint;

                host     = clientEndpoint.host;
                port     = clientEndpoint.port;
                username = clientEndpoint.username;
         
                // Copied as the in-memory value, with no Base64 step, since encoding happens only
                // in Export and the XML constructor.
                password = clientEndpoint.password;
                toAddr   = clientEndpoint.toAddr;
                fromAddr = clientEndpoint.fromAddr;
                subjectPrefix = clientEndpoint.subjectPrefix;
                useSslTls   = clientEndpoint.useSslTls;
                body        = clientEndpoint.body;
                useAttachment = clientEndpoint.useAttachment;
            }

            public override bool IsSchemaTypeCompatible(SchemaType schemaType)
            {
                switch (schemaType)
                {
                    // Binary is accepted along with the three text formats; every other schema
                    // type falls through to false.
                    case SchemaType.Binary: return true;
                    case SchemaType.ASCII:  return true;
                    case SchemaType.XML:    return true;
                    case SchemaType.JSON:   return true;
                }

                return false;
            }

            #endregion Constructor
        }
    }
}

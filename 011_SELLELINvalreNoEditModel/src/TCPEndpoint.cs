using System;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;
using System.Net.Sockets;

namespace SELLELIN.valreNo.EditModel
{
    namespace Adapters
    {
        /// <summary>
        /// Config endpoint for the TCP adapter.
        /// </summary>
        public class TCPEndpoint : Endpoint
        {
            #region Properties

            public override AdapterType GetAdapterType()
            {
                return AdapterType.Application;
            }

            /// <summary>
            /// Gets or sets the protocol.
            /// </summary>
            /// <value>The protocol.</value>
            public ProtocolType Protocol
            {
                get   { return protocol; }
                set   {
                        // Only Protocol raises change notification; edits to the other properties
                        // are not reported to bound views.
                        protocol = value; OnPropertyChanged("Protocol");
                      }
            } 

            /// <summary>
            /// The destination host.
            /// </summary>
            public string Host
            {
                get { return host; }
                set { host = value; }
            }

            /// <summary>
            /// The destination port.
            /// </summary>
            public int Port
            {
                get { return port; }
                set { port = value; }
            }

            /// <summary>
            /// Indication if the Sequence Length field and header sequence number should be inserted into the data
            /// before sending. Defaults to True.
            /// </summary>
            public bool SendHeader
            {
                get { return sendHeader; }
                set { sendHeader = value; }
            }

            /// <summary>
            /// Indicates that the destination port can receive broadcast packets. Defaults
            /// to false.
            /// </summary>
            public bool SendBroadcast
            {
                get { return sendBroadcast; }
                set { sendBroadcast = value; }
            }

            #endregion

            #region Variables
            /// <summary>
            /// Gets or sets the protocol.
            /// </summary>
            /// <value>The protocol.</value>
            protected ProtocolType protocol = ProtocolType.Tcp;

            /// <summary>
            /// The destination host.
            /// </summary>
            protected string host;

            /// <summary>
            /// The destination port.
            /// </summary>
            protected int port;

            /// <summary>
            /// Indication if the Sequence Length and header number fields should be inserted into the data
            /// before sending. Defaults to True.
            /// </summary>
            protected bool sendHeader = true;

            /// <summary>
            /// Indicates that the destination port can send and receive broadcast packets. Defaults
            /// to false.
            /// </summary>
            protected bool sendBroadcast = false;

            #endregion

            #region Constructor

            /// <summary>
            /// Constructs a TCPEndpoint for the specified adapter.
            /// </summary>
            /// <param name="adapter">The parent adapter.</param>
            public TCPEndpoint(Adapter adapter)
                : base(adapter)
            {
            }

            /// <summary>
            /// Constructs a TCPEndpoint for the specified adapter, filling in information from the
            /// given XML config element.
            /// </summary>
            /// <param name="adapter">The parent adapter.</param>
            /// <param name="elem">The XML config element.</param>
            public TCPEndpoint(Adapter adapter, XmlElement elem)
                : base(adapter, elem)
            {
                host      = elem.GetAttribute("Host");
                // int.Parse throws when Port is missing or empty; Export always writes it with the
                // invariant culture so it parses back.
                port      = int.Parse(elem.GetAttribute("Port"), System.Globalization.CultureInfo.InvariantCulture);
                // Enum.Parse is case-sensitive and throws on an empty or unknown name, so Protocol
                // must hold a ProtocolType name such as Tcp.
                protocol  = (ProtocolType)Enum.Parse(typeof(ProtocolType), elem.GetAttribute("Protocol"));

                string sendHeaderStr = elem.GetAttribute("SendHeader");
                // An absent SendHeader keeps the default of true, so older configs still insert
                // the header.
                if (!string.IsNullOrEmpty(sendHeaderStr))
                {
                    sendHeader = bool.Parse(sendHeaderStr);
                }

                string sendBroadcastStr = elem.GetAttribute("SendBroadcast");
                // An absent SendBroadcast keeps the default of false; any value other than True or
                // False throws FormatException.
                if (!string.IsNullOrEmpty(sendBroadcastStr))
                {
                    sendBroadcast = bool.Parse(sendBroadcastStr);
                }
            }

            public override XmlElement Export(XmlDocument doc)
            {
                XmlElement elem = base.Export(doc);
                elem.SetAttribute("Type", "TCPEndpoint");
                elem.SetAttribute("Host", host);
                elem.SetAttribute("Port", port.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                elem.SetAttribute("Protocol", protocol.ToString());
                elem.SetAttribute("SendHeader", sendHeader.ToString());
                elem.SetAttribute("SendBroadcast", sendBroadcast.ToString());

                return elem;
            }

            public override object Clone()
            {
                TCPEndpoint endpoint = new TCPEndpoint(Adapter);
                endpoint.CopySettings(this);

                return endpoint;
            }

            public override void CopySettings(Endpoint endpoint)
            {
                base.CopySettings(endpoint);

                // A hard cast, so copying from another endpoint type throws InvalidCastException
                // after the base settings are copied.
                TCPEndpoint clientEndpoint = (TCPEndpoint)endpoint;

                host     = clientEndpoint.host;
                port     = clientEndpoint.port;
                protocol = clientEndpoint.protocol;
                sendHeader = clientEndpoint.sendHeader;
                sendBroadcast = clientEndpoint.sendBroadcast;
            }

            public override bool IsSchemaTypeCompatible(SchemaType schemaType)
            {
                switch (schemaType)
                {
                    // Binary is accepted along with the text formats because the payload is sent
                    // as raw bytes.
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

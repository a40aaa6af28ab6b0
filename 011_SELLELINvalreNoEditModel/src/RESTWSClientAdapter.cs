#if !CONFIGCHECKERCONSOLE
using System;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace SELLELIN.valreNo.EditModel
{
    namespace Adapters
    {
        /// <summary>
        /// Adapter for REST web service clients.
        /// </summary>
        public class RESTWSClientAdapter : Adapter
        {
            #region Properties
            /// <summary>
            /// The type of the adapter.
            /// </summary>
            /// <returns>The type.</returns>
            public override string Type() { return "RESTWSClientAdapter"; }

            #endregion

            #region Constructor
            /// <summary>
            /// Constructs a RESTWSClientAdapter with the specified project as its parent.
            /// </summary>
            /// <param name="project">The parent project.</param>
            public RESTWSClientAdapter(Project project)
                : base(project)
            {
                CommonInit();
            }

            /// <summary>
            /// Constructs a RESTWSClientAdapter with the specified project as its parent and using the given
            /// name, host and port.
            /// </summary>
            /// <param name="project">The parent project.</param>
            /// <param name="name">The name.</param>
            /// <param name="host">The host.</param>
            /// <param name="port">The port.</param>
            public RESTWSClientAdapter(Project project, string name, string host, int port)
                : base(project, name, host, port)
            {
                CommonInit();
            }

            /// <summary>
            /// Constructs a RESTWSClientAdapter with the specified project as its parent and filling it with 
            /// information from the config xml element.
            /// </summary>
            /// <param name="project">The parent project.</param>
            /// <param name="factory">The factory that initializes the adapter.</param>
            /// <param name="elem">The XML element with the configuration.</param>
            public RESTWSClientAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
                : base(project, factory, elem)
            {
                CommonInit();
            }

            private void CommonInit() { OutputAdapter = true; }

            public override XmlElement Export(XmlDocument doc)
            {
                XmlElement elem = base.Export(doc);
                elem.SetAttribute("Type", Type());
                return elem;
            }

            public override bool HasBiDirectionalEndpoints { get { return true; } }
            
            public override void CopySettings(Adapter adapter)
            {
                base.CopySettings(adapter);
            }
            #endregion

        }


        /// <summary>
        /// Config endpoint for the REST web service client adapter.
        /// </summary>
        public class RESTWSClientEndpoint : Endpoint
        {
            #region Properties

            public override AdapterType GetAdapterType()
            {
                return AdapterType.Application;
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
            /// The XML invocation Namespace
            /// </summary>
            public string Namespace
            {
                get { return m_namespace; }
                set { m_namespace = value; }
            }

            #endregion

            #region Variables
            /// <summary>
            /// The destination host.
            /// </summary>
            protected string host;

            /// <summary>
            /// The destination port.
            /// </summary>
            protected int port;

            /// <summary>
            /// The XML Namespace
            /// </summary>
            protected string m_namespace;

            #endregion

            #region Constructor

            /// <summary>
            /// Constructs a RESTWSClientEndpoint for the specified adapter.
            /// </summary>
            /// <param name="adapter">The parent adapter.</param>
            public RESTWSClientEndpoint(Adapter adapter)
                : base(adapter)
            {
                this.port = 9600;
            }

            /// <summary>
            /// Constructs a RESTWSClientEndpoint for the specified adapter, filling in information from the
            /// given XML config element.
            /// </summary>
            /// <param name="adapter">The parent adapter.</param>
            /// <param name="elem">The XML config element.</param>
            public RESTWSClientEndpoint(Adapter adapter, XmlElement elem)
                : base(adapter, elem)
            {
                host     = elem.GetAttribute("Host");
                port     = int.Parse(elem.GetAttribute("Port"), System.Globalization.CultureInfo.InvariantCulture);
                m_namespace = elem.GetAttribute("Namespace");
            }

            public override XmlElement Export(XmlDocument doc)
            {
                XmlElement elem = base.Export(doc);
                elem.SetAttribute("Type", "RESTWSClientEndpoint");
                elem.SetAttribute("Host", host);
                elem.SetAttribute("Port", port.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                elem.SetAttribute("Namespace", m_namespace);

                return elem;
            }

            public override object Clone()
            {
                RESTWSClientEndpoint endpoint = new RESTWSClientEndpoint(Adapter);
                endpoint.CopySettings(this);

                return endpoint;
            }

            public override void CopySettings(Endpoint endpoint)
            {
                base.CopySettings(endpoint);

                RESTWSClientEndpoint clientEndpoint = (RESTWSClientEndpoint)endpoint;

                host     = clientEndpoint.host;
                port     = clientEndpoint.port;
                m_namespace = clientEndpoint.Namespace;

            }

            public override bool IsSchemaTypeCompatible(SchemaType schemaType)
            {
                switch (schemaType)
                {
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
#endif

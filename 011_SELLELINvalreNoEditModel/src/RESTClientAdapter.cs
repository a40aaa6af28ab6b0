#if !CONFIGCHECKERCONSOLE
using System;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;
using System.Reflection;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace SELLELIN.valreNo.EditModel
{
    namespace Adapters
    {
        /// <summary>
        /// Adapter for REST client endpoints.
        /// </summary>
        public class RESTClientAdapter : Adapter
        {
            #region Properties
            /// <summary>
            /// The type of the adapter.
            /// </summary>
            /// <returns>The type.</returns>
            public override string Type() { return "RESTClientAdapter"; }

            public string PortStr
            {
                get { return m_portStr; }
                set { m_portStr = value; }
            }

            /// <summary>
            /// Indicates if SSL/TLS should be used
            /// </summary>
            public bool UseSSL
            {
                get { return useSSL; }
                set { useSSL = value; }
            }


            public enum EAuthType { None, Basic, Token };

            public EAuthType AuthType
            {
                get { return authType;  }
                set { authType = value; }
            }

            public string Username
            {
                get { return m_username; }
                set { m_username = value; }
            }
            public string Password
            {
                get { return m_password; }
                set { m_password = value; }
            }

            public string Token
            {
                get { return m_token; }
                set { m_token = value; }
            }

            public string CertName
            {
                get { return m_certName; }
                set { m_certName = value; }
            }

            #endregion

            #region Variables
            private string m_portStr;
            private bool useSSL = true;
            private EAuthType authType = EAuthType.None;
            private string m_username;
            private string m_password;
            private string m_token;
            private string m_certName;

            #endregion

            #region Constructor
            /// <summary>
            /// Constructs a RESTClientAdapter with the specified project as its parent.
            /// </summary>
            /// <param name="project">The parent project.</param>
            public RESTClientAdapter(Project project)
                : base(project)
            {
                CommonInit();
            }

            /// <summary>
            /// Constructs a RESTClientAdapter with the specified project as its parent and using the given
            /// name, host and port.
            /// </summary>
            /// <param name="project">The parent project.</param>
            /// <param name="name">The name.</param>
            /// <param name="host">The host.</param>
            /// <param name="port">The port.</param>
            public RESTClientAdapter(Project project, string name, string host, int port)
                : base(project, name, host, port)
            {
                CommonInit();
            }

            /// <summary>
            /// Constructs a RESTClientAdapter with the specified project as its parent and filling it with 
            /// information from the config xml element.
            /// </summary>
            /// <param name="project">The parent project.</param>
            /// <param name="factory">The factory that initializes the adapter.</param>
            /// <param name="elem">The XML element with the configuration.</param>
            public RESTClientAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
                : base(project, factory, elem)
            {
                CommonInit();
                m_portStr = elem.GetAttribute("PortStr");
                try
                {
                    authType = (EAuthType)Enum.Parse(typeof(EAuthType), elem.GetAttribute("AuthType"));
                }
                catch (Exception)
                {
                    authType = EAuthType.None;
                }
                m_username = elem.GetAttribute("Username");
                m_password = elem.GetAttribute("Password");
                m_token = elem.GetAttribute("Token");

                bool.TryParse(elem.GetAttribute("UseSSL"), out useSSL);
                m_certName = elem.GetAttribute("CertName");
            }

            private void CommonInit() 
            { 
                OutputAdapter = true;
            }

            public override XmlElement Export(XmlDocument doc)
            {
                XmlElement elem = base.Export(doc);
                elem.SetAttribute("Type", Type());
                elem.SetAttribute("PortStr", m_portStr);
                elem.SetAttribute("AuthType", authType.ToString());
                elem.SetAttribute("Username", m_username);
                elem.SetAttribute("Password", m_password);
                elem.SetAttribute("Token", m_token);
                elem.SetAttribute("UseSSL", useSSL.ToString());
                elem.SetAttribute("CertName", m_certName);
                return elem;
            }

            public override bool HasBiDirectionalEndpoints { get { return true; } }

            public override void CopySettings(Adapter adapter)
            {
                base.CopySettings(adapter);
                RESTClientAdapter adpt = adapter as RESTClientAdapter;
                m_portStr = adpt.m_portStr;
                authType  = adpt.authType;
                m_username  = adpt.m_username;
                m_password = adpt.m_password;
                m_token = adpt.m_token;
                useSSL = adpt.useSSL;
                m_certName = adpt.m_certName;
            }
            #endregion

            private const string httpPrefix = "http://";
            private const string httpsPrefix = "https://";

            public string CreateURL(string strParams)
            {
                string strPrefix = (useSSL) ? httpsPrefix : httpPrefix;

                string url = strPrefix + Host;
                if (!string.IsNullOrEmpty(m_portStr))
                {
                    url += ":" + m_portStr;
                }

                string strPath = strParams;
                if (!string.IsNullOrEmpty(Host) && !string.IsNullOrEmpty(strPath) && strPath[0] != '/')
                {
                    // Add slash between host and params
                    strPath = "/" + strPath;
                }

                url += strPath;

                return url;
            }

            private static bool m_unsafeHeaderParsing;
            public RESTWebClient GetWebClient()
            {
                if (!m_unsafeHeaderParsing)
                {
                    m_unsafeHeaderParsing = true;
                    SetUnsafeHeaderParsing();
                }

                ServicePointManager.ServerCertificateValidationCallback -= ValidateServerCertificate;
                ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
                // to fix error: "Authentication failed, because the remote party has closed the transport stream"
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                return new RESTWebClient() { adapter = this };
            }

            public override string ValidateConnection()
            {
                // Try a GET connect to validate the endpoint. 
                try
                {
                    string specEndPoint = CreateURL("");

                    Stream stream = GetWebClient().OpenRead(specEndPoint);
                    StreamReader sr = new StreamReader(stream);
                    string strResponse = sr.ReadToEnd();
                    string strReturn = "The connection is valid.\n" + strResponse ;
                    stream.Close();
                    sr.Close();
                    
                    return strReturn;
                }
                catch (Exception e)
                {
                    return "Connection error: " + e.Message;
                }
            }

            public static bool ValidateServerCertificate(
            object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            {
                // Accept only certificates without policy errors
                return sslPolicyErrors == SslPolicyErrors.None;
            }

            /// <summary>
            /// by applying this the wrong header potentially can be parsed.
            /// This is useful when you are trying to consume API endpoints that are not very well to consume.
            /// </summary>
            public static void SetUnsafeHeaderParsing()
            {
                Assembly aNetAssembly = Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
                if (aNetAssembly != null)
                {
                    Type aSettingsType = aNetAssembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                    if (aSettingsType != null)
                    {
                        object anInstance = aSettingsType.InvokeMember("Section", BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null, new object[] { });
                        if (anInstance != null)
                        {
                            FieldInfo aUseUnsafeHeaderParsing = aSettingsType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
                            if (aUseUnsafeHeaderParsing != null)
                            {
                                aUseUnsafeHeaderParsing.SetValue(anInstance, true);
                            }
                        }
                    }
                }
            }

            public virtual X509Certificate2 BFGetX509Cert()
            {
                return null;
            }

        }

        public class RESTWebClient : WebClient
        {
            public RESTClientAdapter adapter;

            protected override WebRequest GetWebRequest(Uri address)
            {
                HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);

                if (adapter.AuthType == RESTClientAdapter.EAuthType.Basic && !string.IsNullOrEmpty(adapter.Username))
                {
                    // Basic authentication with username/password
                    string encodedString = Convert.ToBase64String(Encoding.ASCII.GetBytes(adapter.Username + ":" + adapter.Password));
                    request.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", encodedString));
                }
                if (adapter.AuthType == RESTClientAdapter.EAuthType.Token)
                {
                    // Other token types, for example "Bearer {token}" or "DIGEST {nonce}"
                    request.Headers.Add(HttpRequestHeader.Authorization, adapter.Token);
                }

                if (adapter.UseSSL && !string.IsNullOrEmpty(adapter.CertName))
                {
                    // Load client certificate
                    X509Certificate2 cert = adapter.BFGetX509Cert();
                    if (cert != null)
                    {
                        request.ClientCertificates.Add(cert);
                    }
                }


                return request;
            }
        }


        /// <summary>
        /// Config endpoint for the REST client adapter.
        /// </summary>
        public class RESTClientEndpoint : Endpoint
        {
            #region Properties

            public override AdapterType GetAdapterType()
            {
                return AdapterType.Application;
            }

            /// <summary>
            /// The Url suffix to be added to the endpoint Url.
            /// </summary>
            public string URLSuffix
            {
                get { return m_urlSuffix; }
                set { m_urlSuffix = value; }
            }

            /// <summary>
            /// The request method to be used
            /// </summary>
            public string Method
            {
                get { return m_method; }
                set { m_method = value; }
            }

            public string DefaultData
            {
                get { return m_defaultData; }
                set { m_defaultData = value; }
            }

            #endregion

            #region Variables
            /// <summary>
            /// The Url suffix to be added after the host name
            /// </summary>
            protected string m_urlSuffix;

            /// <summary>
            /// The method for sending the request
            /// </summary>
            protected string m_method;

            /// <summary>
            /// The data to be sent by default if no data arrives at the ADG input.
            /// </summary>
            protected string m_defaultData;

            #endregion

            #region Constructor

            /// <summary>
            /// Constructs a RESTClientEndpoint for the specified adapter.
            /// </summary>
            /// <param name="adapter">The parent adapter.</param>
            public RESTClientEndpoint(Adapter adapter)
                : base(adapter)
            {
                this.m_method = "GET";
            }

            /// <summary>
            /// Constructs a RESTClientEndpoint for the specified adapter, filling in information from the
            /// given XML config element.
            /// </summary>
            /// <param name="adapter">The parent adapter.</param>
            /// <param name="elem">The XML config element.</param>
            public RESTClientEndpoint(Adapter adapter, XmlElement elem)
                : base(adapter, elem)
            {
                m_urlSuffix  = elem.GetAttribute("URLSuffix");
                m_method       = elem.GetAttribute("Method");
                m_defaultData = elem.GetAttribute("DefaultData");
            }

            public override XmlElement Export(XmlDocument doc)
            {
                XmlElement elem = base.Export(doc);
                elem.SetAttribute("Type", "RESTClientEndpoint");
                elem.SetAttribute("URLSuffix", m_urlSuffix);
                elem.SetAttribute("Method", m_method);
                elem.SetAttribute("DefaultData", m_defaultData);
                return elem;
            }

            public override object Clone()
            {
                RESTClientEndpoint endpoint = new RESTClientEndpoint(Adapter);
                endpoint.CopySettings(this);

                return endpoint;
            }

            public override void CopySettings(Endpoint endpoint)
            {
                base.CopySettings(endpoint);

                RESTClientEndpoint clientEndpoint = (RESTClientEndpoint)endpoint;

                m_urlSuffix  = clientEndpoint.m_urlSuffix;
                m_method       = clientEndpoint.m_method;
                m_defaultData = clientEndpoint.m_defaultData;

            }

            public override bool IsSchemaTypeCompatible(SchemaType schemaType)
            {
                switch (schemaType)
                {
                    case SchemaType.ASCII: return true;
                    case SchemaType.XML:   return true;
                    case SchemaType.JSON:  return true;
                }
                
                return false;
            }

            #endregion Constructor
        }

    }


}
#endif

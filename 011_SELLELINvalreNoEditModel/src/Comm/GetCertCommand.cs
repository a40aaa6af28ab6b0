using System;
using System.Xml;
using System.Linq;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Command to retrieve an existing certificate from the appliance.
    /// </summary>
    public class GetCertCommand : Command
    {
        private Cert.CertType certType;

        /// <summary>
        /// The type can still be set after construction, whereas CertName is fixed by the
        /// constructor.
        /// </summary>
        public Cert.CertType CertType
        {
            get { return this.certType; }
            set { this.certType = value; }
        }

        private string certName;

        public string CertName
        {
            get
            {
                return this.certName;
            }
        }

        public override bool AllowBeforeLogin
        {
            get
            {
                return true;
            }
        }

        public GetCertCommand(Cert.CertType certType, string certName)
        {
            this.certType = certType;
            this.certName = certName;
        }

        /// <summary>
        /// Construct a command from an XML element
        /// </summary>
        /// <param name="elem">XML element containing the command</param>
        public GetCertCommand(XmlElement elem)
            : base(elem)
        {
            this.certType = Cert.CertType.User;
            // This overload is case-sensitive and also accepts numeric strings, including values
            // with no named CertType member.
            Enum.TryParse<Cert.CertType>(elem.GetAttribute("CertType"), out this.certType);
            this.certName = elem.GetAttribute("CertName");
        }

        /// <summary>
        /// Export this command to XML
        /// </summary>
        /// <param name="doc">XmlDocument to be used when creating elements.</param>
        /// <returns>XmlElement containing command data</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement cmd = base.Export(doc);
            cmd.SetAttribute("Type", "GetCertCommand");
            cmd.SetAttribute("CertType", this.certType.ToString());
            cmd.SetAttribute("CertName", this.certName);
            return cmd;
        }


        /// <summary>
        /// Does our security provider allow us to run this command?
        /// </summary>
        /// <param name="username">The user requesting the operation</param>
        /// <param name="provider">Security provider</param>
        /// <param name="config">Current edit model</param>
        /// <returns>True if the command may run</returns>
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return true;
        }

        /// <summary>
        /// Execute this command and return a response.
        /// </summary>
        public override CommandResponse Execute(string username, Config config)
        {
            // A cert missing from the config yields Failure with an explanatory message rather
            // than ObjectNotFound.
            Cert cert = config.GetCert(this.certType, this.certName);
            if (cert == null)
            {
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure, "Certificate does not exist in the appliance configuration.");
            }
            // The found Cert object is handed to the response as is.
            return new GetCertResponse(this.CmdId, cert);
        }
    }

}

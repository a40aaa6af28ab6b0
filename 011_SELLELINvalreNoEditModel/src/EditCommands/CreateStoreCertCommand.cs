/*
 * Represents a settings command that carries one certificate and serializes it as a child "Cert"
 * element. It requires the ADMIN permission and writes an audit line naming the certificate.
 */
using log4net;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class CreateStoreCertCommand : SettingsCommand
    {
        protected Cert cert;
        public Cert Cert { get => cert; }

        public CreateStoreCertCommand(Cert cert)
        {
            this.cert = cert;
        }

        public CreateStoreCertCommand(XmlElement elem) : base(elem)
        {
            // Reads the first child element named "Cert", which is the element that Export
            // appends.
            XmlElement certElem = (XmlElement) elem.SelectSingleNode("Cert");
            cert = new Cert(certElem);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", nameof(CreateStoreCertCommand));
            elem.AppendChild(cert.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }

        /// <summary>
        /// Returns true whatever arguments are passed, so this command always calls for a restart.
        /// </summary>
        public bool MustRestart(string oldTimeZone, bool oldAutoUpdateDST)
        {
            return true;
        }

        public override string GetAuditMessage(string username)
        {
            return username + " created store certificate " + cert.Name;
        }
    }
}

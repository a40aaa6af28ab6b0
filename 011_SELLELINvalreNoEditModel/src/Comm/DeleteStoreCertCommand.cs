/*
 * Carries a certificate to remove from the store and an optional directory string, written as a
 * RemoveFileDir attribute and a Cert child element. It needs the ADMIN permission, reports that a
 * restart is needed on every call and names the certificate in its audit message.
 */
using System;
using System.Security;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm {
    public class DeleteStoreCertCommand : SettingsCommand {
        protected Cert cert;

        protected string removeFileDir;

        public Cert Cert {
            get {
                return cert;
            }
        }

        public string RemoveFileDir {
            get {
                return removeFileDir;
            }
            set {
                removeFileDir = value;
            }
        }

        public DeleteStoreCertCommand(Cert cert) {
            this.cert = cert;
            // The one-argument constructor stores an empty string rather than null for the
            // directory, as the XML constructor does.
            removeFileDir = "";
        }

        public DeleteStoreCertCommand(Cert cert, string removeFileDir) {
            this.cert = cert;
            this.removeFileDir = removeFileDir;
        }

        public DeleteStoreCertCommand(XmlElement elem) : base(elem) {
            String removeFile = elem.GetAttribute("RemoveFileDir");
            // An absent or empty attribute becomes an empty string.
            removeFileDir = !String.IsNullOrEmpty(removeFile) ? removeFile : "";
            XmlElement certElem = (XmlElement)elem.SelectSingleNode("Cert");
            cert = new Cert(certElem);
        }

        public override XmlElement Export(XmlDocument doc) {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "DeleteStoreCertCommand");
            elem.SetAttribute("RemoveFileDir", removeFileDir);
            elem.AppendChild(cert.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }

        /// <summary>
        /// Both arguments are ignored; the result is true for every call.
        /// </summary>
        public bool MustRestart(string oldTimeZone, bool oldAutoUpdateDST) {
            // cert removal, always restart
            return true;
        }

        public override string GetAuditMessage(string username) {
            return username + " deleted store certificate " + cert.Name;
        }
    }
}

/*
 * Deletes a user certificate by name from the config as an undoable edit command that can be
 * written to and read from XML. DoIt looks the certificate up as Cert.CertType.User, keeps the
 * object in deletedCert, removes it and then calls the BFDoIt hook. UndoIt hands that kept object
 * back to config.AddCert, so it needs DoIt to have run on the same instance.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class DeleteCertCommand : EditCommand
    {
        private string certName;

        /// <summary>
        /// Not exported, so an instance rebuilt from XML holds a certificate here only after its
        /// own DoIt has run.
        /// </summary>
        protected Cert deletedCert;

        public string CertName
        {
            get { return certName; }
        }

        public DeleteCertCommand(int configVersion, string certName)
            : base(configVersion)
        {
            this.certName = certName;
        }

        public DeleteCertCommand(XmlElement elem)
            : base(elem)
        {
            this.certName = elem.GetAttribute("CertName");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement root = base.Export(doc);
            root.SetAttribute("Type", "DeleteCertCommand");
            root.SetAttribute("CertName", certName);

            return root;
        }

        /// <summary>
        /// Only the global EDIT permission is accepted; unlike the project-scoped commands, there
        /// is no scoped permission to fall back to.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, Permission.EDIT.Name))
                return true;

            return false;
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            // Only user certificates are searched. A null result is reported as ObjectNotFound and
            // nothing is changed.
            Cert cert = config.GetCert(Cert.CertType.User, certName);
            if (cert == null)
            {
                SystemLog.Warn("# DeleteCertCommand failed - " + certName + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }
            deletedCert = cert;
            config.RemoveCert(Cert.CertType.User, certName);

            // The hook is called after the certificate has already been removed, and DoIt returns
            // its own Success response.
            BFDoIt();

            SysAuditLog(username + " deleted certificate \\" + certName);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// No lookup or check is done before the kept certificate is passed to AddCert.
        /// </summary>
        protected override CommandResponse UndoIt(string username, Config config)
        {
            config.AddCert(deletedCert);

            SysAuditLog(username + " undeleted certificate \\" + certName);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected virtual CommandResponse BFDoIt()
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected virtual CommandResponse BFUndoIt()
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}

/*
 * Adds a certificate to the config's certificate store and removes it on undo. Certificates are
 * identified by type and name together. DoIt rejects a type and name already present and stores a
 * clone in newCert. It calls the BFDoIt hook and adds newCert to config only if the hook succeeds.
 * UndoIt removes the certificate by type and name, calls BFUndoIt without checking its result, and
 * always reports Success. No lock is added by either constructor.
 */
using System;
using SELLELIN.valreNo.EditModel.Comm;
using System.Security;
using SELLELIN.valreNo.EditModel.Security;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class CreateCertCommand : EditCommand
    {
        protected Cert cert;

        public Cert Cert { get { return this.cert; } }

        // will be filled in by Execute
        public Cert newCert;

        public CreateCertCommand(int configVersion, Cert cert)
            : base(configVersion)
        {
            this.cert = cert;
        }
        
        public CreateCertCommand(XmlElement elem) : base(elem)
        {
            XmlElement certElem = (XmlElement)elem.SelectSingleNode("Cert");
            this.cert = new Cert(certElem);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CreateCertCommand");

            elem.AppendChild(this.cert.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // Only the global EDIT permission is accepted; there is no scoped fallback.
            if (provider.CheckPermission(username, Permission.EDIT.Name))
                return true;

            return false;
        }

        protected override CommandResponse DoIt(string username, Config config, Boolean redo)
        {
            if (config.GetCert(cert.Type, cert.Name) != null)
            {
                SystemLog.Warn("# CreateCertCommand failed - " + this.cert.Name + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }
            // newCert is set before the hook runs because BFDoIt takes no arguments, so an
            // override can reach the clone only through this field.
            newCert = this.cert.Clone() as Cert;
            CommandResponse cmdRes = BFDoIt();
            if (cmdRes.Status == CommandResponse.CommandStatus.Success)
            {
                config.AddCert(newCert);
                SysAuditLog(username + " created certificate " + this.cert.Name);
                // A fresh Success response is returned rather than the hook's response.
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
            }
            return cmdRes;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // The certificate is removed before the hook runs, and the hook's response is
            // discarded.
            config.RemoveCert(this.cert.Type, this.cert.Name);
            BFUndoIt();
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

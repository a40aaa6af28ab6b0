/*
 * Keeps the certificate manager view model in step with certificate deletion. A successful delete
 * removes the named certificate as a User certificate, and a successful undo adds back the
 * deletedCert object held by the base command.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIDeleteCertCommand : DeleteCertCommand
    {
        public UIDeleteCertCommand(int configVersion, string certName)
            : base(configVersion, certName)
        {
        }

        public UIDeleteCertCommand(XmlElement elem)
            : base(elem)
        {
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse retVal = base.DoIt(username, config, redo);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                // Removal is by CertName under the User certificate type.
                Content.CertManagerVM.GetInstance().RemoveCert(Cert.CertType.User, CertName);
            }

            return retVal;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse retVal = base.UndoIt(username, config);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                // Undo re-adds the stored certificate object itself rather than looking it up by
                // name.
                Content.CertManagerVM.GetInstance().AddCert(deletedCert);
            }

            return retVal;
        }
    }
}

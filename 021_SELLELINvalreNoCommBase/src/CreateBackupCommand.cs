/*
 * Request to create a backup under a given file name. The name is its only payload, stored as the
 * Filename attribute, and running the command needs the ADMIN permission.
 */
using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
    public class CreateBackupCommand : Command
    {
        /// <summary>
        /// Public field, so it can be changed after construction and before Export writes it.
        /// </summary>
        public string Filename;

        public override string URL
        {
            get { return "/runtime/appliance/backup"; }
        }

        public override int HTTPMethod
        {
            get { return 2; }
        }

        public CreateBackupCommand(string filename)
        {
            this.Filename = filename;
        }

        public CreateBackupCommand(IXmlElement elem)
            :base(elem)
        {
            this.Filename = elem.GetAttribute("Filename");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement e = base.Export(doc);
            e.SetAttribute("Type", "CreateBackupCommand");
            e.SetAttribute("Filename", this.Filename);

            return e;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider,
                                                              ConfigBase cfg)
        {
            // Only the username and the provider matter here; the configuration argument is
            // ignored.
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}

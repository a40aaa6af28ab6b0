/*
 * Names a certificate file to restore. It sets NotifyAllClients to true, and only users holding
 * ADMIN pass CheckPermissions. GetAuditMessage supplies the audit line.
 */
using System.Xml;

using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class RestoreCertsCommand : SettingsCommand
    {
        /// <summary>
        /// Being a const, the value is copied into other assemblies at compile time, so a change
        /// takes effect there only after they are rebuilt.
        /// </summary>
        public const string StoreCertsPresentFileName = "StoreCertsPresent.txt";
        public string Filename;

        public override bool NotifyAllClients 
        { 
            get 
            {
                return true;
            }
        }

        public RestoreCertsCommand(string filename)
        {
            Filename = filename;
        }

        public RestoreCertsCommand(XmlElement elem)
            : base(elem)
        {
            Filename = elem.GetAttribute("Filename");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "RestoreCertsCommand");
            elem.SetAttribute("Filename", Filename);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }

        public override string GetAuditMessage(string username)
        {
            // For a caller "admin" this gives "admin restored Certificates".
            return username + " restored Certificates";
        }
    }
}

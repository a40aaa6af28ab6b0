/*
 * Names a file to reconfigure the server from. It sets NotifyAllClients to true, and only users
 * holding ADMIN pass CheckPermissions; this class defines no Execute of its own.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class ReconfigureCommand : Command
    {
        public string Filename;

        public override bool NotifyAllClients
        {
            get
            {
                return true;
            }
        }

        public ReconfigureCommand(string filename)
        {
            Filename = filename;
        }

        public ReconfigureCommand(XmlElement elem)
            : base(elem)
        {
            // A missing attribute gives an empty filename.
            Filename = elem.GetAttribute("Filename");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ReconfigureCommand");
            elem.SetAttribute("Filename", Filename);
            return elem;
        }


        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}

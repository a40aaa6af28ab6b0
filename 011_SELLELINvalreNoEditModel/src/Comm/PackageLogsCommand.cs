/*
 * Asks the server to package its logs into the named file. Only users holding the ADMIN permission
 * pass CheckPermissions, and this class defines no Execute of its own.
 */
using System;

using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Security;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class PackageLogsCommand : Command
    {
        public string Filename;

        public PackageLogsCommand(string filename)
        {
            Filename = filename;
        }

        public PackageLogsCommand(XmlElement elem)
            : base(elem)
        {
            // A missing attribute gives an empty filename rather than null.
            Filename = elem.GetAttribute("Filename");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "PackageLogsCommand");
            elem.SetAttribute("Filename", Filename);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}

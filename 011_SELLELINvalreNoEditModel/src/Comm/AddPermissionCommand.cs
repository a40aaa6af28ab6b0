/*
 * Describes granting one named permission to an owner given by kind and name, carried in three XML
 * attributes. Issuing it requires the ADMIN permission.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class AddPermissionCommand : Command
    {
        public PermissionOwner OwnerType;
        public string OwnerName;
        public string PermName;

        public AddPermissionCommand(PermissionOwner ownerType, string ownerName, string permName)
        {
            this.OwnerType = ownerType;
            this.OwnerName = ownerName;
            this.PermName = permName;
        }

        public AddPermissionCommand(XmlElement elem) : base(elem)
        {
            // Enum.Parse is case-sensitive here and throws for an empty or unknown OwnerType.
            // Export writes the member name with ToString, so exported commands read back
            // unchanged.
            this.OwnerType = (PermissionOwner)Enum.Parse(typeof(PermissionOwner), elem.GetAttribute("OwnerType"));
            this.OwnerName = elem.GetAttribute("OwnerName");
            this.PermName = elem.GetAttribute("PermName");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "AddPermissionCommand");
            elem.SetAttribute("OwnerType", OwnerType.ToString());
            elem.SetAttribute("OwnerName", OwnerName);
            elem.SetAttribute("PermName", PermName);

            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}

/*
 * Describes removing a named permission from an owner, where the owner is a user or role of the
 * given PermissionOwner kind. The owner type, owner name and permission name all travel as
 * attributes. Only users holding ADMIN pass CheckPermissions.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class RemovePermissionCommand : Command
    {
        public PermissionOwner OwnerType;
        public string OwnerName;
        public string PermName;

        public RemovePermissionCommand(PermissionOwner ownerType, string ownerName, string permName)
        {
            OwnerType = ownerType;
            OwnerName = ownerName;
            PermName = permName;
        }

        public RemovePermissionCommand(XmlElement elem)
            : base(elem)
        {
            // Enum.Parse is case-sensitive and throws ArgumentException when the attribute is
            // missing or not a member name.
            OwnerType = (PermissionOwner)Enum.Parse(typeof(PermissionOwner), elem.GetAttribute("OwnerType"));
            OwnerName = elem.GetAttribute("OwnerName");
            PermName = elem.GetAttribute("PermName");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "RemovePermissionCommand");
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

/*
 * Describes the removal of one permission from an owner through three values: the owner's kind,
 * the owner's name and the permission name. These are round-tripped as XML attributes, with the
 * owner kind written as its enum member name. The command requires ADMIN, and the class holds no
 * removal logic itself.
 */
using System;

namespace SELLELIN.valreNo.CommBase.Security
{
    public class RemovePermissionCommand : global::SELLELIN.valreNo.CommBase.Command
    {
        public PermissionOwner OwnerType;
        public string OwnerName;
        public string PermName;

        public RemovePermissionCommand(PermissionOwner ownerType, string ownerName, string permName)
        {
            this.OwnerType = ownerType;
            this.OwnerName = ownerName;
            this.PermName = permName;
        }

        public RemovePermissionCommand(SELLELIN.Tools.IXmlElement elem)
            : base(elem)
        {
            // Enum.Parse is case-sensitive here. It throws for a name that is not in
            // PermissionOwner and for a null attribute, and it also accepts a numeric string.
            OwnerType = (PermissionOwner)Enum.Parse(typeof(PermissionOwner), elem.GetAttribute("OwnerType"));
            OwnerName = elem.GetAttribute("OwnerName");
            PermName = elem.GetAttribute("PermName");
        }

        public override SELLELIN.Tools.IXmlElement Export(SELLELIN.Tools.IXmlDocument doc)
        {
            SELLELIN.Tools.IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "RemovePermissionCommand");
            // ToString writes the member name, which the XML constructor parses back.
            elem.SetAttribute("OwnerType", OwnerType.ToString());
            elem.SetAttribute("OwnerName", OwnerName);
            elem.SetAttribute("PermName", PermName);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}

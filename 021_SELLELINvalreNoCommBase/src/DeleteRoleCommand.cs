/*
 * Names a role to delete and round-trips that name as the Name attribute. Only users with ADMIN
 * pass its permission check, and the class itself holds no deletion logic.
 */
using System;

namespace SELLELIN.valreNo.CommBase
{
    public class DeleteRoleCommand : Command
    {
        public string Name;

        /// <summary>
        /// Uses the base default constructor, unlike the XML constructor.
        /// </summary>
        public DeleteRoleCommand(string name)
        {
            Name = name;
        }

        public DeleteRoleCommand(SELLELIN.Tools.IXmlElement elem)
            : base(elem)
        {
            Name = elem.GetAttribute("Name");
        }

        public override SELLELIN.Tools.IXmlElement Export(SELLELIN.Tools.IXmlDocument doc)
        {
            SELLELIN.Tools.IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "DeleteRoleCommand");
            elem.SetAttribute("Name", Name);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
        }
    }
}

/*
 * Command asking for a new role with a name and a display name. It carries both fields through
 * XML, and only users holding the ADMIN permission may run it.
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// It overrides none of the HTTP members, so it is described as a GET to the inherited URL with
    /// empty bodies.
    /// </summary>
    public class CreateRoleCommand:Command
    {
        public string Name;
        public string DisplayName;

        public CreateRoleCommand(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public CreateRoleCommand(IXmlElement elem):base(elem)
        {
            Name = elem.GetAttribute("Name");
            DisplayName = elem.GetAttribute("DisplayName");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CreateRoleCommand");
            elem.SetAttribute("Name", Name);
            elem.SetAttribute("DisplayName", DisplayName);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // Requires that the user have the ADMIN permissions
            return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
        }
    }
}

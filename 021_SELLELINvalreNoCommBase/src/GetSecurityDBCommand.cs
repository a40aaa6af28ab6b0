/*
 * Carries a request for the user security database. It adds no fields, so its XML form is the base
 * element tagged with its type name.
 */
using System;
using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Commands;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Retrieves the user security database.
    /// </summary>
    public class GetSecurityDBCommand : Command
    {
        public GetSecurityDBCommand()
        {
        }
        public GetSecurityDBCommand(IXmlElement elem)
            : base(elem)
        {
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetSecurityDBCommand");
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // Only callers holding the admin permission pass; the configuration argument is not
            // consulted.
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}

/*
 * Requests the current system limit values. The command carries no data beyond what the base
 * command serializes and adds only its Type on export. It may be sent before login, and every user
 * passes its permission check.
 */
using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// The GetSystemLimitsCommand gets the current system limit values.
    /// </summary>
    public class GetSystemLimitsCommand : Command
    {
        public override bool AllowBeforeLogin { get { return true; } }

        public GetSystemLimitsCommand()
            : base()
        {
        }

        public GetSystemLimitsCommand(IXmlElement elem)
            : base(elem)
        {
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            // The Type attribute names this class in the exported element.
            elem.SetAttribute("Type", "GetSystemLimitsCommand");
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return true;
        }
    }
}

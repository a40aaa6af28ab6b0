/*
 * A command with no data of its own, exported with only its Type tag. It may run before login and
 * passes the permission check for any user.
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class GetDeviceIDCommand : Command
    {
        public override bool AllowBeforeLogin
        {
            get
            {
                return true;
            }
        }

        public GetDeviceIDCommand()
        { }

        public GetDeviceIDCommand(IXmlElement elem)
            : base(elem)
        { }

        #region IXMLExportable Members
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetDeviceIDCommand");
            return elem;
        }
        #endregion

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // True is returned without consulting the provider. This fits AllowBeforeLogin, where
            // no logged-in user may exist yet.
            return true;
        }
    }
}

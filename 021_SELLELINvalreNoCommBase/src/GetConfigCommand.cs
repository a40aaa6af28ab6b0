/*
 * Asks the configuration download endpoint for data and declares the response binary. The raw
 * bytes are wrapped in a DownloadFileResponse carrying this command's id. Only users holding the
 * ADMIN permission pass CheckPermissions.
 */
using System;

using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
    public class GetConfigCommand : Command
    {
        public override string URL { get { return "/runtime/core/config-download"; } }

        public override int HTTPMethod { get { return 0; } }

        public override bool IsHTTPDataBinary { get { return true; } }

        /// <summary>
        /// The whole byte array is passed on, with its full length as the size.
        /// </summary>
        public override CommandResponse ConvertBinaryResponse(byte[] data, CommandFactorySet commandFactories)
        {
            return new DownloadFileResponse(CmdId, data, data.Length);
        }

        public GetConfigCommand()
        {
        }

        public GetConfigCommand(IXmlElement elem)
            : base(elem)
        {
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetConfigCommand");
            return elem;
        }


        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}

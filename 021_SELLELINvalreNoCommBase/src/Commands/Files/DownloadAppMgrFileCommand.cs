/*
 * Describes a file download request sent to a fixed runtime endpoint. It takes its fields and
 * serialization from the base download command, adds only its own Type tag on export, may be sent
 * before login, and passes every permission check.
 */
using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase.Commands.Files
{
    public class DownloadAppMgrFileCommand : DownloadFileCommand
    {
        public override bool AllowBeforeLogin { get { return true; } }
        public override string URL { get { return "/runtime/appliance/downloadpluginfile"; } }
        public override int HTTPMethod { get { return 2; } }

        /// <summary>
        /// The two trailing flags are fixed here, so callers supply only the file name, the offset
        /// and the size.
        /// </summary>
        public DownloadAppMgrFileCommand(string filename, int offset, int size)
            : base(filename, offset, size, false, true)
        {
        }

        public DownloadAppMgrFileCommand(IXmlElement elem)
            : base(elem)
        {
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            // Setting Type after the base export makes the element name this subclass.
            elem.SetAttribute("Type", "DownloadAppMgrFileCommand");
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return true;
        }
    }
}

/*
 * A file-download command for plugin files that posts its request as XML to the appliance endpoint
 * and may be sent before login with no permission check. It relies on DownloadFileCommand for
 * filename, offset and size handling and for XML round-tripping, and only adds its own Type on
 * export.
 */
using System;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.Commands.Files
{
    public class DownloadPluginFileCommand : DownloadFileCommand
    {
        public override bool AllowBeforeLogin
        {
            get { return true; }
        }

        public override string URL    // HTTP calling params
        {
            get { return "/runtime/appliance/downloadpluginfile"; }
        }

        public override int HTTPMethod
        {
            get { return (int)HTTPCommandMethod.PostXml; }
        }

        public DownloadPluginFileCommand(string filename, int offset, int size)
            : base(filename, offset, size, false, false)
        {
        }

        public DownloadPluginFileCommand(IXmlElement elem) :
            base(elem)
        {
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            // The Type attribute records which class should be rebuilt from this element.
            elem.SetAttribute("Type", "DownloadPluginFileCommand");
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return true; // minimal permission needed
        }
    }
}

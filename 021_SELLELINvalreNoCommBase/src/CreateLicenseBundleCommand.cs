/*
 * Asks the core license export endpoint for a license bundle with an HTTP GET and treats the reply
 * as binary data. The raw bytes are returned wrapped in a DownloadFileResponse. Path is kept and
 * round-tripped as an XML attribute, but it is not part of the URL. Every user passes the
 * permission check.
 */
using System;

namespace SELLELIN.valreNo.CommBase
{
    public class CreateLicenseBundleCommand : Command
    {
        public string Path;

        public CreateLicenseBundleCommand(string path) : base()
        {
            Path = path;
        }

        public CreateLicenseBundleCommand(SELLELIN.Tools.IXmlElement elem) :
            base(elem)
        {
            Path = elem.GetAttribute("Path");
        }

        public override SELLELIN.Tools.IXmlElement Export(SELLELIN.Tools.IXmlDocument doc)
        {
            SELLELIN.Tools.IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CreateLicenseBundleCommand");
            elem.SetAttribute("Path", Path);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return true; // minimal permission needed
        }

        /// <summary>
        /// CreateLicenseBundleCommand represents a REST API.  HTTP related fields and methods
        /// must be supported correctly so the REST call works properly.
        /// </summary>
        public override string URL
        {
            get { return "/runtime/core/license/export"; }
        }

        public override int HTTPMethod
        {
            get { return (int)HTTPCommandMethod.Get; }
        }

        public override CommandResponse ConvertBinaryResponse(byte[] data, CommandFactorySet commandFactories)
        {
            // The whole byte array becomes a single response whose size is data.Length; for
            // example, 2048 bytes give a size of 2048. A null array would throw here.
            return new DownloadFileResponse(CmdId, data, data.Length);
        }

        /// <summary>
        /// Marks the reply as binary, which pairs with the ConvertBinaryResponse override above.
        /// </summary>
        public override bool IsHTTPDataBinary
        {
            get { return true; }
        }
    }
}

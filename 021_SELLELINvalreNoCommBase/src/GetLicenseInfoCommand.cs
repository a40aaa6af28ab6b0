/*
 * Asks the core license details endpoint for license information with an HTTP GET, and every user
 * may run it. The string reply is parsed as JSON into a fresh LicenseInfo, which is returned
 * inside a LicenseInfoResponse carrying this command's id. The command holds no data of its own,
 * so XML export only sets its Type.
 */
using System;

namespace SELLELIN.valreNo.CommBase
{
    public class GetLicenseInfoCommand : Command
    {
        public GetLicenseInfoCommand()
            : base()
        {
        }

        public GetLicenseInfoCommand(SELLELIN.Tools.IXmlElement elem) :
            base(elem)
        {
        }

        public override SELLELIN.Tools.IXmlElement Export(SELLELIN.Tools.IXmlDocument doc)
        {
            SELLELIN.Tools.IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetLicenseInfoCommand");
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return true; // minimal permission needed
        }

        /// <summary>
        /// GetLicenseInfoCommand represents a REST API.  HTTP related fields and methods
        /// must be supported correctly so the REST call works properly.
        /// </summary>
        public override string URL
        {
            get { return "/runtime/core/license/details"; }
        }

        public override int HTTPMethod
        {
            get { return (int)HTTPCommandMethod.Get; }
        }

        public override CommandResponse ConvertResponse(string strResponse, CommandFactorySet commandFactories)
        {
            // Starting from a new LicenseInfo means the result holds only the options found in
            // this reply.
            LicenseInfo license = new LicenseInfo();
            license.AddLicenseOptionsFromJSON(strResponse);

            return new LicenseInfoResponse(CmdId, license);
        }

    }
}

using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Comm {
    /// <summary>
    /// The response to a GetLicenseInfo command.
    /// </summary>
    public class LicenseInfoResponse: CommandResponse {
        /// <summary>
        /// Details about the current license.
        /// </summary>
        public LicenseInfo LicenseInfo;

        /// <summary>
        /// Create a license response.
        /// </summary>
        /// <param name="cmdId">The command id this matches.</param>
        /// <param name="info">License file information.</param>
        public LicenseInfoResponse(int cmdId, LicenseInfo info) : base(cmdId, CommandStatus.GotLicenseInfo){
            this.LicenseInfo = info;
        }

        /// <summary>
        /// Create a license response from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public LicenseInfoResponse(XmlElement elem) : base(elem) {
            // Only the first LicenseInfo child is read. If it is absent, null is passed to the
            // LicenseInfo constructor.
            this.LicenseInfo = new LicenseInfo((XmlElement)elem.SelectSingleNode("LicenseInfo"));
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc) {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "LicenseInfoResponse");
            // LicenseInfo must be non-null here. Its element must be named LicenseInfo for the xml
            // constructor to find it.
            elem.AppendChild(this.LicenseInfo.Export(doc));
            return elem;
        }
    }

}

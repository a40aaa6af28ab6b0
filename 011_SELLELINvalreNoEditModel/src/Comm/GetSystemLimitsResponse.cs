using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Comm {
    /// <summary>
    /// The response that comes back from a GetSystemLimitsCommand
    /// </summary>
    public class GetSystemLimitsResponse : CommandResponse {
        /// <summary> 
        /// The system limits information currently installed
        /// </summary>
        public SystemLimits SystemLimits;

        /// <summary>
        /// Create a limits response.
        /// </summary>
        /// <param name="cmdId">The command ID.</param>
        /// <param name="limits">The limits.</param>
        public GetSystemLimitsResponse(int cmdId, SystemLimits limits) : base(cmdId, CommandStatus.GotSystemLimits) {
            this.SystemLimits = limits;
        }

        /// <summary>
        /// Create a limits response from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public GetSystemLimitsResponse(XmlElement elem) : base(elem) {
            // Only the first SystemLimits child is read. If there is none, the cast yields null
            // and that null is passed to the SystemLimits constructor.
            this.SystemLimits = new SystemLimits((XmlElement)elem.SelectSingleNode("SystemLimits"));
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc) {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetSystemLimitsResponse");
            // SystemLimits must be non-null here. The xml constructor looks for a child named
            // SystemLimits, so this export has to produce that name.
            elem.AppendChild(this.SystemLimits.Export(doc));
            return elem;
        }
    }
}

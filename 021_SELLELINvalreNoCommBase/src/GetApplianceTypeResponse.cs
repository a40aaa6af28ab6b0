/*
 * Carries an appliance type and version as a command response. It is built with the
 * GotApplianceType status or restored from XML. Export writes both strings back under the same
 * attribute names and tags the element with the Type value "GetApplianceTypeResponse".
 */
using System;

using SELLELIN.Tools;


namespace SELLELIN.valreNo.CommBase
{
    public class GetApplianceTypeResponse : CommandResponse
    {
        private string applianceType;
        private string applianceVersion;

        public string ApplianceType
        {
            get
            {
                return applianceType;
            }
        }

        public string ApplianceVersion
        {
            get
            {
                return applianceVersion;
            }
        }

        public GetApplianceTypeResponse(int cmdId, string applianceType, string applianceVersion)
            : base(cmdId, CommandStatus.GotApplianceType)
        {
            this.applianceType = applianceType;
            this.applianceVersion = applianceVersion;
        }

        /// <summary>
        /// The status and command id come from the base XML constructor; only the two strings are
        /// read here.
        /// </summary>
        public GetApplianceTypeResponse(IXmlElement elem)
            : base(elem)
        {
            this.applianceType = elem.GetAttribute("ApplianceType");
            this.applianceVersion = elem.GetAttribute("ApplianceVersion");
        }

        /// <summary>
        /// The attribute names match those read by the XML constructor, so an exported element
        /// restores the same values.
        /// </summary>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetApplianceTypeResponse");
            elem.SetAttribute("ApplianceType", this.applianceType);
            elem.SetAttribute("ApplianceVersion", this.applianceVersion);
            return elem;
        }
    }
}

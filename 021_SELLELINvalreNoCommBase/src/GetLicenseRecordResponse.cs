using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// This is the response information returned by the GetLicenseRecordCommand
    /// </summary>
    public class GetLicenseRecordResponse : CommandResponse
    {
        public LicenseRecord LicenseRecord;

        public GetLicenseRecordResponse(int cmdId, LicenseRecord record)
            : base(cmdId, CommandStatus.GotLicenseRecord)
        {
            this.LicenseRecord = record; 
        }

        /// <summary>
        /// Constructor invoked when response is received over the network.
        /// </summary>
        /// <param name="elem">Element representing the response</param>
        public GetLicenseRecordResponse(IXmlElement elem)
            : base(elem)
        {
            // Throws if no LicenseRecord child is present.
            this.LicenseRecord = new LicenseRecord((IXmlElement)elem.SelectSingleNode("LicenseRecord")); 
        }

        /// <summary>
        /// Exports the data model and converter information as an XML element.
        /// </summary>
        /// <param name="doc">The XML document to which this instance will
        ///   be exported.  This method can use this reference to create XML sub-elements.</param>
        /// <returns>The XML element that was created for this instance</returns>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetLicenseRecordResponse"); 

            // A null record makes Export throw.
            elem.AppendChild(this.LicenseRecord.Export(doc)); 

            return elem;
        }
    }
}

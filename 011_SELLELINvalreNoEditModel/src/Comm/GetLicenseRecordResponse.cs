using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Response to GetLicenseRecordCommand.
    /// </summary>
    public class GetLicenseRecordResponse : CommandResponse
    {
        /// <summary>
        /// Required by Export, which dereferences it; a null record throws there.
        /// </summary>
        public LicenseRecord LicenseRecord;        

        /// <summary>
        /// Initializes a new instance of the GetLicenseRecordResponse class.
        /// </summary>
        /// <param name="cmdId">the CmdId property of the Command that 
        /// generates this reply</param>
        /// <param name="record">the license record</param>
        public GetLicenseRecordResponse(int cmdId, LicenseRecord record)
            : base(cmdId, CommandStatus.GotLicenseRecord)
        {
            this.LicenseRecord = record;
        }

        /// <summary>
        /// Initializes a new instance of the GetLicenseRecordResponse class 
        /// using the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetLicenseRecordResponse(XmlElement elem)
            : base(elem)
        {            
            // A missing LicenseRecord child passes null to the LicenseRecord constructor.
            this.LicenseRecord = new LicenseRecord((XmlElement)elem.SelectSingleNode("LicenseRecord"));            
        }

        /// <summary>
        /// The "Type" value has to match the class name for the reply to be read back as this
        /// response.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetLicenseRecordResponse");            
            elem.AppendChild(this.LicenseRecord.Export(doc));            
            return elem;
        }
    }
}

using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Response to GetSecurityDBCommand.
    /// </summary>
    public class GetSecurityDBResponse : CommandResponse
    {
        /// <summary>
        /// Required by Export, which dereferences it.
        /// </summary>
        public SecurityDB SecurityDB;

        /// <summary>
        /// Initializes a new instance of the GetSecurityDBResponse class.
        /// </summary>
        /// <param name="cmdId">the CmdId property of the Command that 
        /// generates this reply</param>
        /// <param name="db">the security DB</param>
        public GetSecurityDBResponse(int cmdId, SecurityDB db)
            : base(cmdId, CommandStatus.GotSecurityDB)
        {
            this.SecurityDB = db;
        }

        /// <summary>
        /// Initializes a new instance of the GetSecurityDBResponse class 
        /// using the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetSecurityDBResponse(XmlElement elem)
            : base(elem)
        {
            // A missing SecurityDB child passes null to the SecurityDB constructor.
            XmlElement subelem = (XmlElement)elem.SelectSingleNode("SecurityDB");
            this.SecurityDB = new SecurityDB(subelem);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetSecurityDBResponse");
            elem.AppendChild(this.SecurityDB.Export(doc));
            return elem;
        }
    }
}

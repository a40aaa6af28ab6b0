/*
 * Response wrapping a security database. The database is written as a child element of the
 * response and rebuilt from the SecurityDB child on reading.
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class GetSecurityDBResponse:CommandResponse
    {
        public Security.SecurityDB SecurityDB;

        public GetSecurityDBResponse(int cmdId, Security.SecurityDB db)
            : base(cmdId, CommandStatus.GotSecurityDB)
        {
            SecurityDB = db;
        }

        public GetSecurityDBResponse(IXmlElement elem):base(elem)
        {
            IXmlElement dbElem = (IXmlElement)elem.SelectSingleNode("SecurityDB");
            SecurityDB = CreateSecurityDB(dbElem);
        }

        /// <summary>
        /// This is called from the XML constructor, so an override runs before any derived
        /// constructor body and cannot rely on fields set there.
        /// </summary>
        public virtual SELLELIN.valreNo.CommBase.Security.SecurityDB CreateSecurityDB(IXmlElement elem)
        {
            return new SELLELIN.valreNo.CommBase.Security.SecurityDB(elem);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetSecurityDBResponse");
            elem.AppendChild(SecurityDB.Export(doc));
            return elem;
        }
    }
}

using System;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Gets the type of the appliance
    /// </summary>
    public class GetApplianceTypeCommand : Command
    {
        /// <summary>
        /// It is permissible to send this request if the user has not logged in.
        /// This allows a prompt implementation of the Appliance Manager.
        /// </summary>
        public override bool AllowBeforeLogin
        {
            // Must stay true so the type can be queried before login.
            get { return true; }
        }

        /// <summary>
        /// URI to request data from
        /// </summary>
        public override string URL
        {
            get { return "/runtime/appliance/type"; }
        }

        /// <summary>
        /// Basic constructor
        /// </summary>
        public GetApplianceTypeCommand() : base()
        { }

        /// <summary>
        /// Basic constructor
        /// </summary>
        public GetApplianceTypeCommand(IXmlElement elem)
            : base(elem)
        { }

        /// <summary>
        /// Export command to an XML element
        /// </summary>
        /// <param name="doc"></param>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetApplianceTypeCommand");
            return elem;
        }

        /// <summary>
        /// Any session may send this message.
        /// </summary>
        /// <param name="provider"></param>
        /// <returns>true always</returns>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // Any session may send this, with no permission check.
            return true;
        }
    }
}

using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;
using System.Globalization;
using System.Web.Script.Serialization;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// This class is used to get network diag settings
    /// </summary>
    public class GetNetworkDiagnosticsCommand : Command
    {
        public int Id;

        public override string URL
        {
            // The id is appended straight onto the path, so Id 3 gives ".../networkdiagnostics/3".
            get { return "/runtime/appliance/networkdiagnostics/" + Id; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public GetNetworkDiagnosticsCommand(int id)
        {
            this.Id = id;
        }

        /// <summary>
        /// Constructor invoked when command is received over the network.
        /// </summary>
        /// <param name="elem">Element representing the command</param>
        public GetNetworkDiagnosticsCommand(IXmlElement elem) : base(elem)
        {
            this.Id = int.Parse(elem.GetAttribute("Id"), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Exports the configuration as an XML element.
        /// </summary>
        /// <param name="doc">The XML document to which this instance will
        ///   be exported.  This method can use this reference to create XML sub-elements.</param>
        /// <returns>The XML element that was created for this instance</returns>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetNetworkDiagnosticsCommand");
            elem.SetAttribute("Id", Id.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }

        /// <summary>
        /// This method is used to see if this command can be executed by the specified user
        /// </summary>
        /// <param name="username">Name of the user to authenticate</param>
        /// <param name="provider">Provider that could test credentials for validity and permissions</param>
        /// <param name="cfg">Configuration that might be interrogated to check permissions</param>
        /// <returns>true if the command can be executed</returns>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // Any user may fetch diagnostics.
            return true;
        }
    }
}

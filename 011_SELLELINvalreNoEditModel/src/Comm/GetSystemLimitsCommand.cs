using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm {
    /// <summary>
    /// A command to get the system limits currently installed
    /// </summary>
    public class GetSystemLimitsCommand : Command {
        /// <summary>
        /// Create a command.
        /// </summary>
        public GetSystemLimitsCommand()
        {
        }

        /// <summary>
        /// Create a command from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public GetSystemLimitsCommand(XmlElement elem): base(elem)
        {
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc) {
            XmlElement elem = base.Export(doc);
            // SetAttribute replaces any Type the base export wrote, so this class name is the one
            // that ends up in the element.
            elem.SetAttribute("Type", "GetSystemLimitsCommand");
            return elem;
        }

        //Docs from base class.
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
            // Any user passes; no permission is checked for reading the limits.
            return true;
        }

        //Docs from base class.
        //Executes the command.
        public override CommandResponse Execute(string username, Config config) {
            // Replies with the shared SystemLimits.Instance, tagged with this command's id so the
            // reply can be matched to the request.
            return new GetSystemLimitsResponse(this.CmdId, SystemLimits.Instance);
        }
    }
}

using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm {
    /// <summary>
    /// Lists events currently relayed by the service.
    /// </summary>
    public class ListEventsCommand : Command {
        /// <summary>
        /// Empty Constructor.
        /// </summary>
        public ListEventsCommand() { }

        /// <summary>
        /// Constructor that creates command from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public ListEventsCommand(XmlElement elem) : base(elem) { }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc">The document to use to export</param>
        /// <returns>The created element</returns>
        public override XmlElement Export(XmlDocument doc) {
            XmlElement elem = base.Export(doc);
            // SetAttribute replaces any Type the base export wrote.
            elem.SetAttribute("Type", "ListEventsCommand");
            return elem;
        }

        //Docs from base class.
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
            // Any user passes; no permission is checked.
            return true;
        }

        //Docs from base class.
        public override CommandResponse Execute(string username, Config config) {
            // Always answers Failure with this command's id.
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }
    }
}

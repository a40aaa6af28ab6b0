using System.Xml;
using SELLELIN.valreNo.EditModel.Security;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// This command will retrieve the current status of a trigger.
    /// </summary>
    public class GetTriggerStatusCommand : Command
    {
        /// <summary>
        /// Path of trigger to get status of.
        /// </summary>
        private string triggerPath;

        /// <summary>
        /// Path of trigger to get status of.
        /// </summary>
        public string TriggerPath
        {
            get
            {
                return triggerPath;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="triggerPath">Path of trigger to get status of.</param>
        public GetTriggerStatusCommand(string triggerPath)
        {
            this.triggerPath = triggerPath;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public GetTriggerStatusCommand(XmlElement elem) : base(elem)
        {
            // GetAttribute returns an empty string when TriggerPath is absent, so a missing path
            // loads as empty rather than null.
            this.triggerPath = elem.GetAttribute("TriggerPath");
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetTriggerStatusCommand");
            // Written under the same attribute name the xml constructor reads back.
            elem.SetAttribute("TriggerPath", this.triggerPath);
            return elem;
        }

        //Docs from base class.
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            //No special conditions.
            return true;
        }

        //Docs from base class.
        public override CommandResponse Execute(string username, Config config)
        {
            // Always answers Failure with this command's id; no trigger status is looked up here.
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }

    }
}

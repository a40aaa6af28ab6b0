using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Represents the response from [GetTriggerStatusCommand], which returns the current trigger status.
    /// </summary>
    public class GetTriggerStatusResponse: CommandResponse
    {
        /// <summary>
        /// Stores trigger information.
        /// </summary>
        TriggerStatus triggerStatus;

        /// <summary>
        /// Stores trigger information.
        /// </summary>
        public TriggerStatus TriggerStatus => triggerStatus;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="cmdId">Command ID.</param>
        /// <param name="triggerStatus">Trigger status</param>
        public GetTriggerStatusResponse(int cmdId, TriggerStatus triggerStatus) : base(cmdId, CommandStatus.GotTriggerStatus)
        {
            this.triggerStatus = triggerStatus;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public GetTriggerStatusResponse(XmlElement elem) : base(elem)
        {
            // Only the first TriggerStatus child is read. When it is absent, the cast yields null,
            // which is passed to TriggerStatus as it is.
            XmlElement triggerStatusElem = (XmlElement)elem.SelectSingleNode("TriggerStatus");
            this.triggerStatus = new TriggerStatus(triggerStatusElem);
        }

        /// <summary>
        /// Save to XML.
        /// </summary>
        /// <param name="doc">Document to save to.</param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetTriggerStatusResponse");

            // triggerStatus must be non-null here. Its element must be named TriggerStatus for the
            // xml constructor to find it again.
            elem.AppendChild(triggerStatus.Export(doc));

            return elem;
        }


    }
}

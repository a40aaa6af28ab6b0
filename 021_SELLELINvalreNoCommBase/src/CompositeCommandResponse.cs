/*
 * Holds the responses of the commands inside a composite command and writes them out as nested
 * elements. A new instance starts as Success. AddResponse appends a child response and switches
 * the composite's own Status to CompositeCommandFailed when that child failed. When the response
 * is read from XML, each child element is rebuilt through the supplied factory set. GetLastStatus
 * reports the last child's status rather than the composite's own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Collects the responses of the commands within a composite command.
    /// </summary>
    public class CompositeCommandResponse : CommandResponse
    {
        private IList<CommandResponse> responses;

        public IList<CommandResponse> Responses
        {
            get { return responses; }
        }

        public CompositeCommandResponse(int cmdId)
            : base(cmdId, CommandStatus.Success)
        {
            responses = new List<CommandResponse>();
        }

        public CompositeCommandResponse(CommandFactorySet commandFactories, IXmlElement elem)
            : base(elem)
        {
            responses = new List<CommandResponse>();

            // Selects only the direct child elements named CommandResponse, which are the ones
            // Export appends.
            IXmlNodeList responseList = elem.SelectNodes("CommandResponse");
            foreach (IXmlElement reponseNode in responseList)
            {
                responses.Add(commandFactories.CreateCommandResponse(reponseNode));
            }
        }

        public override CommandStatus GetLastStatus()
        {
            // For example, children with Success, Failed and Success give Success here, even
            // though Status is already CompositeCommandFailed.
            if (responses != null && responses.Count() > 0)
                // CompositeCommand returns status of last command response
                return responses[responses.Count() - 1].GetLastStatus();
            else
                // return self status (success) if composite command contained no elements
                return base.GetLastStatus();
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CompositeCommandResponse");

            foreach (CommandResponse response in this.responses)
            {
                elem.AppendChild(response.Export(doc));
            }

            return elem;
        }

        public void AddResponse(CommandResponse resp)
        {
            // Later successful children never reset Status, so one failure marks the whole
            // composite as failed.
            this.responses.Add(resp);

            if (!resp.WasSuccessful())
                this.Status = CommandStatus.CompositeCommandFailed;
        }
    }
}

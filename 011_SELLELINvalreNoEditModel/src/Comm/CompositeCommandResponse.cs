/*
 * Holds the ordered responses of a composite command's members and serializes them as child
 * elements of its own element. It starts as Success. AddResponse switches it to
 * CompositeCommandFailed when any added response is not successful, and since that status is not
 * in WasSuccessful's list, the composite then reports failure. Once set, the failed status is
 * never switched back.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm {
    public class CompositeCommandResponse : CommandResponse {
        private IList<CommandResponse> responses;

        /// <summary>
        /// Adding to this list directly skips the status change that AddResponse makes.
        /// </summary>
        public IList<CommandResponse> Responses {
			get {
				return responses;
			}
		}		

        public CompositeCommandResponse(int cmdId) : base(cmdId, CommandStatus.Success) {
            responses = new List<CommandResponse>();
        }

        /// <summary>
        /// When read from XML, the status comes from the element's attribute and is not worked out
        /// again from the children.
        /// </summary>
        public CompositeCommandResponse(ICommandFactory commandFactory, XmlElement elem) : base(elem) {
            responses = new List<CommandResponse>();
            foreach (XmlElement respElem in elem.SelectNodes("CommandResponse")) {
                responses.Add(commandFactory.CreateCommandResponse(respElem));
            }
        }

		public override XmlElement Export(XmlDocument doc) {
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "CompositeCommandResponse");
			foreach (CommandResponse resp in responses) {
				elem.AppendChild(resp.Export(doc));
			}
			return elem;
		}        
		
		public void AddResponse(CommandResponse resp) {
            responses.Add(resp);
            if (!resp.WasSuccessful()) {
                Status = CommandStatus.CompositeCommandFailed;
            }
        }
    }
}

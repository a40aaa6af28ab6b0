/*
 * Wraps a command in a response with UnsolicitedResponse status and the command's CmdId, and
 * exports the command as a child element of the response.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.Comm;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class UnsolicitedCommandResponse : CommandResponse
    {
        private Command cmd;

        public Command Cmd
        {
            get { return cmd; }
        }

        public UnsolicitedCommandResponse(Command cmd) :
            base(cmd.CmdId, CommandStatus.UnsolicitedResponse)
        {
            this.cmd = cmd;
        }

        public UnsolicitedCommandResponse(ICommandFactory commandFactory, XmlElement elem) : base(elem)
        {
            // Reads the first child named Command and rebuilds it through the factory, so the
            // round trip depends on the wrapped command's element carrying that name.
            XmlElement cmdElem = (XmlElement)elem.SelectSingleNode("Command");
            this.cmd = commandFactory.CreateCommand(cmdElem);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "UnsolicitedCommandResponse");

            XmlElement cmdElem = cmd.Export(doc);
            elem.AppendChild(cmdElem);

            return elem;
        }
    }
}

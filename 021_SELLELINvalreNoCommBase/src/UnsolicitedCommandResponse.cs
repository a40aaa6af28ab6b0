/*
 * Wraps a command in a response that carries the command's CmdId and status UnsolicitedResponse,
 * and sends the command itself through XML as a nested Command element. On load, the factory set
 * rebuilds the command from that element, so its type must be one the factories can create.
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class UnsolicitedCommandResponse : CommandResponse
    {
        Command cmd;
        public Command Cmd { get { return cmd; } }

        public UnsolicitedCommandResponse(Command cmd) : 
            base(cmd.CmdId, CommandResponse.CommandStatus.UnsolicitedResponse) 
        {
            this.cmd = cmd; 
        }

        public UnsolicitedCommandResponse(CommandFactorySet commandFactories, IXmlElement elem) 
            : base(elem)
        {
            IXmlElement cmdElem = (IXmlElement) elem.SelectSingleNode("Command");
            this.cmd = commandFactories.CreateCommand(cmdElem);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "UnsolicitedCommandResponse");            
            IXmlElement cmdElem = cmd.Export(doc);
            elem.AppendChild(cmdElem);
            return elem;
        }
    }
}

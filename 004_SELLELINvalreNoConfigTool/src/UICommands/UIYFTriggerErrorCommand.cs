/*
 * Applies a trigger-error report in the tool. It resolves the trigger by path, sets its state
 * locally, then answers Success.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    public class UIYFTriggerErrorCommand : YFTriggerErrorCommand
    {
        public UIYFTriggerErrorCommand(string path, TriggerState state, IList<string> errors) : base(path, state, errors)
        {
        }

        public UIYFTriggerErrorCommand(XmlElement elem)
            : base(elem)
        {
        }

        public override CommandResponse Execute(string username, Config config)
        {
            Trigger trigger = config.ResolveTrigger(this.Path);
            if (trigger != null)
            {
                OnlineCommandHandler.UpdateTriggerState(trigger, State);
                // Success is returned here without calling base.Execute, so the only effect is the
                // local state update. The error list is not read in this method.
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
            }
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Failure);
        }

    }
}

/*
 * Sets a trigger's mode in the tool. The trigger is resolved from its path and its local state
 * updated through OnlineCommandHandler, then the base command runs.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    public class UISetTriggerModeCommand : SetTriggerModeCommand
    {
        public UISetTriggerModeCommand(TriggerState state, string triggerPath)
            : base(state, triggerPath)
        {
        }

        public UISetTriggerModeCommand(XmlElement elem)
            : base(elem)
        {
        }

        public override CommandResponse Execute(string username, Config config)
        {
            Trigger trigger = config.ResolveTrigger(this.TriggerPath);
            // An unresolved path returns Failure without running the base command or touching any
            // state.
            if (trigger != null)
            {
                OnlineCommandHandler.UpdateTriggerState(trigger, this.State);
                return base.Execute(username, config);
            }
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Failure);
        }

    }
}

/*
 * Handles a debug-map-results event in its XML form by passing the whole event object to the
 * current appliance's FireDebugMapEvent.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using static SELLELIN.valreNo.EditModel.Util;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    public class UIDebugMapResultsEvent : DebugMapResultsEvent
    {
        public UIDebugMapResultsEvent(XmlElement elem)
            : base(elem)
        {
        }

        public override CommandResponse Execute(string username, Config config)
        {
            // Execute always reports Success, because nothing here checks the outcome of the fire
            // call.
            AppContainer.CurAppliance.FireDebugMapEvent(this);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}

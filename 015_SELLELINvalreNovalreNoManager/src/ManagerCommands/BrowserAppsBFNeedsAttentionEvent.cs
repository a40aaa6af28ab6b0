/*
 * Records a needs-attention event on the assigned ApplianceImage by setting its NeedsAttention
 * flag. If Context is null, the event is dropped but Success is still returned, so this event
 * never reports a failure.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    [Serializable]
    public class BrowserAppsBFNeedsAttentionEvent : BFNeedsAttentionEvent, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowserAppsBFNeedsAttentionEvent(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            if (Context != null)
            {
                Context.NeedsAttention = true;
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}

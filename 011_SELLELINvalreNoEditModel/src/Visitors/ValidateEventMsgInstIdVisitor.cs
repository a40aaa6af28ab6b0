/*
 * Checks whether a message instance ID is free among event-type PLC triggers, excluding the
 * reference trigger itself. IdIsUnique starts true and only ever turns false; for example, ID 5 is
 * rejected once any other event trigger has MsgInstID 5.
 */
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.EditModel.Visitors
{
    public class ValidateEventMsgInstIdVisitor : Visitor
    {
        private Trigger m_refTrigger;
        private int m_msgInstId;

        public bool IdIsUnique = true;

        public ValidateEventMsgInstIdVisitor(Trigger refTrigger, int msgInstId)
        {
            m_refTrigger = refTrigger;
            m_msgInstId = msgInstId;
        }

        public override void visit(Trigger trigger)
        {
            if (trigger != m_refTrigger)
            {
                PLCTrigger plcTrig = trigger as PLCTrigger;
                if (plcTrig != null)
                {
                    if (plcTrig.Type == TriggerType.Event)
                    {
                        if (plcTrig.MsgInstID == m_msgInstId)
                        {
                            IdIsUnique = false;
                        }
                    }
                }
            }
        }
    }
}

using SELLELIN.valreNo.EditModel.Adapters;

using System.Collections.Generic;


namespace SELLELIN.valreNo.EditModel.Visitors
{
    /// <summary>
    /// Visit all pairs of trigger message path/schema
    /// and all pairs of endpoint message path/schema
    /// (1) Needed for generating the event when condition commands for all triggers.
    /// (2) Needed for generating the bypass endpoint command for all valid endpoints.
    /// </summary>
    public class TriggersEndpointsVisitor : Visitor
    {
        /// <summary>
        /// Only collects triggers and endpoints in visit order; the caller reads the lists
        /// afterwards.
        /// </summary>
        public TriggersEndpointsVisitor()
        {
        }

        public override void visit(Trigger trigger)
        {
            triggerList.Add(trigger);
        }
        public override void visit(Endpoint endpoint)
        {
            endpointList.Add(endpoint);
        }

        public List<Trigger> triggerList = new List<Trigger>();
        public List<Endpoint> endpointList = new List<Endpoint>();
    }
}

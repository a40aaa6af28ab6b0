/*
 * Asks the given OnlineCommandHandler to stop updates for every trigger and endpoint the visitor
 * reaches. It keeps no state of its own besides the handler.
 */
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.EditModel.Visitors
{
    public class StopUpdateVisitor : Visitor
    {
        public StopUpdateVisitor(OnlineCommandHandler handler)
        {
            Handler = handler;
        }
        public OnlineCommandHandler Handler { get; private set; }

        public override void visit(Trigger trig)
        {
            Handler.StopUpdate(trig);

        }

        public override void visit(Endpoint endpt)
        {
            Handler.StopUpdate(endpt);

        }
    }
}

using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Visitors {
    /// <summary>
    /// This visitor visits everything in the config, gets all of the triggers and endpoints that 
    /// have a dependency on a particular tag.
    /// </summary>
    public class GetTagDependenciesVisitor : Visitor {
        private TagInst tag;

        /// <summary>
        /// Sets keep each trigger and endpoint once even when visited more than once.
        /// </summary>
        public Set<Trigger> DependentTriggers = new Set<Trigger>();
        public Set<Endpoint> DependentEndpoints = new Set<Endpoint>();

        public GetTagDependenciesVisitor(TagInst tag) {
            this.tag = tag;
        }

        public override void visit(Trigger trig) {
            if (trig.DependsOn(tag)) {
                DependentTriggers.Add(trig);
            }
        }

        public override void visit(Endpoint endpt) {
            if (endpt.DependsOn(tag)) {
                DependentEndpoints.Add(endpt);
            }
        }
    }
}

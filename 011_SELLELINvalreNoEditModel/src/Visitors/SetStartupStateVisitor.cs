/*
 * Copies saved startup state from a StartupState object onto the configuration, its projects, its
 * triggers and its endpoints as the visitor reaches them.
 */
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.EditModel.Visitors
{
    public class SetStartupStateVisitor : Visitor
    {
        private StartupState state;

        public SetStartupStateVisitor(StartupState state)
        {
            this.state = state;
        }


        public override void preVisit(Config config)
        {
            config.StartupState = state.configState;
        }

        /// <summary>
        /// Projects are looked up by name, and triggers and endpoints by path; an object with no
        /// entry keeps its current startup state.
        /// </summary>
        public override void preVisit(Project proj)
        {
            if (state.projectStates.ContainsKey(proj.Name))
                proj.StartupStateBits = state.projectStates[proj.Name];
        }

        public override void visit(Trigger trig)
        {
            if (state.triggerStates.ContainsKey(trig.Path))
                trig.StartupState = state.triggerStates[trig.Path];
        }

        public override void visit(Endpoint endpt)
        {
            if (state.endpointStates.ContainsKey(endpt.Path))
                endpt.StartupState = state.endpointStates[endpt.Path];
        }
    }
}

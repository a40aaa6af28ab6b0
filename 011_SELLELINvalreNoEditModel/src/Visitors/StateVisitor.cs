/*
 * Recomputes the run state of projects and aligns trigger and endpoint status through
 * OnlineCommandHandler. preVisit(Project) stores, in fields that visit(Trigger) reads, whether the
 * project has a ProjectStatus and what its resulting state is. Triggers are therefore aligned
 * using the most recently pre-visited project.
 */
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.EditModel.Visitors
{
    public class StateVisitor : Visitor
    {
        private ProjectState actualState;

        private bool skipTriggers;

        public Config.Mode ApplianceMode { get; private set; }

        public StateVisitor(Config.Mode appMode)
        {
            ApplianceMode = appMode;
        }


        public override void preVisit(Project proj)
        {
            var ps = proj.ExtendedData as ProjectStatus;
            skipTriggers = ps == null;
            // The state comes only from AllowedToRun: true gives Running and false gives Stopped,
            // replacing whatever state was there before.
            if (ps != null)
            {
                if (ps.AllowedToRun)
                    ps.State = ProjectState.Running;
                else
                    ps.State = ProjectState.Stopped;
                actualState = ps.State;
            }

        }

        public override void visit(Trigger trig)
        {
            var ts = trig.ExtendedData as TriggerStatus;
            if (ts != null && !skipTriggers)
            {

                OnlineCommandHandler.AlignTriggerState(actualState, ts);
            }

        }

        public override void visit(Endpoint endpt)
        {
            // Endpoints do not depend on project state; they are aligned using the appliance mode
            // given to the constructor.
            var es = endpt.ExtendedData as EndpointSFQStatus;
            if (es != null)
            {
                OnlineCommandHandler.AlignEndpointState(ApplianceMode, es);
            }

        }


    }
}

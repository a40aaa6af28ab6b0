using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Linq;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Visitors {
    /// <summary>
    /// This visitor retrieves the startup state attributes that are used to select the start up state
    /// of a config or sub-object.
    /// </summary>
    public class GetStartupStateVisitor : Visitor {
        StartupState state = new StartupState();

        public override void preVisit(Config config) {
            state.configState = config.StartupState;
        }

        public override void preVisit(Project proj) {
            // Remove the portion of the state that indicates if this is an appliance (from install.ini file)
            // or not.  PftAtmTable has the startup state attributes that are valid.
            uint projState = proj.StartupStateBits & ~Project.APPLIANCE_ENABLE_BIT;
            // Keyed by name, so a later project with the same name overwrites the earlier state.
            state.projectStates[proj.Name] = projState;
        }

        public override void visit(Trigger trig) {
            state.triggerStates[trig.Path] = trig.StartupState;
        }

        public override void visit(Endpoint endpt) {
            state.endpointStates[endpt.Path] = endpt.StartupState;
        }

        /// <summary>
        /// Call after the walk; before it the exported state holds only defaults.
        /// </summary>
        public XmlDocument GetDocument() {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(state.Export(doc));
            return doc;
        }
    }
}

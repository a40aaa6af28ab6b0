/*
 * Tallies configuration objects as a visitor walks them. Each kind has its own public counter,
 * raised by one per call; projects and adapters are counted on entry (preVisit), the rest on
 * visit.
 */
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Visitors {
    /// <summary>
    /// This visitors counts all the objects that it visits.  Useful for identifying
    /// a light load on the system.
    /// </summary>
    public class ConfigObjectCountVisitor : Visitor {
        /// <summary>
        /// Counters start at zero and are never reset, so running one instance over two
        /// configurations sums both.
        /// </summary>
        public int ProjectCount;
        public int AdapterCount;
        public int TriggerCount;
        public int EndpointCount;
        public int MapCount;
        public int PathCount;
        public int UISchemaCount;

        public override void preVisit(Project project) {
            ProjectCount++;
        }

        public override void preVisit(Adapter adapter) {
            AdapterCount++;
        }

        public override void visit(Trigger trigger) {
            TriggerCount++;
        }

        public override void visit(Endpoint endpoint) {
            EndpointCount++;
        }

        public override void visit(Map map) {
            MapCount++;
        }
        
        public override void visit(UISchema uiSchema) {
            UISchemaCount++;
        }
        
        public override void visit(MessagePath path) {
            PathCount++;
        }
    }
}

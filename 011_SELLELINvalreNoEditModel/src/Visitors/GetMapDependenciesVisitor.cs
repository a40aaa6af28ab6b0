using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.Visitors {
    /// <summary>
    /// This visitor visits everything in the config, gets all of the MsgPaths that have a dependency
    /// on a particular Map. 
    /// <seealso cref="GetTagDependenciesVisitor"/>
    /// </summary>
    public class GetMapDependenciesVisitor : Visitor {

        private List<string> pathsToCheck = new List<string>();

        /// <summary>
        /// Each dependent path is held once even if it matches more than one checked map path.
        /// </summary>
        public Set<MessagePath> DependentPaths = new Set<MessagePath>();

        public GetMapDependenciesVisitor(Map map) {
            pathsToCheck.Add(map.Path);
            CompoundMap cmpMap = map as CompoundMap;
            if(cmpMap != null) {
                // A compound map's outgoing and return maps count as the map itself, so paths
                // using either are dependents too.
                pathsToCheck.Add(cmpMap.OutgoingMap.Path);
                pathsToCheck.Add(cmpMap.ReturnMap.Path);
            }
        }

        public override void visit(MessagePath path) {
            foreach(string checkedPath in pathsToCheck) {
                if(path.MapPath == checkedPath) {
                    DependentPaths.Add(path);
                    break;
                } else if(path.ReturnMapPath == checkedPath) {
                    DependentPaths.Add(path);
                    break;
                }
            }
        }
    }
}

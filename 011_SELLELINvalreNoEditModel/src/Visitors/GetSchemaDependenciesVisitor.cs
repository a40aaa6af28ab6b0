using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.Visitors {
    /// <summary>
    /// This visitor visits everything in the config, gets all of the Prototypes that have a dependency
    /// on a particular Schema. 
    /// </summary>
    public class GetSchemaDependenciesVisitor : Visitor {

        private List<string> schemasToCheck = new List<string>();

        public Set<Map> DependentMaps = new Set<Map>();

        public GetSchemaDependenciesVisitor(UISchema schema) {
            // For DB schemas and prototype groups with children only the child paths are checked,
            // not the group's own path.
            if ((schema is UIDBSchema) || (schema is UIPrototypeGroup)) {
                if (schema.Children != null) {
                    foreach (UISchema child in schema.Children) {
                        schemasToCheck.Add(child.Path);
                    }
                } else {
                    schemasToCheck.Add(schema.Path);
                }
            } else {
                schemasToCheck.Add(schema.Path);
            }
        }

        // Visit each map to see if it uses any of the schemas being checked.
        public override void visit(Map map) {       // ignore whether visit is on/off
            // No break after a match; the set keeps a map from being listed twice.
            foreach (string tailSchemaPath in schemasToCheck) {
                if (map.IsSchemaUsedInMap(tailSchemaPath)) {
                    DependentMaps.Add(map);
                }
            }
        }
    }
}

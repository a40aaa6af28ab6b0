using SELLELIN.valreNo.EditModel.UISchemas;
using System;

namespace SELLELIN.valreNo.EditModel.Visitors {
    /// <summary>
    /// Class that handles update of MessagePath where clauses if DBTable columns have changed.
    /// </summary>
    public class DBSchemaReconfigureVisitor : SchemaReconfigureVisitor {
        

        public DBSchemaReconfigureVisitor(UIConfig config, UISchema schema) : base(config, schema) {
        }

        public override void visit(MessagePath path) {
            if (path.Type == MessagePathType.SQLSelect || 
                path.Type == MessagePathType.SQLUpdate) { 
                // IndexOf equal to zero means the where map's destination path starts with the
                // schema path, so columns under the reconfigured schema also match.
                if (path.WhereMap != null && path.WhereMap.DestSchemaPath.IndexOf(schema.Path) == 0) {
                    MessagePath clone;
                    // Only clone if it hasn't already been cloned
                    bool altered = false;
                    // A path already in the edit list is edited again on its stored clone, so
                    // repeated visits pile up changes on one copy.
                    if(this.modifiedPaths.ContainsKey(path.Path)) {
                        altered = true;
                        clone = this.modifiedPaths[path.Path];
                    } else {
                        clone = new MessagePath(path.Project);
                        clone.CopySettings(path);
                    }
                    // Update WhereMap with current Schema entries
                    bool changed = false;
                    if(schema.UpdateSchemaEntriesInMap(clone.WhereMap)) {
                        changed = true;
                    }

                    // Now need to walk the where clause and mark entry names that are still in the where clause
                    // and update those map entries with the correct types.
                    UITableSchema tableSchema = config.ResolveUITablesAndViews(clone.WhereMap.DestSchemaPath) as UITableSchema;
                    if(tableSchema != null) {
                        string where = ((clone.WhereSchema as AsciiSchema).Template);
                        if(UpdateWhereMapColumnTypes(path, clone.WhereMap, where, tableSchema)) {
                            changed = true;
                        }
                    }
                    
                    // If the clone changed, then add it to our edit list
                    if (!altered & changed) {
                        this.modifiedPaths.Add(clone.Path, clone);
                    }
                }
            }
        }

        /// <summary>
        /// Find where map entry name and update it's type
        /// </summary>
        /// <param name="whereMapEntryName">Name of the map entry to be updated.  Should be surrounded by "%"s</param>
        /// <param name="whereMap"></param>
        /// <param name="columnSchema"></param>
        /// <returns>True if the where map entry was found and updated, false if the where map entry was not found, or the types were already compatible</returns>
        private bool UpdateColumnTypeInWhereMap(string whereMapEntryName, Map whereMap, UISchema columnSchema) {
            // node name is expected to be surrounded by "%" so strip those off before searching
            if(whereMapEntryName.Length <= 1) return false;

            // Drops the first and last character, e.g. "%Qty%" becomes "Qty". A two-character name
            // yields an empty string that matches no entry unless one has an empty destination
            // name.
            string strippedName = whereMapEntryName.Substring(1, whereMapEntryName.Length -2);
            foreach(MapEntry entry in whereMap.Entries) {
                if(entry.DestName == strippedName) {
                    // If the data types don't match, then fix it and return true
                    if(!DataType.compareDataTypes(entry.DestType, columnSchema.Data.Type)) {
                        entry.DestType = columnSchema.Data.Type;
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// where clauses are allowed to have multiple criteria and parens, so find all elements of the
        /// where clause that represent table columns (formatted as %colName%) and update the where maps
        /// to have entries compatible with the table column.
        /// </summary>
        /// <param name="path">MsgPath we are operating under</param>
        /// <param name="whereMap">WhereMap currently assigned to the path</param>
        /// <param name="whereClause">the where clause that we are going to parse</param>
        /// <param name="tableSchema">Top level schema that columns are associated with</param>
        /// <returns>true if something needed updated, false otherwise</returns>
		private bool UpdateWhereMapColumnTypes(MessagePath path, Map whereMap, string whereClause, UITableSchema tableSchema) {
			// Parsing starts after the first space, skipping the leading WHERE or HAVING keyword;
			// with no space nothing is parsed and false is returned.
			bool changed = false;
			bool first = true;
			int index = whereClause.IndexOf(" ");
			if (index != -1) index++;
			while (index != -1) {
				// Each criterion after the first is preceded by a connector such as AND or OR that
				// is read and discarded.
				if (first) first = false;
				else path.GetNextClauseElement(whereClause, ref index);		// First always starts WHERE or HAVING, update index after that

				string firstPart = path.GetNextClauseElement(whereClause, ref index);	// This is a column name or a function
				bool check_IS_NULL = false;
				string nextPart = path.GetNextClauseElement(whereClause, ref index);
				// For IS NULL and IS NOT NULL there is no placeholder value, so no column type is
				// updated.
				if (nextPart == "IS") {												// This is a check for NULL!
					check_IS_NULL = true;
					nextPart = path.GetNextClauseElement(whereClause, ref index);
					if (nextPart == "NOT") {
						path.GetNextClauseElement(whereClause, ref index);
					}
				} else {
					// The token after the column is taken as the operator and skipped; this one is
					// the value.
					nextPart = path.GetNextClauseElement(whereClause, ref index);	// This is the value being compared against
				}

				if (!check_IS_NULL) {												// No check for SQL NULL
					string priorPart = nextPart;
					// Only values written as %name% placeholders refer to where map entries;
					// literals are left alone.
					if (!string.IsNullOrEmpty(priorPart) && priorPart[0] == '%') {
						UISchema tableColSchema = tableSchema.FindChild(firstPart);
						if (tableColSchema != null) {
							if (UpdateColumnTypeInWhereMap(priorPart, whereMap, tableColSchema)) {
								changed = true;
							}
						}
					}
				}
			}
			return changed;
		}
    }
}

using System.Collections.Generic;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public interface IReferenceBuilder
    {
        /// <summary>
        /// Load the references in the project for parsing
        /// </summary>
        void LoadReferences();

        /// <summary>
        /// Build the set of reference view models that represent the tag references
        /// </summary>
        IEnumerable<ReferenceViewModel> BuildTagReferences();
        /// <summary>
        /// Each builder returns the references for one ReplaceType or schema category.
        /// </summary>
        IEnumerable<ReferenceViewModel> BuildColumnReferences();
        IEnumerable<ReferenceViewModel> BuildSchemaEntryReferences();
        IEnumerable<ReferenceViewModel> BuildParameterReferences();
        IEnumerable<ReferenceViewModel> BuildSchemaReferences();
        IEnumerable<ReferenceViewModel> BuildTableReferences();
        IEnumerable<ReferenceViewModel> BuildProcedureReferences();
        /// <summary>
        /// Covers every schema category, matching SchemaCategories.All.
        /// </summary>
        IEnumerable<ReferenceViewModel> BuildAllSchemaReferences();
        IEnumerable<ReferenceViewModel> BuildMapReferences();
        
    }
}

/*
 * Search-and-replace view model for schemas. CategoryFilter picks which references are built and
 * how the set is named. Tables, Schemas and Procedures each map to their own RefBuilder call, and
 * any other value builds all schema references. ObjectName and Caption follow the same mapping,
 * except that Schemas and any unlisted value both fall back to the schemas wording. The chosen
 * references become a single rename command.
 */
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace.Schemas
{
    public class SchemaSRViewModel : SearchReplaceModelBase
    {
        public SchemaCategories CategoryFilter
        {
            get;
            set;
        }

        public override string ObjectName
        {
            get
            {
                switch (CategoryFilter)
                {
                    case SchemaCategories.Tables:
                    return "database tables";
                        case SchemaCategories.Procedures:
                    return "procedures/functions";
                }
                return "schemas";
            }
        }
        public string Caption
        {
            get
            {
                switch (CategoryFilter)
                {
                    case SchemaCategories.Tables:
                        return "Database Tables";
                    case SchemaCategories.Procedures:
                        return "Procedures/Functions";
                }
                return "Schemas";
            }
        }

        /// <summary>
        /// Reads CategoryFilter each time it runs, so a filter change affects the next build.
        /// </summary>
        protected override IEnumerable<ReferenceViewModel> BuildReferences()
        {
            switch (CategoryFilter)
            {
                case SchemaCategories.Tables:
                    return RefBuilder.BuildTableReferences();
                case SchemaCategories.Schemas:
                    return RefBuilder.BuildSchemaReferences();
                case SchemaCategories.Procedures:
                    return RefBuilder.BuildProcedureReferences();
            }
            return RefBuilder.BuildAllSchemaReferences();
        }

        /// <summary>
        /// Every chosen reference is cast to ISearchReplaceEdit, so each one must implement it or
        /// the cast fails when the command builder enumerates them.
        /// </summary>
        protected override EditCommand BuildCommands(IEnumerable<ReferenceViewModel> references)
        {
            return CmdBuilder.CreateRenameCmd(references.Cast<ISearchReplaceEdit>()); 
        }
    }
}

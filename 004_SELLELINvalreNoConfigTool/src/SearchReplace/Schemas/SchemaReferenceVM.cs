/*
 * Supplies the search-and-replace reference for a schema used by a map, where the parent project
 * may be changed. SchemaReferenceVM keeps the Config and the SchemaType. It forwards parent
 * lookup, item lookup and item validation to SchemaRefValidationService, which resolves paths with
 * ResolveUISchemaUsingType for that type. A parent is accepted either as a schema of that type or
 * as a project name, and an item only as a UISchema.
 */
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.ConfigTool.SearchReplace;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace.Schemas
{
    public class SchemaReferenceVM : ReferenceViewModel
    {
        private Config m_config;
        /// <summary>
        /// Passes a null type, valid = true and no reason to the base, so validity is not taken
        /// from any element. Type is assigned after the base constructor returns.
        /// </summary>
        public SchemaReferenceVM(Config config, string path, SchemaType type, string mapPath, ConfigObject map, string usage, ReferenceUsage usageType)
            : base(path, null, true, null, mapPath, map, ReferenceType.Map, usage, usageType)
        {
            m_config = config;
            Type = type;
        }

        public SchemaType Type
        {
            get;
            private set;
        }

        public override bool CanChangeParent
        {
            get { return true; }
        }
        public override bool ValidateParent(out string msg)
        {
            return SchemaRefValidationService.ValidateParent(m_config, NewParentPath, Type, out msg);
        }
        public override object GetItem()
        {
           return SchemaRefValidationService.GetItem(m_config, NewPath, Type);
        }
        /// <summary>
        /// Schema references carry no data type, so type is null whether or not validation passes.
        /// </summary>
        public override bool ValidateItem(object item, out DataType type, out string msg)
        {
            type = null;
            return SchemaRefValidationService.ValidateItem(item, out msg);
        }
        public override bool AllowMissingItems
        {
            get { return false; }
        }

        public override string ParentDescription
        {
            get { return "project"; }
        }
        public override string ItemDescription
        {
            get { return "schema"; }
        }
        public override ReplaceType ItemType
        {
            get { return ReplaceType.Schema; }
        }

        public override bool ValidateChildName
        {
            get { return false; }
        }
    }

    public static class SchemaRefValidationService
    {
        /// <summary>
        /// Tries the path as a schema of the given type first. Only if that returns null does it
        /// strip every backslash and look the result up as a project name; for example, a path of
        /// Sales\ becomes Sales.
        /// </summary>
        public static bool ValidateParent(Config config, string path, SchemaType type, out string msg)
        {
            if (config.ResolveUISchemaUsingType(path, type) != null)
            {
                msg = null;
                return true;
            }
            else
            {
                path = path.Replace("\\", "");
                if (config.Projects.TryGetValue(path, out Project project))
                {
                    msg = null;
                    return true;
                }
            }
            msg = "Parent schema does not exist.";
            return false;
        }
        public static object GetItem(Config config, string path, SchemaType type)
        {
            return config.ResolveUISchemaUsingType(path, type);
        }
        /// <summary>
        /// A null item fails the is test and is rejected like any non-schema object.
        /// </summary>
        public static bool ValidateItem(object item, out string msg)
        {
            if (!(item is UISchema))
            {
                msg = "No matching schema exists.";
                return false;
            }
            msg = null;
            return true;
        }
    }
}

/*
 * Checks schema-entry references against the configuration. Both the parent path and the full
 * entry path are resolved with Config.ResolveUISchema. A found item counts as valid only when it
 * is a UISchema carrying Data, and that Data's Type becomes the new type.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public static class SchemaEntryRefValidationService
    {
        public static bool ValidateParent(Config config, string path, out string msg)
        {
            if (config.ResolveUISchema(path) == null)
            {
                msg = "No such schema exists.";
                return false;
            }

            msg = null;
            return true;
        }

        public static object GetItem(Config config, string path)
        {
            return config.ResolveUISchema(path);
        }

        /// <summary>
        /// On failure the old type is passed back unchanged, so the reference keeps showing its
        /// previous type.
        /// </summary>
        public static bool ValidateItem(object item, DataType oldType, object referencedObj, ReferenceUsage usage, out DataType type, out string msg)
        {
            UISchema schema = item as UISchema;
            if (schema == null || schema.Data == null)
            {
                type = oldType;
                msg = "No such schema entry exists.";
                return false;
            }

            SchemaEntry se = schema.Data;
            type = se.Type;
            msg = null;
            return true;
        }
    }
}

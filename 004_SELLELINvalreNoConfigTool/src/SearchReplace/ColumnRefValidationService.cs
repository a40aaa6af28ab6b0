/*
 * Shared checks for column references. A path is resolved through Config.ResolveUITablesAndViews,
 * and a parent passes when that lookup returns something. An item passes when it is a
 * UIColumnSchema with data, and its type is then reported.
 */
using SELLELIN.valreNo.EditModel;
using System;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public static class ColumnRefValidationService
    {
        public static bool ValidateParent(Config config, string path, out string msg)
        {
            if (config.ResolveUITablesAndViews(path) == null)
            {
                msg = "No such table exists.";
                return false;
            }
            msg = null;
            return true;
        }

        public static object GetItem(Config config, string path)
        {
            return config.ResolveUITablesAndViews(path);
        }

        public static bool ValidateItem(object item, DataType oldType, object referencedObj, ReferenceUsage usage, out DataType type, out string msg)
        {
            UIColumnSchema column = item as UIColumnSchema;
            // A lookup that found a table, found nothing, or found a column without data fails
            // here. The old type is handed back so the caller still gets a type.
            if (column == null || column.Data == null)
            {
                type = oldType;
                msg = "No such column exists.";
                return false;
            }

            var colType = column.Data.Type;
            // A WHERE clause gets a clone of the column type with ArrayDims set to { 1 }. An int
            // column is thus reported as a one-element int array, while the column's own type
            // object is left unchanged.
            if (usage == ReferenceUsage.WHEREClause)
            {
                type = colType.Clone() as DataType;
                type.ArrayDims = new int[] { 1 }; //Converts item into being an array with one element.
            }
            else
            {
                type = colType;
            }
            msg = null;
            return true;
        }
    }
}

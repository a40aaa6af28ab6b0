/*
 * Schema reference categories: tables, schemas, procedures, or all.
 */
namespace SELLELIN.valreNo.ConfigTool.SearchReplace.Schemas
{
    public enum SchemaCategories
    {
        Tables,
        Schemas,
        Procedures,
        All
    }
}

using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// Kind of a schema or UI schema ("SrcSchemaType"/"DestSchemaType" attributes of a Map).
    /// </summary>
    public enum SchemaType
    {
        None = 0,
        Generic,
        ASCII,
        Binary,
        XML,
        JSON,
        Database,
        Prototype,
        Automation
    }

    /// <summary>
    /// Group a UI schema belongs to ("SchemaGroup" attribute of the UI schema edit commands).
    /// </summary>
    public enum SchemaGroup
    {
        Schema = 0,
        TableOrView,
        Prototype
    }

    /// <summary>
    /// One filter test applied to a UI schema entry by UISchema.Filter.
    /// </summary>
    public delegate FilterResult FilterTest(UISchema schema);
}

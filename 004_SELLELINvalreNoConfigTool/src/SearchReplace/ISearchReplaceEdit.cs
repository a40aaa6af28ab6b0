/*
 * Describes one search-and-replace change: the old and new parent path, name and DataType, the
 * kind of item replaced, the path, object and type the reference comes from, its usage, and
 * whether it is writable. ReplaceType lists the kinds that can be replaced; these match the
 * IReferenceBuilder lists except tables, procedures and all-schema.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public interface ISearchReplaceEdit
    {
        string OldParentPath        { get; }
        string NewParentPath        { get; }
        bool ParentPathChanged      { get; }    
        string OldName              { get; }
        string NewName              { get; }
        DataType OldType            { get; }
        DataType NewType            { get; }
        ReplaceType ItemType        { get; }
        string ReferenceFromPath    { get; } 
        ConfigObject ReferencedFromObject { get; }
        ReferenceType ReferenceFromType   { get; }
        object RelatedObject        { get; }
        ReferenceUsage Usage        { get; }
        bool Writable               { get; }
    }

    public enum ReplaceType
    {
        Tag,
        Column, 
        SchemaEntry,
        Parameter,
        Schema,
        Map
    }
}

namespace SELLELIN.valreNo.EditModel.EvriRoUtils
{
    /// <summary>
    /// An object that writes itself as one XML element of the given document. It is the shared
    /// System.Xml form (SELLELIN.Tools.IXMLExportable), so the programs built on EditModel can
    /// treat config objects like their own exportable items.
    /// </summary>
    public interface IXMLExportable : SELLELIN.Tools.IXMLExportable
    {
    }

    /// <summary>
    /// An object that also reads itself back from the element it exported.
    /// </summary>
    public interface IXMLConvertable : IXMLExportable, SELLELIN.Tools.IXMLConvertable
    {
    }

    /// <summary>
    /// Marks a tree item whose children are made on demand (UITagSchema's array elements).
    /// </summary>
    public interface IVirtualTreeItem
    {
    }
}

namespace SELLELIN.valreNo.EditModel.EvriRoUtils
{
    /// <summary>
    /// A collection that holds each item once, in the order the items were added: the edit model's
    /// name for SELLELIN.Tools.Set.
    /// </summary>
    public class Set<T> : SELLELIN.Tools.Set<T>
    {
    }
}

using System.Collections.Generic;
using SELLELIN.AppliancePluginLibrary.Navigation;

namespace SELLELIN.AppliancePluginLibrary
{
    /// <summary>
    /// A collection of ITool objects which are associated together by a tool categ
    /// </summary>
    public interface IToolCategory : IDisplayItem
    {
        /// <summary>
        /// Read-only view of the tools associated with this category concrete implementations will allow adding 
        /// </summary>
        IEnumerable<IReportingActionItem> Tools { get; }
    }

}

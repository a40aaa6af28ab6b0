using System;
using System.Collections.Generic;
using System.Windows.Input;


namespace SELLELIN.AppliancePluginLibrary.Navigation
{

    /// <summary>
    /// An action item is an association of a discrete activity with a presentable object, which could be displaeyd in
    /// a think like a toolbox or context menu
    /// </summary>
    public interface IActionItem : IDisplayItem
    {
        /// <summary>
        /// Command run when the item is activated.
        /// </summary>
        ICommand Command { get; }
    }

    /// <summary>
    /// Action item with child items: a tool with subtools
    /// </summary>
    public interface IActionSetItem : IActionItem, IDisplayItem
    {
        /// <summary>
        /// Children come in groups, each inner sequence being one group of subtools, for example
        /// one section of a menu.
        /// </summary>
        IEnumerable<IEnumerable<IActionSetItem>> ChildItems {get;}
    }

}

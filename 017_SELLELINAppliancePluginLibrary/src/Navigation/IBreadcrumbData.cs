using System.Collections.Generic;

namespace SELLELIN.AppliancePluginLibrary.Navigation 
{

    /// <summary>
    /// Position of a navigation target in the breadcrumb hierarchy.
    /// </summary>
    public interface IBreadcrumbData : IDisplayItem
    {
        /// <summary>
        /// Reference to parent object, or null if this is the root/home object
        /// </summary>
        INavigationTarget Parent { get; }
        /// <summary>
        /// Get the children of this node, to be presented as breadcrumb options
        /// </summary>
        IEnumerable<INavigationTarget> Children { get; }
        /// <summary>
        /// Indicate to listeners the set of children has changed, differing from added or removed affects
        /// </summary>
        void ChildrenChanged();

    }

}

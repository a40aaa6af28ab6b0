using System.Collections.Generic;

using SELLELIN.AppliancePluginLibrary.Toolbox;

namespace SELLELIN.AppliancePluginLibrary
{
    /// <summary>
    /// Available modes of the Handy Tools region.
    /// </summary>
    public enum HandyToolsMode
    {
        /// <summary>
        /// The most recent tools that have been used since the user logged in.
        /// </summary>
        Recent,
        /// <summary>
        /// The tools with the highest use counts.
        /// </summary>
        HighestUses,
        /// <summary>
        /// The tools designated as 'favorite' tools.
        /// </summary>
        Favorites
    }

    /// <summary>
    /// Provides access to the currently-available tools and handles the management of the Handy Tools region.
    /// </summary>
    public interface IToolbox
    {

        /// <summary>
        /// Provide the categories of tools for the toolbox binding surface.
        /// </summary>
        /// <param name="toolboxName">The name to use to identify the toolbox.</param>
        /// <param name="categories">Collection of categories to bind to for display.</param>
        void ProvideTools(string toolboxName, IEnumerable<IToolCategory> categories);

        /// <summary>
        /// Remove all tools from the toolbox's tool collection.
        /// </summary>
        void ClearTools();

        /// <summary>
        /// The handy tools are dependent on the appliance logged in to; this method will have the 
        /// toolbox refresh its handy tools.  This should only be used after tools have had their
        /// favorite status modified (such as right-clicking on favorite icon in the toolbox).
        /// </summary>
        /// <param name="save">True if a tools save should be processed, false if tools should just be sorted</param>
        void UpdateRecentTools(bool save = true);

        #region properties

        /// <summary>
        /// The number of tool items that should be presented in the Handy Tools regions.  For example,
        /// if the value is 5, then the top 5 recent tools should be displayed, or the 5 most-used
        /// tools, or 5 of the user's favorite tools (depending on the state of HandyMode).  If favorites
        /// are selected and the number selected is higher than the number of tools marked as a favorite,
        /// then the system will fill in the remaining items with the top recent tools.
        /// </summary>
        int HandyTools { get; set; }

        /// <summary>
        /// Get or set the mode for the Handy Tools region.
        /// </summary>
        HandyToolsMode HandyMode { get; set; }

        /// <summary>
        /// The collection of tools known to the system based on tools presented by implementation with a
        /// reference count/value kept regarding the last time it has been used and how many times.
        /// </summary>
        IEnumerable<IToolRecord> Tools { get; }

        /// <summary>
        /// Get the name of the toolbox as provided in the most-recent ProvideTools call.
        /// </summary>
        string ToolboxName { get; }

        /// <summary>
        /// Indication of whether any tools exist for the user to select among and which can access.
        /// </summary>
        bool HasTools { get; }

        /// <summary>
        /// Get or set whether the current tools are enabled for use.
        /// </summary>
        bool Enabled { get; set; }

        #endregion

    }

}

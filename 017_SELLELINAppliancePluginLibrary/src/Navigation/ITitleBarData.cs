using System.Collections.Generic;

namespace SELLELIN.AppliancePluginLibrary.Navigation {

    /// <summary>
    /// Items that want to inject things into the title bar of the window provide this interface
    /// </summary>
    public interface ITitleBarData {

        /// <summary>
        /// Main text of the window title bar; Detail is the secondary text shown alongside it.
        /// </summary>
        string Title { get; }

        string Detail { get; }

        object AppIcon { get; }

        /// <summary>
        /// Commands for the title bar, grouped the same way as IActionSetItem.ChildItems.
        /// </summary>
        IEnumerable<IEnumerable<IActionSetItem>> AppCommands { get; }

    }

}

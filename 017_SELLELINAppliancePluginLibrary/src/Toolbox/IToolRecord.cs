using System;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.Tools;

namespace SELLELIN.AppliancePluginLibrary.Toolbox
{
    /// <summary>
    /// A model to represent the information about usage of a tool and any aggregated information that might be
    /// useful about its frequency or position
    /// </summary>
    public interface IToolRecord : IXMLConvertable, IXMLExportable
    {

        /// <summary>
        /// Name that identifies the tool in saved usage records.
        /// </summary>
        string ToolName { get; set; }
        bool Favorite { get; set; }
        /// <summary>
        /// LastUsed orders the Recent handy tools and Uses orders HighestUses.
        /// </summary>
        DateTime LastUsed { get; set; }
        int Uses { get; set; }

        /// <summary>
        /// Live tool item; it is attached at run time rather than restored from saved records.
        /// </summary>
        IActionItem ToolItem { get; set; }

    }

}

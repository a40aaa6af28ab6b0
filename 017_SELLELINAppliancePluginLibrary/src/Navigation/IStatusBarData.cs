using System.Windows.Controls;
using System.Collections.Generic;

namespace SELLELIN.AppliancePluginLibrary.Navigation
{

    /// <summary>
    /// Item that has information to publish into the status bar of the editor window
    /// </summary>
    public interface IStatusBarData
    {

        /// <summary>
        /// These are widgets to inject on the status bar, and are usually polled for changes in nature every second or so
        /// </summary>
        IEnumerable<Control> Widgets { get; }

    }

}

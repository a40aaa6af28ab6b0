using System;

using Newtonsoft.Json;

using SELLELIN.Tools;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.InterfaceControls.ViewModels;

namespace SELLELIN.valreNo.InterfaceControls
{
    /// <summary>
    /// Run state of a configuration object; None means no state applies.
    /// </summary>
    public enum ConfigObjMode
    {
        Running,
        Stopped,
        Faulted,
        None
    }

    /// <summary>
    /// Instructs that a pane should be opened.
    /// </summary>
    /// <param name="pane">Pane added to Config.</param>
    /// <param name="resize">Whether to resize data area.</param>
    public delegate void OpenPane(ViewPane pane, Boolean resize);

    /// <summary>
    /// Called when dialog should be closed.
    /// </summary>
    /// <param name="response">The dialog result.</param>
    public delegate void DialogCloseRequest(Boolean? response);
}

namespace SELLELIN.HelpInterface;

using System;
using System.Windows;
using System.Windows.Interop;


/// <summary>
/// Opens the help file that sits next to the executable, docked to a WPF window. Each call builds
/// its own help API object, so no state is shared between calls.
/// </summary>
public static class Help {

    public static bool ShowContextHelp(Window parentWindow, int contextID) {
        var helpWindow = new RoboHelpAPI.CSH_API();
        var parentHwnd = new WindowInteropHelper(parentWindow).Handle;

        var strHelpFile = System.Windows.Forms.Application.StartupPath + "\\ATMHelp.chm";
        // CSH_DISPLAY_CONTEXT opens the topic given by contextID, while ShowHelpTOC passes
        // CSH_DISPLAY_TOC and a zero topic to open the contents. The handle is narrowed to int
        // for this API.
        return helpWindow.RH_ShowLocalHelp((int)parentHwnd, strHelpFile, RoboHelpAPI.OptionConstants.CSH_DISPLAY_CONTEXT, contextID);
    }

    public static bool ShowHelpTOC(Window parentWindow) {
        var helpWindow = new RoboHelpAPI.CSH_API();
        var parentHwnd = new WindowInteropHelper(parentWindow).Handle;

        var strHelpFile = System.Windows.Forms.Application.StartupPath + "\\ATMHelp.chm";
        return helpWindow.RH_ShowLocalHelp((int)parentHwnd, strHelpFile, RoboHelpAPI.OptionConstants.CSH_DISPLAY_TOC, 0);
    }

}

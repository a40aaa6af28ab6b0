// Stand-in for RoboHelp's RoboHelp_CSH.cs (class RoboHelpAPI.CSH_API), the vendor file that opens
// context help and the table of contents of a compiled help file; it is not served as a package.
// Only the call SELLELIN.HelpInterface.Help makes is here. It opens the .chm through HTML Help
// (hhctrl.ocx); without the help file or without HTML Help (any system but Windows) it returns false.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace RoboHelpAPI
{
    public class CSH_API
    {
        private const int HH_DISPLAY_TOC = 0x0001;
        private const int HH_HELP_CONTEXT = 0x000F;

        [DllImport("hhctrl.ocx", CharSet = CharSet.Unicode, EntryPoint = "HtmlHelpW")]
        private static extern IntPtr HtmlHelp(IntPtr hwndCaller, string pszFile, int uCommand, IntPtr dwData);

        /// <summary>
        /// Shows topic <paramref name="data"/> (CSH_DISPLAY_CONTEXT) or the contents (CSH_DISPLAY_TOC)
        /// of a local help file; true when the help window opened.
        /// </summary>
        public bool RH_ShowLocalHelp(int hParent, string helpFile, int command, int data)
        {
            int hhCommand;
            if (command == OptionConstants.CSH_DISPLAY_CONTEXT)
                hhCommand = HH_HELP_CONTEXT;
            else if (command == OptionConstants.CSH_DISPLAY_TOC)
                hhCommand = HH_DISPLAY_TOC;
            else
                return false;

            if (!File.Exists(helpFile))
                return false;

            try
            {
                return HtmlHelp(new IntPtr(hParent), helpFile, hhCommand, new IntPtr(data)) != IntPtr.Zero;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }
    }
}

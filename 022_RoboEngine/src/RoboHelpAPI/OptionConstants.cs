/*
 * Holds integer codes for context-sensitive help display modes and for help output formats, kept
 * as constants inside the assembly.
 */
namespace RoboHelpAPI
{
    internal class OptionConstants
    {
        #region Constant declaration
        
        public const int CSH_DISPLAY_CONTEXT = 1;
        public const int CSH_DISPLAY_TOC = 2;
        public const int CSH_DISPLAY_INDEX = 3;
        public const int CSH_DISPLAY_SEARCH = 4;
        public const int CSH_DISPLAY_WINDOW = 5;
        
        public const int WEB_HELP = 0;
        public const int FLASH_HELP = 1;

        #endregion
    }
}

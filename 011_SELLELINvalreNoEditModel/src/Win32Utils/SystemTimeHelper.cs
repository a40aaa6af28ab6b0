/*
 * Declares kernel32 calls that read or set the clock as a SystemTime, either in UTC
 * (GetSystemTime, SetSystemTime) or in local time. Both setters return false when Windows rejects
 * the change.
 */
using log4net;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Principal;

namespace Win32Utils
{
    public class SystemTimeHelper
    {

        [DllImport("kernel32.dll")]
        public static extern void GetLocalTime(out SystemTime systemTime);

        [DllImport("kernel32.dll")]
        public static extern void GetSystemTime(out SystemTime systemTime);

        [DllImport("kernel32.dll")]
        public static extern bool SetSystemTime(ref SystemTime systemTime);

        [DllImport("kernel32.dll")]
        public static extern bool SetLocalTime(ref SystemTime systemTime);
    }
}

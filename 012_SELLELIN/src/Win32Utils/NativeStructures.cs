using System.Runtime.InteropServices;

namespace Win32Utils
{
    /// <summary>
    /// The performance counter HiPerfTimer reads, through Stopwatch (kernel32's QueryPerformanceCounter
    /// and QueryPerformanceFrequency on Windows; Mono has no kernel32).
    /// </summary>
    public static class NativeMethods
    {
        public static bool QueryPerformanceCounter(out long lpPerformanceCount)
        {
            lpPerformanceCount = System.Diagnostics.Stopwatch.GetTimestamp();
            return true;
        }

        public static bool QueryPerformanceFrequency(out long lpFrequency)
        {
            lpFrequency = System.Diagnostics.Stopwatch.Frequency;
            return true;
        }
    }

    /// <summary>
    /// The native TIME_ZONE_INFORMATION layout, passed directly to kernel32.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TimeZoneInformation
    {
        public int bias;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string standardName;
        public SystemTime standardDate;
        public int standardBias;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string daylightName;
        public SystemTime daylightDate;
        public int daylightBias;
    }
}

namespace Win32Utils.Memory
{
    /// <summary>
    /// The native MEMORYSTATUS layout filled by GlobalMemoryStatus.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MemoryStatus
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public System.UIntPtr dwTotalPhys;
        public System.UIntPtr dwAvailPhys;
        public System.UIntPtr dwTotalPageFile;
        public System.UIntPtr dwAvailPageFile;
        public System.UIntPtr dwTotalVirtual;
        public System.UIntPtr dwAvailVirtual;
    }
}

/*
 * Exposes the kernel32 GlobalMemoryStatus call, which fills a MemoryStatus structure.
 */
using System.Runtime.InteropServices;

namespace Win32Utils
{
    public class MemoryHelper
    {

        [DllImport("kernel32.dll")]
        public static extern void GlobalMemoryStatus(out MemoryStatus stat);
    }
}

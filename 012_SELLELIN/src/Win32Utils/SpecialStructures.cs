/*
 * Win32 helpers: a timer over the performance counter, a SYSTEMTIME-shaped struct, time zone
 * reading from the registry, thin kernel32 wrappers for time and memory status, and command
 * execution. InvokeCommand starts a BFCommandLineProcess and, when asked to wait, subscribes
 * CommandExited. That handler stores the exit code and sets the process's completeEvent, which
 * InvokeCommand waits on. ExecuteCommand routes output lines into one static list, guarded by a
 * lock, for the length of a call.
 */
using System;
using System.Collections.Generic;
using Win32Utils.Memory;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Microsoft.Win32;

using System.Security.Principal;
using System.Security.Permissions;
using System.Security;
using SELLELIN.valreNo.Tools;
using System.Threading;

// Note these Win32 structures have not been checked for .NET Framework 3.0+ and some may have been deprecated.  
// Check each one before using one here.  Microsoft has tried to deal with most of the problems with private fragmentation.
// Be careful of packing, there is no need to use the packing attribute unless required.

namespace Win32Utils
{
    /// <summary>
    /// Call Start and then Stop before reading Duration. All readings are counter ticks divided by
    /// the shared frequency in ticks per second, so 3,000,000 ticks at 10,000,000 per second give
    /// 0.3 seconds.
    /// </summary>
    [Serializable()]
    public class HiPerfTimer
    {
        private long startTime;
        private long stopTime;
        private static long freq;
        private static long progStart;

        /// <summary>
        /// Runs once before first use of the type. If QueryPerformanceFrequency fails, callers see
        /// the Win32Exception wrapped in a TypeInitializationException.
        /// </summary>
        static HiPerfTimer()
        {
            if (!NativeMethods.QueryPerformanceFrequency(out freq))
                throw new Win32Exception();
            NativeMethods.QueryPerformanceCounter(out progStart);
        }

        // Start the timer
        public void Start()
        {
            NativeMethods.QueryPerformanceCounter(out startTime);
        }

        // Stop the timer
        public void Stop()
        {
            NativeMethods.QueryPerformanceCounter(out stopTime);
        }
        // Returns the duration of the timer (in seconds)
        public double Duration
        {
            get
            {
                return (double)(stopTime - startTime) / (double)freq;
            }
        }

        /// <summary>
        /// Elapsed seconds since Start, without stopping the timer. Before Start is called,
        /// startTime is 0, so this gives the raw counter divided by the frequency.
        /// </summary>
        public double CurTime
        {
            get
            {
                long curTime;
                NativeMethods.QueryPerformanceCounter(out curTime);
                return (double)(curTime - startTime) / (double)freq;
            }
        }

        /// <summary>
        /// Milliseconds since the type was initialized; 25,000 ticks at 10,000,000 per second give
        /// 2.5 ms.
        /// </summary>
        public static double GetCurrentTimeMs()
        {
            long curTime;
            NativeMethods.QueryPerformanceCounter(out curTime);
            return (double)(curTime - progStart) / (double)freq * 1000.0;
        }
    }

    /// <summary>
    /// Eight 16-bit fields in SYSTEMTIME order, which lets the P/Invoke declarations below pass the
    /// struct directly.
    /// </summary>
    public struct SystemTime
    {
        public short year;
        public short month;
        public short dayOfWeek;
        public short day;
        public short hour;
        public short minute;
        public short second;
        public short milliseconds;

        /// <summary>
        /// Reads the 16-byte layout from offset in the machine's byte order; data must hold 16
        /// bytes from offset or BitConverter throws.
        /// </summary>
        public void SetFromBytes(byte[] data, int offset)
        {
            year = BitConverter.ToInt16(data, offset);
            month = BitConverter.ToInt16(data, offset + 2);
            dayOfWeek = BitConverter.ToInt16(data, (offset + 4));
            day = BitConverter.ToInt16(data, (offset + 6));
            hour = BitConverter.ToInt16(data, (offset + 8));
            minute = BitConverter.ToInt16(data, (offset + 10));
            second = BitConverter.ToInt16(data, (offset + 12));
            milliseconds = BitConverter.ToInt16(data, (offset + 14));
        }
    }

    public class TimeZoneHelper
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetTimeZoneInformation(out TimeZoneInformation lpTimeZoneInformation);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool SetTimeZoneInformation(
          ref TimeZoneInformation lpTimeZoneInformation);


        public static void SetTimeZone(TimeZoneInformation tzi)
        {
            SetTimeZoneInformation(ref tzi);
        }


        /// <summary>
        /// Builds one entry per subkey of the Time Zones registry key, keyed by its Display value.
        /// currentTimeZone gets the display name whose Std value equals the standard name of the
        /// active zone, or null if none matches.
        /// </summary>
        public static Dictionary<string, TimeZoneInformation> GetTimeZoneInfo(out string currentTimeZone)
        {
            TimeZoneInformation info;
            GetTimeZoneInformation(out info);

            currentTimeZone = null;

            string subKey = @"Software\Microsoft\Windows NT\CurrentVersion\Time Zones";
            RegistryKey timeZones = Registry.LocalMachine.OpenSubKey(subKey);
            RegistryKey thisZone;

            Dictionary<string, TimeZoneInformation> zoneDictionary = new Dictionary<string, TimeZoneInformation>();

            foreach (string zoneName in timeZones.GetSubKeyNames())
            {
                thisZone = timeZones.OpenSubKey(zoneName);
                TimeZoneInformation tempZoneInfo = new TimeZoneInformation();

                string displayName = (string)thisZone.GetValue("Display");

                tempZoneInfo.standardName = (string)thisZone.GetValue("Std");
                tempZoneInfo.daylightName = (string)thisZone.GetValue("Dlt");

                // The TZI value holds bias, standard bias and daylight bias as 32-bit integers at
                // offsets 0, 4 and 8, then the standard date at 12 and the daylight date at 28, 44
                // bytes in all.
                byte[] tzi = (byte[])thisZone.GetValue("TZI");

                tempZoneInfo.bias = BitConverter.ToInt32(tzi, 0);
                tempZoneInfo.standardBias = BitConverter.ToInt32(tzi, 4);
                tempZoneInfo.daylightBias = BitConverter.ToInt32(tzi, 8);

                tempZoneInfo.standardDate.SetFromBytes(tzi, 12);
                tempZoneInfo.daylightDate.SetFromBytes(tzi, 28);

                zoneDictionary[displayName] = tempZoneInfo;

                // If several zones share that standard name, the last one enumerated wins.
                if (tempZoneInfo.standardName == info.standardName)
                {
                    currentTimeZone = displayName;
                }
            }

            return zoneDictionary;
        }

        public static bool GetAutoUpdateDST()
        {
            string keyPath = @"SYSTEM\CurrentControlSet\Control\TimeZoneInformation";

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                // An absent value counts as 0, so automatic daylight saving adjustment is reported
                // as enabled unless the value is non-zero.
                int val = (int)key.GetValue("DisableAutoDaylightTimeSet", 0);
                return val == 0;
            }
        }
    }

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

    public class MemoryHelper
    {
        [DllImport("kernel32.dll")]
        public static extern void GlobalMemoryStatus(out MemoryStatus stat);
    }

    /// <summary>
    /// wrapper with event handling for CommandLineProcess
    /// </summary>
    public class Win32Utility
    {
        /// <summary>
        /// Evaluated once at type load; true whenever the reported major version is 6, which Vista,
        /// 7 and 8 share.
        /// </summary>
        public static bool isWin7 = System.Environment.OSVersion.Version.Major == 6;
        public static bool isLinux = false;
        /// <summary>
        /// Serializes ExecuteCommand calls, since they all share the static cmdOutput list.
        /// </summary>
        private static object lockObj = new object();

        /// <summary>
        /// put output into the list and run the synchronous function on the command line provided.
        /// </summary>
        public static int ExecuteCommand(string cmd, string args, List<string> outputList)
        {
            int exitCode = 0;
            lock (lockObj)
            {
                cmdOutput = outputList;
                // Waits up to 30000 ms. The result is the process's exit code, -1000 if it did not
                // start, or -1001 on timeout.
                exitCode = InvokeCommand(cmd, args, true, OutputHandler, 30000);
                // Cleared after each call, so OutputHandler only has a list to fill while
                // ExecuteCommand holds the lock.
                cmdOutput = null;
                return exitCode;
            }
        }
        static List<string> cmdOutput;

        public static void OutputHandler(object sender, CommandLineProcess.OutputLineEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Text))
            {
                cmdOutput.Add(e.Text);
            }
        }

        /// <summary>
        /// switch between synchronous and asynchronous operation with output handler
        /// </summary>
        public static int InvokeCommand(
            string cmd,
            string args,
            bool waitForResult,
            CommandLineProcess.OutputLineEventHandler outputHandler)
        {
            // A timeout of -1 makes WaitOne wait without limit.
            return InvokeCommand(cmd, args, waitForResult, outputHandler, -1);
        }

        public static int InvokeCommand(
			string cmd,
			string args,
			bool waitForResult,
			CommandLineProcess.OutputLineEventHandler outputHandler,
			int timeoutMs)
        {
            BFCommandLineProcess cmdLine = new BFCommandLineProcess();

            cmdLine.Command = cmd;
            if (!string.IsNullOrEmpty(args))
                cmdLine.Arguments = args;

            // Subscribed before Start, so an early exit still sets completeEvent.
            if (waitForResult)
                cmdLine.Exited += new CommandLineProcess.ExitedEventHandler(CommandExited);

            if (outputHandler != null)
                cmdLine.OutputLine += outputHandler;

            if (!cmdLine.Start())
                return -1000;

            if (waitForResult)
            {
                // CommandExited sets this event when the process exits. If the timeout passes
                // first, the process is aborted and -1001 is returned.
                if (cmdLine.completeEvent.WaitOne(timeoutMs, false))
                    return cmdLine.ExitCode;
                else
                {
                    cmdLine.Abort();
                    return -1001;
                }
            }
            // Without waitForResult, the method returns 0 right after a successful start, with no
            // exit code.
            return 0;
        }

        private static void CommandExited(Object sender, CommandLineProcess.ExitedEventArgs e)
        {
            // sender is the BFCommandLineProcess that InvokeCommand subscribed, so each call waits
            // only on its own event.
            BFCommandLineProcess cmdLine = (BFCommandLineProcess)sender;
            cmdLine.exitCode = e.ExitCode;
            cmdLine.completeEvent.Set();
        }
    }

    /// <summary>
    /// Adds per-process storage for the exit code and a completion event. Being an AutoResetEvent,
    /// the event releases one waiter and then resets.
    /// </summary>
    public class BFCommandLineProcess : CommandLineProcess
    {
        public int bfId;
        public int exitCode;
        public ExitedEventHandler clientExitHandler;
        public AbortedEventHandler clientAbortHandler;
        // signals when the command has completed
        public AutoResetEvent completeEvent = new AutoResetEvent(false);
    }
}

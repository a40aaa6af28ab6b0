using System;
using System.ComponentModel;
using Win32Utils;
using log4net; 

namespace Win32Utils
{
    /// <summary>
    /// High Performance Timer (uses native win32 functionality)
    /// </summary>
    [Serializable]
    public class HiPerfTimer
    {
        private long startTime;
        private long stopTime;
        private static long freq;
        private static long progStart;

        /// <summary>
        /// Runs once, on first use of the type. If the frequency query fails, the type initializer
        /// throws, and every later use of HiPerfTimer fails with TypeInitializationException.
        /// </summary>
        static HiPerfTimer()
        {

            freq = 1;
            progStart = 0;

            // Get the frequency of the timer

            if (!NativeMethods.QueryPerformanceFrequency(out freq))

                throw new Win32Exception();
            // RunningUptimeMs counts from this moment, which is the first use of the class rather
            // than process start.
            NativeMethods.QueryPerformanceCounter(out progStart);


        }

        public void Start()
        {
            // Get the value at the start of the timer
            NativeMethods.QueryPerformanceCounter(out startTime);

        }

        public void Stop()
        {
            // Get the value at the end of the timer
            NativeMethods.QueryPerformanceCounter(out stopTime);
        }

        /// <summary>
        /// Returns the duration of the Timer (in seconds)
        /// </summary>
        public Double Duration
        {
            get
            {
                // Counter ticks divided by ticks per second. For example, 30,000 ticks at
                // 10,000,000 Hz gives 0.003 s. The double cast avoids integer division.
                return ((stopTime - startTime) / (Double)freq);

            }
        }

        /// <summary>
        /// Returns the (interim) split time since the timer was started.
        /// </summary>
        public Double TimerSplit
        {
            get
            {
                long value = 0;
                NativeMethods.QueryPerformanceCounter(out value);

                return ((value - startTime) / (Double)freq);
            }
        }

        /// <summary>
        /// 程序执行时间内
        /// </summary>
        /// <returns></returns>
        public static Double RunningUptimeMs()
        {
            long value = 0;
            NativeMethods.QueryPerformanceCounter(out value);
            // Scaled to milliseconds. For example, 5,000,000 ticks at 10,000,000 Hz gives 500 ms.
            return ((value - progStart) / (Double)freq) * 1000.0;
        }



    }
}

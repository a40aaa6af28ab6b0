/*
 * Holds per-trigger run statistics and state, filled from a host status snapshot passed to the
 * long constructor, from an XML element via Import, or live by timing calls. Live timing needs
 * UpdatedStatsOnTriggerFired and UpdateStatsOnRearm to alternate. Firing closes the previous cycle
 * and starts the execution timer, and rearming stops that timer and bumps the count that both
 * averages divide by. ClearStats zeroes the counters and sets the four minima to a large starting
 * value so the first sample replaces it. Export and Import round-trip statistics, state and status
 * bits as invariant-culture attributes, and Import then raises change notifications for bound
 * views.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;

using log4net;

using SELLELIN.valreNo.EditModel.EvriRoUtils;


namespace SELLELIN.valreNo.EditModel
{
        /// <summary>
        /// Statistics and state of a trigger.
        /// </summary>
    public class TriggerStatus : INotifyPropertyChanged, IXMLConvertable, IXMLExportable, ICloneable
    {
        /// <summary>
        /// Starting value for the minimum fields, large so the first Math.Min sample replaces it;
        /// until a sample arrives a minimum reads 1000000000 and is exported as such.
        /// </summary>
        public const int timeMinConst = 1000000000;
            //  the max should be 1.7e308 but not important
        private static readonly ILog systemLog = LogManager.GetLogger("SystemLog");

        /// <summary>
        /// Bit flags of the host status word; StatusBitsToState reads only Enabled, Faulted and
        /// ProcessingError, so the other bits are kept and exported but never change the derived
        /// state.
        /// </summary>
        public enum StatusBitsEnum: uint
        {
            Enabled = 0x00000001,
            InProcess = 0x00000002,
            Running = 0x00000004,
            Pending = 0x00000008,
            Suspended = 0x00002000,
            Faulted = 0x00004000,
            ProcessingError = 0x00008000
        }

        #region EventHandler2 support for INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties
        string triggerPath; public string TriggerPath { get { return triggerPath; } set { triggerPath = value; } }
        #endregion

        #region Fields
        /// <summary>
        /// Following are copied from HostStatusResponseSELLELIN.Status_TriggeInfo.
        /// </summary>
        private uint m_count;
        private uint m_ioErrors;
        private uint m_exeOverruns;
        private uint m_cycleOverruns;
        private double m_exeLast;
        private double m_exeAvg;
        private double m_exeMin;
        private double m_exeMax;
        private double m_cycleLast;
        private double m_cycleAvg;
        private double m_cycleMin;
        private double m_cycleMax;
        private double m_scanLast;
        private double m_scanAvg;
        private double m_scanMin;
        private double m_scanMax;
        private double m_ioLast;
        private double m_ioAvg;
        private double m_ioMin;
        private double m_ioMax;
        private string m_lastError;

        /// <summary>
        /// Copied from HostStatusResponseSELLELIN.Status_TriggeInfo.TriggStatus
        /// </summary>
        private uint statusBits;

        public static TriggerState StatusBitsToState(uint statusBits)
        {
            // A cleared Enabled bit wins over any fault bit: 0x4000 (Faulted alone) maps to
            // Stopped, while 0x4001 maps to Faulted.
            if ((statusBits & (uint)StatusBitsEnum.Enabled) == 0)
                return TriggerState.Stopped;
            // Either fault bit is enough; with Enabled set and neither fault bit, the state is
            // Running.
            if ((statusBits & (uint)(StatusBitsEnum.ProcessingError | StatusBitsEnum.Faulted)) != 0)
                return TriggerState.Faulted;
            return TriggerState.Running;

        }

        /// <summary>
        /// Both default to Stopped; m_state changes only in the bit-based constructor, Import and
        /// the State setter, desiredState only in Import and its setter.
        /// </summary>
        private TriggerState m_state = TriggerState.Stopped;
        private TriggerState desiredState = TriggerState.Stopped;

        /// <summary>
        /// Running sums behind the averages, which are recomputed as total divided by count on each
        /// sample; they are neither exported nor imported.
        /// </summary>
        private double m_cycleTotal;
        private double m_exeTotal;

        /// <summary>
        /// exeTimer spans one firing to the following rearm, cycleTimer one firing to the next;
        /// Clone copies these references, so a clone and its source share the same timers.
        /// </summary>
        private Win32Utils.HiPerfTimer exeTimer = new Win32Utils.HiPerfTimer();
        private Win32Utils.HiPerfTimer cycleTimer = new Win32Utils.HiPerfTimer();


        #endregion

        #region Constructors
        /// <summary>
        /// Starts empty with the minima at the starting value, so live timing can begin at once.
        /// </summary>
        public TriggerStatus()
        {
            ClearStats();
        }

        /// <summary>
        /// Takes a host snapshot as given and skips ClearStats, so the last error stays null, the
        /// running totals start at zero, the desired state stays Stopped, and the state is derived
        /// from the status bits.
        /// </summary>
        public TriggerStatus(
            string triggerPath,
            uint count,
            uint ioErrors,
            uint exeOverruns,
            uint cycleOverruns,
            double lastExe,
            double minExe,
            double maxExe,
            double avgExe,
            double lastCycle,
            double minCycle,
            double maxCycle,
            double avgCycle,
            double lastScan,
            double minScan,
            double maxScan,
            double avgScan,
            uint status,
            double lastIo, 
            double minIo,
            double maxIo,
            double avgIo
            )
        {
            this.triggerPath = triggerPath;
            m_count = count;
            m_ioErrors = ioErrors;
            m_exeOverruns = exeOverruns;
            m_cycleOverruns = cycleOverruns;
            m_exeLast = lastExe;
            m_exeMin = minExe;
            m_exeMax = maxExe;
            m_exeAvg = avgExe;
            m_cycleLast = lastCycle;
            m_cycleMin = minCycle;
            m_cycleMax = maxCycle;
            m_cycleAvg = avgCycle;
            m_scanAvg = avgScan;
            m_scanLast = lastScan;
            m_scanMax = maxScan;
            m_scanMin = minScan;
            statusBits = status;

            m_ioLast = lastIo;
            m_ioMax = maxIo;
            m_ioMin = minIo;
            m_ioAvg = avgIo;

            m_state = StatusBitsToState(statusBits);
        }

        /// <summary>
        /// ClearStats runs first so fields Import does not read, such as the last error and the
        /// running totals, start from their reset values.
        /// </summary>
        public TriggerStatus(XmlElement elem)
        {
            ClearStats();
            Import(elem);
        }

        #endregion

        #region Load/Save from/to XML
            /// <summary>
            /// Numbers are written with the invariant culture so a file written under a
            /// comma-decimal locale still parses in Import, and states are written as enum names
            /// for Enum.Parse; the last error and running totals are not written.
            /// </summary>
            public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem;

            elem = doc.CreateElement("TriggerStatus");
            elem.SetAttribute("TriggerPath", triggerPath);
            elem.SetAttribute("Count", m_count.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("IOErrors", m_ioErrors.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("ExeOverruns", m_exeOverruns.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("CycleOverruns", m_cycleOverruns.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("ExeLast", m_exeLast.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("ExeAvg", m_exeAvg.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("ExeMin", m_exeMin.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("ExeMax", m_exeMax.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("CycleLast", m_cycleLast.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("CycleAvg", m_cycleAvg.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("CycleMin", m_cycleMin.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("CycleMax", m_cycleMax.ToString(CultureInfo.InvariantCulture.NumberFormat)); 
            elem.SetAttribute("ScanLast", m_scanLast.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("ScanMin", m_scanMin.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("ScanMax", m_scanMax.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("ScanAvg", m_scanAvg.ToString(CultureInfo.InvariantCulture.NumberFormat));

            elem.SetAttribute("IoLast", m_ioLast.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("IoMin", m_ioMin.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("IoMax", m_ioMax.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("IoAvg", m_ioAvg.ToString(CultureInfo.InvariantCulture.NumberFormat));

            elem.SetAttribute("State", m_state.ToString());
            elem.SetAttribute("DesiredState", desiredState.ToString());
            elem.SetAttribute("StatusBits", statusBits.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }

        /// <summary>
        /// Required attributes go through Parse, so a missing one comes back as an empty string and
        /// throws; the Io attributes use TryParse and fall back to 0, so elements without them
        /// still load.
        /// </summary>
        public void Import(XmlElement elem)
        {
            triggerPath = elem.GetAttribute("TriggerPath");
            m_count = UInt32.Parse(elem.GetAttribute("Count"), CultureInfo.InvariantCulture);
            m_ioErrors = UInt32.Parse(elem.GetAttribute("IOErrors"), CultureInfo.InvariantCulture);
            m_exeOverruns = UInt32.Parse(elem.GetAttribute("ExeOverruns"), CultureInfo.InvariantCulture);
            m_cycleOverruns = UInt32.Parse(elem.GetAttribute("CycleOverruns"), CultureInfo.InvariantCulture);
            m_exeLast = Double.Parse(elem.GetAttribute("ExeLast"), CultureInfo.InvariantCulture);
            m_exeAvg = Double.Parse(elem.GetAttribute("ExeAvg"), CultureInfo.InvariantCulture);
            m_exeMin = Double.Parse(elem.GetAttribute("ExeMin"), CultureInfo.InvariantCulture);
            m_exeMax = Double.Parse(elem.GetAttribute("ExeMax"), CultureInfo.InvariantCulture);
            m_cycleLast = Double.Parse(elem.GetAttribute("CycleLast"), CultureInfo.InvariantCulture);
            m_cycleAvg = Double.Parse(elem.GetAttribute("CycleAvg"), CultureInfo.InvariantCulture);
            m_cycleMin = Double.Parse(elem.GetAttribute("CycleMin"), CultureInfo.InvariantCulture);
            m_cycleMax = Double.Parse(elem.GetAttribute("CycleMax"), CultureInfo.InvariantCulture);
            m_scanMax = Double.Parse(elem.GetAttribute("ScanMax"), CultureInfo.InvariantCulture);
            m_scanMin = Double.Parse(elem.GetAttribute("ScanMin"), CultureInfo.InvariantCulture);
            m_scanAvg = Double.Parse(elem.GetAttribute("ScanAvg"), CultureInfo.InvariantCulture);
            m_scanLast = Double.Parse(elem.GetAttribute("ScanLast"), CultureInfo.InvariantCulture);

            if (!Double.TryParse(elem.GetAttribute("IoMax"), NumberStyles.Float, CultureInfo.InvariantCulture, out m_ioMax))
                m_ioMax = 0;

            if (!Double.TryParse(elem.GetAttribute("IoMin"), NumberStyles.Float, CultureInfo.InvariantCulture, out m_ioMin))
                m_ioMin = 0;

            if (!Double.TryParse(elem.GetAttribute("IoAvg"), NumberStyles.Float, CultureInfo.InvariantCulture, out m_ioAvg))
                m_ioAvg = 0;

            if (!Double.TryParse(elem.GetAttribute("IoLast"), NumberStyles.Float, CultureInfo.InvariantCulture, out m_ioLast))
                m_ioLast = 0;

            // Enum.Parse expects the names Export writes; an unknown name throws.
            m_state = (TriggerState)Enum.Parse(typeof(TriggerState), elem.GetAttribute("State"));
            desiredState = (TriggerState)Enum.Parse(typeof(TriggerState), elem.GetAttribute("DesiredState"));
            statusBits = UInt32.Parse(elem.GetAttribute("StatusBits"), CultureInfo.InvariantCulture);

            // Notifications are raised after every field is assigned, so handlers see the fully
            // loaded values.
            OnPropertyChanged("TriggerPath");
            OnPropertyChanged("Count");
            OnPropertyChanged("IOErrors");
            OnPropertyChanged("ExeOverruns");
            OnPropertyChanged("CycleOverruns");
            OnPropertyChanged("LastExecution");
            OnPropertyChanged("AverageExecution");
            OnPropertyChanged("MinimumExecution");
            OnPropertyChanged("MaximumExecution");
            OnPropertyChanged("LastCycle");
            OnPropertyChanged("AverageCycle");
            OnPropertyChanged("MinimumCycle");
            OnPropertyChanged("MaximumCycle");
            OnPropertyChanged("LastScan");
            OnPropertyChanged("AverageScan");
            OnPropertyChanged("MinimumScan");
            OnPropertyChanged("MaximumScan");
            OnPropertyChanged("LastIo");
            OnPropertyChanged("AverageIo");
            OnPropertyChanged("MinimumIo");
            OnPropertyChanged("MaximumIo");

            OnPropertyChanged("State");
            OnPropertyChanged("StatusBits");
        }


        #endregion

        #region Function: ClearStats
        public void ClearStats()
        {
            // Locks on the instance, the same lock both timing methods take, so a reset cannot
            // interleave with a sample update.
            lock (this)
            {
                m_count = 0;
                m_cycleAvg = 0;
                m_cycleLast = 0;
                m_cycleMax = 0;
                // Minima start high rather than at 0, otherwise Math.Min would keep 0 forever.
                m_cycleMin = timeMinConst;    //  the max should be 1.7e308 but not important
                m_cycleOverruns = 0;
                m_exeAvg = 0;
                m_exeLast = 0;
                m_exeMax = 0;
                m_exeMin = timeMinConst;  //  the max should be 1.7e308 but not important
                m_scanAvg = 0;
                m_scanLast = 0;
                m_scanMax = 0;
                m_scanMin = timeMinConst;  //  the max should be 1.7e308 but not important

                m_ioAvg = 0;
                m_ioLast = 0;
                m_ioMax = 0;
                m_ioMin = timeMinConst;  //  the max should be 1.7e308 but not important

                m_exeOverruns = 0;
                m_ioErrors = 0;
                m_lastError = "";

                // Totals must be cleared along with the count, otherwise the next average would
                // divide old sums by a restarted count.
                m_cycleTotal = 0;
                m_exeTotal = 0;

               
            }
        }
        #endregion

        /// <summary>
        /// Trigger has just fired, so update any stats
        /// that occur at this time.
        /// </summary>
        public void UpdatedStatsOnTriggerFired()
        {
            lock (this)
            {
                // The first firing after a reset has no earlier firing to measure from, so it only
                // starts the timers. Example: fire at 0 s, rearm, fire at 0.5 s gives count 1,
                // last cycle 0.5 and average 0.5 / 1 = 0.5.
                if (m_count > 0)
                {
                    cycleTimer.Stop();
                    m_cycleLast = cycleTimer.Duration;
                    m_cycleMax = Math.Max(m_cycleMax, m_cycleLast);
                    m_cycleMin = Math.Min(m_cycleMin, m_cycleLast);
                    m_cycleTotal += m_cycleLast;
                    // m_count counts completed rearms, which equals the number of measured cycles
                    // when firing and rearming alternate.
                    m_cycleAvg = m_cycleTotal / m_count;
                }

                // Both timers restart on every firing, so the cycle timer runs to the next firing
                // and the execution timer to the following rearm.
                cycleTimer.Start();
                exeTimer.Start();
            }
        }

        /// <summary>
        /// Trigger has been rearmed (after host processing is done) so update
        /// any stats that occur at this time.
        /// </summary>
        /// <param name="exeLimit"></param>
        /// <param name="trig"></param>
        public void UpdateStatsOnRearm(TimeSpan exeLimit, Trigger trig)
        {
            lock (this)
            {
                exeTimer.Stop();
                // Counting happens at rearm, not at firing, so the execution average divides by
                // the number of completed executions.
                m_count++;
                // uint.MaxValue + 1 wraps to 0 in the default unchecked context; skipping 0 keeps
                // the divisor non-zero and stops the first-firing check in
                // UpdatedStatsOnTriggerFired from treating the object as reset.
                if (m_count == 0)   // wrap condition
                    m_count++;
                m_exeLast = exeTimer.Duration;
                m_exeMax = Math.Max(m_exeMax, m_exeLast);
                m_exeMin = Math.Min(m_exeMin, m_exeLast);
                m_exeTotal += m_exeLast;
                m_exeAvg = m_exeTotal / m_count;
                // A zero exeLimit disables the check, and durations are compared in seconds.
                // Example: a 10 ms limit with a last time of 0.0123 s counts one overrun and logs
                // last=12ms, because the cast to int truncates.
                if (exeLimit.Ticks != 0 && m_exeLast > exeLimit.TotalSeconds)
                {
                    m_exeOverruns++;
                    int avg = (int) (m_exeAvg*1000);
                    int max = (int) (m_exeMax*1000);
                    int last = (int) (m_exeLast*1000);

                    // trig is used only for its name in this message.
                    systemLog.Error("Exe timer overrun time=" + last + "ms for trigger " + trig.Name +
                                    ". avg=" + avg + "ms, max=" + max + "ms");
                }
            }
        }

        public uint Count { get { return m_count; } }
        /// <summary>
        /// Only the I/O error count, the scan figures and the last error have setters, and these
        /// raise no notification; execution and cycle figures change only through the timing
        /// methods, constructors, Import and ClearStats.
        /// </summary>
        public uint IOErrors { get { return m_ioErrors; } set { m_ioErrors = value; } }
        public uint ExeOverruns { get { return m_exeOverruns; } }
        public uint CycleOverruns { get { return m_cycleOverruns; } }

        public double LastExecution { get { return m_exeLast; } }
        public double AverageExecution { get { return m_exeAvg; } }
        public double MinimumExecution { get { return m_exeMin; } }
        public double MaximumExecution { get { return m_exeMax; } }

        public double LastCycle { get { return m_cycleLast; } }
        public double AverageCycle { get { return m_cycleAvg; } }
        public double MinimumCycle { get { return m_cycleMin; } }
        public double MaximumCycle { get { return m_cycleMax; } }

        public double LastScan { get { return m_scanLast; } set { m_scanLast = value; } }
        public double AverageScan { get { return m_scanAvg; } set { m_scanAvg = value; } }
        public double MinimumScan { get { return m_scanMin; } set { m_scanMin = value; } }
        public double MaximumScan { get { return m_scanMax; } set { m_scanMax = value; } }

        public double LastIo { get { return m_ioLast; } }
        public double AverageIo { get { return m_ioAvg; } }
        public double MinimumIo { get { return m_ioMin; } }
        public double MaximumIo { get { return m_ioMax; } }

        public string LastError { get { return m_lastError; } set { m_lastError = value; } }
        /// <summary>
        /// The State and DesiredState setters raise PropertyChanged so bound views refresh.
        /// </summary>
        public TriggerState State { get { return m_state; } 
            set { 
                m_state = value;
                OnPropertyChanged("State");
                }  
         }

        public TriggerState DesiredState { get { return desiredState; }
            set
            {
                desiredState = value;
                OnPropertyChanged("DesiredState");
            }
                      
        }
        public uint StatusBits { get { return statusBits; } }

        /// <summary>
        /// Utility function for INotifyPropertyChanged...
        /// </summary>
        /// <param name="propName"></param>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propName = null)
        {
            // Copying the handler to a local first means an unsubscribe on another thread between
            // the null check and the call cannot leave a null delegate to invoke.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propName));
        }

        #region ICloneable support
        /// <summary>
        /// MemberwiseClone is shallow: numeric fields are copied, while the timers and the
        /// PropertyChanged subscribers are shared with the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
        #endregion   
    }
}

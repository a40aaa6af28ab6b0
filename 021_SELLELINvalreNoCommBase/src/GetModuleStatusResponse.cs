/*
 * Response carrying CPU, memory, disk, uptime and clock readings, tagged with
 * CommandStatus.GotModuleStatus. Export writes every figure as an attribute, numbers in invariant
 * culture. The XML constructor parses them back. CurrentTime is always exported as ticks, but it
 * can be imported either as ticks or as text.
 */
using System;
using System.Globalization;

namespace SELLELIN.valreNo.CommBase
{
    public class GetModuleStatusResponse : CommandResponse
    {
        public static int MAX_DT_SIZE = 64;

        public int PercentCPU;
        public int FreeMemory;
        public int TotalMemory;
        public int FreeDiskSpace;
        public int TotalDiskSpace;
        public TimeSpan Uptime;
        public DateTime CurrentTime;

        /// <summary>
        /// The status is fixed by the base call, so callers supply only the command id and
        /// readings.
        /// </summary>
        public GetModuleStatusResponse(int cmdId, int percentCPU, int freeMemory, int totalMemory, int freeDiskSpace, int totalDiskSpace,
            TimeSpan uptime, DateTime currentTime) : base(cmdId, CommandStatus.GotModuleStatus)
        {
            this.PercentCPU = percentCPU;
            this.FreeMemory = freeMemory;
            this.TotalMemory = totalMemory;
            this.FreeDiskSpace = freeDiskSpace;
            this.TotalDiskSpace = totalDiskSpace;
            this.Uptime = uptime;
            this.CurrentTime = currentTime;
        }

        public GetModuleStatusResponse(SELLELIN.Tools.IXmlElement elem) : base(elem)
        {
            // Invariant culture keeps parsing consistent with the invariant formatting Export
            // uses, whatever the host's regional settings.
            PercentCPU = Int32.Parse(elem.GetAttribute("PercentCPU"), System.Globalization.CultureInfo.InvariantCulture);
            FreeMemory = Int32.Parse(elem.GetAttribute("FreeMemory"), System.Globalization.CultureInfo.InvariantCulture);
            TotalMemory = Int32.Parse(elem.GetAttribute("TotalMemory"), System.Globalization.CultureInfo.InvariantCulture);
            FreeDiskSpace = Int32.Parse(elem.GetAttribute("FreeDiskSpace"), System.Globalization.CultureInfo.InvariantCulture);
            TotalDiskSpace = Int32.Parse(elem.GetAttribute("TotalDiskSpace"), System.Globalization.CultureInfo.InvariantCulture);
            // Export writes TimeSpan.ToString's default form, e.g. "1.02:03:04" for one day, two
            // hours, three minutes and four seconds, which TimeSpan.Parse reads back.
            Uptime = TimeSpan.Parse(elem.GetAttribute("Uptime"));

            // When this flag is exactly "1", CurrentTime is parsed as invariant date text; any
            // other value, or none, takes the ticks branch.
            string altCurrentTimeFormat = elem.GetAttribute("AltCurrentTimeFormat");
            if (altCurrentTimeFormat == "1")
            {
                CurrentTime = DateTime.Parse(elem.GetAttribute("CurrentTime"), System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                // Ticks restore the exact instant, including fractions of a second, but not the
                // DateTimeKind, which comes back Unspecified.
                CurrentTime = new DateTime(Int64.Parse(elem.GetAttribute("CurrentTime"), System.Globalization.CultureInfo.InvariantCulture));
            }

        }

        public override SELLELIN.Tools.IXmlElement Export(SELLELIN.Tools.IXmlDocument doc)
        {
            SELLELIN.Tools.IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetModuleStatusResponse");
            elem.SetAttribute("PercentCPU", PercentCPU.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("FreeMemory", FreeMemory.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("TotalMemory", TotalMemory.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("FreeDiskSpace", FreeDiskSpace.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("TotalDiskSpace", TotalDiskSpace.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("Uptime", Uptime.ToString());
            // Export never writes AltCurrentTimeFormat, so XML produced here is always read back
            // through the ticks branch.
            elem.SetAttribute("CurrentTime", CurrentTime.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }
    }
}

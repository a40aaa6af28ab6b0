/*
 * Reports a machine's CPU load, free and total memory, free and total disk space, uptime and
 * current time, and converts these to and from XML attributes. The XML constructor reads back the
 * same attribute names that Export writes. A missing or malformed number makes int.Parse or
 * long.Parse throw instead of falling back to a default.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Response to GetModuleStatusCommand.
    /// </summary>
    public class GetModuleStatusResponse : CommandResponse
    {
        /// <summary>
        /// These are public fields, so callers can change the values after construction; the units
        /// are whatever the producer supplied, since nothing here converts them.
        /// </summary>
        public int PercentCPU;
        public int FreeMemory;
        public int TotalMemory;
        public int FreeDiskSpace;
        public int TotalDiskSpace;
        public TimeSpan Uptime;
        public DateTime CurrentTime;

        /// <summary>
        /// The status code is GotModuleStatus.
        /// </summary>
        public GetModuleStatusResponse(int cmdId, int percentCPU, int freeMemory, int totalMemory, int freeDiskSpace, int totalDiskSpace, TimeSpan uptime, DateTime currentTime)
            : base(cmdId, CommandStatus.GotModuleStatus)
        {
            this.PercentCPU = percentCPU;
            this.FreeMemory = freeMemory;
            this.TotalMemory = totalMemory;
            this.FreeDiskSpace = freeDiskSpace;
            this.TotalDiskSpace = totalDiskSpace;
            this.Uptime = uptime;
            this.CurrentTime = currentTime;
        }

        public GetModuleStatusResponse(XmlElement elem)
            : base(elem)
        {

            this.PercentCPU = int.Parse(elem.GetAttribute("PercentCPU"), CultureInfo.InvariantCulture);
            this.FreeMemory = int.Parse(elem.GetAttribute("FreeMemory"), CultureInfo.InvariantCulture);
            this.TotalMemory = int.Parse(elem.GetAttribute("TotalMemory"), CultureInfo.InvariantCulture);
            this.FreeDiskSpace = int.Parse(elem.GetAttribute("FreeDiskSpace"), CultureInfo.InvariantCulture);
            this.TotalDiskSpace = int.Parse(elem.GetAttribute("TotalDiskSpace"), CultureInfo.InvariantCulture);
            // Uptime travels in TimeSpan's default text form, so 1 day, 2 h, 3 min and 4 s is
            // written as "1.02:03:04" and parsed back.
            this.Uptime = TimeSpan.Parse(elem.GetAttribute("Uptime"));
            // CurrentTime travels as a tick count, so the exact instant survives the round trip,
            // but the rebuilt DateTime has Kind Unspecified whatever Kind it had when exported.
            this.CurrentTime = new DateTime(long.Parse(elem.GetAttribute("CurrentTime"), CultureInfo.InvariantCulture));
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetModuleStatusResponse");
            elem.SetAttribute("PercentCPU", this.PercentCPU.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("FreeMemory", FreeMemory.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("TotalMemory", TotalMemory.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("FreeDiskSpace", FreeDiskSpace.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("TotalDiskSpace", TotalDiskSpace.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("Uptime", Uptime.ToString());
            elem.SetAttribute("CurrentTime", CurrentTime.Ticks.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }
    }
}

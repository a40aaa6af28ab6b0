/*
 * Carries a change to the time settings: time-sync settings, time zone, a DST auto-update flag and
 * an optional new local time. The command round-trips through XML and writes the local time only
 * when SetLocalTime is true. CheckPermissions requires the ADMIN permission. Execute audit-logs
 * the sync-setting differences and then assigns only TimeSyncSettings to the config. MustRestart
 * reports whether the time zone or the DST flag differ from the old values.
 */
using System;
using System.Globalization;
using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class EditTimeSettingsCommand : SettingsCommand
    {
        public TimeSyncSettings TimeSyncSettings;
        public string TimeZone;
        public DateTime NewLocalTime;
        public bool SetLocalTime;
        public bool AutoUpdateDST;
        public bool RequiresRestart;

        public static readonly TimeSpan ExecuteTime = TimeSpan.FromMinutes(3);
        public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(5);

        public override bool SaveState { get { return true; } }
        public override bool NotifyAllClients { get { return true; } }

        /// <summary>
        /// This constructor turns SetLocalTime on. The other constructor leaves NewLocalTime at its
        /// default, so no NewLocalTime element is exported. RequiresRestart stays false in both.
        /// </summary>
        public EditTimeSettingsCommand(TimeSyncSettings settings, string timeZone, bool autoUpdateDST, DateTime newLocalTime)
        {
            TimeSyncSettings = settings;
            TimeZone = timeZone;
            NewLocalTime = newLocalTime;
            SetLocalTime = true;
            AutoUpdateDST = autoUpdateDST;
        }

        public EditTimeSettingsCommand(TimeSyncSettings settings, string timeZone, bool autoUpdateDST)
        {
            TimeSyncSettings = settings;
            TimeZone = timeZone;
            SetLocalTime = false;
            AutoUpdateDST = autoUpdateDST;
        }

        /// <summary>
        /// Instantiate from an XMlElement
        /// </summary>
        /// <param name="elem">to read from</param>
        public EditTimeSettingsCommand(IXmlElement elem)
            : base(elem)
        {
            TimeSyncSettings = new TimeSyncSettings(elem.SelectSingleNode("TimeSynch") as IXmlElement);
            TimeZone = elem.GetAttribute("TimeZone");
            // bool.Parse throws when these attributes are absent or are not boolean text, whereas
            // RequiresRestart uses TryParse, so a missing attribute there simply yields false.
            SetLocalTime = bool.Parse(elem.GetAttribute("SetLocalTime"));
            AutoUpdateDST = bool.Parse(elem.GetAttribute("AutoUpdateDST"));
            bool.TryParse(elem.GetAttribute("RequiresRestart"), out RequiresRestart);
            if (SetLocalTime)
            {
                IXmlElement NewLocalTimeElem = elem.SelectSingleNode("NewLocalTime") as IXmlElement;
                int year = int.Parse(NewLocalTimeElem.GetAttribute("Year"), CultureInfo.InvariantCulture);
                int month = int.Parse(NewLocalTimeElem.GetAttribute("Month"), CultureInfo.InvariantCulture);
                int day = int.Parse(NewLocalTimeElem.GetAttribute("Day"), CultureInfo.InvariantCulture);
                int hour = int.Parse(NewLocalTimeElem.GetAttribute("Hour"), CultureInfo.InvariantCulture);
                int minute = int.Parse(NewLocalTimeElem.GetAttribute("Minute"), CultureInfo.InvariantCulture);
                int second = int.Parse(NewLocalTimeElem.GetAttribute("Second"), CultureInfo.InvariantCulture);

                // Only whole seconds are restored, for example 12:30:45.678 exports as second 45
                // and reloads as 12:30:45. An impossible date such as February 30 makes the
                // DateTime constructor throw.
                NewLocalTime = new DateTime(year, month, day, hour, minute, second);
            }
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "EditTimeSettingsCommand");
            elem.SetAttribute("TimeZone", TimeZone);
            // bool.ToString writes "True" or "False", which bool.Parse reads back in the
            // constructor.
            elem.SetAttribute("SetLocalTime", SetLocalTime.ToString());
            elem.SetAttribute("AutoUpdateDST", AutoUpdateDST.ToString());
            elem.SetAttribute("RequiresRestart", RequiresRestart.ToString());
            elem.AppendChild(TimeSyncSettings.Export(doc));
            if (SetLocalTime)
            {
                IXmlElement NewLocalTimeElem = doc.CreateElement("NewLocalTime");
                NewLocalTimeElem.SetAttribute("Year", NewLocalTime.Year.ToString(CultureInfo.InvariantCulture.NumberFormat));
                NewLocalTimeElem.SetAttribute("Month", NewLocalTime.Month.ToString(CultureInfo.InvariantCulture.NumberFormat));
                NewLocalTimeElem.SetAttribute("Day", NewLocalTime.Day.ToString(CultureInfo.InvariantCulture.NumberFormat));
                NewLocalTimeElem.SetAttribute("Hour", NewLocalTime.Hour.ToString(CultureInfo.InvariantCulture.NumberFormat));
                NewLocalTimeElem.SetAttribute("Minute", NewLocalTime.Minute.ToString(CultureInfo.InvariantCulture.NumberFormat));
                NewLocalTimeElem.SetAttribute("Second", NewLocalTime.Second.ToString(CultureInfo.InvariantCulture.NumberFormat));
                elem.AppendChild(NewLocalTimeElem);
            }
            return elem;
        }

        /// <summary>
        /// The time zones are compared as case-sensitive strings, for example the same zone with
        /// the DST flag flipped returns true.
        /// </summary>
        public bool MustRestart(string oldTimeZone, bool oldAutoUpdateDST)
        {
            if (this.TimeZone != oldTimeZone)
                return true;

            if (this.AutoUpdateDST != oldAutoUpdateDST)
                return true;

            return false;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }

        public override CommandResponse Execute(string username, ConfigBase cfg)
        {
            // Compares the config's current sync settings with the new ones; an empty change list
            // writes no audit entry.
            String changeList = GenerateAuditLogChanges(cfg.TimeSyncSettings, TimeSyncSettings);
            if (!String.IsNullOrEmpty(changeList))
                AuditLog(username + " edited time sync settings: " + changeList);
            cfg.TimeSyncSettings = TimeSyncSettings;
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }

        public override string GetAuditMessage(string username)
        {
            return username + " changed time settings";
        }
    }
}

/*
 * Carries new time synchronisation settings plus a time zone, a daylight-saving flag and,
 * optionally, a new local clock time, serialised to and from XML. The constructor used decides
 * SetLocalTime, and that flag decides whether a NewLocalTime child is written and read back, so
 * sender and reader must agree on it. Execute writes an audit entry listing what changed, then
 * assigns the carried TimeSyncSettings to the model; it does not touch the time zone, DST flag or
 * local time. Only ADMIN users pass the check, and SaveState and NotifyAllClients both report
 * true.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using System.Globalization;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class EditTimeSettingsCommand : SettingsCommand
    {
        // How much time the server waits for sending us the setutc response.
        public static readonly TimeSpan ExecuteTime = TimeSpan.FromMinutes(1.5);

        public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(5);

        protected readonly TimeSyncSettings TimeSyncSettings;
        protected readonly string TimeZone;
        /// <summary>
        /// Left at default(DateTime) when SetLocalTime is false, and in that case neither exported
        /// nor read.
        /// </summary>
        protected DateTime NewLocalTime;
        protected readonly bool SetLocalTime;
        protected readonly bool AutoUpdateDst;

        /// <summary>
        /// Flag to indicate whether or not a restart is required.
        /// </summary>
        public bool RequiresRestart;

        /// <summary>
        /// Do we save the settings?
        /// </summary>
        public override bool SaveState
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Do we notify all clients?
        /// </summary>
        
        public override bool NotifyAllClients
        {
            get
            {
                return true;
            }
        }

        public EditTimeSettingsCommand(TimeSyncSettings settings, string timeZone, bool autoUpdateDst, DateTime newLocalTime)
        {
            this.TimeSyncSettings = settings;

            this.TimeZone = timeZone;
            this.NewLocalTime = newLocalTime;
            // Only this overload sets SetLocalTime, which makes Export add the NewLocalTime
            // element.
            this.SetLocalTime = true;
            this.AutoUpdateDst = autoUpdateDst;
        }

        public EditTimeSettingsCommand(TimeSyncSettings settings, string timeZone, bool autoUpdateDst)
        {
            this.TimeSyncSettings = settings;
            this.TimeZone = timeZone;
            // NewLocalTime keeps its default here, and with SetLocalTime false it is never
            // written.
            this.SetLocalTime = false;
            this.AutoUpdateDst = autoUpdateDst;
        }

        public EditTimeSettingsCommand(XmlElement elem) :
            base(elem)
        {
            this.TimeSyncSettings = new TimeSyncSettings((XmlElement)elem.SelectSingleNode("TimeSynch"));
            this.TimeZone = elem.GetAttribute("TimeZone");
            // Boolean.Parse throws on a missing or non-boolean attribute, so SetLocalTime and
            // AutoUpdateDST must be present, as Export always writes them.
            this.SetLocalTime = Boolean.Parse(elem.GetAttribute("SetLocalTime"));
            this.AutoUpdateDst = Boolean.Parse(elem.GetAttribute("AutoUpdateDST"));
            // RequiresRestart is optional: TryParse leaves it false when the attribute is absent
            // or is not a boolean string.
            Boolean.TryParse(elem.GetAttribute("RequiresRestart"), out RequiresRestart);

            if (this.SetLocalTime)
            {
                XmlElement newTimeElem = (XmlElement)elem.SelectSingleNode("NewLocalTime");
                int year = Int32.Parse(newTimeElem.GetAttribute("Year"), CultureInfo.InvariantCulture);
                int month = Int32.Parse(newTimeElem.GetAttribute("Month"), CultureInfo.InvariantCulture);
                int day = Int32.Parse(newTimeElem.GetAttribute("Day"), CultureInfo.InvariantCulture);
                int hour = Int32.Parse(newTimeElem.GetAttribute("Hour"), CultureInfo.InvariantCulture);
                int minute = Int32.Parse(newTimeElem.GetAttribute("Minute"), CultureInfo.InvariantCulture);
                int second = Int32.Parse(newTimeElem.GetAttribute("Second"), CultureInfo.InvariantCulture);
                // Six invariant-culture integers rebuild the time at one-second resolution with an
                // unspecified DateTimeKind, so milliseconds and the sender's kind are lost; an
                // out-of-range part such as a Month of 13 makes the DateTime constructor throw.
                this.NewLocalTime = new DateTime(year, month, day, hour, minute, second);
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement cmd = base.Export(doc);
            cmd.SetAttribute("Type", "EditTimeSettingsCommand");
            cmd.SetAttribute("TimeZone", this.TimeZone);
            cmd.SetAttribute("SetLocalTime", this.SetLocalTime.ToString());
            cmd.SetAttribute("AutoUpdateDST", this.AutoUpdateDst.ToString());
            cmd.SetAttribute("RequiresRestart", this.RequiresRestart.ToString());
            cmd.AppendChild(this.TimeSyncSettings.Export(doc));
            if (this.SetLocalTime)
            {
                XmlElement newTimeElem = doc.CreateElement("NewLocalTime");
                // Each component is written separately with invariant digits so the reading side's
                // Int32.Parse with InvariantCulture accepts it whatever either machine's locale
                // is.
                newTimeElem.SetAttribute("Year", this.NewLocalTime.Year.ToString(CultureInfo.InvariantCulture.NumberFormat));
                newTimeElem.SetAttribute("Month", this.NewLocalTime.Month.ToString(CultureInfo.InvariantCulture.NumberFormat));
                newTimeElem.SetAttribute("Day", this.NewLocalTime.Day.ToString(CultureInfo.InvariantCulture.NumberFormat));
                newTimeElem.SetAttribute("Hour", this.NewLocalTime.Hour.ToString(CultureInfo.InvariantCulture.NumberFormat));
                newTimeElem.SetAttribute("Minute", this.NewLocalTime.Minute.ToString(CultureInfo.InvariantCulture.NumberFormat));
                newTimeElem.SetAttribute("Second", this.NewLocalTime.Second.ToString(CultureInfo.InvariantCulture.NumberFormat));
                cmd.AppendChild(newTimeElem);
            }
            return cmd;
        }

        public bool MustRestart(string oldTimeZone, bool oldAutoUpdateDst)
        {
            return false;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }

        public override CommandResponse Execute(string username, Config config)
        {
            // Compares the model's current settings with the incoming ones; a null or empty result
            // means nothing changed, so an unchanged save leaves no audit line.
            var changes = EditCommand.GenerateAuditLogChanges(config.TimeSyncSettings, this.TimeSyncSettings);
            if (!string.IsNullOrEmpty(changes))
            {
                SysAuditLog(username + " edited time sync settings: " + changes);
            }
            // Assigned only after the comparison, so the audit text contrasts the old values with
            // the new ones.
            config.TimeSyncSettings = this.TimeSyncSettings;
            // Response is success
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }


        public override string GetAuditMessage(string username)
		{
			return username + " changed time settings";
		}
    }
}

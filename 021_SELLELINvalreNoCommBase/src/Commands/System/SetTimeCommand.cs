/*
 * Command that changes the appliance's time zone and daylight-saving auto-update flag, and may
 * also set the local clock. One constructor supplies a new clock value; the other changes only
 * zone and flag. The XML constructor and Export form a matched pair over the same attribute names,
 * plus an optional NewLocalTime child. MustRestart drives WillRequireRestart by comparing each new
 * setting with its old value.
 */
using System;
using SELLELIN.Tools;
using System.Globalization;

namespace SELLELIN.valreNo.CommBase.Commands.System
{
    public class SetTimeCommand : SettingsCommand
    {
        /// <summary>
        /// Old values are kept beside the new ones so MustRestart can tell whether anything
        /// changed.
        /// </summary>
        public string OldTimeZone;
        public string TimeZone;
        public DateTime NewLocalTime;
        public bool SetLocalTime;
        public bool OldAutoUpdateDST;
        public bool AutoUpdateDST;
        /// <summary>
        /// Neither public constructor sets this, so it stays false unless read from XML.
        /// </summary>
        public bool RequiresRestart;

        public static readonly TimeSpan ExecuteTime = TimeSpan.FromMinutes(3);
        public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(5);

        override public string URL { get { return "/runtime/appliance/settime"; } }
        override public int HTTPMethod { get { return 2; } }

        /// <summary>
        /// Returns 3 when MustRestart is true and 0 otherwise; the config argument is not
        /// consulted.
        /// </summary>
        override public int WillRequireRestart(ConfigBase config)
        {
            if (MustRestart())
            {
                return 3;
            }
            else
            {
                return 0;
            }
        }

        override public bool SaveState { get { return true; } }
        override public bool NotifyAllClients { get { return true; } }

        /// <summary>
        /// Should only be called by the system clock sync thread - sets to local clock.
        /// </summary>
        public SetTimeCommand(String oldTimeZone, String timeZone, bool oldAutoUpdateDST, bool autoUpdateDST, DateTime newLocalTime)
            : base()
        {
            OldTimeZone = oldTimeZone;
            TimeZone = timeZone;
            NewLocalTime = newLocalTime;
            SetLocalTime = true;
            OldAutoUpdateDST = oldAutoUpdateDST;
            AutoUpdateDST = autoUpdateDST;
        }

        /// <summary>
        /// Called when user requests changes from edit time settings dialog.
        /// </summary>
        public SetTimeCommand(String oldTimeZone, String timeZone, bool oldAutoUpdateDST, bool autoUpdateDST)
            : base()
        {
            OldTimeZone = oldTimeZone;
            TimeZone = timeZone;
            // NewLocalTime keeps its default value here, and Export writes no NewLocalTime child
            // because SetLocalTime is false.
            SetLocalTime = false;
            OldAutoUpdateDST = oldAutoUpdateDST;
            AutoUpdateDST = autoUpdateDST;
        }

        public SetTimeCommand(IXmlElement elem)
            : base(elem)
        {
            OldTimeZone = elem.GetAttribute("OldTimeZone");
            TimeZone = elem.GetAttribute("TimeZone");
            // bool.Parse throws if any of these three attributes is missing or not "True"/"False"
            // (any case).
            SetLocalTime = bool.Parse(elem.GetAttribute("SetLocalTime"));
            OldAutoUpdateDST = bool.Parse(elem.GetAttribute("OldAutoUpdateDST"));
            AutoUpdateDST = bool.Parse(elem.GetAttribute("AutoUpdateDST"));
            // TryParse is used instead so that a missing or malformed RequiresRestart attribute
            // yields false rather than throwing.
            bool.TryParse(elem.GetAttribute("RequiresRestart"), out RequiresRestart);
            
            if (SetLocalTime)
            {            
                // The child element is read only when SetLocalTime is true, matching Export, which
                // writes it only in that case.
                IXmlElement localTimeElem = (IXmlElement)elem.SelectSingleNode("NewLocalTime");
                int year = Int32.Parse(localTimeElem.GetAttribute("Year"), CultureInfo.InvariantCulture);
                int month = Int32.Parse(localTimeElem.GetAttribute("Month"), CultureInfo.InvariantCulture);
                int day = Int32.Parse(localTimeElem.GetAttribute("Day"), CultureInfo.InvariantCulture);
                int hour = Int32.Parse(localTimeElem.GetAttribute("Hour"), CultureInfo.InvariantCulture);
                int min = Int32.Parse(localTimeElem.GetAttribute("Minute"), CultureInfo.InvariantCulture);
                int sec = Int32.Parse(localTimeElem.GetAttribute("Second"), CultureInfo.InvariantCulture);
                // Only whole seconds survive the round trip, and the rebuilt value has
                // DateTimeKind.Unspecified; 10:15:30.750 comes back as 10:15:30.
                NewLocalTime = new DateTime(year, month, day, hour, min, sec);
            }
        }

        override public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "SetTimeCommand");
            elem.SetAttribute("OldTimeZone", OldTimeZone);
            elem.SetAttribute("TimeZone", TimeZone);
            // bool.ToString writes "True" or "False", which bool.Parse in the XML constructor
            // reads back.
            elem.SetAttribute("SetLocalTime", SetLocalTime.ToString());
            elem.SetAttribute("OldAutoUpdateDST", OldAutoUpdateDST.ToString());
            elem.SetAttribute("AutoUpdateDST", AutoUpdateDST.ToString());
            elem.SetAttribute("RequiresRestart", RequiresRestart.ToString());
            if (SetLocalTime)
            {
                IXmlElement localTimeElem = doc.CreateElement("NewLocalTime");
                // Invariant formatting keeps the digits matching the invariant-culture Int32.Parse
                // on import.
                localTimeElem.SetAttribute("Year", NewLocalTime.Year.ToString(CultureInfo.InvariantCulture.NumberFormat));
                localTimeElem.SetAttribute("Month", NewLocalTime.Month.ToString(CultureInfo.InvariantCulture.NumberFormat));
                localTimeElem.SetAttribute("Day", NewLocalTime.Day.ToString(CultureInfo.InvariantCulture.NumberFormat));
                localTimeElem.SetAttribute("Hour", NewLocalTime.Hour.ToString(CultureInfo.InvariantCulture.NumberFormat));
                localTimeElem.SetAttribute("Minute", NewLocalTime.Minute.ToString(CultureInfo.InvariantCulture.NumberFormat));
                localTimeElem.SetAttribute("Second", NewLocalTime.Second.ToString(CultureInfo.InvariantCulture.NumberFormat));
                elem.AppendChild(localTimeElem);
            }
            return elem;
        }

        /// <summary>
        /// C# string != compares by value. Example: zone "A" to "A" with the flag going from false
        /// to true returns true; unchanged zone and flag returns false.
        /// </summary>
        public bool MustRestart()
        {
            if (this.TimeZone != this.OldTimeZone)
            {
                return true;
            }

            if (this.AutoUpdateDST != this.OldAutoUpdateDST)
            {
                return true;
            }

            return false;
        }

        override public bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // Only users holding the ADMIN permission may run this command.
            return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
        }

        public override string GetAuditMessage(string username)
        {
            return username + " changed time settings";
        }
    }
}

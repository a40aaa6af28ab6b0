/*
 * Holds a set of numeric, boolean and string limits and settings, each starting from a built-in
 * default, and can replace any of them from the attributes of a single XML element. The XML
 * constructor overwrites only the attributes that are present and non-empty, and Export writes
 * every value back as an attribute. ProjectExceedsMaxLimits uses the shared static Instance to
 * check whether adding a project's objects would go past the project, adapter, endpoint, trigger,
 * map or path maximums. GetSystemLimit looks up a value by name. The controller-limit methods
 * combine XML overrides with a product code that the caller supplies through SetProductCode.
 */
using System;
using System.Xml;
using log4net;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Visitors;
using System.Globalization;
namespace SELLELIN.valreNo.EditModel
{
	/// <summary>
	/// SystemLimits - used to enforce some maximum limits on number of objects
	///
	/// This class contains the maximum number of projects, adapters, endpoints,
	/// triggers, maps, and paths that the system will allow.
	/// </summary>
	public class SystemLimits : IXMLExportable
	{
		/// <summary>
		/// Computed once when the type is first initialized; only the file name is fixed here, and
		/// Util.MakePath decides the rest of the path.
		/// </summary>
		public static readonly string LIMIT_PATH = Util.MakePath("SystemLimits.xml");
		/// <summary>
		/// Shared instance read by the static ProjectExceedsMaxLimits; it is not assigned in this
		/// class, so it must be set before that method runs or the call fails with a
		/// NullReferenceException.
		/// </summary>
		public static SystemLimits Instance;

		/// <summary>
		/// Each initializer here is the value kept when the XML constructor finds no attribute, or
		/// an empty one, for that setting; the default constructor keeps all of them as they are.
		/// </summary>
		public int MaxProjects = 8;
		public int MaxAdapters = 16;
		public int MaxEndpoints = 25;
		public int MaxTriggers = 25;
		public int MaxMaps = 25;
		public int MaxPaths = 25;
		public int MssqlMaxPoolSize = 100;
		public int OracleMaxPoolSize = 100;
		public int PostgreSqlMaxPoolSize = 100;
		public int DB2MaxPoolSize = 100;
		public int iDB2MaxPoolSize = 100;
		public int zDB2MaxPoolSize = 100;
		public bool AllowResetAdminAccount = true;
		/// <summary>
		/// Fields without an initializer start at the language default, so this one and the other
		/// bare int and bool fields begin as 0 or false.
		/// </summary>
		public int MinYFClientPoolSize;
		public int MaxYFClientPoolSize = 10;
		public int MinEndpointRetryDelay = 100;
		/// <summary>
		/// The only long setting, and it is read with long.Parse. 1073741824 is 1024 × 1024 × 1024,
		/// which is past what the int fields around it can hold.
		/// </summary>
		public long ReservedDiskSpace = 1073741824;
		/// <summary>
		/// Evaluates to 52,428,800; it is an int, so an XML value above 2,147,483,647 makes
		/// int.Parse throw an OverflowException.
		/// </summary>
		public int MinMemoryBytes = 50 * 1024 * 1024;
		/// <summary>
		/// Stored as a fraction (0.10), not as a whole number of percent; the XML value is parsed
		/// with the invariant culture, so it needs a period as the decimal separator, as in "0.1".
		/// </summary>
		public double SuspendMemoryPercent = .10;
		public double RunMemoryPercent = .15;
        public int SystemInfoDisplayRate = 60;
        public int SupervisoryControllerInfoDisplayRate = 60;
		public int MaxMapConnectionWarnings = 10;
		public int MaxStatusTags = 10;
		public bool StartTriggerWithoutMessagePath;
		public int MaxStoredProcStringLength = 256;
		public int FirstSFQNotification;
		public bool ShowPowerMode;
		public bool ShowVersionInfo;
		public bool AllowEmptyXMLValues = true;
		public bool AllowXMLEditing;
		public int MaxWhereAndOrderByClauses = 6;
		public int MaxSFQMBSize = 200;
		/// <summary>
		/// Public backing field for MaxNameLength; both the field and the property read and write
		/// the same value, and the XML constructor writes the field directly.
		/// </summary>
		public int m_maxNameLength = 50;
		public int MinTriggerScanPeriod = 250;
		public bool AllowNullsInSelect = true;
		public bool ResetJVM = true;
		public bool EnableSTSLED;
		public bool UseLoggerOpt = true;
		public int GetAppenderTO = 300;
		public int RetryDelay = 30000;
		public int iDB2CleanupPooledConnectMult = 20;
        public int ShutdownDelay = 30;
        /// <summary>
        /// Private; the XML constructor is the only place shown that assigns it, and it always sets
        /// LimitedControllersOverride in the same step.
        /// </summary>
        private bool LimitedControllers;
        /// <summary>
        /// True only when the XML element carried a LimitedControllers attribute; it makes
        /// IsControllersLimited ignore the product code.
        /// </summary>
        private bool LimitedControllersOverride;
        /// <summary>
        /// Default limit of 10, used when neither an XML override nor a matching product code
        /// applies; ControllerLimitOverride works for it the same way LimitedControllersOverride
        /// works for the flag.
        /// </summary>
        private int ControllerLimit = 10;
        private bool ControllerLimitOverride;
        public bool ControlCompactLogixOnly;
        public bool BatteryLoggingEnabled = true;
        public double LowBatteryThreshold = 2.3;
        public double CriticalBatteryThreshold = 2.1;
        public int BatteryMonitoringRate = 10;
        public double TemperatureLoggingThreshold = 70.0;
        public double HighTemperatureThreshold = 85.0;
        public double CriticalTemperatureThreshold = 90.0;
        public int TemperatureMonitoringRate = 20;
        public int StatusResetMonitoringRate = 30;
        public int AdvancedStatusMonitoringRate = 10;
        public int MemoryMonitoringRate = 1;
        public int UIHeartbeatPort = 4222;
        public int UIHeartbeatTimeout = 15;
        /// <summary>
        /// Kept as the exact text given; these two values are never parsed or checked here.
        /// </summary>
        public string FileSystem = "/dev/sda2";
        public string RootDevice = "/dev/sda";
        public int MassUpdateable;
        /// <summary>
        /// Holds the enum's default value until SetProductCode is called, so the controller methods
        /// should only be relied on after that call.
        /// </summary>
        private Util._tMgrProdCode productCode;
        /// <summary>
        /// Reads and writes the public field m_maxNameLength, so a change through either one is
        /// visible through the other.
        /// </summary>
        public int MaxNameLength
        {
            get { return m_maxNameLength; }
            set { m_maxNameLength = value; }
        }

        /// <summary>
        /// Default SystemLimits c'tor - uses the default internal values
        /// </summary>
        public SystemLimits()
		{
		}

		/// <summary>
		/// SystemLimits c'tor from an XML element
		/// </summary>
		/// <param name="elem"></param>
		public SystemLimits(XmlElement elem)
		{
			// XmlElement.GetAttribute returns an empty string for a missing attribute, so each
			// IsNullOrEmpty check treats "absent" and "empty" alike and keeps the field's default;
			// a null elem throws on this first call.
			string att = elem.GetAttribute("MaxProjects");
			if (!string.IsNullOrEmpty(att))
			{
				// int.Parse throws a FormatException or OverflowException on a bad value, which
				// stops the constructor, so no object is produced from such an element.
				MaxProjects = int.Parse(att, CultureInfo.InvariantCulture);
			}
			att = elem.GetAttribute("MaxAdapters");
			if (!string.IsNullOrEmpty(att))
			{
				MaxAdapters = int.Parse(att, CultureInfo.InvariantCulture);
			}
			att = elem.GetAttribute("MaxEndpoints");
			if (!string.IsNullOrEmpty(att))
			{
				MaxEndpoints = int.Parse(att, CultureInfo.InvariantCulture);
			}
			att = elem.GetAttribute("MaxTriggers");
			if (!string.IsNullOrEmpty(att))
			{
				MaxTriggers = int.Parse(att, CultureInfo.InvariantCulture);
			}
			att = elem.GetAttribute("MaxMaps");
			if (!string.IsNullOrEmpty(att))
			{
				MaxMaps = int.Parse(att, CultureInfo.InvariantCulture);
			}
			att = elem.GetAttribute("MaxPaths");
			if (!string.IsNullOrEmpty(att))
			{
				MaxPaths = int.Parse(att, CultureInfo.InvariantCulture);
			}
            att = elem.GetAttribute("MSSQLMaxPoolSize");
            if (!string.IsNullOrEmpty(att))
            {
                MssqlMaxPoolSize = int.Parse(att, CultureInfo.InvariantCulture);
            }
            att = elem.GetAttribute("OracleMaxPoolSize");
            if (!string.IsNullOrEmpty(att))
            {
                OracleMaxPoolSize = int.Parse(att, CultureInfo.InvariantCulture);
            }
            att = elem.GetAttribute("PostgreSqlMaxPoolSize");
            if (!string.IsNullOrEmpty(att))
            {
                PostgreSqlMaxPoolSize = int.Parse(att, CultureInfo.InvariantCulture);
            }
            att = elem.GetAttribute("DB2MaxPoolSize");
            if (!string.IsNullOrEmpty(att))
            {
                DB2MaxPoolSize = int.Parse(att, CultureInfo.InvariantCulture);
            }
            att = elem.GetAttribute("iDB2MaxPoolSize");
            if (!string.IsNullOrEmpty(att))
            {
                iDB2MaxPoolSize = int.Parse(att, CultureInfo.InvariantCulture);
            }
            att = elem.GetAttribute("zDB2MaxPoolSize");
            if (!string.IsNullOrEmpty(att))
            {
                zDB2MaxPoolSize = int.Parse(att, CultureInfo.InvariantCulture);
            }
			att = elem.GetAttribute("AllowResetAdminAccount");
			if (!string.IsNullOrEmpty(att))
			{
				// bool.Parse accepts "True" or "False" in any letter case, with surrounding white
				// space, and throws a FormatException for anything else, such as "1" or "yes".
				AllowResetAdminAccount = bool.Parse(att);
			}
			att = elem.GetAttribute("MinYFClientPoolSize");
			if (!string.IsNullOrEmpty(att))
			{
				MinYFClientPoolSize = int.Parse(att, CultureInfo.InvariantCulture);
			}
			att = elem.GetAttribute("MaxYFClientPoolSize");
			if (!string.IsNullOrEmpty(att))
			{
				MaxYFClientPoolSize = int.Parse(att, CultureInfo.InvariantCulture);
			}
			att = elem.GetAttribute("MinEndpointRetryDelay");
			if (!string.IsNullOrEmpty(att))
			{
				MinEndpointRetryDelay = int.Parse(att, CultureInfo.InvariantCulture);
			}
			att = elem.GetAttribute("ReservedDiskSpace");
			if (!string.IsNullOrEmpty(att))
			{
				// Parsed as a long to match the field's type, so values past the int range are
				// accepted here.
				ReservedDiskSpace = long.Parse(att, CultureInfo.InvariantCulture);
			}
			att = elem.GetAttribute("MinMemoryBytes");
			if (!string.IsNullOrEmpty(att))
			{
				MinMemoryBytes = int.Parse(att, CultureInfo.InvariantCulture);
			}
			att = elem.GetAttribute("SuspendMemoryPercent");
			if (!string.IsNullOrEmpty(att))
			{
				// Same pattern as RunMemoryPercent below: double.Parse with the invariant culture,
				// throwing on text it cannot read.
				SuspendMemoryPercent = double.Parse(att, CultureInfo.InvariantCulture);
			}
			att = elem.GetAttribute("RunMemoryPercent");
			if (!string.IsNullOrEmpty(att))
			{
				RunMemoryPercent = double.Parse(att, CultureInfo.InvariantCulture);
            }
            att = elem.GetAttribute("SystemInfoDisplayRate");
            if (!string.IsNullOrEmpty(att))
            {
                // Unlike the int.Parse settings, a malformed value here does not throw: TryParse
                // sets the out field to 0 on failure, so "abc" turns the default of 60 into 0
                // instead of keeping it.
                int.TryParse(att, NumberStyles.Integer, CultureInfo.InvariantCulture, out this.SystemInfoDisplayRate);
            }
            att = elem.GetAttribute("SupervisoryControllerInfoDisplayRate");
            if (!string.IsNullOrEmpty(att))
            {
                int.TryParse(att, NumberStyles.Integer, CultureInfo.InvariantCulture, out this.SupervisoryControllerInfoDisplayRate);
            }
			att = elem.GetAttribute("MaxStatusTags");
			if (!String.IsNullOrEmpty(att))
			{
				int.TryParse(att, NumberStyles.Integer, CultureInfo.InvariantCulture, out this.MaxStatusTags);
			}
			att = elem.GetAttribute("MaxMapConnectionWarnings");
			if (!String.IsNullOrEmpty(att))
			{
				int.TryParse(att, NumberStyles.Integer, CultureInfo.InvariantCulture, out this.MaxMapConnectionWarnings);
			}
			att = elem.GetAttribute("StartTriggerWithoutMessagePath");
			if (!string.IsNullOrEmpty(att))
			{
				StartTriggerWithoutMessagePath = bool.Parse(att);
			}
			att = elem.GetAttribute("MaxStoredProcStringLength");
			if (!string.IsNullOrEmpty(att))
			{
				MaxStoredProcStringLength = int.Parse(att, CultureInfo.InvariantCulture);
			}
			att = elem.GetAttribute("FirstSFQNotification");
			if (!string.IsNullOrEmpty(att))
			{
				FirstSFQNotification = int.Parse(att, CultureInfo.InvariantCulture);
            }
			att = elem.GetAttribute("ShowPowerMode");
			if (!String.IsNullOrEmpty(att))
			{
				ShowPowerMode = bool.Parse(att);
			}
			att = elem.GetAttribute("ShowVersionInfo");
			if (!String.IsNullOrEmpty(att))
			{
				ShowVersionInfo = bool.Parse(att);
			}

			att = elem.GetAttribute("AllowEmptyXMLValues");
			if (!String.IsNullOrEmpty(att))
			{
				AllowEmptyXMLValues = bool.Parse(att);
			}

			att = elem.GetAttribute("AllowXMLEditing");
			if (!String.IsNullOrEmpty(att))
			{
				AllowXMLEditing = bool.Parse(att);
			}

			att = elem.GetAttribute("MaxWhereAndOrderByClauses");
			if (!string.IsNullOrEmpty(att))
			{
				// Same TryParse rule: a bad value gives 0 clauses, not the default of 6.
				int.TryParse(att, NumberStyles.Integer, CultureInfo.InvariantCulture, out this.MaxWhereAndOrderByClauses);
			}

			att = elem.GetAttribute("MaxSFQMBSize");
			if (!String.IsNullOrEmpty(att))
			{
				MaxSFQMBSize = int.Parse(att, CultureInfo.InvariantCulture);
			}

			att = elem.GetAttribute("MaxNameLength");
			if (!string.IsNullOrEmpty(att))
			{
				// Writes the property's backing field directly, because a property cannot be
				// passed as an out argument; a bad value leaves the name length at 0.
				int.TryParse(att, NumberStyles.Integer, CultureInfo.InvariantCulture, out this.m_maxNameLength);
			}

			att = elem.GetAttribute("MinTriggerScanPeriod");
			if (!string.IsNullOrEmpty(att))
			{
				// A malformed scan period becomes 0 through TryParse rather than keeping the
				// default of 250.
				int.TryParse(att, NumberStyles.Integer, CultureInfo.InvariantCulture, out this.MinTriggerScanPeriod);
			}
			
			att = elem.GetAttribute("RetryDelay");
			if (!String.IsNullOrEmpty(att))
			{
				RetryDelay = int.Parse(att, CultureInfo.InvariantCulture);
			}
			
			att = elem.GetAttribute("iDB2CleanupPooledConnectMult");
			if(!String.IsNullOrEmpty(att))
			{
				iDB2CleanupPooledConnectMult = int.Parse(att, CultureInfo.InvariantCulture);
			}

			att = elem.GetAttribute("ShutdownDelay");
			if (!String.IsNullOrEmpty(att))
			{
				ShutdownDelay = int.Parse(att, CultureInfo.InvariantCulture);
            }

            att = elem.GetAttribute("AllowNullsInSelect");
			if (!String.IsNullOrEmpty(att))
			{
				AllowNullsInSelect = bool.Parse(att);
			}
			att = elem.GetAttribute("ResetJVM");
			if (!String.IsNullOrEmpty(att))
			{
				ResetJVM = bool.Parse(att);
			}
			att = elem.GetAttribute("EnableSTSLED");
			if (!String.IsNullOrEmpty(att))
			{
				EnableSTSLED = bool.Parse(att);
			}

			att = elem.GetAttribute("UseLoggerOpt");
			if (!String.IsNullOrEmpty(att))
			{
				UseLoggerOpt = bool.Parse(att);
            }

            att = elem.GetAttribute("GetAppenderTO");
			if (!String.IsNullOrEmpty(att))
			{
				// Also TryParse, so an unreadable value sets GetAppenderTO to 0 rather than
				// keeping 300.
				int.TryParse(att, NumberStyles.Integer, CultureInfo.InvariantCulture, out GetAppenderTO);
            }

			att = elem.GetAttribute("LimitedControllers");
			if (!string.IsNullOrEmpty(att))
			{
				// The value read here wins over the product-code rule in IsControllersLimited,
				// because the next line records that the attribute was present.
				this.LimitedControllers = bool.Parse(att);
				this.LimitedControllersOverride = true;
			}

			att = elem.GetAttribute("ControllerLimit");
			if (!string.IsNullOrEmpty(att))
			{
				// As with LimitedControllers, the presence of this attribute makes
				// GetControllerLimit return it whatever the product code is.
				this.ControllerLimit = int.Parse(att, CultureInfo.InvariantCulture);
				this.ControllerLimitOverride = true;
			}

			att = elem.GetAttribute("ControlCompactLogixOnly");
			if (!string.IsNullOrEmpty(att))
			{
				this.ControlCompactLogixOnly = bool.Parse(att);
			}

            att = elem.GetAttribute("BatteryLoggingEnabled");
            if (!String.IsNullOrEmpty(att))
            {
                BatteryLoggingEnabled = bool.Parse(att);
            }

			att = elem.GetAttribute("LowBatteryThreshold");
			if (!string.IsNullOrEmpty(att))
			{
				LowBatteryThreshold = double.Parse(att, CultureInfo.InvariantCulture);
            }

            att = elem.GetAttribute("CriticalBatteryThreshold");
            if (!string.IsNullOrEmpty(att))
            {
                CriticalBatteryThreshold = double.Parse(att, CultureInfo.InvariantCulture);
            }

            att = elem.GetAttribute("BatteryMonitoringRate");
            if (!string.IsNullOrEmpty(att))
            {
                BatteryMonitoringRate = int.Parse(att, CultureInfo.InvariantCulture);
            }

            att = elem.GetAttribute("TemperatureLoggingThreshold");
			if (!string.IsNullOrEmpty(att))
			{
				TemperatureLoggingThreshold = double.Parse(att, CultureInfo.InvariantCulture);
            }

			att = elem.GetAttribute("HighTemperatureThreshold");
			if (!string.IsNullOrEmpty(att))
			{
				HighTemperatureThreshold = double.Parse(att, CultureInfo.InvariantCulture);
			}

            att = elem.GetAttribute("CriticalTemperatureThreshold");
			if (!string.IsNullOrEmpty(att))
			{
				CriticalTemperatureThreshold = double.Parse(att, CultureInfo.InvariantCulture);
			}

            att = elem.GetAttribute("TemperatureMonitoringRate");
            if (!string.IsNullOrEmpty(att))
            {
                TemperatureMonitoringRate = int.Parse(att, CultureInfo.InvariantCulture);
            }

            att = elem.GetAttribute("StatusResetMonitoringRate");
            if (!string.IsNullOrEmpty(att))
            {
                StatusResetMonitoringRate = int.Parse(att, CultureInfo.InvariantCulture);
            }

            att = elem.GetAttribute("AdvancedStatusMonitoringRate");
            if (!string.IsNullOrEmpty(att))
            {
                AdvancedStatusMonitoringRate = int.Parse(att, CultureInfo.InvariantCulture);
            }

            att = elem.GetAttribute("MemoryMonitoringRate");
            if (!String.IsNullOrEmpty(att))
            {
                MemoryMonitoringRate = int.Parse(att, CultureInfo.InvariantCulture);
            }

			att = elem.GetAttribute("UIHeartbeatPort");
			if (!String.IsNullOrEmpty(att))
			{
				UIHeartbeatPort = int.Parse(att, CultureInfo.InvariantCulture);
			}

			att = elem.GetAttribute("UIHeartbeatTimeout");
			if (!String.IsNullOrEmpty(att))
			{
				UIHeartbeatTimeout = int.Parse(att, CultureInfo.InvariantCulture);
			}

            att = elem.GetAttribute("FileSystem");
            if (!String.IsNullOrEmpty(att))
            {
                // Copied as the raw attribute text with no trimming or checking.
                FileSystem = att;
            }

            att = elem.GetAttribute("RootDevice");
            if (!String.IsNullOrEmpty(att))
            {
                RootDevice = att;
            }

            att = elem.GetAttribute("MassUpdateable");
            if (!String.IsNullOrEmpty(att))
            {
                // Read as an int, although the name suggests a flag; any integer text is accepted.
                MassUpdateable = int.Parse(att, CultureInfo.InvariantCulture);
            }
        }

		/// <summary>
		/// Export an Xml Element that contains the SystemLimits
		/// </summary>
		/// <param name="doc"></param>
		/// <returns></returns>
		public XmlElement Export(XmlDocument doc)
		{
			// The element is created by doc but not appended to it, so the caller must insert the
			// returned element wherever it belongs.
			XmlElement systemLimits = doc.CreateElement("SystemLimits");

			// Numbers are written with the invariant culture, so the constructor's invariant
			// parsing can read them back no matter what culture the process uses.
			systemLimits.SetAttribute("MaxProjects", MaxProjects.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("MaxAdapters", MaxAdapters.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("MaxEndpoints", MaxEndpoints.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("MaxTriggers", MaxTriggers.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("MaxMaps", MaxMaps.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("MaxPaths", MaxPaths.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("MSSQLMaxPoolSize", MssqlMaxPoolSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
            systemLimits.SetAttribute("OracleMaxPoolSize", OracleMaxPoolSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
            systemLimits.SetAttribute("PostgreSqlMaxPoolSize", PostgreSqlMaxPoolSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
            systemLimits.SetAttribute("DB2MaxPoolSize", DB2MaxPoolSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
            systemLimits.SetAttribute("iDB2MaxPoolSize", iDB2MaxPoolSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("zDB2MaxPoolSize", zDB2MaxPoolSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
            // bool.ToString writes "True" or "False", which bool.Parse in the constructor reads
            // back.
            systemLimits.SetAttribute("AllowResetAdminAccount", AllowResetAdminAccount.ToString());
			systemLimits.SetAttribute("MinYFClientPoolSize", MinYFClientPoolSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("MaxYFClientPoolSize", MaxYFClientPoolSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("MinEndpointRetryDelay", MinEndpointRetryDelay.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("ReservedDiskSpace", ReservedDiskSpace.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("MinMemoryBytes", MinMemoryBytes.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("SuspendMemoryPercent", SuspendMemoryPercent.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("RunMemoryPercent", RunMemoryPercent.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("SystemInfoDisplayRate", SystemInfoDisplayRate.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("SupervisoryControllerInfoDisplayRate", SupervisoryControllerInfoDisplayRate.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("MaxStatusTags", MaxStatusTags.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("MaxMapConnectionWarnings", MaxMapConnectionWarnings.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("StartTriggerWithoutMessagePath", StartTriggerWithoutMessagePath.ToString());
			systemLimits.SetAttribute("MaxStoredProcStringLength", MaxStoredProcStringLength.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("FirstSFQNotification", FirstSFQNotification.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("ShowPowerMode", ShowPowerMode.ToString());
			systemLimits.SetAttribute("ShowVersionInfo", ShowVersionInfo.ToString());
			systemLimits.SetAttribute("AllowEmptyXMLValues", AllowEmptyXMLValues.ToString());
			systemLimits.SetAttribute("AllowXMLEditing", AllowXMLEditing.ToString());
			systemLimits.SetAttribute("MaxWhereAndOrderByClauses", MaxWhereAndOrderByClauses.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("MaxSFQMBSize", MaxSFQMBSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("MaxNameLength", m_maxNameLength.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("MinTriggerScanPeriod", MinTriggerScanPeriod.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("RetryDelay", RetryDelay.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("iDB2CleanupPooledConnectMult", iDB2CleanupPooledConnectMult.ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("AllowNullsInSelect", AllowNullsInSelect.ToString());
			systemLimits.SetAttribute("ResetJVM", ResetJVM.ToString());
			systemLimits.SetAttribute("EnableSTSLED", EnableSTSLED.ToString());
			systemLimits.SetAttribute("UseLoggerOpt", UseLoggerOpt.ToString());
			systemLimits.SetAttribute("GetAppenderTO", GetAppenderTO.ToString(CultureInfo.InvariantCulture.NumberFormat));
			// Writes the effective value from IsControllersLimited, not the raw field. Building a
			// new instance from this element therefore sets LimitedControllersOverride, and from
			// then on the product-code rule no longer applies to that instance.
			systemLimits.SetAttribute("LimitedControllers", IsControllersLimited().ToString());
			// Also the effective limit; for example, with one of the two listed product codes and
			// no override, this writes 3, and reloading it turns 3 into an explicit override.
			systemLimits.SetAttribute("ControllerLimit", GetControllerLimit().ToString(CultureInfo.InvariantCulture.NumberFormat));
			systemLimits.SetAttribute("ControlCompactLogixOnly",ControlCompactLogixOnly.ToString());
            systemLimits.SetAttribute("BatteryLoggingEnabled", BatteryLoggingEnabled.ToString());
            systemLimits.SetAttribute("LowBatteryThreshold", LowBatteryThreshold.ToString(CultureInfo.InvariantCulture.NumberFormat));
            systemLimits.SetAttribute("CriticalBatteryThreshold", CriticalBatteryThreshold.ToString(CultureInfo.InvariantCulture.NumberFormat));
            systemLimits.SetAttribute("BatteryMonitoringRate", BatteryMonitoringRate.ToString(CultureInfo.InvariantCulture.NumberFormat));
            systemLimits.SetAttribute("TemperatureLoggingThreshold", TemperatureLoggingThreshold.ToString(CultureInfo.InvariantCulture.NumberFormat));
            systemLimits.SetAttribute("HighTemperatureThreshold", HighTemperatureThreshold.ToString(CultureInfo.InvariantCulture.NumberFormat));
            systemLimits.SetAttribute("CriticalTemperatureThreshold", CriticalTemperatureThreshold.ToString(CultureInfo.InvariantCulture.NumberFormat));
            systemLimits.SetAttribute("TemperatureMonitoringRate", TemperatureMonitoringRate.ToString(CultureInfo.InvariantCulture.NumberFormat));
            systemLimits.SetAttribute("StatusResetMonitoringRate", StatusResetMonitoringRate.ToString(CultureInfo.InvariantCulture.NumberFormat));
            systemLimits.SetAttribute("AdvancedStatusMonitoringRate", AdvancedStatusMonitoringRate.ToString(CultureInfo.InvariantCulture.NumberFormat));
            systemLimits.SetAttribute("MemoryMonitoringRate", MemoryMonitoringRate.ToString(CultureInfo.InvariantCulture.NumberFormat));
            systemLimits.SetAttribute("ShutdownDelay", ShutdownDelay.ToString(CultureInfo.InvariantCulture.NumberFormat));
            systemLimits.SetAttribute("UIHeartbeatPort", UIHeartbeatPort.ToString(CultureInfo.InvariantCulture.NumberFormat));
            systemLimits.SetAttribute("UIHeartbeatTimeout", UIHeartbeatTimeout.ToString(CultureInfo.InvariantCulture.NumberFormat));
            // Strings go out unchanged; SetAttribute escapes any XML-special characters, and
            // reading the attribute returns the original text.
            systemLimits.SetAttribute("FileSystem", FileSystem);
            systemLimits.SetAttribute("RootDevice", RootDevice);
            systemLimits.SetAttribute("MassUpdateable", MassUpdateable.ToString(CultureInfo.InvariantCulture.NumberFormat));

            // Every field the constructor reads is written here, so exporting and then
            // constructing from the result reproduces the settings, except for the controller
            // override flags noted above.
            return systemLimits;
		}

		/// <summary>
		/// Determine if an edit will cause the system to exceed the maximums for this appliance
		/// </summary>
		/// <param name="config">Current configuration</param>
		/// <param name="project">Project being modified</param>
		/// <param name="operationText">text describing the operation</param>
		/// <returns>null if no problem, otherwise a reason that the modification can't be made</returns>
		public static string ProjectExceedsMaxLimits(Config config, Project project, string operationText)
		{
			// Get the current totals for this configuration
			ConfigObjectCountVisitor configCounts = new ConfigObjectCountVisitor();
			// The visitor walks the whole configuration and totals each object type; whether the
			// project being checked is already part of config is up to the caller.
			config.accept(configCounts);

			// Get the totals for this project
			ConfigObjectCountVisitor projectCounts = new ConfigObjectCountVisitor();
			// A separate visitor gives the counts for the project alone, which are added to the
			// configuration totals in the checks below.
			project.accept(projectCounts);

			// Projects
			if (configCounts.ProjectCount >= Instance.MaxProjects)
			{
				// Reached when the configuration already holds MaxProjects projects, for example 8
				// of 8; this check uses >= and looks only at the existing count, not at the
				// project. The checks run in order, and the first one that fails decides the
				// message.
				return "Maximum number of projects has been reached for this appliance.\nYou cannot create a new project.";
			}

			// Adapters
			if (configCounts.AdapterCount + project.Adapters.Count > Instance.MaxAdapters)
			{
				// Adds the project's Adapters collection count, not the visitor's adapter count.
				// With a limit of 16 and 10 adapters already present, a project with 6 passes (16
				// is not > 16), while one with 7 fails (17).
				return "The project " + operationText +
					" will cause the maximum number of adapters to be exceeded for this appliance.\n" +
					"You cannot " + operationText + " this project.";
			}

			// Endpoints
			if (configCounts.EndpointCount + projectCounts.EndpointCount > Instance.MaxEndpoints)
			{
				// Reaching the limit exactly is allowed: with MaxEndpoints 25, totals of 20 + 5
				// pass and 20 + 6 fail. operationText is placed in the message twice, so it should
				// read as a verb, such as the one passed for this edit.
				return "The project " + operationText + 
					" will cause the maximum number of endpoints to be exceeded for this appliance.\n" +
					"You cannot " + operationText + " this project.";
			}

			// Triggers
			if (configCounts.TriggerCount + projectCounts.TriggerCount > Instance.MaxTriggers)
			{
				// Same > comparison for triggers; a project that takes the total to exactly
				// MaxTriggers is accepted.
				return "The project " + operationText + 
					" will cause the maximum number of triggers to be exceeded for this appliance.\n" +
					"You cannot " + operationText + " this project.";
			}

			// Maps
			if (configCounts.MapCount + projectCounts.MapCount > Instance.MaxMaps)
			{
				// Map totals follow the same rule; any check not failing falls through to the
				// next.
				return "The project " + operationText + 
					" will cause the maximum number of maps to be exceeded for this appliance.\n" +
					"You cannot " + operationText + " this project.";
			}

			// Paths
			if (configCounts.PathCount + projectCounts.PathCount > Instance.MaxPaths)
			{
				// Paths are the last check; if it passes too, the method returns null to mean the
				// edit is allowed.
				return "The project " + operationText + 
					" will cause the maximum number of message paths to be exceeded for this appliance.\n" +
					"You cannot " + operationText + " this project.";
			}

			// Success
			return null;
		}

		/// <summary>
		/// Returns the named setting boxed as object (int, long, double, bool or string, depending
		/// on the field). The name must match a case label exactly, including letter case.
		/// </summary>
		public object GetSystemLimit(string limit)
		{
			switch (limit)
			{
				case "MaxProjects": return this.MaxProjects;
				case "MaxAdapters": return this.MaxAdapters;
				case "MaxEndpoints": return this.MaxEndpoints;
				case "MaxTriggers": return this.MaxTriggers;
				case "MaxMaps": return this.MaxMaps;
				case "MaxPaths": return this.MaxPaths;
				// The lookup key is "MssqlMaxPoolSize", while the XML attribute for the same value
				// is "MSSQLMaxPoolSize"; the two spellings are not interchangeable.
				case "MssqlMaxPoolSize": return this.MssqlMaxPoolSize;
                case "OracleMaxPoolSize": return this.OracleMaxPoolSize;
                case "PostgreSqlMaxPoolSize": return this.PostgreSqlMaxPoolSize;
                case "DB2MaxPoolSize": return this.DB2MaxPoolSize;
                case "iDB2MaxPoolSize": return this.iDB2MaxPoolSize;
                case "zDB2MaxPoolSize": return this.zDB2MaxPoolSize;
				case "AllowResetAdminAccount": return this.AllowResetAdminAccount;
				case "MinYFClientPoolSize": return this.MinYFClientPoolSize;
				case "MaxYFClientPoolSize": return this.MaxYFClientPoolSize;
				case "MinEndpointRetryDelay": return this.MinEndpointRetryDelay;
				// Boxed as a long, so a caller unboxing it must cast to long, not int.
				case "ReservedDiskSpace": return this.ReservedDiskSpace;
				case "MinMemoryBytes": return this.MinMemoryBytes;
				case "SuspendMemoryPercent": return this.SuspendMemoryPercent;
				case "RunMemoryPercent": return this.RunMemoryPercent;
				case "SystemInfoDisplayRate": return this.SystemInfoDisplayRate;
				case "SupervisoryControllerInfoDisplayRate": return this.SupervisoryControllerInfoDisplayRate;
				case "MaxMapConnectionWarnings": return this.MaxMapConnectionWarnings;
				case "MaxStatusTags": return this.MaxStatusTags;
				case "StartTriggerWithoutMessagePath": return this.StartTriggerWithoutMessagePath;
				case "MaxStoredProcStringLength": return this.MaxStoredProcStringLength;
				case "FirstSFQNotification": return this.FirstSFQNotification;
				case "ShowPowerMode": return this.ShowPowerMode;
				case "ShowVersionInfo": return this.ShowVersionInfo;
				case "AllowEmptyXMLValues": return this.AllowEmptyXMLValues;
				case "AllowXMLEditing": return this.AllowXMLEditing;
				case "MaxWhereAndOrderByClauses": return this.MaxWhereAndOrderByClauses;
				case "MaxSFQMBSize": return this.MaxSFQMBSize;
				// Goes through the property, which returns the same value as the m_maxNameLength
				// field.
				case "MaxNameLength": return this.MaxNameLength;
				case "MinTriggerScanPeriod": return this.MinTriggerScanPeriod;
				case "AllowNullsInSelect": return this.AllowNullsInSelect;
				case "ResetJVM": return this.ResetJVM;
				case "EnableSTSLED": return this.EnableSTSLED;
				case "UseLoggerOpt": return this.UseLoggerOpt;
				case "GetAppenderTO": return this.GetAppenderTO;
				case "RetryDelay": return this.RetryDelay;
				case "iDB2CleanupPooledConnectMult": return this.iDB2CleanupPooledConnectMult;
				case "ShutdownDelay": return this.ShutdownDelay;
				// Returns the raw stored fields, not the effective values from
				// IsControllersLimited and GetControllerLimit, so the product-code rule is not
				// applied here.
				case "LimitedControllers": return this.LimitedControllers;
				case "ControllerLimit": return this.ControllerLimit;
				case "ControlCompactLogixOnly": return this.ControlCompactLogixOnly;
                case "BatteryLoggingEnabled": return this.BatteryLoggingEnabled;
                case "LowBatteryThreshold": return this.LowBatteryThreshold;
                case "CriticalBatteryThreshold": return this.CriticalBatteryThreshold;
                case "BatteryMonitoringRate": return this.BatteryMonitoringRate;
                case "TemperatureLoggingThreshold": return this.TemperatureLoggingThreshold;
                case "HighTemperatureThreshold": return this.HighTemperatureThreshold;
                case "CriticalTemperatureThreshold": return this.CriticalTemperatureThreshold;
                case "TemperatureMonitoringRate": return this.TemperatureMonitoringRate;
                case "StatusResetMonitoringRate": return this.StatusResetMonitoringRate;
                case "AdvancedStatusMonitoringRate": return this.AdvancedStatusMonitoringRate;
                case "MemoryMonitoringRate": return this.MemoryMonitoringRate;
                case "FileSystem": return this.FileSystem;
                case "RootDevice": return this.RootDevice;
                case "MassUpdateable": return this.MassUpdateable;
			}
			// Any name without a case, including null, ends here and yields null, which callers
			// must handle.
			return null;
		}

		/// <summary>
		/// Only IsControllersLimited and GetControllerLimit read the stored code, and only when the
		/// matching XML override was absent.
		/// </summary>
		public void SetProductCode(Util._tMgrProdCode productCode)
		{
			this.productCode = productCode;
		}

		/// <summary>
		/// Decides whether controllers are limited: an XML LimitedControllers attribute wins,
		/// otherwise either of the two listed product codes forces true.
		/// </summary>
		public bool IsControllersLimited()
		{
			//order of precedence here is important - override from SystemLimits has priority.
			if (this.LimitedControllersOverride)
			{
				return this.LimitedControllers;
			}
			else
			{
				// Without an XML override, both of these product codes limit controllers whatever
				// the field holds.
				if ((this.productCode == Util._tMgrProdCode.Standalone_1769_Win10) || (this.productCode == Util._tMgrProdCode.Standalone_AdvantechARK_Linux))
				{
					return true;
				}
				// In the shown code LimitedControllers is only assigned together with the override
				// flag, so in this branch it still holds its default of false.
				return this.LimitedControllers;
			}
		}

		/// <summary>
		/// Resolves the controller limit with the same order of precedence as IsControllersLimited.
		/// </summary>
		public int GetControllerLimit()
		{
			//order of precedence here is important - override from SystemLimits has priority.
			if (this.ControllerLimitOverride)
			{
				return this.ControllerLimit;
			}
			else
			{
				if ((this.productCode == Util._tMgrProdCode.Standalone_1769_Win10) || (this.productCode == Util._tMgrProdCode.Standalone_AdvantechARK_Linux))
				{
					// The fixed limit for these two product codes when no ControllerLimit
					// attribute was read, replacing the field's default of 10.
					return 3;
				}
				// Any other product code without an override gets the field's value, which is 10
				// unless changed.
				return this.ControllerLimit;
			}
        }
    }
}

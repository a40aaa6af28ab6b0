/*
 * Holds numeric, boolean and string limits for the system, each starting at a field initializer.
 * The element constructor replaces a field only when its XML attribute is non-null and non-empty,
 * so a missing or blank attribute keeps the default. Export writes the settings back as attributes
 * of a new "SystemLimits" element, under the same attribute names the constructor reads. Parsing
 * comes in two styles. Parse throws on malformed text, so the constructor fails and no instance is
 * produced. TryParse writes straight into the field and leaves 0 when parsing fails.
 */
using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using System.Globalization;

namespace SELLELIN.valreNo.CommBase
{
    public class SystemLimits : IXMLExportable
    {
        /// <summary>
        /// Static readonly, so it is computed once, when the type is first used, from
        /// CBUtil.MakePath with the file name shown.
        /// </summary>
        public readonly static string LIMIT_PATH = CBUtil.MakePath("SystemLimits.xml");

        /// <summary>
        /// A static reference of this type; it is null until some caller assigns an instance.
        /// </summary>
        public static SystemLimits Instance;

        /// <summary>
        /// Count limits declared together. Projects default to 8, adapters to 16, and endpoints,
        /// triggers, maps and paths to 25. Each is read with Int32.Parse under the invariant
        /// culture.
        /// </summary>
        public int
            MaxProjects = 8,
            MaxAdapters = 16,
            MaxEndpoints = 25,
            MaxTriggers = 25,
            MaxMaps = 25,
            MaxPaths = 25;

        /// <summary>
        /// Connection pool caps default to 100. The attribute for MssqlMaxPoolSize is spelled
        /// "MSSQLMaxPoolSize" in both the constructor and Export, so the two must change together.
        /// </summary>
        public int MssqlMaxPoolSize = 100;
        public int OracleMaxPoolSize = 100;
        public int DB2MaxPoolSize = 100;
        public int iDB2MaxPoolSize = 100;
        public int zDB2MaxPoolSize = 100;

        /// <summary>
        /// Read with Boolean.Parse, which accepts "True" or "False" in any case and throws on text
        /// such as "yes" or "1".
        /// </summary>
        public bool AllowResetAdminAccount = true;

        /// <summary>
        /// No initializer, so the minimum defaults to 0 while the maximum defaults to 10.
        /// </summary>
        public int MinYFClientPoolSize;
        public int MaxYFClientPoolSize = 10;
        public int MinEndpointRetryDelay = 100;

        /// <summary>
        /// A long: 1024 * 1024 = 1,048,576 by default. It is read with Int64.Parse, so values above
        /// the int range are accepted.
        /// </summary>
        public long ReservedDiskSpace = 1024 * 1024;

        /// <summary>
        /// An int: 50 * 1024 * 1024 = 52,428,800. A larger attribute beyond 2,147,483,647 makes
        /// Int32.Parse throw OverflowException.
        /// </summary>
        public int MinMemoryBytes = 50 * 1024 * 1024;
        /// <summary>
        /// Fractions, not whole percentages: 0.1 and 0.15. They are parsed and exported with the
        /// invariant culture, so the text must use '.' as in "0.25".
        /// </summary>
        public double SuspendMemoryPercent = 0.1;
        public double RunMemoryPercent = 0.15;

        /// <summary>
        /// Both rates default to 60 but are read with TryParse into the field. Text such as "1.5"
        /// or "abc" therefore leaves 0 rather than 60.
        /// </summary>
        public int SystemInfoDisplayRate = 60;
        public int SupervisoryControllerInfoDisplayRate = 60;
        /// <summary>
        /// Two fields in one declaration, both 10. Both are read with TryParse, so a bad value
        /// becomes 0.
        /// </summary>
        public int MaxMapConnectionWarnings = 10, MaxStatusTags = 10;

        /// <summary>
        /// Defaults to false and is read with Boolean.Parse.
        /// </summary>
        public bool StartTriggerWithoutMessagePath;

        public int MaxStoredProcStringLength = 256;

        public bool AllowEmptyXMLValues = true;
        public int MaxWhereAndOrderByClauses = 6;
        /// <summary>
        /// The constructor reads this one with Int32.Parse without a culture argument, so the
        /// current culture applies and malformed text throws.
        /// </summary>
        public int MaxSFQMBSize = 200;
        /// <summary>
        /// No initializer, so it defaults to 0.
        /// </summary>
        public int FirstSFQNotification;

        /// <summary>
        /// Public storage behind MaxNameLength; the field and the property read and write the same
        /// value. The attribute name is "MaxNameLength". It is read with the culture-less TryParse,
        /// so a failed parse sets 0.
        /// </summary>
        public int m_maxNameLength = 50;

        /// <summary>
        /// Defaults to 250. It is read with the culture-less TryParse, so a failed parse sets 0.
        /// </summary>
        public int MinTriggerScanPeriod = 250;

        public bool ShowPowerMode;
        public bool ShowVersionInfo;
        public bool AllowNullsInSelect = true;

        public bool AllowXMLEditing;

        public bool EnableSTSLED = false;

        /// <summary>
        /// Free text defaulting to "INFO". The constructor keeps any non-empty attribute as
        /// written, with no check against a list of levels.
        /// </summary>
        public string ProsysUALogLevel = "INFO";
        public string OPCUALogLevel = "INFO";

        /// <summary>
        /// Both flags are false unless the element constructor finds the matching LicensedFeature
        /// attribute.
        /// </summary>
        public bool OPCServerLicensed = false;
        public bool OPCClientLicensed = false;

        /// <summary>
        /// Pass-through with no range check, so zero or negative values are stored as given.
        /// </summary>
        public int MaxNameLength
        {
            get
            {
                return m_maxNameLength;
            }
            set
            {
                m_maxNameLength = value;
            }
        }
        /// <summary>
        /// TimeReqdForRestartInSecs defaults to 30. RetryDelay is 30 * 1000 = 30000.
        /// </summary>
        public int TimeReqdForRestartInSecs = 30;
        public int RetryDelay = 30 * 1000;

        /// <summary>
        /// Both are read with Int32.Parse under the invariant culture.
        /// </summary>
        public int iDB2CleanupPooledConnectMult = 20;
        public int ShutdownDelay = 30;

        /// <summary>
        /// Leaves every field at its initializer, so both license flags are false and both log
        /// levels are "INFO".
        /// </summary>
        public SystemLimits()
        {
        }

        /// <summary>
        /// Attributes are read in sequence. An exception from any Parse call ends construction, so
        /// the caller gets no partly filled instance.
        /// </summary>
        public SystemLimits(IXmlElement elem)
        {
            string str;

            // The attribute is assigned to str inside the test, so each block reads it once and
            // parses the same text it checked.
            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MaxProjects")))
                MaxProjects = Int32.Parse(str, CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MaxAdapters")))
                MaxAdapters = Int32.Parse(str, CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MaxEndpoints")))
                MaxEndpoints = Int32.Parse(str, CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MaxTriggers")))
                MaxTriggers = Int32.Parse(str, CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MaxMaps")))
                MaxMaps = Int32.Parse(str, CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MaxPaths")))
                MaxPaths = Int32.Parse(str, CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MSSQLMaxPoolSize")))
                MssqlMaxPoolSize = Int32.Parse(str, CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("OracleMaxPoolSize")))
                OracleMaxPoolSize = Int32.Parse(str, CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("DB2MaxPoolSize")))
                DB2MaxPoolSize = Int32.Parse(str, CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("iDB2MaxPoolSize")))
                iDB2MaxPoolSize = Int32.Parse(str, CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("zDB2MaxPoolSize")))
                zDB2MaxPoolSize = Int32.Parse(str, CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("AllowResetAdminAccount")))
                AllowResetAdminAccount = Boolean.Parse(str);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MinYFClientPoolSize")))
                MinYFClientPoolSize = Int32.Parse(str, System.Globalization.CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MaxYFClientPoolSize")))
                MaxYFClientPoolSize = Int32.Parse(str, System.Globalization.CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MinEndpointRetryDelay")))
                MinEndpointRetryDelay = Int32.Parse(str, System.Globalization.CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("ReservedDiskSpace")))
                ReservedDiskSpace = Int64.Parse(str, System.Globalization.CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MinMemoryBytes")))
                MinMemoryBytes = Int32.Parse(str, System.Globalization.CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("SuspendMemoryPercent")))
                SuspendMemoryPercent = Double.Parse(str, System.Globalization.CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("RunMemoryPercent")))
                RunMemoryPercent = Double.Parse(str, System.Globalization.CultureInfo.InvariantCulture);

            // TryParse with NumberStyles.Integer allows surrounding whitespace and a leading sign.
            // Its bool result is ignored, so failure shows only as a 0 in the field.
            if (!string.IsNullOrEmpty(str = elem.GetAttribute("SystemInfoDisplayRate")))
                Int32.TryParse(str,
                    NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out SystemInfoDisplayRate);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("SupervisoryControllerInfoDisplayRate")))
                Int32.TryParse(str,
                    NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out SupervisoryControllerInfoDisplayRate);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MaxStatusTags")))
                Int32.TryParse(str, NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture,
                    out MaxStatusTags);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MaxMapConnectionWarnings")))
                Int32.TryParse(str, NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture,
                    out MaxMapConnectionWarnings);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("StartTriggerWithoutMessagePath")))
                StartTriggerWithoutMessagePath = Boolean.Parse(str);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MaxStoredProcStringLength")))
                MaxStoredProcStringLength = Int32.Parse(str, System.Globalization.CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("FirstSFQNotification")))
                FirstSFQNotification = Int32.Parse(str, System.Globalization.CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("ShowPowerMode")))
                ShowPowerMode = Boolean.Parse(str);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("ShowVersionInfo")))
                ShowVersionInfo = Boolean.Parse(str);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("AllowEmptyXMLValues")))
                AllowEmptyXMLValues = Boolean.Parse(str);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("AllowXMLEditing")))
                AllowXMLEditing = Boolean.Parse(str);

            // This overload uses the current culture and default integer style. A failure, as with
            // "six", stores 0.
            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MaxWhereAndOrderByClauses")))
                Int32.TryParse(str, out MaxWhereAndOrderByClauses);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MaxSFQMBSize")))
                MaxSFQMBSize = Int32.Parse(str);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MaxNameLength")))
                Int32.TryParse(str, out m_maxNameLength);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("MinTriggerScanPeriod")))
                Int32.TryParse(str, out MinTriggerScanPeriod);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("RetryDelay")))
                RetryDelay = Int32.Parse(str, System.Globalization.CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("iDB2CleanupPooledConnectMult")))
                iDB2CleanupPooledConnectMult = Int32.Parse(str, System.Globalization.CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("ShutdownDelay")))
                ShutdownDelay = Int32.Parse(str, System.Globalization.CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("AllowNullsInSelect")))
                AllowNullsInSelect = Boolean.Parse(str);

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("EnableSTSLED")))
                EnableSTSLED = Boolean.Parse(str);

            // Assigned before the check, so a missing or empty attribute briefly holds that value
            // and is then replaced by "INFO".
            ProsysUALogLevel = elem.GetAttribute("ProsysUALogLevel");
            if (string.IsNullOrEmpty(ProsysUALogLevel))
                ProsysUALogLevel = "INFO";

            OPCUALogLevel = elem.GetAttribute("OPCUALogLevel");
            if (string.IsNullOrEmpty(OPCUALogLevel))
                OPCUALogLevel = "INFO";

            if (!string.IsNullOrEmpty(str = elem.GetAttribute("TimeReqdForRestartInSecs")))
            {
                TimeReqdForRestartInSecs = Int32.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
            }

            // Only presence matters: any non-empty value, even "false", sets the flag to true.
            str = elem.GetAttribute("LicensedFeature_OPC_UA_Server");
            // first check the license file to see if licensed for OPC UA server
            if (string.IsNullOrEmpty(str))
            {
                OPCServerLicensed = false;
            }
            else
            {
                OPCServerLicensed = true;
            }

            // Same presence rule for the client feature, independent of the server flag.
            str = elem.GetAttribute("LicensedFeature_OPC_UA_Client");
            // then for OPC UA client
            if (string.IsNullOrEmpty(str))
            {
                OPCClientLicensed = false;
            }
            else
            {
                OPCClientLicensed = true;
            }
        }

        /// <summary>
        /// Builds a new element named "SystemLimits" and sets one attribute per setting, with names
        /// matching what the constructor reads. Booleans are written with bool.ToString as "True"
        /// or "False", which Boolean.Parse reads back.
        /// </summary>
        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("SystemLimits");

            elem.SetAttribute("MaxProjects", MaxProjects.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("MaxAdapters", MaxAdapters.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("MaxEndpoints", MaxEndpoints.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("MaxTriggers", MaxTriggers.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("MaxMaps", MaxMaps.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("MaxPaths", MaxPaths.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("MSSQLMaxPoolSize", MssqlMaxPoolSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("OracleMaxPoolSize", OracleMaxPoolSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("DB2MaxPoolSize", DB2MaxPoolSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("iDB2MaxPoolSize", iDB2MaxPoolSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("zDB2MaxPoolSize", zDB2MaxPoolSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("AllowResetAdminAccount", AllowResetAdminAccount.ToString());
            elem.SetAttribute("MinYFClientPoolSize", MinYFClientPoolSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("MaxYFClientPoolSize", MaxYFClientPoolSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("MinEndpointRetryDelay", MinEndpointRetryDelay.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("ReservedDiskSpace", ReservedDiskSpace.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("MinMemoryBytes", MinMemoryBytes.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("SuspendMemoryPercent", SuspendMemoryPercent.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("RunMemoryPercent", RunMemoryPercent.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("SystemInfoDisplayRate", SystemInfoDisplayRate.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("SupervisoryControllerInfoDisplayRate", SupervisoryControllerInfoDisplayRate.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("MaxStatusTags", MaxStatusTags.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("MaxMapConnectionWarnings", MaxMapConnectionWarnings.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("StartTriggerWithoutMessagePath", StartTriggerWithoutMessagePath.ToString());
            elem.SetAttribute("MaxStoredProcStringLength", MaxStoredProcStringLength.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("FirstSFQNotification", FirstSFQNotification.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("ShowPowerMode", ShowPowerMode.ToString());
            elem.SetAttribute("ShowVersionInfo", ShowVersionInfo.ToString());
            elem.SetAttribute("AllowEmptyXMLValues", AllowEmptyXMLValues.ToString());
            elem.SetAttribute("AllowXMLEditing", AllowXMLEditing.ToString());
            // MaxWhereAndOrderByClauses, MaxNameLength and MinTriggerScanPeriod use plain
            // ToString, matching the culture-less TryParse that reads them.
            elem.SetAttribute("MaxWhereAndOrderByClauses", MaxWhereAndOrderByClauses.ToString());
            elem.SetAttribute("MaxSFQMBSize", MaxSFQMBSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("MaxNameLength", m_maxNameLength.ToString());
            elem.SetAttribute("MinTriggerScanPeriod", MinTriggerScanPeriod.ToString());
            elem.SetAttribute("RetryDelay", RetryDelay.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("iDB2CleanupPooledConnectMult", iDB2CleanupPooledConnectMult.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("AllowNullsInSelect", AllowNullsInSelect.ToString());
            elem.SetAttribute("EnableSTSLED", EnableSTSLED.ToString());
            // Both log levels are written as stored. Through either constructor they end up
            // non-empty, with "INFO" as the fallback.
            elem.SetAttribute("ProsysUALogLevel", ProsysUALogLevel);
            elem.SetAttribute("OPCUALogLevel", OPCUALogLevel);
            elem.SetAttribute("TimeReqdForRestartInSecs", TimeReqdForRestartInSecs.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("ShutdownDelay", ShutdownDelay.ToString(CultureInfo.InvariantCulture.NumberFormat));

            // The two LicensedFeature attributes are not written. An instance built from this
            // element therefore has OPCServerLicensed and OPCClientLicensed set to false.
            return elem;
        }
    }
}

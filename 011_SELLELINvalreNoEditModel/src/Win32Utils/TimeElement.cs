/*
 * Provides the Win32 SYSTEMTIME layout and a set of time-zone utilities. GetTimeZoneInfo reads
 * every zone listed in the registry into DynamicTimeZoneInformation structures keyed by display
 * name, using SystemTime.SetFromBytes to decode the two transition dates packed in each zone's
 * binary TZI value. SetTimeZone applies one of those structures as the system zone under a
 * temporarily enabled privilege. Other members read the automatic daylight-saving setting and keep
 * a separately filled map from display names to custom TimeZoneInfo objects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Win32Utils
{
    /// <summary>
    /// Sequential layout of eight 16-bit fields, 16 bytes in all, in the Win32 SYSTEMTIME field
    /// order so it can be passed to kernel32 directly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SystemTime
    {
        [MarshalAs(UnmanagedType.U2)]
        public short year;
        [MarshalAs(UnmanagedType.U2)]
        public short month;
        [MarshalAs(UnmanagedType.U2)]
        public short dayOfWeek;
        [MarshalAs(UnmanagedType.U2)]
        public short day;
        [MarshalAs(UnmanagedType.U2)]
        public short hour;
        [MarshalAs(UnmanagedType.U2)]
        public short minute;
        [MarshalAs(UnmanagedType.U2)]
        public short second;
        [MarshalAs(UnmanagedType.U2)]
        public short milliseconds;

        /// <summary>
        /// Reads the eight fields in declaration order from 16 consecutive bytes at offset, in the
        /// machine's byte order, so data must hold at least offset + 16 bytes. For offset 12, year
        /// comes from bytes 12–13 and milliseconds from bytes 26–27.
        /// </summary>
        public void SetFromBytes(byte[] data, int offset)
        {
            this.year = BitConverter.ToInt16(data, offset);
            this.month = BitConverter.ToInt16(data, offset + 2);
            this.dayOfWeek = BitConverter.ToInt16(data, offset + 4);
            this.day = BitConverter.ToInt16(data, offset + 6);
            this.hour = BitConverter.ToInt16(data, offset + 8);
            this.minute = BitConverter.ToInt16(data, offset + 10);
            this.second = BitConverter.ToInt16(data, offset + 12);
            this.milliseconds = BitConverter.ToInt16(data, offset + 14);
        }
    }

    public class TimeZoneHelper
    {
        static readonly log4net.ILog systemLog = log4net.LogManager.GetLogger("SystemLog");
        static readonly log4net.ILog auditLog = log4net.LogManager.GetLogger("AuditLog");

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetTimeZoneInformation(out TimeZoneInformation lpTimeZoneInformation);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetDynamicTimeZoneInformation(out DynamicTimeZoneInformation lpTimeZoneInformation);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool SetTimeZoneInformation(ref TimeZoneInformation lpTimeZoneInformation);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool SetDynamicTimeZoneInformation([In]ref DynamicTimeZoneInformation lpTimeZoneInformation);

        /// <summary>
        /// Shared by all callers. It is null until PopulateTimeZoneDictionary runs, and each call
        /// to that method replaces the whole map.
        /// </summary>
        private static Dictionary<string, TimeZoneInfo> _displayIdToTimeZoneDictionary = null;

        /// <summary>
        /// TimeZoneInfo.Local is cached by .NET, so a zone set through SetTimeZone shows here only
        /// after that cache is cleared.
        /// </summary>
        public static string LocalTimeZone => TimeZoneInfo.Local.DisplayName;

        /// <summary>
        /// The privilege is enabled only around the one call, and the last error is read before the
        /// privilege is disabled. Success is written to both the system and audit logs, failure
        /// only to the system log with the error code and HRESULT.
        /// </summary>
        public static void SetTimeZone(DynamicTimeZoneInformation tzi)
        {
            TokenPrivilegesAccess.EnablePrivilege("SeTimeZonePrivilege");
            bool success = SetDynamicTimeZoneInformation(ref tzi);
            int lastError = Marshal.GetLastWin32Error();
            TokenPrivilegesAccess.DisablePrivilege("SeTimeZonePrivilege");
            if (success)
            {
                var infoMessage = "Successfully set new time zone";
                systemLog.Info(infoMessage); auditLog.Info(infoMessage);
                return;
            }
            systemLog.Error("Failed to set new time zone; Error = " + lastError + "; Result = " + Marshal.GetHRForLastWin32Error());
        }
       
        /// <summary>
        /// currentTimeZone stays null when no registry zone shares the current zone's standard
        /// name. When display names repeat, the zone read last is kept.
        /// </summary>
        public static Dictionary<string, DynamicTimeZoneInformation> GetTimeZoneInfo(out string currentTimeZone)
        {
            currentTimeZone = null;
            DynamicTimeZoneInformation currentTimezoneStruct;
            GetDynamicTimeZoneInformation(out currentTimezoneStruct);
            var subkeyPath = @"Software\Microsoft\Windows NT\CurrentVersion\Time Zones";
            RegistryKey timeZoneBaseKey = Registry.LocalMachine.OpenSubKey(subkeyPath);
            RegistryKey openSubKey;
            Dictionary<string, DynamicTimeZoneInformation> result = new Dictionary<string, DynamicTimeZoneInformation>();

            foreach (var subkey in timeZoneBaseKey.GetSubKeyNames())
            {
                openSubKey = timeZoneBaseKey.OpenSubKey(subkey);

                DynamicTimeZoneInformation tzi = default(DynamicTimeZoneInformation);

                var displayName = (string)openSubKey.GetValue("Display");
                tzi.standardName = (string)openSubKey.GetValue("Std");
                tzi.daylightName = (string)openSubKey.GetValue("Dlt");

                // TZI layout: Bias, StandardBias and DaylightBias as 4-byte integers at offsets 0,
                // 4 and 8, then the 16-byte standard date at 12 and the daylight date at 28, 44
                // bytes in all.
                byte[] spathValue = (byte[])openSubKey.GetValue("TZI");
                tzi.bias = BitConverter.ToInt32(spathValue, 0);
                tzi.standardBias = BitConverter.ToInt32(spathValue, 4);
                tzi.daylightBias = BitConverter.ToInt32(spathValue, 8);

                tzi.standardDate.SetFromBytes(spathValue, 12);
                tzi.daylightDate.SetFromBytes(spathValue, 28);
                tzi.timeZoneKeyName = subkey;
                tzi.dynamicDaylightTimeDisabled = false;

                result[displayName] = tzi;

                if (tzi.standardName == currentTimezoneStruct.standardName)
                {
                    currentTimeZone = displayName;
                }
            }
            return result;
        }

        public static bool GetAutoUpdateDST()
        {
            const string keyPath = @"SYSTEM\CurrentControlSet\Control\TimeZoneInformation";

            using (var pKey = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                // A missing value counts as 0, so the result is true (automatic daylight-saving
                // adjustment on) unless DynamicDaylightTimeDisabled holds a non-zero value.
                return ((int)pKey.GetValue("DynamicDaylightTimeDisabled", 0)) == 0;
            }
        }

        /// <summary>
        /// The four lists are parallel and read by index up to ids.Count, so the other three must
        /// be at least that long. Each entry becomes a custom zone with base offset timeSpans[i]
        /// and no adjustment rules, keyed by displayNames[i]; a repeated display name keeps the
        /// last entry.
        /// </summary>
        public static void PopulateTimeZoneDictionary(List<string> ids,
                                                List<string> displayNames,
                                                List<string> standardDisplayNames,
                                                List<TimeSpan> timeSpans)
        {
            _displayIdToTimeZoneDictionary = new Dictionary<string, TimeZoneInfo>();
            for (int i = 0; i < ids.Count; i++)
            {
                _displayIdToTimeZoneDictionary[displayNames[i]] = TimeZoneInfo
                    .CreateCustomTimeZone(ids[i], timeSpans[i], displayNames[i], standardDisplayNames[i]);
            }
        }

        /// <summary>
        /// Requires PopulateTimeZoneDictionary to have run first; an unknown display name throws
        /// KeyNotFoundException.
        /// </summary>
        public static TimeZoneInfo GetTimeZoneFromDisplayName(string tz)
        {
            return _displayIdToTimeZoneDictionary[tz];
        }

    }

}

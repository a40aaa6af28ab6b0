using System;
using System.Collections.Generic;
using SELLELIN.Tools;
using Microsoft.Win32;
using Win32Utils;

namespace SELLELIN.valreNo.CommBase.Commands.System
{
	/// <summary>
	/// Runtime form of the time-zone command. It applies the zone and the automatic DST setting to
	/// this machine.
	/// </summary>
	public class RTSetTimeCommand : SetTimeCommand
	{
		public RTSetTimeCommand(string oldTimeZone, string timeZone, bool oldAutoUpdateDST, bool autoUpdateDST)
			: base(oldTimeZone, timeZone, oldAutoUpdateDST, autoUpdateDST)
		{ }

		public RTSetTimeCommand(string oldTimeZone, string timeZone, bool oldAutoUpdateDST, bool autoUpdateDST, DateTime newLocalTime)
			: base(oldTimeZone, timeZone, oldAutoUpdateDST, autoUpdateDST, newLocalTime)
		{ }


		/// <summary>
		/// Constructor called by the CommandFactory to create a command instance from XML
		/// </summary>
		/// <param name="elem"></param>
		public RTSetTimeCommand(IXmlElement elem)
			: base(elem)
		{
		}

		public override void ApplySettings(out bool cmdComplete, out bool restartNow)
		{
			string currZone = null;
			// currZone receives the name of the active zone; TZI maps zone names to their details.
			Dictionary<string, Win32Utils.TimeZoneInformation> TZI = TimeZoneHelper.GetTimeZoneInfo(out currZone);

			if (currZone != TimeZone)
			{
				// The indexer throws KeyNotFoundException if TimeZone is not among the known
				// zones.
				TimeZoneHelper.SetTimeZone(TZI[TimeZone]);
			}

			bool currAutoUpdateDST = TimeZoneHelper.GetAutoUpdateDST();
			if (AutoUpdateDST != currAutoUpdateDST)
			{
				string subKey = @"SYSTEM\CurrentControlSet\Control\TimeZoneInformation";
				// Opening the key for writing under LocalMachine needs administrative rights;
				// OpenSubKey returns null if the key is missing.
				using (RegistryKey key1 = Registry.LocalMachine.OpenSubKey(subKey, true))
				{
					// The registry flag is inverted: 0 means automatic DST is on and 1 means it is
					// off.
					key1.SetValue(@"DisableAutoDaylightTimeSet", AutoUpdateDST ? 0 : 1);
				}

			}

			// When we set the time, we will apply it there, not here
			// just apply the time zone and done

			cmdComplete = true;
			// Zone changes take effect without a restart.
			restartNow = false;
		}
	}
}

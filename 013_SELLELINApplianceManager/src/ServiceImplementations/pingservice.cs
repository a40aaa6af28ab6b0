/*
 * Checks whether a host answers an ICMP echo, trying up to Retries plus one times.
 */
using System;
using System.Net.NetworkInformation;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.Tools;

namespace SELLELIN.ApplianceManager.ServiceImplementations
{
	public class PingService : IPingService
	{
		#region IPingService Members

		public int Retries { get; set; }
		public TimeSpan Timeout { get; set; }

		public bool Ping(string addr)
		{
			var ping = new Ping();
			// Retries of 2 gives three attempts, while a value of -1 or below gives none and
			// returns false.
			var attempts = Retries + 1;
			for (int i = 0; i < attempts; ++i)
			{
				try
				{
					var reply = ping.Send(addr, Timeout.TotalMilliseconds.RoundToInt());
					if ((reply != null) && (reply.Status == IPStatus.Success))
					{
						return true;
					}
				}
				catch
				{
				}
			}

			return false;
		}

		#endregion
	}
}

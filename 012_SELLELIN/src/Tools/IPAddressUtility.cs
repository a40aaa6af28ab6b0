/*
 * Tests whether an address lies inclusively between two bounds by comparing bytes from the most
 * significant down, and reports whether a byte array has any nonzero byte. The bounds must have
 * the same byte length as the address, so an IPv4 address against IPv6 bounds throws.
 */
using System;
using System.Net;

namespace SELLELIN.Tools
{
	public static class IPAddressUtility
	{
		#region Public

		public static bool IsInRange(this IPAddress ip, IPAddress low, IPAddress high)
		{
			byte[] ipb = ip.GetAddressBytes();
			byte[] lowb = low.GetAddressBytes();
			byte[] highb = high.GetAddressBytes();

			if (ipb.Length != lowb.Length ||
				ipb.Length != highb.Length)
			{
				throw new ArgumentException(
					"The IPAddresses that are being compared must be the same length.");
			}

			return CompareAddresses(0, ipb, lowb, highb);
		}

		/// <summary>
		/// False for an address of all zero bytes (0.0.0.0), which names no target.
		/// </summary>
		public static bool ValidateIPBytes(byte[] bytes)
		{
			foreach (byte b in bytes)
			{
				if (b != 0)
					return true;
			}
			// An empty array also gives false.
			return false;
		}

		#endregion

		#region Private

		private static bool CompareAddresses(int index, byte[] bytes, 
			byte[] lowBytes, byte[] highBytes)
		{
			if (index >= bytes.Length)
			{
				return true;
			}

			byte val = bytes[index];
			byte low = lowBytes[index];
			byte high = highBytes[index];

			if (val > low && val < high)
			{
				return true;
			}
			else if (val == low && val == high)
			{
				// Equal to both bounds at this byte, so the decision moves to the next byte.
				return CompareAddresses(index + 1, bytes, lowBytes, highBytes);
			}
			else if (val == low)
			{
				// Once the address matches only the low bound here, it is already below the high
				// bound. Filling the remaining high bytes with 255 leaves only the low bound to
				// check at later bytes.
				MaxBytes(index + 1, highBytes);
				return CompareAddresses(index + 1, bytes, lowBytes, highBytes);
			}
			else if (val == high)
			{
				// This is the mirror case: the address is already above the low bound, so the
				// remaining low bytes are zeroed.
				MinBytes(index + 1, lowBytes);
				return CompareAddresses(index + 1, bytes, lowBytes, highBytes);
			}
			else
			{
				return false;
			}
		}

		private static void MaxBytes(int index, byte[] bytes)
		{
			for (int i = index; i < bytes.Length; i++)
			{
				bytes[i] = byte.MaxValue;
			}
		}

		private static void MinBytes(int index, byte[] bytes)
		{
			for (int i = index; i < bytes.Length; i++)
			{
				bytes[i] = byte.MinValue;
			}
		}

		#endregion
	}
}

/*
 * Computes a two-hex-digit two's-complement checksum over a space-separated hex message, skipping
 * its first token; e.g. "X 10 20" sums 0x30 and returns "D0".
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Drasator;


#endregion

namespace Checksums
{
	internal static class ChecksumCalculator
	{
		public static string ComputeChecksum(string message)
		{
			var bytes = new List<string>(message.Split(' '));
			bytes.RemoveAt(0);
			var sum = bytes.Sum(value => Convert.ToInt32(value, 16));
			sum = ~sum;
			sum++;
			var hex = sum.ToString("X2");
			return hex.Substring(hex.Length - 2);
		}
	}
}

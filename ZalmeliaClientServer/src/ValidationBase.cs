using System;
using System.Net;

namespace ZalmeliaClientServer
{
	public class ValidationBase
	{
		public static bool EqualByValue(byte[] a, byte[] b)
		{
			if (a == b)
				return true;
			if (a == null || b == null || a.Length != b.Length)
				return false;
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// Checks that hostAddress is an IP address and rewrites it in its normal form.
		/// </summary>
		public static ServicePublicsBase.ErrorReason CheckIP(ref string hostAddress)
		{
			IPAddress address;
			if (hostAddress == null || !IPAddress.TryParse(hostAddress.Trim(), out address))
				return ServicePublicsBase.ErrorReason.NotInFormat;
			hostAddress = address.ToString();
			return ServicePublicsBase.ErrorReason.Ok;
		}
	}
}

using System;
using System.Web.Services.Protocols;

using ZalmeliaClientServer;

using CyveNix;
using TorriDex;


namespace GalriLio
{
	// This gets instantiated and called to do type-checking and -conversion on URL parameters.
	// The base class already does a lot of stuff.

	// As the web server only sees requests that are plausible URLs, validation only needs to take care of things
	// like format (e.g. does this address really look like an IP address).

	[NCoverIgnore]
	public class Validation : ValidationBase
	{
		/// <summary>
		/// Trims surrounding whitespace and then cuts to maxLength characters. A null value is left
		/// null, and an empty string stays empty.
		/// </summary>
		private static void TrimToLength(ref string value, ushort maxLength)
		{
			if (value != null)
			{
				value = value.Trim();

				if (value.Length > maxLength)
				{
					value = value.Substring(0, maxLength);
				}
			}
		}

		/// <summary>
		/// Normalizes the instance GUID first and returns its error unchanged, so no field is
		/// trimmed when the GUID is rejected. The machine fields are shortened, never rejected.
		/// </summary>
		public static ServicePublicsBase.ErrorReason CheckEnvironment(ServicePublics.Environment userEnvironment)
		{
			if (userEnvironment == null)
			{
				return ServicePublicsBase.ErrorReason.UnspecifiedError;
			}

			ServicePublicsBase.ErrorReason rc = CheckGUID(ref userEnvironment.instanceGUID);

			if (rc != ServicePublicsBase.ErrorReason.Ok)
			{
				return rc;
			}

			TrimToLength(ref userEnvironment.machineAccount, 32);
			TrimToLength(ref userEnvironment.machineName, 32);
			TrimToLength(ref userEnvironment.accountSid, 64);
			TrimToLength(ref userEnvironment.osServicePack, 64);
			TrimToLength(ref userEnvironment.osPlatform, 64);
			TrimToLength(ref userEnvironment.osLocale, 16);

			return ServicePublicsBase.ErrorReason.Ok;
		}

		public static bool CheckActivityDetail(ServicePublics.ActivityDetail detail)
		{
			if (detail == null)
			{
				return false;
			}

			// Negative counts are rejected before the ordering test, because that test alone would
			// accept a negative last value against a larger cumulative one.
			if (detail.last_files < 0 || detail.last_sizeKb < 0 || detail.cumulative_files < 0 || detail.cumulative_sizeKb < 0)
			{
				// Negative values make it evil for divide operations in user interface.
				return false;
			}

			if (detail.last_files > detail.cumulative_files || detail.last_sizeKb > detail.cumulative_sizeKb)
			{
				// The last operation should be included in the sum.
				return false;
			}

			return true;
		}

		public static ServicePublicsBase.ErrorReason CheckGUID(ref string alterableGUID)
		{
			if (alterableGUID != null)
			{
				// Input is trimmed and lower-cased before the length checks, so " {ABC...} " is
				// measured without its outer spaces.
				alterableGUID = alterableGUID.Trim().ToLower();
			}

			// The bounds of 32 to 80 characters accept the bare 32-digit form as well as the
			// braced or dashed forms that Guid parses, and they reject null.
			if (alterableGUID == null || alterableGUID.Length < 32)
			{
				return ServicePublicsBase.ErrorReason.TooShort;
			}
			else if (alterableGUID.Length > 80)
			{
				return ServicePublicsBase.ErrorReason.TooLong;
			}

			try
			{
				System.Guid myGuid = new System.Guid(alterableGUID);
				// After this step the value always holds 32 lowercase hex digits. For example,
				// "{0f8fad5b-d9cb-469f-a165-70867728950e}" becomes
				// "0f8fad5bd9cb469fa16570867728950e".
				alterableGUID = myGuid.ToString("N"); // no braces or dashes
			}
			catch
			{
				return ServicePublicsBase.ErrorReason.NotInFormat;
			}

			if (alterableGUID.Length != 32)
			{
				return ServicePublicsBase.ErrorReason.TooLong;
			}

			return ServicePublicsBase.ErrorReason.Ok;
		}

		public static string PlausibleIP(string hostAddress)
		{
			// CheckIP may rewrite hostAddress through ref, so the returned address can differ from
			// the string that was passed in.
			if (ValidationBase.CheckIP(ref hostAddress) != ServicePublicsBase.ErrorReason.Ok)
			{
				return null;
			}

			return hostAddress;
		}
	} // class
} // namespace

using System;

namespace ZalmeliaClientServer
{
	/// <summary>
	/// The web-service types shared by client and server that TorriDex.ServicePublics builds on.
	/// </summary>
	public class ServicePublicsBase
	{
		public enum ErrorReason
		{
			Ok,
			TooShort,
			TooLong,
			TooWeak,
			NotInFormat,
			AlreadyExists,
			UnspecifiedError
		}

		public enum LicenseType
		{
			Free,
			Pro,
			NFRPro
		}

		public class EndpointId
		{
		}

		public class UserAtEndpoint
		{
		}
	}
}

namespace ZalmeliaClientServer
{
	/// <summary>
	/// The fixed-key encoding shared with the web service (GalriLio.FixedKey).
	/// </summary>
	public class FixedKeysBase : GalriLio.FixedKey
	{
	}
}

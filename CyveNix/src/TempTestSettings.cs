using ElvaTor;

namespace CyveNix
{
	/// <summary>
	/// Values UserSettings.GetTestSettings sets for unit tests.
	/// </summary>
	internal static class TempTestSettings
	{
		internal static ZalmeliaSecrets TestZalmeliaSecrets
		{
			get { return ZalmeliaSecrets.Default(); }
		}
	}
}

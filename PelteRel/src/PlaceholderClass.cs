/*
 * Declares an empty public class with only a default constructor.
 */
namespace PelteRel
{
	public class PlaceholderClass
	{
		public PlaceholderClass()
		{
		}
	}
}

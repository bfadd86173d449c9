/*
 * Holds a four-part version number and defines value equality over all four parts, with Equals and
 * != built on the == operator.
 */
using System.Diagnostics.CodeAnalysis;


namespace CyveNix
{
	public struct VersionFromString
	{
		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
		public int Major;
		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
		public int Minor;
		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
		public int Build;
		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
		public int Private;

		public override
		bool Equals(object obj)
		{
			if (!(obj is VersionFromString))
			{
				return false;
			}
			VersionFromString vfs2 = (VersionFromString)obj;
			// Boxed non-VersionFromString values and null fail the type test and give false before
			// the cast.
			return this == vfs2;
		}

		public override
		int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static
		bool operator == (VersionFromString vfs1, VersionFromString vfs2)
		{
			// Two versions are equal only when Major, Minor, Build and Private all match; no
			// ordering is defined.
			return
				vfs1.Major == vfs2.Major &&
				vfs1.Minor == vfs2.Minor &&
				vfs1.Build == vfs2.Build &&
				vfs1.Private == vfs2.Private;
		}

		public static
		bool operator != (VersionFromString vfs1, VersionFromString vfs2)
		{
			return ! (vfs1 == vfs2);
		}
	}
}

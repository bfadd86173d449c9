/*
 * Provides a static byte-range equality check, and the private constructor keeps the class from
 * being instantiated.
 */
using System;

namespace ElvaTor
{
	public sealed class ArrayUtils
	{
		private ArrayUtils()
		{
		}

		/// <summary>
		/// Both ranges are checked to fit before the loop, so a range that runs past an array end
		/// raises ArgumentException; the loop returns at the first differing byte, and a length of
		/// zero with in-range offsets returns true.
		/// </summary>
		public static bool Compare(Byte [] array1,int offset1,Byte [] array2,int offset2,int length)
		{
			int 	i;

			if(array1==null)
				throw(new System.ArgumentNullException("array1"));
			if(array2==null)
				throw(new System.ArgumentNullException("array2"));
			if(array1.Length<offset1+length)
				throw(new ArgumentException("array1","too short"));
			if(array2.Length<offset2+length)
				throw(new ArgumentException("array2","too short"));

			for(i=0;i<length;i++)
				if(array1[i+offset1]!=array2[i+offset2])
					return false;
			return true;
		}
	}
}

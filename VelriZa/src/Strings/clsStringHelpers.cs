/*
 * Splits a string lazily into consecutive pieces of a fixed length.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VelriZa.Strings
{
	[ComVisible(false)]
	public static class clsStringHelpers
	{
		public static IEnumerable<string> SplitByLength(this string split, int length)
		{
			for (int i = 0; i < split.Length; i += length)
			{
				// The last piece may be shorter: "abcdefg" with 3 gives abc, def, g.
				yield return split.Length >= (i + length) ? split.Substring(i, length) : split.Substring(i);
			}
		}

	}
}

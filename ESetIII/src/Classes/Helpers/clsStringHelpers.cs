/*
 * Extension method that lazily splits a string into consecutive chunks of a fixed length, with the
 * last chunk holding any shorter remainder.
 */
using System;
using System.Collections.Generic;

namespace ESetIII.Classes.Helpers
{
    public static class clsStringHelpers
    {
        public static IEnumerable<String> SplitByLength(this String split, int length)
        {
            var i = 0;
            while (i < split.Length)
            {
                // For example, "abcdefg" split by 3 yields "abc" and "def", then "g" from the else
                // branch.
                if (i + length <= split.Length)
                    yield return split.Substring(i, length);
                else
                    yield return split.Substring(i);
                i += length;
            }
        }
    }
}

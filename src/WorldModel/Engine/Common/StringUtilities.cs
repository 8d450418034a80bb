/*
 * Small string helpers for content checks and end-clipped substrings.
 */
using System;

namespace WorldModel.Engine.Common
{
    public static class StringUtilities
    {
        /// <summary>
        /// False for null, empty or whitespace-only strings.
        /// </summary>
        public static bool HasContent(this string str)
        {
            return str != null && str != string.Empty && str.Trim() != string.Empty;
        }

        /// <summary>
        /// Clips length at the string's end, so "abcdef" from 4 for 5 gives "ef".
        /// </summary>
        public static string SubstringSafe(this string str, int startIndex, int length)
        {
            if (startIndex + length > str.Length)
                return str.Substring(startIndex, str.Length - startIndex);
            else
                return str.Substring(startIndex, length);
        }
    }
}

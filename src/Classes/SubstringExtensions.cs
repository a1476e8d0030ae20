/*
 * String helpers that cut text around marker substrings. Each returns an empty string when a
 * marker is missing or nothing lies between the cut points.
 */
using System;

namespace ZalneLia.Classes
{
    static class SubstringExtensions
    {
        /// <summary>
        /// Uses the first a and the first b found anywhere, and b must start after a ends. So
        /// "x[ab]y".Between("[", "]") is "ab", while "]x[" gives "".
        /// </summary>
        public static string Between(this string value, string a, string b)
        {
            int posA = value.IndexOf(a);
            int posB = value.IndexOf(b);
            if (posA == -1)
            {
                return "";
            }
            if (posB == -1)
            {
                return "";
            }
            int adjustedPosA = posA + a.Length;
            if (adjustedPosA >= posB)
            {
                return "";
            }
            return value.Substring(adjustedPosA, posB - adjustedPosA);
        }

        public static string Before(this string value, string a)
        {
            int posA = value.IndexOf(a);
            if (posA == -1)
            {
                return "";
            }
            return value.Substring(0, posA);
        }

        /// <summary>
        /// Searches for the last a, so "a.b.c".After(".") returns "c".
        /// </summary>
        public static string After(this string value, string a)
        {
            int posA = value.LastIndexOf(a);
            if (posA == -1)
            {
                return "";
            }
            int adjustedPosA = posA + a.Length;
            if (adjustedPosA >= value.Length)
            {
                return "";
            }
            return value.Substring(adjustedPosA);
        }
    }
}

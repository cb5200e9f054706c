using System.Collections.Generic;
using System;

namespace Cyvelix.Core.Extensions
{
    public static class StringExtensions
    {
        #region Classe string

        /// <summary>
        /// METHODE D'EXTENSION DE LA CLASSE STRING
        /// Découper une chaine en part de taille X (à répéter en boucle)
        /// </summary>
        /// <param name="s"></param>
        /// <param name="partLength"></param>
        /// <returns></returns>
        public static IEnumerable<String> SplitInParts(this String s, Int32 partLength)
        {
            // This is an iterator, so both argument checks only run when enumeration starts, not
            // at the call.
            if (s == null)
                throw new ArgumentNullException("s");
            if (partLength <= 0)
                throw new ArgumentException("Part length has to be positive.", "partLength");

            // The last part holds the remainder: "abcde" split by 2 gives "ab", "cd", "e". An
            // empty string yields no parts.
            for (var i = 0; i < s.Length; i += partLength)
                yield return s.Substring(i, Math.Min(partLength, s.Length - i));
        }

        /// <summary>
        /// Truncates a string to the given length.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        public static string Truncate(this string value, int maxLength)
        {
            // Null and empty input are returned unchanged. A negative maxLength on a non-empty
            // string makes Substring throw.
            if (!String.IsNullOrEmpty(value) && value.Length > maxLength) return value.Substring(0, maxLength);
            return value;
        }

        #endregion
    }
}

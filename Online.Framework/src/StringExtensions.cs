using System;
using System.Collections.Generic;

namespace Online.Framework
{
    /// <summary>
    /// String helpers. Truncate tolerates null; SplitInParts does not.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Divise une chaîne de caractère en parties de taille partLength
        /// </summary>
        /// <param name="s">La chaîne de départ</param>
        /// <param name="partLength">La taille des parties en caractères</param>
        /// <returns>Toutes les parties de la chaîne d'application</returns>
        public static IEnumerable<String> SplitInParts(this String s, Int32 partLength)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            if (partLength <= 0)
                throw new ArgumentException("Part length has to be positive.", "partLength");

            // The last part takes the remainder: "abcdefg" with partLength 3 gives "abc", "def",
            // "g". An empty string yields nothing.
            for (var i = 0; i < s.Length; i += partLength)
                yield return s.Substring(i, Math.Min(partLength, s.Length - i));
        }

        /// <summary>
        /// Tronque une chaîne à la taille spécifiée si cette dernière est plus grande
        /// </summary>
        /// <param name="value">Chaîne d'entrée</param>
        /// <param name="maxLength">Nouvelle taille</param>
        /// <returns></returns>
        public static string Truncate(this string value, int maxLength)
        {
            // Null and empty strings are returned unchanged. A negative maxLength on a non-empty
            // string makes Substring throw.
            if (!string.IsNullOrEmpty(value) && value.Length > maxLength)
                return value.Substring(0, maxLength);

            return value;
        }
    }
}

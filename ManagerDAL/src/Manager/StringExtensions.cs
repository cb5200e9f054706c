/*
 * String Contains overload taking a StringComparison: a null or empty source gives false,
 * otherwise the result is an IndexOf search.
 */
using System;

namespace ManagerDAL.Manager
{
    public static class StringExtensions
    {
        public static bool Contains(this string source, string value, StringComparison compareMode)
        {
            if (string.IsNullOrEmpty(source))
                return false;
            return source.IndexOf(value, compareMode) >= 0;
        }

      
    }
}

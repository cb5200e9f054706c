using System;
using System.Collections.Generic;
using System.Linq;

namespace JaUtils
{
    public static class EnumerableExtension
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// Picks count distinct elements of the source in random order (fewer when the source is
        /// smaller).
        /// </summary>
        public static IEnumerable<T> RandomSelect<T>(this IEnumerable<T> source, int count)
        {
            return source.OrderBy(x => _random.Next()).Take(count).ToList();
        }
    }
}

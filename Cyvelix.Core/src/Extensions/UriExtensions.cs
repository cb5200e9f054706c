using System;
using System.Linq;

namespace Cyvelix.Core.Extensions
{
    /// <summary>
    /// Joins path pieces with exactly one slash at each seam.
    /// </summary>
    public static class UriExtensions
    {
        /// <summary>
        /// Combine un uri avec des morceaux
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="paths"></param>
        /// <returns></returns>
        public static Uri Combine(this Uri uri, params string[] paths)
        {
            return new Uri( paths.Aggregate(uri.AbsoluteUri, (current, path) => string.Format("{0}/{1}", current.TrimEnd('/'), path.TrimStart('/'))));
        } 
    }
}
